/*
 * Tests the operation on bank-account records that removes accounts from the e-banking list kept
 * in T_WB_ACCOUNT. The constructor seeds A1 and A3 under org 100. Each test runs the operation on
 * in-memory accounts and checks both the returned messages and the rows left in the table.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.Sym;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SyncAccountsOperationTests : HostTest
    {
        public SyncAccountsOperationTests()
        {
            Sql("INSERT INTO T_WB_ACCOUNT VALUES (100, 'A1'), (100, 'A3')");
        }

        /// <summary>
        /// The defaults describe an eligible account: bank support on, type 0, created by org 100.
        /// Tests change the use org, the flag or the type.
        /// </summary>
        private static DynamicObject Account(string number, long useOrgId, bool supportsBank = true, int accountType = 0)
        {
            return new DynamicObject { ["Number"] = number, ["UseOrgId_Id"] = useOrgId, ["CreateOrgId_Id"] = 100, ["FIsSupBank"] = supportsBank, ["FACCOUNTTYPE"] = accountType };
        }

        private IOperationResult Sync(params DynamicObject[] accounts)
        {
            return HostRunner.Run(new SyncAccountsOperation(), Ctx, new BusinessInfo("CN_BANKACNT", "银行账号"), null, accounts);
        }

        private string[] Listed()
        {
            return Rows("SELECT FNUMBER FROM T_WB_ACCOUNT ORDER BY FNUMBER").Select(r => (string)r["FNUMBER"]).ToArray();
        }

        [Fact]
        public void QualifyingAccountsAreRemovedFromTheEbankingService()
        {
            // A1 matches a seeded row, so it is deleted and reported as a success. A2 has no row
            // and is reported as a failure. A3 uses org 200, gets no message at all, and the
            // org-100 A3 row stays.
            var result = Sync(Account("A1", 100), Account("A2", 100), Account("A3", 200));

            Assert.Equal(new[] { "True/银行账号【A1】已从网银服务删除", "False/银行账号【A2】不在网银服务中" },
                result.OperateResult.Select(r => r.SuccessStatus + "/" + r.Message));
            Assert.Equal(new[] { "A3" }, Listed());
        }

        [Fact]
        public void AccountsWithoutEbankingOrOfAnotherTypeAreKept()
        {
            // Either no bank support or account type 1 excludes the account entirely, so neither
            // message nor deletion follows.
            var result = Sync(Account("A1", 100, supportsBank: false), Account("A3", 100, accountType: 1));

            Assert.Empty(result.OperateResult);
            Assert.Equal(new[] { "A1", "A3" }, Listed());
        }
    }
}

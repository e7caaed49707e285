/*
 * Tests the audit plug-ins that keep payee bank details in T_WB_RECBANKHISTORY. Bill builds a bill
 * with its organisation id under the key the plug-in reads and an entry collection of payee lines.
 * History reads the table back as one slash-joined string per row, ordered by account, so
 * assertions compare whole rows.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SaveHistoryRecBankTests : HostTest
    {
        private static DynamicObject Bill(string orgKey, long orgId, string entryName, params DynamicObject[] lines)
        {
            // The bill id is always 1; the organisation id goes under the key given, such as
            // SETTLEORGID_Id or FUNDSORGID_Id.
            return new DynamicObject { ["Id"] = 1, [orgKey] = orgId, [entryName] = Entries(lines) };
        }

        private static DynamicObject Payee(string account, string name)
        {
            return new DynamicObject
            {
                ["OPPOSITEBANKACCOUNT"] = account, ["OPPOSITECCOUNTNAME"] = name, ["OPPOSITEBANKNAME"] = "工商银行深圳分行", ["CNAPS"] = "102584000001",
                ["Province"] = "广东", ["City"] = "深圳", ["RECTUNITTYPE"] = "BD_Supplier", ["RECTUNIT"] = new DynamicObject { ["Id"] = 9 }, ["RecType"] = "0"
            };
        }

        private void Audit(AbstractOperationServicePlugIn plugIn, string formId, DynamicObject bill)
        {
            HostRunner.Run(plugIn, Ctx, new BusinessInfo(formId, formId), null, bill);
        }

        private string[] History()
        {
            return Rows("SELECT * FROM T_WB_RECBANKHISTORY ORDER BY FOPPOSITEBANKACCOUNT").Select(r => string.Join("/",
                r["FORGID"], r["FOPPOSITEBANKACCOUNT"], r["FOPPOSITECCOUNTNAME"], r["FOPPOSITEBANKNAME"], r["FCNAPS"], r["FPROVINCE"], r["FCITY"], r["FRECTUNITTYPE"], r["FRECTUNIT"], r["FRECTYPE"])).ToArray();
        }

        [Fact]
        public void AuditKeepsOneHistoryRowPerPayee()
        {
            // The payee without account leaves no row, and the second audit of account 6223
            // replaces the account name rather than adding a row.
            Audit(new SaveRecBankFromPayBill(), "AP_PAYBILL", Bill("SETTLEORGID_Id", 100, "PAYBILLENTRY", Payee("6222", "张三"), Payee("6223", "李四"), Payee(null, "无账号")));
            Audit(new SaveRecBankFromPayBill(), "AP_PAYBILL", Bill("SETTLEORGID_Id", 100, "PAYBILLENTRY", Payee("6223", "李四公司")));

            Assert.Equal(new[]
            {
                "100/6222/张三/工商银行深圳分行/102584000001/广东/深圳/BD_Supplier/9/0",
                "100/6223/李四公司/工商银行深圳分行/102584000001/广东/深圳/BD_Supplier/9/0"
            }, History());
        }

        [Fact]
        public void PaySettleBillKeepsPayeesUnderItsFundsOrganisation()
        {
            var plugIn = new SaveRecBankFromPaySettleBill();
            var prepare = new PreparePropertysEventArgs();
            // The field list is captured here so the test can check that the plug-in asks the host
            // to load FFUNDSORGID.
            plugIn.OnPreparePropertys(prepare);

            Audit(plugIn, "SC_PAYSETTLEBILL", Bill("FUNDSORGID_Id", 300, "PAYSETTLEBILLENTRY", Payee("6222", "张三")));

            Assert.Contains("FFUNDSORGID", prepare.FieldKeys);
            // The row takes organisation 300 from FUNDSORGID_Id, since this bill has no settle
            // organisation.
            Assert.StartsWith("300/6222/", Assert.Single(History()));
        }
    }
}

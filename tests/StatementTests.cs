/*
 * Exercises two bank-statement plug-ins through the test host: the trade-detail Delete operation
 * and the electronic-to-bank statement conversion. Each test seeds state as SQL rows or an
 * in-memory statement, runs the plug-in with the shared Ctx, then asserts on the table rows or
 * entity fields the plug-in left behind.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.BankTradeDeTail;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.BillConvert;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class StatementTests : HostTest
    {
        [Fact]
        public void DeletingTradeDetailsFreesTheStatementLinesTheyExported()
        {
            // Three statement lines, all flagged as exported ('1'), with check codes 501, 999 and
            // 503.
            Sql("INSERT INTO T_CN_BANKACNTSTATEENTRY VALUES (1, '1', '501'), (2, '1', '999'), (3, '1', '503')");

            HostRunner.Run(new Delete(), Ctx, new BusinessInfo("WB_TradeDetail", "银行交易明细"), null,
                new DynamicObject { ["ID"] = 501, ["FBILLENTRYID"] = 1 }, new DynamicObject { ["ID"] = 502, ["FBILLENTRYID"] = 2 }, new DynamicObject { ["ID"] = 503 });

            Assert.Equal(new[] { "1/0/ ", "2/1/999", "3/1/503" },
                Rows("SELECT * FROM T_CN_BANKACNTSTATEENTRY ORDER BY FENTRYID").Select(r => string.Join("/", r["FENTRYID"], r["FISExportRECEIVEBILL"], r["FCHECKCODE"])));
        }

        [Fact]
        public void ElectronicStatementsConvertWithPlainDates()
        {
            var statement = new DynamicObject
            {
                ["CN_BANKACNTSTATEENTRY"] = new DynamicObjectCollection
                {
                    new DynamicObject { ["FTRANSDATE"] = new DateTime(2024, 3, 2, 14, 35, 0) },
                    new DynamicObject { ["FTRANSDATE"] = new DateTime(2024, 3, 5, 9, 0, 0) }
                }
            };

            // The target collection is empty, and the source statement's entries are changed in
            // place.
            HostRunner.Convert(new ElectCheckToBankCheckConvert(), Ctx, new DynamicObjectCollection(), statement);

            // The time of day is dropped, so 2 March at 14:35 becomes 2 March at 00:00.
            Assert.Equal(new object[] { new DateTime(2024, 3, 2), new DateTime(2024, 3, 5) },
                ((DynamicObjectCollection)statement["CN_BANKACNTSTATEENTRY"]).Select(r => r["FTRANSDATE"]));
        }
    }
}

/*
 * Tests the save and audit validators of receive-from-bank plans. The constructor seeds a cash
 * start date for organisation 100, account 6222 of that organisation, and plan P1 (id 1), which a
 * new plan using account 6222 with currency 1 collides with. Plan and Line build the entities the
 * validators read, and Errors returns just the validation messages in order.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.ReceiveFromBankPlan;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class ReceiveFromBankPlanTests : HostTest
    {
        public ReceiveFromBankPlanTests()
        {
            Sql("INSERT INTO T_BAS_SYSPARAMETER VALUES (100, 0, 'CN', 'CNStartDate', '2020-01-01')");
            Sql("INSERT INTO T_CN_BANKACNT (FBANKACNTID, FNUMBER, FUSEORGID) VALUES (1, '6222', 100)");
            Sql("INSERT INTO T_WB_RECEIVEPLAN VALUES (1, 'P1', 1, 100)");
            Sql("INSERT INTO T_WB_RECEIVEPLANENTRY VALUES (1, 1, 1)");
        }

        private static DynamicObject Plan(long id, long currencyId, long orgId, params DynamicObject[] lines)
        {
            return new DynamicObject
            {
                ["Id"] = id, ["UseOrgId"] = new DynamicObject { ["Id"] = orgId, ["Name"] = "组织" + orgId },
                ["FCURRENCYID_ID"] = currencyId, ["FCURRENCYID"] = new DynamicObject { ["Name"] = "币别" + currencyId }, ["FBillEntity"] = Entries(lines)
            };
        }

        /// <summary>
        /// The defaults give a line that passes: bill type, business type and purpose filled,
        /// account set, starting on organisation 100's start date; each test changes one of these.
        /// </summary>
        private static DynamicObject Line(int seq, string account, string lastDate = "2020-01-01", string purpose = "P")
        {
            return new DynamicObject
            {
                ["Seq"] = seq, ["FBANKACCOUNTID"] = new DynamicObject { ["Number"] = account, ["Name"] = "账户" + account },
                ["FBILLTYPEID"] = "36cf265bd8c3452194ed9c83ec5e73d2", ["FBUSINESSTYPE"] = "1", ["FPURPOSEID"] = purpose, ["FLastDate"] = DateTime.Parse(lastDate)
            };
        }

        private string[] Errors(AbstractOperationServicePlugIn plugIn, params DynamicObject[] plans)
        {
            return HostRunner.Run(plugIn, Ctx, new BusinessInfo("WB_ReceiveFromBankPlan", "自动接收网银流水"), null, plans).ValidationErrors.Select(v => v.Message).ToArray();
        }

        [Fact]
        public void CompletePlanSaves()
        {
            Assert.Empty(Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 100, Line(1, "6333"))));
        }

        [Fact]
        public void AuditRefusesAnAccountAndCurrencyOfAnotherPlan()
        {
            // Audit applies the same account-and-currency duplicate rule as save.
            Assert.Equal(new[] { "银行账号【6222】+币别【币别1】已存在 【P1】的方案中，不能重复！" }, Errors(new ReceiveFromBankPlanAudit(), Plan(2, 1, 100, Line(1, "6222"))));
        }

        [Fact]
        public void LineOfCollectionBillTypeNeedsBusinessTypeAndPurpose()
        {
            // A purpose of one space counts as missing; when the account object is null below, the
            // account name drops out of the message.
            Assert.Equal(new[] { "账号账户6333的方案业务类型和收款用途必填" }, Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 100, Line(1, "6333", purpose: " "))));
            var noAccount = Line(1, "6333", purpose: " ");
            noAccount["FBANKACCOUNTID"] = null;
            Assert.Equal(new[] { "账号的方案业务类型和收款用途必填" }, Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 100, noAccount)));
        }

        [Fact]
        public void LinesMayNotStartBeforeTheOrganisationsCashStartDate()
        {
            // Organisation 200 has no start date seeded, so it is reported as not enabled; for
            // 100, the line starting a day early is reported by its Seq, 2.
            Assert.Equal(new[] { "组织组织200未启用" }, Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 200, Line(1, "6333"))));
            Assert.Equal(new[] { "第2行明细开始日期必须大于等于收款组织的启用日期" },
                Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 100, Line(1, "6333", "2020-01-01"), Line(2, "6444", "2019-12-31"))));
        }

        [Fact]
        public void AccountAndCurrencyBelongToOnePlanOnly()
        {
            // Account 6222 with currency 1 clashes with P1, a different currency passes, and so
            // does plan 1 itself, so a plan's own rows never count as a duplicate.
            Assert.Equal(new[] { "银行账号【6222】+币别【币别1】已存在 【P1】的方案中，不能重复！" }, Errors(new ReceiveFromBankPlanSave(), Plan(2, 1, 100, Line(1, "6222"))));
            Assert.Empty(Errors(new ReceiveFromBankPlanSave(), Plan(2, 2, 100, Line(1, "6222"))));
            Assert.Empty(Errors(new ReceiveFromBankPlanSave(), Plan(1, 1, 100, Line(1, "6222"))));
        }
    }
}

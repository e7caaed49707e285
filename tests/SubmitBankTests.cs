/*
 * Tests the audit plug-ins that submit payment-type bills to the bank. They check which lines
 * become T_WB_BANKPAY rows and which messages the operation returns. The constructor turns on
 * automatic submission and grants the submit permission for org 100 on AP_PAYBILL, so every test
 * starts with that org enabled. The builders produce bills whose lines pass validation by default,
 * and each test overrides single fields to trigger one rule. Payments() reads the created rows
 * back as form/bill/entry/rule strings.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SubmitBankTests : HostTest
    {
        /// <summary>
        /// Permission id written with a form id and an org. A missing row for that pair is what
        /// makes an organisation refused.
        /// </summary>
        private const string SubmitPermission = "79d69c5c3b41464fbcc36759f651e147";

        public SubmitBankTests()
        {
            AutoSubmit(100, "AP_PAYBILL");
        }

        /// <summary>
        /// Writes both the FAutoSubmitBank switch and the permission row. Passing on: false still
        /// grants the permission but leaves the switch off, which is how a test gets an org that is
        /// allowed yet not enabled.
        /// </summary>
        private void AutoSubmit(long orgId, string formId, bool on = true)
        {
            Sql("INSERT INTO T_BAS_SYSPARAMETER VALUES (@p0, 0, 'WB_SystemProfile', 'FAutoSubmitBank', @p1)", orgId, on);
            Sql("INSERT INTO T_SEC_PERMISSION VALUES (@p0, @p1, @p2)", formId, SubmitPermission, orgId);
        }

        /// <summary>
        /// Settlement type flagged as supporting bank payment. Passing type "1" instead of the
        /// default "2" gives a line the plug-in does not submit, as NoBankPaidLineGivesTheHint
        /// shows.
        /// </summary>
        private static DynamicObject BankPay(string type = "2")
        {
            return new DynamicObject { ["Id"] = 1, ["TYPE"] = type, ["IsSupBankPay"] = true };
        }

        /// <summary>
        /// Default line that passes every check: the same account id in all three account fields,
        /// plus the opposite bank name, account number and account name. The account number is 6222
        /// followed by the id, so 11 gives 622211. An empty accountName triggers the
        /// incomplete-account error. Pay type "A" with receive type "1" avoids the agency-payment
        /// rule.
        /// </summary>
        private static DynamicObject Line(long id, int seq, string accountName = "张三", string settleType = "2")
        {
            return new DynamicObject
            {
                ["Id"] = id, ["Seq"] = seq, ["SETTLETYPEID"] = BankPay(settleType), ["FSETTLETYPEID"] = BankPay(settleType), ["FPayType"] = "A", ["RecType"] = "1",
                ["FACCOUNTID"] = 5, ["ACCOUNTID"] = 5, ["FENTRYBANKACTID"] = 5,
                ["OPPOSITEBANKNAME"] = "工商银行", ["OPPOSITEBANKACCOUNT"] = "6222" + id, ["OPPOSITECCOUNTNAME"] = accountName
            };
        }

        /// <summary>
        /// entryName lets one builder serve forms whose line collections use different keys. The
        /// org name is "组织" plus the id, and it appears in refusal messages, so org 200 shows as
        /// 【组织200】.
        /// </summary>
        private static DynamicObject Bill(long id, string entryName, long orgId, params DynamicObject[] lines)
        {
            return new DynamicObject
            {
                ["Id"] = id, ["BILLNo"] = "PAY" + id, ["PAYORGID_Id"] = orgId, ["PAYORGID"] = new DynamicObject { ["Id"] = orgId, ["Name"] = "组织" + orgId },
                [entryName] = Entries(lines)
            };
        }

        private static DynamicObject PayBill(long id, params DynamicObject[] lines)
        {
            return Bill(id, "PAYBILLENTRY", 100, lines);
        }

        private IOperationResult Audit(AbstractOperationServicePlugIn plugIn, string formId, string formName, OperateOption option, params DynamicObject[] bills)
        {
            // FPAYORGID is passed to BusinessInfo as the organisation field key for every form
            // under test.
            return HostRunner.Run(plugIn, Ctx, new BusinessInfo(formId, formName, "FPAYORGID"), option, bills);
        }

        private IOperationResult AuditPayBills(params DynamicObject[] bills)
        {
            return Audit(new PayBillSubmitBank(), "AP_PAYBILL", "付款单", null, bills);
        }

        private string[] Payments()
        {
            return Rows("SELECT FSRCFORMID, FSRCBILLID, FSRCENTRYID, FCONVERTRULEID FROM T_WB_BANKPAY ORDER BY FID")
                .Select(r => string.Join("/", r["FSRCFORMID"], r["FSRCBILLID"], r["FSRCENTRYID"], r["FCONVERTRULEID"])).ToArray();
        }

        [Fact]
        public void AuditedPayBillIsSubmittedToTheBank()
        {
            // One bank-pay row per line, each tied to its entry id, but only one success message
            // for the whole bill, with PKValue 1.
            var result = AuditPayBills(PayBill(1, Line(11, 1), Line(12, 2)));

            Assert.Equal(new[] { "AP_PAYBILL/1/11/WB_PayBillToBankPay_Entry", "AP_PAYBILL/1/12/WB_PayBillToBankPay_Entry" }, Payments());
            var message = Assert.Single(result.OperateResult);
            Assert.True(message.SuccessStatus);
            Assert.Equal(1L, message.PKValue);
            Assert.Contains("1", message.Message);
        }

        [Fact]
        public void IncompleteLineBlocksTheWholeBatch()
        {
            var plugIn = new PayBillSubmitBank();
            // Bill 1 has a line with an empty account name and bill 2 is valid. Neither is
            // written, and only one error is returned, so one bad line blocks every bill in the
            // call.
            var result = Audit(plugIn, "AP_PAYBILL", "付款单", null, PayBill(1, Line(11, 1), Line(12, 2, accountName: "")), PayBill(2, Line(21, 1)));

            var error = Assert.Single(result.OperateResult);
            Assert.Equal("提交银行校验错误", error.Name);
            Assert.Equal("付款单PAY1，明细中的序号为2的分录行，对应的对方账户名称录入不完整，请先补充完整后再提交银行。", error.Message);
            Assert.Empty(Payments());

            // The same plug-in instance then submits a valid bill, so the failed batch leaves
            // nothing behind that blocks later calls.
            Audit(plugIn, "AP_PAYBILL", "付款单", null, PayBill(3, Line(31, 1)));
            Assert.Equal(new[] { "AP_PAYBILL/3/31/WB_PayBillToBankPay_Entry" }, Payments());
        }

        [Fact]
        public void OrganisationWithoutPermissionOrSwitchIsNotSubmitted()
        {
            // Org 200 has the switch on but no permission row, and org 300 has the permission but
            // the switch off.
            Sql("INSERT INTO T_BAS_SYSPARAMETER VALUES (200, 0, 'WB_SystemProfile', 'FAutoSubmitBank', 1)");
            AutoSubmit(300, "AP_PAYBILL", on: false);

            // Only org 200 yields a message, an Attention refusal. Org 300 is skipped without any
            // message.
            var result = AuditPayBills(Bill(2, "PAYBILLENTRY", 200, Line(21, 1)), Bill(3, "PAYBILLENTRY", 300, Line(31, 1)));

            var refusal = Assert.Single(result.OperateResult);
            Assert.Equal("当前组织【组织200】没有“提交银行”权限", refusal.Message);
            Assert.Equal(MessageType.Attention, refusal.MessageType);
            Assert.Equal(2L, refusal.PKValue);
            Assert.Empty(Payments());
        }

        [Fact]
        public void NoBankPaidLineGivesTheHint()
        {
            // Settlement type "1" leaves no bank-paid line, so the shared no-row hint is returned
            // and nothing is written.
            var result = AuditPayBills(PayBill(1, Line(11, 1, settleType: "1")));

            Assert.Equal(Kingdee.K3.FIN.WB.App.Core.CommonFunction.ReturnHintMessWhenNoRow(), Assert.Single(result.OperateResult).Message);
            Assert.Empty(Payments());
        }

        [Fact]
        public void InWorkflowTheCallbackSubmits()
        {
            var option = new OperateOption();
            // With a workflow activity instance set on the option, nothing is submitted or
            // reported during the audit itself. Submission happens only when the callback stored
            // on the option is invoked, and the result object is filled in then.
            option.SetVariableValue("_WfActivityInstance_", 1);
            var result = Audit(new PayBillSubmitBank(), "AP_PAYBILL", "付款单", option, PayBill(1, Line(11, 1)));
            Assert.Empty(result.OperateResult);
            Assert.Empty(Payments());

            option.InvokeCallBackFunc();

            Assert.True(Assert.Single(result.OperateResult).SuccessStatus);
            Assert.Single(Payments());
        }

        [Theory]
        [InlineData("AP_PAYBILL", "PAYBILLENTRY")]
        [InlineData("AR_REFUNDBILL", "REFUNDBILLENTRY")]
        [InlineData("SC_PAYSETTLEBILL", "PAYSETTLEBILLENTRY")]
        public void CompanyPayeeCannotBePaidByAgency(string formId, string entryName)
        {
            // Each form needs its own permission row for org 100. Pay type "B" with receive type
            // "0" sets a company payee on an agency payment, which is refused for all three forms.
            AbstractOperationServicePlugIn plugIn = formId == "AP_PAYBILL" ? new PayBillSubmitBank() : formId == "AR_REFUNDBILL" ? new RefundBillSubmitBank() : new PaySettleBillSubmitBank();
            AutoSubmit(100, formId);
            var line = Line(11, 1);
            line["FPayType"] = "B";
            line["RecType"] = "0";

            var result = Audit(plugIn, formId, "单据", null, Bill(1, entryName, 100, line));

            Assert.Equal("单据PAY1，明细中的序号为1的分录行，收款类型为企业，不能走代理支付，请修改收款类型或者支付类型！", Assert.Single(result.OperateResult).Message);
            Assert.Empty(Payments());
        }

        [Fact]
        public void HeaderLevelBillsAreCheckedAndSubmittedPerBill()
        {
            // Header-level forms carry the settlement type, bank and accounts on the bill itself
            // rather than on lines.
            AutoSubmit(100, "SC_FundsUp");
            AutoSubmit(100, "SC_TransferRepay");
            Sql("INSERT INTO T_BAS_SYSPARAMETER VALUES (200, 0, 'WB_SystemProfile', 'FAutoSubmitBank', 1)");
            var fundsUp = Bill(1, "FUNDSUPENTRY", 100, new DynamicObject { ["Id"] = 11 });
            fundsUp["FSettleTypeID"] = BankPay();
            fundsUp["FBankID"] = new DynamicObject { ["NAME"] = "工商银行", ["ACNTBRANCHNUMBER"] = "102" };
            // An empty account name on the parent account triggers the incomplete-account error
            // for the funds-up bill.
            fundsUp["FBankActID"] = new DynamicObject { ["NAME"] = "" };
            // "None" as the entry key gives the repay bill no lines, so its payment row records
            // entry id 0.
            var repay = Bill(2, "None", 100);
            repay["SETTLETYPEID"] = BankPay();
            repay["BankAcctID"] = 5;
            repay["OPPBANKID"] = new DynamicObject { ["NAME"] = "工商银行", ["ACNTBRANCHNUMBER"] = "102" };
            repay["OPPBANKACCTID"] = 6;

            var fundsUpResult = Audit(new FundsUpSubmitBank(), "SC_FundsUp", "资金上划单", null, fundsUp);
            var otherOrgRepay = Bill(3, "None", 200);
            var repayResult = Audit(new TransferRepaySubmitBank(), "SC_TransferRepay", "调拨还款单", null, repay, otherOrgRepay);

            Assert.Equal("资金上划单PAY1，母账号对应的账户名称录入不完整，请先补充完整后再提交银行。", Assert.Single(fundsUpResult.OperateResult).Message);
            // The refusal for bill 3 is listed before the success for bill 2, even though bill 2
            // was passed first.
            Assert.Equal(new object[] { 3L, 2L }, repayResult.OperateResult.Select(r => r.PKValue));
            Assert.Equal("当前组织【组织200】没有“提交银行”权限", repayResult.OperateResult[0].Message);
            Assert.True(repayResult.OperateResult[1].SuccessStatus);
            Assert.Equal(new[] { "SC_TransferRepay/2/0/SC_TransferRepayToBankPayBill" }, Payments());
        }

        [Fact]
        public void SubmittedTransferLinesAndPayrollBillsAreSkipped()
        {
            AutoSubmit(100, "CN_BANKTRANSBILL");
            var transfer = Bill(1, "CN_BANKTRANSBILLENTRY", 100, new DynamicObject { ["Id"] = 11, ["Seq"] = 1, ["SubmitStatus"] = "B" }, new DynamicObject { ["Id"] = 12, ["Seq"] = 2, ["SubmitStatus"] = "A" });
            transfer["BUSINESSTYPE"] = "0";
            var payroll = PayBill(2, Line(21, 1));
            // SOURCESYSTEM "6" makes the whole pay bill ineligible, so only the no-row hint comes
            // back.
            payroll["SOURCESYSTEM"] = "6";

            Audit(new BankTransferBillSubmitBank(), "CN_BANKTRANSBILL", "银行转账单", null, transfer);
            var payrollResult = AuditPayBills(payroll);

            Assert.Equal(new[] { "CN_BANKTRANSBILL/1/12/WB_BankTransferToBankPay" }, Payments());
            Assert.Equal(Kingdee.K3.FIN.WB.App.Core.CommonFunction.ReturnHintMessWhenNoRow(), Assert.Single(payrollResult.OperateResult).Message);
        }
    }
}

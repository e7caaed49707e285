// Does the host's part of auditing one pay bill: the auto-submit plug-in hands its bank-paid lines
// to the bank payment service. Runs on the stand-in host (stubs/).
using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank;

// Any earlier file of this name is deleted first, so each run starts from the host schema plus
// EBank.sql with no rows left from earlier runs.
var ctx = HostRunner.CreateDatabase(Path.Combine(Path.GetTempPath(), "ebank-example.db"), "EBank.sql");
// Sets FAutoSubmitBank of WB_SystemProfile to 1 for organisation 100, the pay bill's PAYORGID_Id.
DBUtils.Execute(ctx, "INSERT INTO T_BAS_SYSPARAMETER VALUES (100, 0, 'WB_SystemProfile', 'FAutoSubmitBank', 1)", null);
// Gives organisation 100 a permission item on AP_PAYBILL in the table the stub's
// GetPermissionOrgIdList reads.
DBUtils.Execute(ctx, "INSERT INTO T_SEC_PERMISSION VALUES ('AP_PAYBILL', '79d69c5c3b41464fbcc36759f651e147', 100)", null);

// Both lines share this settlement type, which is marked as supporting bank pay.
var bankPay = new DynamicObject { ["Id"] = 4, ["TYPE"] = "2", ["IsSupBankPay"] = true };
var lines = new DynamicObjectCollection();
foreach (var (id, account, name) in new[] { (11L, "6222000011", "张三"), (12L, "6222000012", "李四") })
{
    // Count is read before Add, so Seq comes out 1 and then 2.
    lines.Add(new DynamicObject
    {
        ["Id"] = id, ["Seq"] = lines.Count + 1, ["SETTLETYPEID"] = bankPay, ["FPayType"] = "A", ["FACCOUNTID"] = 5,
        ["OPPOSITEBANKNAME"] = "工商银行", ["OPPOSITEBANKACCOUNT"] = account, ["OPPOSITECCOUNTNAME"] = name
    });
}
var payBill = new DynamicObject
{
    ["Id"] = 1L, ["BILLNo"] = "AP-PAY-0001", ["PAYORGID_Id"] = 100L,
    ["PAYORGID"] = new DynamicObject { ["Id"] = 100L, ["Name"] = "总部" }, ["PAYBILLENTRY"] = lines
};

// With a null option the runner uses a new OperateOption. Validation errors return before the
// transaction events.
var result = HostRunner.Run(new PayBillSubmitBank(), ctx, new BusinessInfo("AP_PAYBILL", "付款单", "FPAYORGID"), null, payBill);

foreach (var message in result.OperateResult)
{
    Console.WriteLine("{0}: {1}", message.Name, message.Message);
}
// Lists the rows that EbankSubmitService.SubmitToBankPay writes, one per submitted line.
foreach (var payment in DBUtils.ExecuteDynamicObject(ctx, "SELECT * FROM T_WB_BANKPAY"))
{
    Console.WriteLine("bank payment {0}: {1} bill {2} line {3} by {4}", payment["FID"], payment["FSRCFORMID"], payment["FSRCBILLID"], payment["FSRCENTRYID"], payment["FCONVERTRULEID"]);
}

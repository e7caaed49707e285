/*
 * Blocks submitting bills to the bank when nothing on them can be paid through a bank. The plug-in
 * registers a header-level validator, which scans each bill's PAYBILLENTRY rows for a counterparty
 * account. A bill with no such row gets one error, and bills with at least one pass untouched.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay
{
    /// <summary>
    /// 提交银行空操作,使用客户端直接提交
    /// </summary>
    [Description("提交银行空操作")]
    class PaybillSubmitBankOperation : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            // Keyed on FBillHead, so each data entity handed to the validator is a whole bill.
            e.Validators.Add(new PayBillToBankPayValidate { EntityKey = "FBillHead" });
        }

    }
    /// <summary>
    /// 付款单生成银行付款单保存校验
    /// </summary>
    public class PayBillToBankPayValidate : AbstractValidator
    {
        public string EntryORM { get; set; }
        public override void Validate(Kingdee.BOS.Core.ExtendedDataEntity[] dataEntities, ValidateContext validateContext, BOS.Context ctx)
        {
            if(dataEntities == null)
            {
                return;
            }
            // The entry key is set here on each call, so whatever a caller assigns to EntryORM is
            // replaced.
            EntryORM = "PAYBILLENTRY";
            foreach(ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                // Stays false unless some entry row has a non-blank OPPOSITEBANKACCOUNT; the loop
                // stops at the first such row, so later rows are not inspected.
                bool hasOppositeAccount = false;
                DynamicObjectCollection payEntry = extendedDataEntity[EntryORM] as DynamicObjectCollection;
                int i = 0;
                foreach(var row in payEntry)
                {
                    //对方账号不为空
                    if(row["OPPOSITEBANKACCOUNT"] != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(row["OPPOSITEBANKACCOUNT"]))
                    {
                        i++;
                        if(i > 0)
                        {
                            hasOppositeAccount = true;
                            break;
                        }
                    }
                }
                if(!hasOppositeAccount)
                {
                    string errMsg = ResManager.LoadKDString("这些数据中没有一条可以提交银行付款！", "003278000007867", SubSystemType.FI, new object[0]);
                    // Row index 0 and the bill Id mark the error against the bill as a whole; a
                    // bill with three entry rows and no counterparty account raises exactly one
                    // error, not three.
                    var vfo = new ValidationErrorInfo("  ", Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex, 0, Convert.ToString(extendedDataEntity["Id"]), errMsg, "  ", ErrorLevel.Error);
                    validateContext.AddError(extendedDataEntity[EntryORM], vfo);
                }
            }
        }
    }
}

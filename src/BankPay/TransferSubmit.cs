/*
 * Operation plug-in for the bank transfer bill's submit-to-bank action; on top of its base it only
 * turns on result messages for the user.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay
{
    /// <summary>
    /// 提交银行空操作,使用客户端直接提交
    /// </summary>
    [Description("银行转账单提交银行操作")]
    public class TransferSubmit : MakeDataFromBillConvert
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            OperationResult.IsShowMessage = true;
        }
        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            base.OnPrepareOperationServiceOption(e);
        }
    }
}

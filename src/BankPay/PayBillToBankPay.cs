/*
 * Operation plug-in for producing bank payment bills from payment or refund bills; on top of its
 * base it only enables message display.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay
{
    /// <summary>
    /// 付款单生成银行付款单
    /// </summary>
    [Description("付款单、收款退款单到银行付款单")]
    public class PayBillToBankPay : MakeDataFromBillConvert
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            // Makes the operation results pop up for the user.
            OperationResult.IsShowMessage = true;
        }
        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            base.OnPrepareOperationServiceOption(e);
        }
    }
}

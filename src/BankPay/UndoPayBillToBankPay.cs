using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay
{
    /// <summary>
    /// 撤销
    /// </summary>
    [Description("付款单撤销")]
    public class UndoPayBillToBankPay : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
    }
}

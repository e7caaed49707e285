/*
 * Hooks the account and currency uniqueness check into the audit operation of a receive plan, so a
 * plan that clashes with another plan fails validation on audit.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.App.Core;
using Kingdee.K3.FIN.ServiceHelper;
using Kingdee.K3.FIN.WB.App.Core;
using Kingdee.K3.FIN.WB.ServiceHelper;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.ReceiveFromBankPlan
{
    [Description("自动接收网银流水审核插件")]
    public class ReceiveFromBankPlanAudit : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // The bank account field is loaded so that AccountValidate can read it from each
            // detail row.
            e.FieldKeys.Add("FBANKACCOUNTID");
        }
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            var validatorAccount = new AccountValidate();
            validatorAccount.AlwaysValidate = true;
            // Binding to the header entity hands the validator whole plans, and it walks their
            // detail rows itself.
            validatorAccount.EntityKey = "FBillHead";
            e.Validators.Add(validatorAccount);
        }     
    }
}

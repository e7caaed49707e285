/*
 * Wires three checks into the save operation of a receive plan and defines one of them.
 * OnPreparePropertys loads the header and detail fields those checks read. OnAddValidators
 * registers EntityValidate, DateValidate and AccountValidate, in that order, on the header entity.
 * EntityValidate requires a business type and a receipt purpose on each row whose bill type is one
 * of two fixed ids.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.ReceiveFromBankPlan
{
    /// <summary>
    /// 自动收款方案保存插件
    /// </summary>
    [Description("自动接收网银流水保存插件")]
    public class ReceiveFromBankPlanSave : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // Each key here is read by one of the validators below; removing a key leaves that
            // field unloaded for the validator that needs it.
            e.FieldKeys.Add("FBANKACCOUNTID");
            e.FieldKeys.Add("FBILLTYPEID");
            e.FieldKeys.Add("FBUSINESSTYPE");
            e.FieldKeys.Add("FPURPOSEID");
            e.FieldKeys.Add("FUseOrgId");
            e.FieldKeys.Add("FLastDate");
        }

        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);

            // Each validator is bound to the header entity with AlwaysValidate set, so it receives
            // whole plans and reaches the detail rows itself.
            var validator = new EntityValidate();
            validator.AlwaysValidate = true;
            validator.EntityKey = "FBillHead";
            e.Validators.Add(validator);

            var validatorDate = new DateValidate();
            validatorDate.AlwaysValidate = true;
            validatorDate.EntityKey = "FBillHead";
            e.Validators.Add(validatorDate);

            var validatorAccount = new AccountValidate();
            validatorAccount.AlwaysValidate = true;
            validatorAccount.EntityKey = "FBillHead";
            e.Validators.Add(validatorAccount);
        }
    }

    /// <summary>
    /// 实体校验
    /// </summary>
    public class EntityValidate : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
                return;
            DynamicObjectCollection detailEntity;
            string billTypeId;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                detailEntity = extendedDataEntity["FBillEntity"] as DynamicObjectCollection;
                foreach (DynamicObject entity in detailEntity)
                {
                    billTypeId = Convert.ToString(entity["FBILLTYPEID"]);
                    // Only these two bill type ids require the extra fields; rows of any other
                    // bill type pass unchecked.
                    if (billTypeId== "36cf265bd8c3452194ed9c83ec5e73d2" || billTypeId== "670b3608188c425a9f696d7ccb47843d")
                    {
                        // Either field being null, empty or whitespace is enough to fail the row.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity["FBUSINESSTYPE"])||
                            ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity["FPURPOSEID"]))
                        {
                            // The message names the row's bank account; a row with no account
                            // selected leaves the name empty.
                            string errInfo = string.Format(ResManager.LoadKDString("账号{0}的方案业务类型和收款用途必填", "003278000036564", SubSystemType.FIN), (entity["FBANKACCOUNTID"] as DynamicObject)?["Name"]);
                            ValidationErrorInfo info = new ValidationErrorInfo(
                                "FBILLTYPEID",
                                Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex,
                                extendedDataEntity.RowIndex,
                                Convert.ToString(extendedDataEntity["Id"]), errInfo,
                                string.Empty,
                                ErrorLevel.FatalError);
                            // The error is added on the detail row, so each failing row is
                            // reported separately.
                            validateContext.AddError(entity, info);
                        }
                    }                   
                }
            }
        }
    }
}

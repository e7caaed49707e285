/*
 * Checks each plan against the cash module start date of its use organization. The start date is
 * read for each plan through CommonFunction.GetOrgStartDate. If it is blank, the organization is
 * reported as not enabled and none of that plan's rows are checked. Otherwise, each detail row
 * whose FLastDate falls before the start date gets a fatal error that cites the row's Seq.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.K3.FIN.App.Core;
using System;
namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.ReceiveFromBankPlan
{
    /// <summary>
    /// 日期校验
    /// </summary>
    public class DateValidate : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
                return;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                // The use organization is read as a referenced object: its Id drives the
                // start-date lookup and its Name fills the error message.
                DynamicObject useOrgId = extendedDataEntity["UseOrgId"] as DynamicObject;
                long orgId = Convert.ToInt64(useOrgId["Id"]);
                string startDate = CommonFunction.GetOrgStartDate(base.Context, orgId, "CN", "CNStartDate");
                // A blank start date ends the checks for this plan, since there is no date to
                // compare the rows against.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(startDate))
                {
                    string errInfo = string.Format(ResManager.LoadKDString("组织{0}未启用", "003278000036562", SubSystemType.FIN), useOrgId["Name"]);
                    ValidationErrorInfo info = new ValidationErrorInfo(
                        "FBANKACCOUNTID",
                        Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex,
                        extendedDataEntity.RowIndex,
                        Convert.ToString(extendedDataEntity["Id"]), errInfo,
                        string.Empty,
                        ErrorLevel.FatalError);
                    validateContext.AddError(extendedDataEntity.DataEntity, info);
                }
                else
                {
                    DynamicObjectCollection entitys = extendedDataEntity["FBillEntity"] as DynamicObjectCollection;
                    foreach (DynamicObject entity in entitys)
                    {
                        DateTime dt = Convert.ToDateTime(entity["FLastDate"]);
                        // Only a start date strictly later than the row date is an error. A row
                        // dated one day before the start date fails; a row dated on the start date
                        // passes.
                        if (Convert.ToDateTime(startDate) > dt)
                        {
                            string errInfo = string.Format(ResManager.LoadKDString("第{0}行明细开始日期必须大于等于收款组织的启用日期", "003278000036563", SubSystemType.FIN), entity["Seq"]);
                            ValidationErrorInfo info = new ValidationErrorInfo(
                               "FBANKACCOUNTID",
                               Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex,
                               extendedDataEntity.RowIndex,
                               Convert.ToString(extendedDataEntity["Id"]), errInfo,
                               string.Empty,
                               ErrorLevel.FatalError);
                            // Errors are added against the plan header, not the row, so one plan
                            // can collect several messages, each naming its row by Seq.
                            validateContext.AddError(extendedDataEntity.DataEntity, info);
                        }
                    }
                }
            }
        }
    }
}

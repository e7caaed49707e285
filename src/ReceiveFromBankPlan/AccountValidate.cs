/*
 * Rejects a receive plan when one of its detail rows pairs a bank account with the plan's currency
 * and another plan already holds that same account and currency. Validate makes two passes over
 * the same entities. The first pass gathers the distinct account numbers of all rows into one set
 * and hands it to CommonFunction.FindAccountPlan in a single lookup. The second pass matches each
 * row against the returned records by account number, header currency and a different plan id, and
 * adds a fatal error on that row for each clash.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.Core;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.ReceiveFromBankPlan
{
    /// <summary>
    /// 收款方案账号+币别唯一性校验
    /// </summary>
    public class AccountValidate : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
                return;
            // The set keeps each account number once, so the lookup gets no duplicates even when
            // several rows or plans share an account.
            HashSet<string> accountSet = new HashSet<string>();
            DynamicObjectCollection detailEntity;
            DynamicObject objAccount;
            string accountNo;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                detailEntity = extendedDataEntity["FBillEntity"] as DynamicObjectCollection;
                foreach (DynamicObject entity in detailEntity)
                {
                    objAccount = entity["FBANKACCOUNTID"] as DynamicObject;
                    // Rows with no bank account selected are skipped here, and again in the second
                    // pass.
                    if (objAccount!=null)
                    {
                        accountNo = Convert.ToString(objAccount["Number"]);
                        if (!accountSet.Contains(accountNo))
                        {
                            accountSet.Add(accountNo);
                        }
                    }                                       
                }
            }
            // The lookup is called even when the set is empty; a null or empty result means there
            // is no clash and ends validation.
            var exists = CommonFunction.FindAccountPlan(ctx, accountSet);

            if (exists != null && exists.Count > 0)
            {
                foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
                {
                    // Currency is held on the header, so every row of a plan is checked against
                    // the same currency id.
                    long currencyId = Convert.ToInt64(extendedDataEntity["FCURRENCYID_ID"]);
                    detailEntity = extendedDataEntity["FBillEntity"] as DynamicObjectCollection;
                    long fid = Convert.ToInt64(extendedDataEntity["id"]);
                    foreach (DynamicObject entity in detailEntity)
                    {
                        objAccount = entity["FBANKACCOUNTID"] as DynamicObject;
                        if (objAccount != null)
                        {
                            accountNo = Convert.ToString(objAccount["Number"]);
                            // Records carrying this plan's own id are excluded, so a plan saved
                            // again or audited does not clash with itself. Example: plan 7 with
                            // account 6222 and currency 1 clashes only with a record whose fid is
                            // not 7, whose ACCNUMBER is 6222 and whose FCURRENCYID is 1.
                            var clashingPlans = exists.Where(o => Convert.ToInt64(o["fid"]) !=fid &&Convert.ToString(o["ACCNUMBER"]) == accountNo && Convert.ToInt64(o["FCURRENCYID"]) == currencyId).ToList();
                            if (clashingPlans != null && clashingPlans.Count > 0)
                            {
                                string errInfo = string.Format("银行账号【{0}】+币别【{1}】已存在 【{2}】的方案中，不能重复！",
                                    (entity["FBANKACCOUNTID"] as DynamicObject)["NUMBER"],
                                    (extendedDataEntity["FCURRENCYID"] as DynamicObject)["Name"],
                                    clashingPlans.FirstOrDefault()["FNUMBER"]);
                                ValidationErrorInfo info = new ValidationErrorInfo(
                                    "FBANKACCOUNTID",
                                    Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex,
                                    extendedDataEntity.RowIndex,
                                    Convert.ToString(extendedDataEntity["Id"]), errInfo,
                                    string.Empty,
                                    ErrorLevel.FatalError);
                                // The error is tied to the detail row, so each clashing row gets
                                // its own message; the text names only the first clashing plan.
                                validateContext.AddError(entity, info);
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Lets fund pooling bills be submitted to the bank on audit through SubmitBankCommon.
 * OnPreparePropertys adds the receiving bank, bank account and settlement type fields, and sets
 * the entry collection and conversion rule. Both eligibility and validation read only the header
 * held in Entity. As a result, a bill's entries all qualify or none do, and when details are
 * missing each qualifying entry yields the same message.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank
{
    /// <summary>
    /// 审核时资金上划单提交银行服务插件
    /// </summary>
    [Description("审核时资金上划单提交银行操作服务插件")]
    public class FundsUpSubmitBank : SubmitBankCommon
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FBankID");//收款银行
            e.FieldKeys.Add("FBankActID");//银行账号
            e.FieldKeys.Add("FSettleTypeID");//结算方式
            Entry_ORMEntityName = "FUNDSUPENTRY";
            ConvertRuleKey = "SC_FundsUpToWB_BankPayBill";
        }

        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // This message has three placeholders and no entry sequence, matching the header-only
            // checks below.
            string msg = ResManager.LoadKDString("{2}{1}，母账号对应的{0}录入不完整，请先补充完整后再提交银行。", "003278000040043", SubSystemType.WB);
            StringBuilder st = new StringBuilder();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(Entity["FBankID"]))
            {
                st.Append(ResManager.LoadKDString(",收款银行", "003278000040032", Kingdee.BOS.Resource.SubSystemType.WB));
            }

            //应需求的要求，需要这两个值也校验
            if (Entity["FBankID"] != null)
            {
                // Bank name and branch number are read through the receiving bank object, so these
                // checks run only when it is not null.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)Entity["FBankID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",开户行", "003278000040044", Kingdee.BOS.Resource.SubSystemType.WB));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)Entity["FBankID"])["ACNTBRANCHNUMBER"]))
                {
                    st.Append(ResManager.LoadKDString(",联行号", "003278000040040", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(Entity["FBankActID"]))
            {
                st.Append(ResManager.LoadKDString(",银行账号", "003278000040046", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            if (Entity["FBankActID"] != null)
            {
                // Account name is checked only when the bank account reference is present.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)Entity["FBankActID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",账户名称", "003278000040042", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }
            // The leading comma of the first fragment is dropped, leaving a comma-separated list;
            // any fragment makes bIsOK false.
            bIsOK = true;
            if (st.Length > 1)
            {
                bIsOK = false;
                st.Remove(0, 1);
            }
            // Fills the missing items, bill number and form name into {0}, {1} and {2}.
            msg = string.Format(msg, st.ToString(), billNo, FormName);

            return msg;
        }

        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Header settlement type must be type "2" and support bank payment for the bill's
            // entries to be gathered.
            return Convert.ToString((Entity["FSettleTypeID"] as DynamicObject)["TYPE"]) == "2" && Convert.ToBoolean((Entity["FSettleTypeID"] as DynamicObject)["IsSupBankPay"]);
        }

    }
}

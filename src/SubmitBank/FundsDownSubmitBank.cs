/*
 * Lets fund allocation bills be submitted to the bank on audit through SubmitBankCommon.
 * OnPreparePropertys loads the bank, settlement type and account fields, and sets the entry
 * collection and conversion rule the base class reads. For each bill, IsCanSubmittedEntry picks
 * entries by their own settlement type. CheckIsCanSubmit then lists the missing bank details for
 * each picked entry, mixing the header's own account, read through Entity, with the entry's payee
 * bank and counterparty account.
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
    /// 审核时资金下拨单提交银行服务插件
    /// </summary>
    [Description("审核时资金下拨单提交银行操作服务插件")]
    public class FundsDownSubmitBank : SubmitBankCommon
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FENTRYBankID");//收款银行
            e.FieldKeys.Add("FSettleTypeID");//结算方式
            e.FieldKeys.Add("FBankActID");//银行账号(我方)
            e.FieldKeys.Add("FOrgAccountID");//银行账号(对方)
            Entry_ORMEntityName = "FundsDownEntry";
            ConvertRuleKey = "SC_FundsDownToWB_BankPayBill";
        }
        /// <summary>
        /// Called by SubmitBank once per eligible entry, after Entity has been set to that entry's
        /// bill.
        /// </summary>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            string msg = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.WB);
            StringBuilder st = new StringBuilder();
            // Our bank account sits on the header, so a bill lacking it reports the gap on every
            // eligible entry.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(Entity["FBankActID"]))
            {
                st.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", Kingdee.BOS.Resource.SubSystemType.WB));
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FENTRYBankID"]))
            {
                st.Append(ResManager.LoadKDString(",收款银行", "003278000040032", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            else
            {
                // Name and branch-number checks run only when a payee bank is set, because they
                // read through the referenced bank object.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FENTRYBankID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", Kingdee.BOS.Resource.SubSystemType.WB));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FENTRYBankID"])["ACNTBRANCHNUMBER"]))
                {
                    st.Append(ResManager.LoadKDString(",联行号", "003278000040040", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FOrgAccountID"]))
            {
                st.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            else
            {
                // The counterparty account name is checked only when the account itself is
                // present.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FOrgAccountID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }

            // Every fragment starts with a comma, so removing the first character turns, for
            // example, a missing payee bank plus a missing counterparty account into a two-item
            // comma list; any appended fragment marks the entry as failed.
            bIsOK = true;
            if (st.Length > 1)
            {
                bIsOK = false;
                st.Remove(0, 1);
            }
            // Placeholders are {0} entry sequence, {1} missing items, {2} bill number, {3} form
            // name; the message is returned even when bIsOK is true, and the caller then ignores
            // it.
            msg = string.Format(msg, entry["Seq"], st.ToString(), billNo, FormName);

            return msg;
        }

        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Only entries whose own settlement type is type "2" and supports bank payment are
            // gathered for submission.
            return Convert.ToString((entry["FSETTLETYPEID"] as DynamicObject)["TYPE"]) == "2" && Convert.ToBoolean((entry["FSETTLETYPEID"] as DynamicObject)["IsSupBankPay"]);
        }

    }
}

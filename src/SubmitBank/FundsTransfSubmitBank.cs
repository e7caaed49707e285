/*
 * Lets fund transfer bills be submitted to the bank on audit through SubmitBankCommon.
 * OnPreparePropertys loads the payee bank, header settlement type and both account fields, and
 * sets the entry collection and conversion rule the base class uses. Eligibility is decided from
 * the header's settlement type, so every entry of a bill qualifies or none does. CheckIsCanSubmit
 * then lists, per qualifying entry, the missing bank details: our account from the header held in
 * Entity, and the payee bank and counterparty account from the entry.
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
    /// 审核时资金调拨单提交银行服务插件
    /// </summary>
    [Description("审核时资金调拨单提交银行操作服务插件")]
    public class FundsTransfSubmitBank : SubmitBankCommon
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FEntryBankID");//收款银行
            e.FieldKeys.Add("FSettleTypeID");//结算方式表头
            e.FieldKeys.Add("FBankActID");//银行账号(我方)
            e.FieldKeys.Add("FENTRYBANKActID");//银行账号(对方)
            Entry_ORMEntityName = "FUNDSTRANSFENTRY";
            ConvertRuleKey = "SC_FundsTransfToWB_BankPayBill";
        }

        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            string msg = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.WB);
            StringBuilder st = new StringBuilder();
            // A header without our bank account produces this fragment for each qualifying entry
            // of the bill.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(Entity["FBankActID"]))
            {
                st.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FEntryBankID"]))
            {
                st.Append(ResManager.LoadKDString(",收款银行", "003278000040032", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            else
            {
                // Bank name and branch number are read only once the payee bank reference is known
                // to be set.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FEntryBankID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", Kingdee.BOS.Resource.SubSystemType.WB));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FEntryBankID"])["ACNTBRANCHNUMBER"]))
                {
                    st.Append(ResManager.LoadKDString(",联行号", "003278000040040", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FENTRYBANKActID"]))
            {
                st.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", Kingdee.BOS.Resource.SubSystemType.WB));
            }
            else
            {
                // Account name is checked only when the counterparty account exists, since it is
                // read through that reference.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["FENTRYBANKActID"])["NAME"]))
                {
                    st.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", Kingdee.BOS.Resource.SubSystemType.WB));
                }
            }
            // With fragments such as ",A,B", removing the leading comma leaves "A,B"; any fragment
            // at all sets bIsOK to false.
            bIsOK = true;
            if (st.Length > 1)
            {
                bIsOK = false;
                st.Remove(0, 1);
            }
            // Fills entry sequence, missing-item list, bill number and form name into the
            // message's four placeholders.
            msg = string.Format(msg, entry["Seq"], st.ToString(), billNo, FormName);

            return msg;
        }

        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // The entry argument is not consulted; the header settlement type must be type "2" and
            // support bank payment.
            return Convert.ToString((Entity["FSettleTypeID"] as DynamicObject)["TYPE"]) == "2" && Convert.ToBoolean((Entity["FSettleTypeID"] as DynamicObject)["IsSupBankPay"]);
        }

    }
}

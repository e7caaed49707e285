/*
 * Hooks bank-transfer bills into the audit-time bank submission run by SubmitBankCommon. It names
 * the entry collection and conversion rule, loads the fields its checks read, and decides which
 * entries qualify.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank
{
    /// <summary>
    /// 审核时银行转账单提交银行服务插件
    /// </summary>
    [Description("审核时银行转账单提交银行操作服务插件")]
    public class BankTransferBillSubmitBank : SubmitBankCommon
    {

        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FTOBANKACNTID");
            e.FieldKeys.Add("FTOBANKID");
            e.FieldKeys.Add("FSubmitStatus");//子单据体中的提交银行状态
            e.FieldKeys.Add("FBUSINESSTYPE");//转账业务分类
            Entry_ORMEntityName = "CN_BANKTRANSBILLENTRY";
            // Both values are read later by SubmitBank: the first locates each bill's entry rows
            // and the second goes to the bank submission service.
            ConvertRuleKey = "WB_BankTransferToBankPay";
        }

        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            string msg = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.WB);
            StringBuilder st = new StringBuilder();
            bIsOK = true;
            if (st.Length > 1)
            {
                bIsOK = false;
                st.Remove(0, 1);
            }
            msg = string.Format(msg, entry["Seq"], st.ToString(), billNo, FormName);

            return msg;
        }

        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Entity is the bill header that SubmitBank sets before looping its entries, so the
            // business type test admits all of a bill's entries or none; an entry whose submit
            // status is "B" is left out.
            return Convert.ToChar(Entity["BUSINESSTYPE"]) == '0' && Convert.ToString(entry["SubmitStatus"]) != "B";
        }
    }
}

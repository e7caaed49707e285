/*
 * Validates bank payment data for five bill types before they are submitted to the bank at audit,
 * each as a subclass of SubmitBankCommon. In OnPreparePropertys every plugin first runs the base
 * setup, then adds the field keys its checks read and sets the inherited Entry_ORMEntityName and
 * ConvertRuleKey to its bill's entry entity and conversion rule. CheckIsCanSubmit inspects one
 * entry and collects the names of missing bank fields into a comma-led list. It strips the leading
 * comma, formats the list into a localized warning and reports failure through bIsOK. Three
 * plugins also override IsCanSubmittedEntry to narrow which entries qualify, using header flags or
 * settlement-type flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank
{
    /// <summary>
    /// 审核时内部账户调整单提交银行操作服务插件
    /// </summary>
    [Description("审核时内部账户调整单提交银行操作服务插件")]
    public class InnerAccountAdjustSubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// Base setup runs first, then the keys added here ask for the bank and bank-account fields
        /// of both sides to be loaded so CheckIsCanSubmit can read them.
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FOppBankID");
            e.FieldKeys.Add("FBankID");
            e.FieldKeys.Add("FOPPBANKACCTID");
            e.FieldKeys.Add("FBANKACCTID");
            e.FieldKeys.Add("FOPPBANKACCTID");
            // Both values are inherited members; here they name this bill's detail entry entity
            // and its conversion rule to a bank payment.
            this.Entry_ORMEntityName = "INNERACCTADJUSTENTRY";  // 单据内部账户转账单-分录
            this.ConvertRuleKey = "CN_InnerAccountAdjustToBankPay_More";//内部账户转账单转银行付款信息
        }

        /// <summary>
        /// CheckIsCanSubmit方法
        /// </summary>
        /// <param name="bIsOK">是否能提交</param>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // Placeholders: {0} is the entry sequence, {1} the list of missing items, {2} the bill
            // number and {3} the form name, so the text starts with form name then bill number.
            string Warning = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.FIN);
            StringBuilder stb = new StringBuilder();
            // The bill type decides which side is checked. For the bill type whose ID equals this
            // fixed value, the opposite account, our bank and our account are checked. For any
            // other type, our account, the opposite bank and the opposite account are checked.
            if (StringUtils.EqualsIgnoreCase("569707f90d3f3e", Entity["BillTypeID_Id"].ToString()))
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPBANKACCTID"]))
                {
                    stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["BankID"]))
                {
                    stb.Append(ResManager.LoadKDString(",我方开户行", "003278000040048", SubSystemType.FIN));
                }
                else
                {
                    // Only reached when the bank is set, so the cast reads the branch number from
                    // the referenced bank record; a missing branch number is listed as its own
                    // item.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["BANKID"])["ACNTBRANCHNUMBER"]))
                    {
                        stb.Append(ResManager.LoadKDString(",联行号", "003278000040040", SubSystemType.FIN));
                    }
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["BANKACCTID"]))
                {
                    stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
                }
                else
                {
                    // Likewise, an account that is set but whose referenced record has an empty
                    // NAME adds the account-name item instead of the account item.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["BANKACCTID"])["NAME"]))
                    {
                        stb.Append(ResManager.LoadKDString(",我方账户名称", "003278000040049", SubSystemType.FIN));
                    }
                }
            }
            else
            {
                // Mirror branch: our side needs only the account, while the opposite side needs
                // bank, branch number, account and account name.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["BANKACCTID"]))
                {
                    stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPBANKID"]))
                {
                    stb.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
                }
                else
                {
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["OPPBANKID"])["ACNTBRANCHNUMBER"]))
                    {
                        stb.Append(ResManager.LoadKDString(",联行号", "003278000040040", SubSystemType.FIN));
                    }
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPBANKACCTID"]))
                {
                    stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
                }
                else
                {
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((DynamicObject)entry["OPPBANKACCTID"])["NAME"]))
                    {
                        stb.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", SubSystemType.FIN));
                    }
                }
            }
            // Every appended item begins with a comma, so any missing field makes the length
            // greater than 1 and fails the check. Removing the first character drops that leading
            // comma, e.g. ",我方银行账号,联行号" becomes "我方银行账号,联行号".
            bIsOK = true;
            if (stb.Length > 1)
            {
                bIsOK = false;
                stb.Remove(0, 1);
            }

            // The warning is formatted and returned whether or not the entry passed, with an empty
            // list when nothing is missing, so callers must rely on bIsOK rather than on the text.
            Warning = string.Format(Warning, entry["Seq"], stb.ToString(), billNo, this.FormName);
            return Warning;
        }
    }


    [Description("审核时联动支付单提交银行操作服务插件")]
    public class LinkPayBillSubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// OnPreparePropertys方法
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);

            // FACCOUNTID is read from the bill header in CheckIsCanSubmit; the three opposite-side
            // keys are read per entry.
            e.FieldKeys.Add("FACCOUNTID");
            e.FieldKeys.Add("FBankTypeRec");

            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FOPPOSITEBANKACCOUNT");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");
            this.Entry_ORMEntityName = "FLINKPAYBILLENTRY";  // 单据联动支付单-付款明细
            this.ConvertRuleKey = "LINKPAYBILLTOWB_BankPay";//联动支付转银行付款
        }

        /// <summary>
        /// CheckIsCanSubmit方法
        /// </summary>
        /// <param name="bIsOK">是否能提交</param>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // Uses the payment-detail wording with the same placeholder order: {0} sequence, {1}
            // missing items, {2} bill number, {3} form name.
            string Warning = ResManager.LoadKDString("{3}{2}，付款明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040050", SubSystemType.FIN);
            StringBuilder stb = new StringBuilder();
            // Our account comes from the header (this.Entity), not the entry, so when it is empty
            // every checked entry of the bill reports it.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Entity["FACCOUNTID"]))
            {
                stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKACCOUNT"]))
            {
                stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITECCOUNTNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", SubSystemType.FIN));
            }
            // Same rule as the other plugins: a length above 1 means at least one comma-led item
            // was appended, and the leading comma is then removed.
            bIsOK = true;
            if (stb.Length > 1)
            {
                bIsOK = false;
                stb.Remove(0, 1);
            }

            Warning = string.Format(Warning, entry["Seq"], stb.ToString(), billNo, this.FormName);
            return Warning;
        }
    }
    /// <summary>
    /// 审核时付款单提交银行操作服务插件
    /// </summary>
    [Description("审核时付款单提交银行操作服务插件")]
    public class PayBillSubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// Also loads the source-system and trade-bank flags used by IsCanSubmittedEntry and the
        /// receiving type used by the proxy-payment check.
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FISFROMTRADEBANK");
            e.FieldKeys.Add("FSOURCESYSTEM");
            e.FieldKeys.Add("FACCOUNTID");
            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FOPPOSITEBANKACCOUNT");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");
            e.FieldKeys.Add("FRecType");

            this.Entry_ORMEntityName = "PAYBILLENTRY";  // 单据付款单-付款明细
            this.ConvertRuleKey = "WB_PayBillToBankPay_Entry";//付款单转银行付款
        }

        /// <summary>
        /// CheckIsCanSubmit方法
        /// </summary>
        /// <param name="bIsOK">是否能提交</param>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            string Warning = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.FIN);
            StringBuilder stb = new StringBuilder();
            // Unlike the link pay plugin, our account is taken from the entry here.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FACCOUNTID"]))
            {
                stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKACCOUNT"]))
            {
                stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITECCOUNTNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", SubSystemType.FIN));
            }
            bIsOK = true;
            if (stb.Length > 1)
            {
                bIsOK = false;
                stb.Remove(0, 1);
            }

            // The completeness warning is built first so the proxy-payment check below can either
            // append to it or replace it.
            Warning = string.Format(Warning, entry["Seq"], stb.ToString(), billNo, this.FormName);
            //此处单独加入一定的校验：如果是单位转账方式的时候，支付类型不能选择代理支付
            if (payType == "B" || payType == "C")
            {
                // Pay type "B" or "C" together with receiving type "0" (enterprise, per the
                // message) is rejected even when every field is filled.
                if (Convert.ToString(entry["RecType"]).Equals("0"))
                {
                    // After the comma was removed, an empty builder means no field was missing,
                    // and the incomplete-data text would be misleading. It is then replaced by a
                    // prefix holding only the form name, bill number and sequence, as placeholders
                    // {2}, {1} and {0}.
                    if (stb.Length==0)
                    {
                        Warning = string.Format(ResManager.LoadKDString("{2}{1}，明细中的序号为{0}的分录行，", "003278000040037", SubSystemType.FIN),
                       entry["Seq"], billNo, this.FormName);
                    }
                   
                    // Appended in both cases, so an entry with missing fields gets the
                    // incomplete-field text followed by the proxy-payment text in one string.
                    Warning += ResManager.LoadKDString("收款类型为企业，不能走代理支付，请修改收款类型或者支付类型！", "003278000040030", SubSystemType.FIN);
                    bIsOK = false;
                }
            }
            return Warning;
        }

        /// <summary>
        /// 判断分录是否可提交银行
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // The three extra conditions all read the bill header, so they accept or reject every
            // entry of a bill together. The base rule must pass, the source system must be neither
            // "A" nor "6", and FISFROMTRADEBANK must be false.
            return base.IsCanSubmittedEntry(entry) && Convert.ToString(this.Entity["SOURCESYSTEM"]) != "A"
                && !Convert.ToBoolean(this.Entity["FISFROMTRADEBANK"]) && Convert.ToString(this.Entity["SOURCESYSTEM"]) != "6";
        }
    }

    /// <summary>
    /// 审核时付款结算单提交银行操作服务插件
    /// </summary>
    [Description("审核时付款结算单提交银行操作服务插件")]
    public class PaySettleBillSubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// FSETTLETYPEID is loaded so IsCanSubmittedEntry can read the settlement type's TYPE and
        /// IsSupBankPay properties, and FRecType feeds the proxy-payment check.
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FISFROMTRADEBANK");
            e.FieldKeys.Add("FSETTLETYPEID");
            e.FieldKeys.Add("FRecType");

            e.FieldKeys.Add("FENTRYBANKACTID");
            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FOPPOSITEBANKACCOUNT");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");
            this.Entry_ORMEntityName = "PAYSETTLEBILLENTRY";  // 单据付款结算单-付款明细
            this.ConvertRuleKey = "WB_PaySettleBillToBankPay_More";//付款结算单转银行付款单
        }

        /// <summary>
        /// CheckIsCanSubmit方法
        /// </summary>
        /// <param name="bIsOK">是否能提交</param>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // Payment-detail wording as in the link pay plugin, with the same placeholder order.
            string Warning = ResManager.LoadKDString("{3}{2}，付款明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040050", SubSystemType.FIN);
            StringBuilder stb = new StringBuilder();
            // Our account is read from the entry-level field FENTRYBANKACTID rather than from the
            // header.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["FENTRYBANKACTID"]))
            {
                stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKACCOUNT"]))
            {
                stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITECCOUNTNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", SubSystemType.FIN));
            }
            bIsOK = true;
            if (stb.Length > 1)
            {
                bIsOK = false;
                stb.Remove(0, 1);
            }

            // The pay bill's proxy-payment rule applies here too. Pay type "B" or "C" with
            // receiving type "0" fails, and the warning is either replaced by the short prefix or
            // extended.
            Warning = string.Format(Warning, entry["Seq"], stb.ToString(), billNo, this.FormName);
            //此处单独加入一定的校验：如果是单位转账方式的时候，支付类型不能选择代理支付
            if (payType == "B" || payType == "C")
            {
                if (Convert.ToString(entry["RecType"]).Equals("0"))
                {
                    if (stb.Length == 0)
                    {
                        Warning = string.Format(ResManager.LoadKDString("{2}{1}，明细中的序号为{0}的分录行，", "003278000040037", SubSystemType.FIN),
                       entry["Seq"], billNo, this.FormName);
                    }

                    Warning += ResManager.LoadKDString("收款类型为企业，不能走代理支付，请修改收款类型或者支付类型！", "003278000040030", SubSystemType.FIN);
                    bIsOK = false;
                }
            }
            return Warning;
        }

        /// <summary>
        /// 判断分录是否可提交银行
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Does not consult base.IsCanSubmittedEntry. An entry qualifies only when its
            // settlement type has TYPE "2" and IsSupBankPay true, and the header flag
            // FISFROMTRADEBANK is false.
            return Convert.ToString((entry["FSETTLETYPEID"] as DynamicObject)["TYPE"])
                == "2" && Convert.ToBoolean((entry["FSETTLETYPEID"] as DynamicObject)["IsSupBankPay"])
                && !Convert.ToBoolean(this.Entity["FISFROMTRADEBANK"]);
        }
    }

    /// <summary>
    /// 审核时收款退款单提交银行操作服务插件
    /// </summary>
    [Description("审核时收款退款单提交银行操作服务插件")]
    public class RefundBillSubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// Loads FISFROMTRADEBANK for IsCanSubmittedEntry and the account and opposite-side fields
        /// checked per entry.
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);

            e.FieldKeys.Add("FISFROMTRADEBANK");
            e.FieldKeys.Add("FACCOUNTID");
            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FOPPOSITEBANKACCOUNT");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");
            this.Entry_ORMEntityName = "REFUNDBILLENTRY";  // 单据收款退款单-付款明细
            this.ConvertRuleKey = "WB_RefundToBankPay_More";//退款单付款信息
        }

        /// <summary>
        /// CheckIsCanSubmit方法
        /// </summary>
        /// <param name="bIsOK">是否能提交</param>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // Same four-field check as the pay bill, with our account read from the entry's
            // ACCOUNTID.
            string Warning = ResManager.LoadKDString("{3}{2}，明细中的序号为{0}的分录行，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040029", SubSystemType.FIN);
            StringBuilder stb = new StringBuilder();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["ACCOUNTID"]))
            {
                stb.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKACCOUNT"]))
            {
                stb.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITECCOUNTNAME"]))
            {
                stb.Append(ResManager.LoadKDString(",对方账户名称", "003278000040035", SubSystemType.FIN));
            }
            bIsOK = true;
            if (stb.Length > 1)
            {
                bIsOK = false;
                stb.Remove(0, 1);
            }

            // Formatted before the proxy-payment check so that check can replace or extend it,
            // exactly as in the pay bill.
            Warning = string.Format(Warning, entry["Seq"], stb.ToString(), billNo, this.FormName);
            //此处单独加入一定的校验：如果是单位转账方式的时候，支付类型不能选择代理支付
            if (payType == "B" || payType == "C")
            {
                // The entry's RecType drives the same rejection of proxy payment to an enterprise
                // receiver used by the pay and settle bills.
                if (Convert.ToString(entry["RecType"]).Equals("0"))
                {
                    if (stb.Length == 0)
                    {
                        Warning = string.Format(ResManager.LoadKDString("{2}{1}，明细中的序号为{0}的分录行，", "003278000040037", SubSystemType.FIN),
                       entry["Seq"], billNo, this.FormName);
                    }

                    Warning += ResManager.LoadKDString("收款类型为企业，不能走代理支付，请修改收款类型或者支付类型！", "003278000040030", SubSystemType.FIN);
                    bIsOK = false;
                }
            }
            return Warning;
        }

        /// <summary>
        /// 判断分录是否可提交银行
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Adds one header condition to the base rule: when the bill is flagged as from the
            // trade bank, none of its entries qualify.
            return base.IsCanSubmittedEntry(entry) && !Convert.ToBoolean(this.Entity["FISFROMTRADEBANK"]);
        }
    }
}

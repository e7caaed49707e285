/*
 * Submits approved transfer repayment bills to the bank during the audit operation.
 * AfterExecuteOperationTransaction runs SubmitBank at once, or registers it as a callback when a
 * workflow activity is present. SubmitBank checks the auto-submit parameter and submit permission
 * for each bill's main org. It then calls IsCanSubmittedEntry and CheckIsCanSubmit, which both
 * read the shared Entity field set for the current bill, and collects the ids of bills that pass.
 * All collected ids go to the bank service in one call, and its per-bill results are copied into
 * the operation result.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.K3.FIN.WB.Common.Core;
using Kingdee.K3.FIN.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Kingdee.K3.FIN.WB.App.Core;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.SubmitBank
{
    /// <summary>
    /// 审核时调拨还款单提交银行操作服务插件
    /// </summary>
    [Description("审核时调拨还款单提交银行操作服务插件")]
    public class TransferRepaySubmitBank : SubmitBankCommon
    {
        /// <summary>
        /// 预置字段计算
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FOPPBANKID");
            e.FieldKeys.Add("FSETTLETYPEID"); //结算方式
            e.FieldKeys.Add("FBankAcctID"); //我方银行账号              
            e.FieldKeys.Add("FOPPBANKACCTID"); // 	对方银行账号
            // The conversion rule key is passed to the bank service in SubmitBank, so it must be
            // set here before the operation runs.
            ConvertRuleKey = "SC_TransferRepayToBankPayBill";
        }
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            // When the option carries a workflow activity instance, submission is deferred:
            // SubmitBank is wrapped in a callback registered on the option with the same event
            // args, and the callback's out parameter carries no result.
            if (this.Option.ContainsVariable("_WfActivityInstance_"))
            {
                var inParam = new CallBackFuncInParameter<AfterExecuteOperationTransaction>();
                inParam.InputParam = e;
                this.Option.SetCallBackFunc(inParam, o =>
                {
                    var callBackParam = o as CallBackFuncInParameter<AfterExecuteOperationTransaction>;
                    var outParam = new CallBackFuncOutParameter<IOperationResult>();
                    this.SubmitBank(callBackParam.InputParam);
                    return outParam;
                });
                return;
            }
            this.SubmitBank(e);
        }

        #region 提交银行
        /// <summary>
        /// 提交银行
        /// </summary>
        /// <param name="e"></param>
        private void SubmitBank(AfterExecuteOperationTransaction e)
        {
            // Stopping here also keeps the later FirstOrDefault lookup from seeing an empty list.
            if (e.DataEntitys.Count() == 0)
            {
                return;
            }
            // Per-run state is reset here: the map from bill id to entry ids, whether any bill
            // passed the permission check, and whether every checked bill passed validation.
            dicFidEntryIds = new Dictionary<long, List<long>>();
            this.isCheck = false;
            this.isVerifySuccess = true;
            var payType = "A";
            foreach (var o in e.DataEntitys)
            {
                // The auto-submit system parameter is read per bill for its main organization, and
                // bills whose org has it off are skipped without any message.
                bool autoSubmit = Convert.ToBoolean(SystemParameterServiceHelper.GetParamter(Context, Convert.ToInt64(o[MainOrgField_Id]), 0, "WB_SystemProfile", "FAutoSubmitBank", 0));
                if (autoSubmit)
                {
                    var permissionOrgIds = CommonServiceHelper.GetPermissionOrgIdList(Context, SourceFormId, "79d69c5c3b41464fbcc36759f651e147");
                    // A null or empty permission list, or one that lacks the bill's main org,
                    // yields a failed message for that bill, and the bill is not submitted.
                    if (permissionOrgIds == null || permissionOrgIds.Count <= 0 || !permissionOrgIds.Contains(Convert.ToInt64(o[MainOrgField_Id])))
                    {
                        var mess = string.Format(ResManager.LoadKDString("当前组织【{0}】没有“提交银行”权限", "003278000022655", SubSystemType.FIN), (o[MainOrgField] as DynamicObject)["Name"]);
                        OperationResult.OperateResult.Add(new OperateResult() { Message = mess, MessageType = MessageType.None, SuccessStatus = false, Name = ResManager.LoadKDString("自动提交银行", "003278000022656", SubSystemType.FIN), PKValue = o["Id"] });
                    }
                    else
                    {
                        this.isCheck = true;
                        // Entity must be set before the two checks below because both read the
                        // current bill from this field.
                        this.Entity = o;
                        var id = Convert.ToInt64(o["Id"]);
                        var billNo = Convert.ToString(o["BILLNo"]);

                        if (IsCanSubmittedEntry(null))
                        {
                            // Each bill id is added once with an empty entry id list; only bills
                            // whose settlement type qualifies reach this point.
                            if (dicFidEntryIds.Keys.Contains(id) == false)
                            {
                                dicFidEntryIds.Add(id, new List<long>());
                            }
                            bool isOK = false;
                            var msg = CheckIsCanSubmit(out isOK, payType, o, billNo);
                            // A failed check records a message but the loop continues, so missing
                            // fields are reported for every bill, while the single flag blocks
                            // submission of the whole batch.
                            if (isOK == false)
                            {
                                OperationResult.OperateResult.Add(new OperateResult() { Message = msg, MessageType = MessageType.Normal, SuccessStatus = false, Name = ResManager.LoadKDString("提交银行校验错误", "003278000040051", SubSystemType.FIN), PKValue = id });
                                this.isVerifySuccess = false;
                            }
                        }

                    }
                }
            }

            // Submission happens only if at least one bill passed the permission check and no
            // checked bill failed validation; for example, of three bills where one lacks a bank
            // account, none are submitted.
            if (this.isCheck && this.isVerifySuccess)
            {
                // An empty map means no permitted bill had a qualifying settlement type, so a
                // single hint message is attached to the first bill.
                if (dicFidEntryIds.Count == 0)
                {
                    OperationResult.OperateResult.Add(new OperateResult() { Message = CommonFunction.ReturnHintMessWhenNoRow(), MessageType = MessageType.None, SuccessStatus = false, Name = ResManager.LoadKDString("自动提交银行", "003278000022656", SubSystemType.FIN), PKValue = e.DataEntitys.FirstOrDefault()["Id"] });
                    return;
                }
                // All collected bills go to the bank service in one call.
                IOperationResult oprResult = new EbankSubmitService().SubmitToBankPay(this.Context, SourceFormId, dicFidEntryIds, this.ConvertRuleKey);
                if (oprResult.OperateResult.Count > 0)
                {
                    foreach (OperateResult result in oprResult.OperateResult)
                    {
                        // Each result from the bank service stays keyed to its own bill; a failed
                        // result is shown as a Normal message.
                        OperationResult.OperateResult.Add(new OperateResult() { Message = result.Message, MessageType = result.SuccessStatus == true ? MessageType.None : MessageType.Normal, SuccessStatus = result.SuccessStatus, Name = result.Name, PKValue = result.PKValue });
                    }
                }

            }
           
           
        }

        /// <summary>
        /// 校验传入单据是否可以提交
        /// </summary>
        /// <param name="bIsOK"></param>
        /// <param name="payType"></param>
        /// <param name="entry"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        protected override string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            #region 银行信息
            string sValue = ResManager.LoadKDString("单据编号为{0}的{2}，对应的{1}录入不完整，请先补充完整后再提交银行。", "003278000040052", SubSystemType.FIN);
            var oMsg = new StringBuilder();
            // Each missing field appends a label that starts with a separator, so labels can be
            // joined without tracking which one came first.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Entity["BankAcctID"]))
            {
                oMsg.Append(ResManager.LoadKDString(",我方银行账号", "003278000040031", SubSystemType.FIN));
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Entity["OPPBANKID"]))
            {
                oMsg.Append(ResManager.LoadKDString(",收款银行", "003278000040032", SubSystemType.FIN));
            }
            else
            {
                // The bank name and branch number are checked only when a receiving bank is set,
                // because they are read from that bank object.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((this.Entity["OPPBANKID"] as DynamicObject)["NAME"]))
                {
                    oMsg.Append(ResManager.LoadKDString(",对方开户行", "003278000040033", SubSystemType.FIN));
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((this.Entity["OPPBANKID"] as DynamicObject)["ACNTBRANCHNUMBER"]))
                {
                    oMsg.Append(ResManager.LoadKDString(",联行号", "003278000040040", SubSystemType.FIN));
                }
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Entity["OPPBANKACCTID"]))
            {
                oMsg.Append(ResManager.LoadKDString(",对方银行账号", "003278000040034", SubSystemType.FIN));
            }

            #endregion
            bIsOK = true;
            // Any appended label makes the length exceed 1, and removing the first character drops
            // the leading separator; for example, two missing fields give two labels with one
            // separator between them.
            if (oMsg.Length > 1)
            {
                bIsOK = false;
                oMsg.Remove(0, 1);
            }

            // The message is always formatted and returned, but callers use it only when bIsOK is
            // false; its placeholders are the bill number, the joined labels and the form name.
            sValue = string.Format(sValue, billNo, oMsg.ToString(), this.FormName);
            return sValue;
        }

        /// <summary>
        /// 判断是否可以提交银行
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected override bool IsCanSubmittedEntry(DynamicObject entry)
        {
            var settleType = this.Entity["SETTLETYPEID"] as DynamicObject;
            // A bill qualifies only when the settlement type read from Entity has TYPE equal to
            // "2" and IsSupBankPay set to true.
            return Convert.ToString(settleType["TYPE"]) == "2" && Convert.ToBoolean(settleType["IsSupBankPay"]);
        }
        #endregion

    }
}

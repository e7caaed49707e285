/*
 * Runs after an audit-style operation's transaction and, for bills whose main organization has
 * automatic bank submission switched on and holds the submit-to-bank permission, sends the
 * qualifying entries to the bank payment service. Subclasses set Entry_ORMEntityName and
 * ConvertRuleKey in OnPreparePropertys and override IsCanSubmittedEntry and CheckIsCanSubmit.
 * SubmitBank sets Entity to each bill before calling them. Entry ids are gathered per bill in
 * dicFidEntryIds, and validation failures are pooled into isVerifySuccess. Submission goes ahead
 * only when at least one bill passed the permission check and no entry in the whole batch failed
 * validation; every outcome is added to OperationResult.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.K3.FIN.ServiceHelper;
using Kingdee.K3.FIN.WB.App.Core;
using Kingdee.K3.FIN.WB.Common.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn
{
    /// <summary>
    /// 审核时自动提交银行公共操作服务插件
    /// </summary>
    [Description("审核时自动提交银行公共操作服务插件")]
    public class SubmitBankCommon : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// （逻辑对象）单据体名称
        /// </summary>
        public string Entry_ORMEntityName { get; set; }

        /// <summary>
        /// 单据源头
        /// </summary>
        public string SourceFormId
        {
            get
            {
                // Used both as the switch key that sets the pay type and as the form id passed to
                // the permission and submission services.
                return this.BusinessInfo.GetForm().Id;
            }
        }

        /// <summary>
        /// 转换规则实体标识
        /// </summary>
        public string ConvertRuleKey { get; set; }

        /// <summary>
        /// 单据类型属性
        /// </summary>
        public string FormName
        {
            get
            {
                // The form name in the current user's locale, placed into the validation messages.
                return this.BusinessInfo.GetForm().Name[Context.UserLocale.LCID];
            }
        }

        /// <summary>
        /// Set once any bill passes the permission check; without it no submission is attempted.
        /// </summary>
        protected bool isCheck = false;

        /// <summary>
        /// Maps a bill's Id to the Ids of its entries that IsCanSubmittedEntry accepted; this is
        /// the payload sent to the bank service.
        /// </summary>
        public Dictionary<long, List<long>> dicFidEntryIds { get; set; }
        /// <summary>
        /// The bill currently being processed, so subclass checks can read header fields while
        /// handling one entry.
        /// </summary>
        public DynamicObject Entity { get; set; }

        //增加属性：主业务组织的ID标识
        public string MainOrgField_Id
        {
            get
            {
                // Fund transfer and transfer repay bills read their organization from the pay
                // organization field rather than the form's main organization field.
                if (this.BusinessInfo.GetForm().Id == "SC_FundsTransf")
                {
                    return "FPayOrgID_Id";
                }
                if (this.BusinessInfo.GetForm().Id == "SC_TransferRepay")
                {
                    return "PayOrgId_Id";
                }
                return ((DynamicMetadata)((BaseDataField)this.BusinessInfo.MainOrgField).RefIDDynamicProperty).Name;
            }
        }

        //增加属性：主业务组织的标识
        public string MainOrgField
        {
            get
            {
                if (this.BusinessInfo.GetForm().Id == "SC_FundsTransf")
                {
                    return "FPayOrgID";
                }
                if (this.BusinessInfo.GetForm().Id == "SC_TransferRepay")
                {
                    return "PayOrgId";
                }
                return ((DynamicMetadata)((Field)this.BusinessInfo.MainOrgField).DynamicProperty).Name;
            }
        }


        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // For these two forms only FPayOrgID is loaded, matching the special cases in
            // MainOrgField and MainOrgField_Id.
            if (this.BusinessInfo.GetForm().Id == "SC_FundsTransf" || this.BusinessInfo.GetForm().Id == "SC_TransferRepay")
            {
                e.FieldKeys.Add("FPayOrgID");
                return;
            }
            e.FieldKeys.Add(this.BusinessInfo.MainOrgField.Key);
        }

        /// <summary>
        /// 前端界面审核后自动提交银行
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            // Inside a workflow activity, submission is registered as a callback on the operation
            // option instead of running now; the callback invokes SubmitBank with the same
            // arguments and returns an empty output.
            if (this.Option.ContainsVariable("_WfActivityInstance_"))
            {
                var func = new CallBackFuncInParameter<AfterExecuteOperationTransaction>();
                func.InputParam = e;
                this.Option.SetCallBackFunc(func, o =>
                {
                    var input = o as CallBackFuncInParameter<AfterExecuteOperationTransaction>;
                    var output = new CallBackFuncOutParameter<IOperationResult>();
                    SubmitBank(input.InputParam);
                    return output;
                });
                return;
            }
            SubmitBank(e);
        }

        private void SubmitBank(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.AfterExecuteOperationTransaction e)
        {
            if (e.DataEntitys.Count() == 0)
            {
                return;
            }
            // Rebuilt on each call so entry ids and check outcomes from an earlier call never
            // reach this submission.
            dicFidEntryIds = new Dictionary<long, List<long>>();
            isCheck = false;
            isVerifySuccess = true;
            // The forms listed force pay type "A"; any other form leaves it empty, so each entry's
            // own FPayType is passed to CheckIsCanSubmit.
            string payType = "";
            switch (SourceFormId)
            {
                case "CN_BANKTRANSBILL":
                case "CN_InnerAccountAdjust":
                case "SC_FundsUp":
                case "SC_FundsDown":
                case "SC_FundsTransf":
                case "SC_TransferRepay":
                case "SC_LINKPAYBILL":
                    payType = "A";
                    break;
            }

            foreach (var obj in e.DataEntitys)
            {
                // The automatic-submit switch is read per bill from the system profile of that
                // bill's main organization, so bills in one batch can be handled differently.
                bool isAutoSubmit = Convert.ToBoolean(SystemParameterServiceHelper.GetParamter(this.Context, Convert.ToInt64(obj[MainOrgField_Id]), 0, "WB_SystemProfile", "FAutoSubmitBank"));

                if (isAutoSubmit)
                {
                    List<long> orgIds = CommonServiceHelper.GetPermissionOrgIdList(this.Context, this.SourceFormId, "79d69c5c3b41464fbcc36759f651e147");
                    // A bill whose organization lacks the permission gets an attention message and
                    // is skipped; it does not block other bills.
                    if (orgIds == null || orgIds.Count <= 0 || !orgIds.Contains(Convert.ToInt64(obj[MainOrgField_Id])))
                    {
                        string message = string.Format(ResManager.LoadKDString("当前组织【{0}】没有“提交银行”权限", "003278000022655", SubSystemType.WB), ((DynamicObject)obj[MainOrgField])["Name"]);

                        this.OperationResult.OperateResult.Add(new OperateResult()
                        {
                            Message = message,
                            MessageType = MessageType.Attention,
                            SuccessStatus = false,
                            Name = ResManager.LoadKDString("自动提交银行", "003278000022656", SubSystemType.WB),
                            PKValue = obj["Id"]
                        });
                    }
                    else
                    {
                        isCheck = true;
                        // Set before the entry loop because subclass overrides read header fields
                        // through Entity.
                        Entity = obj;
                        long pkid = Convert.ToInt64(obj["Id"]);
                        string billNo = Convert.ToString(obj["BILLNo"]);
                        DynamicObjectCollection entrys = (DynamicObjectCollection)obj[Entry_ORMEntityName];
                        foreach (var entry in entrys)
                        {
                            if (IsCanSubmittedEntry(entry))
                            {
                                // An entry's Id is recorded before validation, so a failing entry
                                // still sits in the map, but its failure stops the whole
                                // submission below.
                                if (dicFidEntryIds.Keys.Contains(pkid))
                                {
                                    dicFidEntryIds[pkid].Add(Convert.ToInt64(entry["Id"]));
                                }
                                else
                                {
                                    dicFidEntryIds.Add(pkid, new List<long>());
                                    dicFidEntryIds[pkid].Add(Convert.ToInt64(entry["Id"]));
                                }

                                bool bIsOK = false;
                                // An empty payType falls back to the entry's FPayType; otherwise
                                // the form-level value is used.
                                string resMsg = CheckIsCanSubmit(out bIsOK, ObjectUtils.IsNullOrEmptyOrWhiteSpace(payType) ? Convert.ToString(entry["FPayType"]) : payType, entry, billNo);
                                if (!bIsOK)
                                {
                                    this.OperationResult.OperateResult.Add(new OperateResult()
                                    {
                                        Message = resMsg,
                                        MessageType = MessageType.Normal,
                                        SuccessStatus = false,
                                        Name = ResManager.LoadKDString("提交银行校验错误", "003278000040051", SubSystemType.WB),
                                        PKValue = pkid
                                    });
                                    // One failing entry in any bill stops submission for the
                                    // entire batch, though every entry is still checked so that
                                    // all errors are reported.
                                    isVerifySuccess = false;
                                }
                            }
                        }
                    }
                }
            }

            if (isCheck && isVerifySuccess)
            {
                // The permission check passed, but no entry qualified, so a hint message is
                // attached to the first bill and nothing is sent.
                if (dicFidEntryIds.Count == 0)
                {
                    this.OperationResult.OperateResult.Add(new OperateResult()
                    {
                        Message = CommonFunction.ReturnHintMessWhenNoRow(),
                        MessageType = MessageType.Attention,
                        SuccessStatus = false,
                        Name = ResManager.LoadKDString("自动提交银行", "003278000022656", SubSystemType.WB),
                        PKValue = e.DataEntitys.FirstOrDefault()["Id"]
                    });
                    return;
                }
                // All gathered bills go in a single call, using the form id and the conversion
                // rule set by the subclass.
                var r = new EbankSubmitService().SubmitToBankPay(this.Context, SourceFormId, dicFidEntryIds, ConvertRuleKey);
                if (r.OperateResult.Count > 0)
                {
                    foreach (var item in r.OperateResult)
                    {
                        // Each result from the bank service is recorded against the bill it
                        // concerns. Success is shown as Attention and failure as Normal.
                        this.OperationResult.OperateResult.Add(new OperateResult()
                        {
                            Message = item.Message,
                            MessageType = item.SuccessStatus ? MessageType.Attention : MessageType.Normal,
                            SuccessStatus = item.SuccessStatus,
                            Name = item.Name,
                            PKValue = item.PKValue
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reset to true at the start of each submission and set to false by the loop above.
        /// </summary>
        protected bool isVerifySuccess = true;

        /// <summary>
        /// 检查能否提交银行
        /// </summary>
        /// <param name="bIsOK"></param>
        /// <param name="payType"></param>
        /// <param name="entry"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        protected virtual string CheckIsCanSubmit(out bool bIsOK, string payType, DynamicObject entry, string billNo)
        {
            // A subclass that does not override this fails every eligible entry, with an empty
            // message.
            bIsOK = false;
            return string.Empty;
        }

        protected virtual bool IsCanSubmittedEntry(DynamicObject entry)
        {
            // Default eligibility reads each entry's SETTLETYPEID: the settlement type must be "2"
            // and support bank payment.
            return Convert.ToString((entry["SETTLETYPEID"] as DynamicObject)["TYPE"]) == "2" && Convert.ToBoolean((entry["SETTLETYPEID"] as DynamicObject)["IsSupBankPay"]);
        }
    }
}

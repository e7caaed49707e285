/*
 * Matches electronic bank receipts to bank trade details and saves the receipts that matched.
 * After the operation's transaction, receipts are grouped by bank account so that trade details
 * are fetched once per account, and then each receipt is passed to MatchBill. Every receipt yields
 * one success or warning entry in the operation result, and InitializeOperationResult makes these
 * entries visible to the user.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.K3.FIN.App.Core;
using Kingdee.K3.FIN.WB.App.Core.QueryReceipts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn
{
    [Description("电子回单匹配单据")]
    public class ReceiptMatch : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // These fields, including the source-bill and counterparty fields, are loaded onto the
            // data entities used in the transaction events; FACCOUNTID supplies the FACCOUNTID_Id
            // value used for grouping.
            e.FieldKeys.Add("FACCOUNTID");
            e.FieldKeys.Add("FDetailNo");
            e.FieldKeys.Add("FKDRETFLAG");
            e.FieldKeys.Add("FFlowNo");
            e.FieldKeys.Add("FMATCHED");
            e.FieldKeys.Add("FSRCFormId");
            e.FieldKeys.Add("FSRCBILLID");
            e.FieldKeys.Add("FSRCBILLNO");
            e.FieldKeys.Add("FSRCBILLTYPEID");
            e.FieldKeys.Add("FBUSIREFENO");
            e.FieldKeys.Add("FAmount");
            e.FieldKeys.Add("FCREDITAMOUNT");
            e.FieldKeys.Add("FDEBITAMOUNT");
            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FOPPOSITEBANKACNTNO");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");
        }
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            // Cleared first so that the result lists only the per-receipt match outcomes produced
            // below.
            OperationResult.OperateResult.Clear();
            List<DynamicObject> list = new List<DynamicObject>();
            var matchReceipt = new MatchReceipt();
            var queryTrade = new QueryReceipt();
            // Grouping by FACCOUNTID_Id means that five receipts spread over two accounts cost two
            // GetBankFlow queries, each given all the detail numbers in its group.
            foreach(var item in e.DataEntitys.GroupBy(d => { return Convert.ToInt64(d["FACCOUNTID_Id"]); }))
            {
                var bankacntId = item.Key;
                var detailNos = item.Select(d => { return Convert.ToString(d["FDetailNo"]); });
                var tradeData = queryTrade.GetBankFlow(this.Context, bankacntId, detailNos);
                foreach(var row in item)
                {
                    // A receipt that matches is queued for saving and reported by its BILLNO; one
                    // that does not match is reported as a warning and is not saved.
                    if(matchReceipt.MatchBill(this.Context, tradeData, row))
                    {
                        list.Add(row);
                        OperationResult.OperateResult.Add(new OperateResult()
                        {
                            SuccessStatus = true,
                            Name = ResManager.LoadKDString("匹配交易明细结果", "003278000021831", SubSystemType.FI, new object[0]),
                            Message = string.Format(ResManager.LoadKDString("单据编号为“{0}”的电子回单成功匹配到交易明细", "003278000021832", SubSystemType.FI, new object[0]), row["BILLNO"]),
                            MessageType = MessageType.Normal,
                            PKValue = row["ID"]
                        });
                    }
                    else
                    {
                        OperationResult.OperateResult.Add(new OperateResult()
                        {
                            SuccessStatus = false,
                            Name = ResManager.LoadKDString("匹配交易明细结果", "003278000021831", SubSystemType.FI, new object[0]),
                            Message = string.Format(ResManager.LoadKDString("单据编号为“{0}”的电子回单没有匹配到交易明细", "003278000021833", SubSystemType.FI, new object[0]), row["BILLNO"]),
                            MessageType = MessageType.Warning,
                            PKValue = row["ID"]
                        });
                    }
                }
            }
            // Matched receipts from all accounts are saved in one call after every group is
            // processed; when none matched, nothing is saved.
            if(list.Count > 0)
            {
                // 保存；保存未通过的回单随匹配结果一并报告
                var saveResult = AppServiceContext.SaveService.Save(this.Context, list.ToArray());
                OperationResult.ValidationErrors.AddRange(saveResult.ValidationErrors);
            }
        }
        public override void InitializeOperationResult(IOperationResult result)
        {
            base.InitializeOperationResult(result);
            OperationResult.IsShowMessage = true;
        }
    }
}

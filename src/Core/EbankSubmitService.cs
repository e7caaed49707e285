/*
 * Records bank payments for bills that already carry their entry ids: each dictionary item (bill
 * id to entry ids) yields T_WB_BANKPAY rows with form id, bill id, entry id and conversion rule
 * key, then one success message for that bill.
 */
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.K3.FIN.WB.App.Core
{
    /// <summary>
    /// 提交银行服务
    /// </summary>
    public class EbankSubmitService
    {
        /// <summary>
        /// 登记银行付款：每个分录一条，分录列表为空的（表头级单据）每张单据一条；结果每张单据一条
        /// </summary>
        public IOperationResult SubmitToBankPay(Context ctx, string formId, Dictionary<long, List<long>> billEntryIds, string convertRuleKey)
        {
            IOperationResult result = new OperationResult();
            const string sql = "INSERT INTO T_WB_BANKPAY (FSRCFORMID, FSRCBILLID, FSRCENTRYID, FCONVERTRULEID) VALUES (@form, @bill, @entry, @rule)";
            foreach (var bill in billEntryIds)
            {
                // An empty entry list stands for the whole bill and becomes entry id 0. Bill 1
                // with [11,12] writes two rows, and bill 7 with [] writes one row with entry 0.
                var entryIds = bill.Value.Count > 0 ? bill.Value : new List<long> { 0 };
                foreach (long entryId in entryIds)
                {
                    // Each insert is its own call. An exception from one is not caught, so the
                    // messages of that bill and of later bills are not added.
                    DBUtils.Execute(ctx, sql, new List<SqlParam>
                    {
                        new SqlParam("@form", KDDbType.String, formId),
                        new SqlParam("@bill", KDDbType.Int64, bill.Key),
                        new SqlParam("@entry", KDDbType.Int64, entryId),
                        new SqlParam("@rule", KDDbType.String, convertRuleKey)
                    });
                }
                // The count comes from entryIds, so a header-level bill reports one payment. Every
                // message added here is a success.
                result.OperateResult.Add(new OperateResult
                {
                    Name = "提交银行",
                    Message = string.Format("单据【{0}】已提交银行，生成{1}条银行付款", bill.Key, entryIds.Count),
                    MessageType = MessageType.Normal,
                    SuccessStatus = true,
                    PKValue = bill.Key
                });
            }
            return result;
        }
    }
}

/*
 * Two helpers for electronic bank receipts. QueryReceipt reads one account's trade details by
 * detail number. MatchReceipt pairs a receipt with a trade detail of the same detail number and
 * copies the flow and source-bill fields onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.K3.FIN.WB.App.Core.QueryReceipts
{
    /// <summary>
    /// 查询银行交易明细
    /// </summary>
    public class QueryReceipt
    {
        /// <summary>
        /// 该账户下明细号为其中之一的交易明细
        /// </summary>
        public DynamicObjectCollection GetBankFlow(Context ctx, long accountId, IEnumerable<string> detailNos)
        {
            var numbers = detailNos.ToList();
            // Detail numbers bind as @d0, @d1 and so on, and @account is added last; binding is by
            // name, so the order does not matter.
            var param = numbers.Select((n, i) => new SqlParam("@d" + i, KDDbType.String, n)).ToList();
            param.Add(new SqlParam("@account", KDDbType.Int64, accountId));
            string sql = string.Format("SELECT * FROM T_WB_TRADEDETAIL WHERE FACCOUNTID=@account AND FDETAILNO IN ({0})", string.Join(",", numbers.Select((n, i) => "@d" + i)));
            return DBUtils.ExecuteDynamicObject(ctx, sql, param.ToArray());
        }
    }

    /// <summary>
    /// 电子回单匹配交易明细
    /// </summary>
    public class MatchReceipt
    {
        /// <summary>
        /// 匹配后从交易明细带到回单的字段
        /// </summary>
        private static readonly string[] MatchedFields = { "FFlowNo", "FKDRETFLAG", "FBUSIREFENO", "FSRCFormId", "FSRCBILLID", "FSRCBILLNO", "FSRCBILLTYPEID" };

        /// <summary>
        /// 回单匹配明细号相同的交易明细
        /// </summary>
        public bool MatchBill(Context ctx, DynamicObjectCollection tradeData, DynamicObject receipt)
        {
            // Both sides are compared as strings, so a numeric 1001 matches "1001". A null detail
            // number reads as "", so a receipt without one matches the first detail that also has
            // none. With duplicates, the first detail wins.
            var detail = tradeData.FirstOrDefault(d => Convert.ToString(d["FDetailNo"]) == Convert.ToString(receipt["FDetailNo"]));
            if (detail == null)
            {
                return false;
            }
            // Each listed field overwrites the receipt's value, nulls included.
            foreach (string field in MatchedFields)
            {
                receipt[field] = detail[field];
            }
            // FMATCHED is set only here; when there is no match, the receipt is left untouched.
            receipt["FMATCHED"] = true;
            return true;
        }
    }
}

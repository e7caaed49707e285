/*
 * Removes bank accounts from T_WB_ACCOUNT one (organisation, account number) pair at a time and
 * returns one result per pair, in input order; an empty list gives no results.
 */
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm;

namespace Kingdee.K3.FIN.WB.ServiceHelper
{
    /// <summary>
    /// 网银服务
    /// </summary>
    public static class EbankSubmitServiceHelper
    {
        /// <summary>
        /// 从网银服务的账号列表中删除账号（使用组织, 账号），每个账号一个结果
        /// </summary>
        public static List<OperateResult> DelAccountBatch(Context ctx, List<KeyValuePair<long, string>> accounts, OperateOption option)
        {
            var results = new List<OperateResult>();
            foreach (var account in accounts)
            {
                // Every row matching both organisation and number is deleted, and the pair counts
                // as removed when at least one row went.
                bool removed = DBUtils.Execute(ctx, "DELETE FROM T_WB_ACCOUNT WHERE FORGID=@org AND FNUMBER=@number", new List<SqlParam>
                {
                    new SqlParam("@org", KDDbType.Int64, account.Key),
                    new SqlParam("@number", KDDbType.String, account.Value)
                }) > 0;
                // An absent account still gets a result, as a failed Warning rather than an
                // exception. PKValue is the number, not the organisation, so one number under two
                // organisations gives two results with the same PKValue.
                results.Add(new OperateResult
                {
                    Name = "同步银行账号",
                    Message = string.Format(removed ? "银行账号【{0}】已从网银服务删除" : "银行账号【{0}】不在网银服务中", account.Value),
                    MessageType = removed ? MessageType.Normal : MessageType.Warning,
                    SuccessStatus = removed,
                    PKValue = account.Value
                });
            }
            return results;
        }
    }
}

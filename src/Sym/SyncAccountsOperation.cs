/*
 * When the operation begins its transaction, deletes bank accounts on the e-bank side in one batch
 * call, limited to accounts with the bank-supported flag, account type 0, and the same creating
 * and using org.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.Common.Core;
using Kingdee.K3.FIN.WB.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.Sym
{
    /// <summary>
    /// 同步银行账号
    /// </summary>
    [Description("同步银行账号")]
    public class SyncAccountsOperation : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Loads the number, orgs, account type and bank flag that the filter in
            // BeginOperationTransaction reads.
            base.OnPreparePropertys(e);
            e.FieldKeys.Add("FNumber");
            e.FieldKeys.Add("FUseOrgId");
            e.FieldKeys.Add("FACCOUNTTYPE");
            e.FieldKeys.Add("FCreateOrgId");
            e.FieldKeys.Add("FIsSupBank");
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            base.BeginOperationTransaction(e);
            var accounts = e.DataEntitys.Where(d => Convert.ToBoolean(d["FIsSupBank"])
                && Convert.ToInt32(d["FACCOUNTTYPE"]) == 0
                && Convert.ToInt64(d["CreateOrgId_ID"]) == Convert.ToInt64(d["UseOrgId_ID"]))
                .Select(d => new KeyValuePair<long, string>(Convert.ToInt64(d["UseOrgId_Id"]), Convert.ToString(d["Number"]))).ToList();
            // The service is called only when some account matches, and its result replaces
            // OperateResult rather than being added to it; when nothing matches, the result is
            // left as it was.
            if (accounts.Count > 0)
            {
                this.OperationResult.OperateResult = EbankSubmitServiceHelper.DelAccountBatch(this.Context, accounts, null);
            }
        }
    }
}

/*
 * When bank trade details are deleted, resets the export flag and check code on the bank statement
 * entries linked to them. FBILLENTRYID is added in OnPreparePropertys so that
 * EndOperationTransaction can read it, and all the updates run in one batch.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankTradeDeTail
{
    /// <summary>
    /// 删除
    /// </summary>
    [Description("银行交易明细删除操作")]
    public class Delete : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            e.FieldKeys.Add("FBILLENTRYID");
        }
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);
            if(e.DataEntitys == null || e.DataEntitys.Length <= 0)
            {
                return;
            }
            List<string> sqllist = new List<string>();
            foreach(DynamicObject dy in e.DataEntitys)
            {
                // Only details with a positive FBILLENTRYID are linked. The WHERE clause also
                // requires the flag to be '1' and the check code to equal this detail's ID, so
                // entries that are already reset or tied to another detail stay unchanged.
                if(dy.DynamicObjectType.Properties.ContainsKey("FBILLENTRYID") && Convert.ToInt64(dy["FBILLENTRYID"]) > 0)
                {
                    var sql = string.Format("  UPDATE T_CN_BANKACNTSTATEENTRY SET FISExportRECEIVEBILL='0' , FCHECKCODE=' '  WHERE FISExportRECEIVEBILL='1' and  FCHECKCODE='{0}' AND FENTRYID={1}", Convert.ToString(dy["ID"]).Replace("'", "''"), Convert.ToInt64(dy["FBILLENTRYID"]));
                    sqllist.Add(sql);
                }
            }
            if(sqllist.Count > 0)
            {
                DBUtils.ExecuteBatch(this.Context, sqllist, sqllist.Count);
            }
        }
    }
}

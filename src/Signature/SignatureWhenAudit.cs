/*
 * Signs bank payment details on audited bills after the audit transaction finishes and stores each
 * signature in the FSIGNATURE column. OnPreparePropertys asks for the source system, business
 * type, settle type and signature fields to be loaded. EndOperationTransaction first calls
 * Initialize, which maps the form to its entry key, table, entry-id column and settle type key. It
 * then picks the qualifying header or entry ids, using form-specific rules, and queries the
 * configured signature fields for them. For each row it joins the values with "$", signs that
 * string, and batch-updates FSIGNATURE keyed by entryId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Log;
using System.Data;
using Kingdee.K3.FIN.WB.Common.Core.ObjectWB;
using Kingdee.K3.FIN.WB.Common.Core;
using Kingdee.K3.FIN.Core;
using Kingdee.K3.FIN.WB.App.Core;
namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.Signature
{
    /// <summary>
    /// The properties below are filled by Initialize at the start of each EndOperationTransaction,
    /// so they should only be read after that call.
    /// </summary>
    [Description("审核时签名银行信息操作服务插件")]
    public class SignatureWhenAudit : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 单据体Key
        /// </summary>
        public string EntryKey { get; set; }
        /// <summary>
        /// Names the key column in two places: the second DataTable column and the WHERE key of the
        /// batch update. It is "FENTRYID" for entry-level tables and "FID" for SC_TransferRepay.
        /// </summary>
        public string entryId { get; set; }

        /// <summary>
        /// 单据表
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// 关联Entry_FEntryId
        /// </summary>
        public string Entry_FEntryID { get; set; }

        /// <summary>
        /// 单据Id
        /// </summary>
        public string FormId { get; set; }

        /// <summary>
        /// 结算方式
        /// </summary>
        public string SettleType { get; set; }

        /// <summary>
        /// 操作属性赋值（可增加字段，在后续OnAddValidators、BeginOperationTransaction事件中可以获取到）
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // Loading these fields onto e.DataEntitys lets EndOperationTransaction read
            // SOURCESYSTEM, BUSINESSTYPE and the settle type reference object without querying
            // again.
            e.FieldKeys.Add("FSOURCESYSTEM");
            e.FieldKeys.Add("FBUSINESSTYPE");
            e.FieldKeys.Add("FSETTLETYPEID");
            e.FieldKeys.Add("FSignature");
        }

        /// <summary>
        /// 事务提交之后，执行的操作（签名非阻塞审核）
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Initialize has to run first, because the DataTable column name and the table, keys
            // and settle type key used below all come from it.
            Initialize();
            DataTable dt = new DataTable();
            dt.Columns.Add("FSIGNATURE");
            // Column order matters: row[0] holds the signature and row[1] holds the key. The
            // column names must match the set and where expressions of the batch update.
            dt.Columns.Add(entryId);
            // 获取签名字段
            List<SignatureField> fields = CommonFunction.GetSignatureField(this.BusinessInfo.GetForm().Id);
            // The order of these fields fixes the order of values in the signed string. For
            // example, fields A and B with values "100" and "X" give "100$X$".
            List<string> fieldKeys = fields.Select(x => x.FieldKey).ToList();
            var selector = string.Join(",", fieldKeys);
            // SC_TransferRepay has no entry collection, so it is signed per bill header and keyed
            // by FID.
            if (FormId == "SC_TransferRepay") //日常转账登记
            {
                // A bill qualifies only when its settle type object has TYPE "2" and IsSupBankPay
                // is true.
                List<DynamicObject> bills = e.DataEntitys.Where(x => Convert.ToString((x[this.SettleType] as DynamicObject)["TYPE"]) == "2" && Convert.ToBoolean((x[this.SettleType] as DynamicObject)["IsSupBankPay"])).ToList();
                // Returning here skips both the query and the batch update.
                if (bills.Count == 0) return;
                //筛选主键
                List<long> pks = bills.Select(x => Convert.ToInt64(x["Id"])).ToList();
                //组织过滤条件
                string filter = string.Format("FID IN ({0})", string.Join(",", pks));
                //组织sql查询列
                selector = selector + ",FID,FBILLNO";
                // The query runs on the same form and reads the stored values for the chosen ids.
                // Ids 101 and 102 give "FID IN (101,102)".
                QueryBuilderParemeter queryBuilder = new QueryBuilderParemeter
                {
                    FormId = this.BusinessInfo.GetForm().Id,
                    SelectItems = SelectorItemInfo.CreateItems(selector),
                    FilterClauseWihtKey = filter
                };
                //查询
                var datas = QueryServiceHelper.GetDynamicObjectCollection(this.Context, queryBuilder);
                //遍历并拼接目标值
                foreach (var data in datas)
                {
                    StringBuilder source = new StringBuilder();
                    foreach (var item in fields)
                    {
                        // Each value is followed by "$", including the last one. A null value
                        // becomes an empty string, so "100", null, "X" yields "100$$X$".
                        source.AppendFormat("{0}$", Convert.ToString(data[item.FieldKey]));
                    }
                    var signature = CommonFunction.GetPaymentInfoSignature(source.ToString());
                    // Both the unsigned source string and the signature are written to the PAY log
                    // at Info level.
                    Logger.Info(LogSubSystem.PAY.ToString(), string.Format("审核时签名 - {0} - {1} - source: {2} - signature: {3}",
                        Convert.ToString(data["FBILLNO"]),
                        Convert.ToString(data["FID"]),
                        source.ToString(),
                        signature));
                    DataRow row = dt.NewRow();
                    row[0] = signature;
                    // The id is converted to Int32 to match the KDDbType.Int32 where expression.
                    row[1] = Convert.ToInt32(data["FID"]);
                    dt.Rows.Add(row);
                }
            }
            else
            {
                // Collects qualifying entry ids across every bill in the batch, so one query and
                // one update cover them all.
                List<long> pks = new List<long>();
                foreach (var dataEntity in e.DataEntitys)
                {
                    // 付款单的付款类型为工资代发，则不走签名
                    if (this.BusinessInfo.GetForm().Id == "AP_PAYBILL" && Convert.ToString(dataEntity["SOURCESYSTEM"]) == "6")
                    {
                        // The whole bill is skipped, so none of its entries are signed.
                        continue;
                    }
                    var entrys = dataEntity[EntryKey] as DynamicObjectCollection;
                    if (this.BusinessInfo.GetForm().Id == "CN_BANKTRANSBILL")
                    {
                        // For bank transfer bills only BUSINESSTYPE is checked: every entry is
                        // signed when it is "0", and settle type is not consulted.
                        if (Convert.ToString(dataEntity["BUSINESSTYPE"]) == "0")
                        {
                            pks.AddRange(entrys.Select(x => Convert.ToInt64(x["Id"])).ToList());
                        }
                    }
                    else if (FormId == "SC_FundsTransf" || FormId == "SC_FundsUp")
                    {
                        // For these two forms the header settle type decides for all entries of
                        // the bill at once.
                        if ((dataEntity[this.SettleType] as DynamicObject)["TYPE"].ToString() == "2" && Convert.ToBoolean((dataEntity[this.SettleType] as DynamicObject)["IsSupBankPay"]))
                        {
                            pks.AddRange(entrys.Select(x => Convert.ToInt64(x["Id"])).ToList());
                        }
                    }
                    else
                    {
                        // All other forms carry a settle type per entry. Its ids are checked
                        // against BD_SETTLETYPE for FTYPE '2' and FIsSupBankPay=1. Repeated ids in
                        // the IN list do not change the result.
                        var settleTypeIds = entrys.Select(x => Convert.ToInt64(x[this.SettleType + "_Id"])).ToList();
                        var settleFilter = $"FTYPE='2' AND FIsSupBankPay=1 AND FId IN ({string.Join(",", settleTypeIds)})";
                        QueryBuilderParemeter settleQueryBuilder = new QueryBuilderParemeter
                        {
                            FormId = "BD_SETTLETYPE",
                            SelectItems = SelectorItemInfo.CreateItems("FId"),
                            FilterClauseWihtKey = settleFilter
                        };
                        //查询
                        var bankPaySettleTypes = QueryServiceHelper.GetDynamicObjectCollection(this.Context, settleQueryBuilder);
                        var bankPaySettleTypeIds=bankPaySettleTypes.Select(x=>Convert.ToInt64(x["FId"])).ToList();
                        // Only entries whose settle type came back from the query are kept. For
                        // example, entries with settle types 5, 5 and 7, where only 7 qualifies,
                        // leave just the third entry id.
                        var entrypk = entrys.Where(x => bankPaySettleTypeIds.Contains(Convert.ToInt64(x[this.SettleType + "_Id"]))).Select(x => Convert.ToInt64(x["Id"])).ToList();
                        pks.AddRange(entrypk);
                    }
                }
                // With nothing qualifying there is no query and no update.
                if (pks.Count == 0) return;
                //组织过滤条件
                string filter = string.Format("{0} IN ({1})", Entry_FEntryID, string.Join(",", pks));
                //组织sql查询列
                selector = selector + string.Format(",{0},FBILLNO", Entry_FEntryID);
                QueryBuilderParemeter queryBuilder = new QueryBuilderParemeter
                {
                    FormId = this.BusinessInfo.GetForm().Id,
                    SelectItems = SelectorItemInfo.CreateItems(selector),
                    FilterClauseWihtKey = filter
                };
                //查询
                var datas = QueryServiceHelper.GetDynamicObjectCollection(this.Context, queryBuilder);
                //遍历并拼接目标值
                foreach (var data in datas)
                {
                    StringBuilder source = new StringBuilder();
                    foreach (var item in fields)
                    {
                        source.AppendFormat("{0}$", Convert.ToString(data[item.FieldKey]));
                    }
                    var signature = CommonFunction.GetPaymentInfoSignature(source.ToString());
                    Logger.Info(LogSubSystem.PAY.ToString(), string.Format("审核时签名 - {0} - {1} - source: {2} - signature: {3}",
                        Convert.ToString(data["FBILLNO"]),
                        Convert.ToString(data[Entry_FEntryID]),
                        source.ToString(),
                        signature));
                    DataRow row = dt.NewRow();
                    row[0] = signature;
                    // The entry id read back through Entry_FEntryID becomes the value matched
                    // against entryId in the update.
                    row[1] = Convert.ToInt32(data[Entry_FEntryID]);
                    dt.Rows.Add(row);
                }
            }
            //批量更新
            BatchSqlParam param = new BatchSqlParam(Table, dt, "");
            param.AddSetExpression("FSIGNATURE", KDDbType.String, "FSIGNATURE");
            param.AddWhereExpression(entryId, KDDbType.Int32, entryId, "");
            param.TableAliases = "t0";
            DBUtils.BatchUpdate(this.Context, param, "");
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            // entryId is reset to "FENTRYID" on every call; only SC_TransferRepay overrides it.
            this.FormId = this.BusinessInfo.GetForm().Id;
            entryId = "FENTRYID";
            switch (this.FormId)
            {
                case "AP_PAYBILL":
                    this.EntryKey = "PAYBILLENTRY";
                    this.Table = "T_AP_PAYBILLENTRY";
                    this.Entry_FEntryID = "FPAYBILLENTRY_FEntryID";
                    this.SettleType = "SETTLETYPEID";
                    break;
                case "AR_REFUNDBILL":
                    this.EntryKey = "REFUNDBILLENTRY";
                    this.Table = "T_AR_REFUNDBILLENTRY";
                    this.Entry_FEntryID = "FREFUNDBILLENTRY_FEntryID";
                    this.SettleType = "SETTLETYPEID";
                    break;
                case "CN_BANKTRANSBILL":
                    this.EntryKey = "CN_BANKTRANSBILLENTRY";
                    this.Table = "T_CN_BANKTRANSBILLENTRY";
                    // No SettleType is assigned here, because the bank transfer branch filters on
                    // BUSINESSTYPE instead.
                    this.Entry_FEntryID = "FEntity_FEntryID";
                    break;
                // SC_FundsDown is not in the header-settle-type check, so it goes through the
                // per-entry BD_SETTLETYPE lookup using "FSettleTypeID_Id".
                case "SC_FundsDown":
                    this.EntryKey = "FundsDownEntry";
                    this.Table = "T_SC_FundsDownEntry";
                    this.Entry_FEntryID = "FFundsDownEntry_FEntryID";
                    this.SettleType = "FSettleTypeID";
                    break;
                case "SC_FundsTransf":
                    this.EntryKey = "FUNDSTRANSFENTRY";
                    this.Table = "T_SC_FUNDSTRANSFENTRY";
                    this.Entry_FEntryID = "FFUNDSTRANSFENTRY_FEntryID";
                    this.SettleType = "FSettleTypeID";
                    break;
                case "SC_TransferRepay":
                    // The header branch never reads EntryKey or Entry_FEntryID, so it updates the
                    // header table directly by FID.
                    this.EntryKey = string.Empty;
                    this.entryId = "FID";
                    this.Table = "T_SC_TRANSFERREPAY";
                    this.SettleType = "SETTLETYPEID";
                    break;
                case "SC_FundsUp":
                    this.EntryKey = "FUNDSUPENTRY";
                    this.Table = "T_SC_FUNDSUPENTRY";
                    this.Entry_FEntryID = "FFUNDSUPENTRY_FEntryID";
                    this.SettleType = "FSettleTypeID";
                    break;
                case "CN_InnerAccountAdjust":
                    this.EntryKey = "INNERACCTADJUSTENTRY";
                    this.Table = "T_CN_INNERACCTADJUSTENTRY";
                    this.Entry_FEntryID = "FINNERACCTADJUSTENTRY_FEntryID";
                    this.SettleType = "SETTLETYPEID";
                    break;
                case "SC_PAYSETTLEBILL":
                    this.EntryKey = "PAYSETTLEBILLENTRY";
                    this.Table = "T_SC_PAYSETTLEBILLENTRY";
                    this.Entry_FEntryID = "FPAYSETTLEBILLENTRY_FEntryID";
                    this.SettleType = "FSETTLETYPEID";
                    break;
                case "SC_LINKPAYBILL":
                    this.EntryKey = "FLINKPAYBILLENTRY";
                    this.Table = "T_SC_LINKPAYBILLENTRY";
                    this.Entry_FEntryID = "FLINKPAYBILLENTRY_FEntryID";
                    this.SettleType = "SETTLETYPEID";
                    break;
                // Forms not listed get only FormId and entryId from this method.
                default:
                    break;
            }
        }
    }
}

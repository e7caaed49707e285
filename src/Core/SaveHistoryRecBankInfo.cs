/*
 * Keeps a history of payees from the entries of given bills. For each entry that has an opposite
 * bank account, it updates the T_WB_RECBANKHISTORY row for the bill's organisation and that
 * account, and inserts a row when nothing was updated. GenDataBasic gives one entry point,
 * AutoGenData(ctx), so the bills and the entry name come in through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.K3.FIN.WB.App.Core
{
    /// <summary>
    /// 自动生成数据基类
    /// </summary>
    public abstract class GenDataBasic
    {
        /// <summary>
        /// Takes only a context, so each subclass must carry its own input.
        /// </summary>
        public abstract void AutoGenData(Context ctx);
    }

    /// <summary>
    /// 保存历史收款方信息：每个组织+对方账号一行，再次审核同一收款方时更新该行
    /// </summary>
    public class SaveHistoryRecBankInfo : GenDataBasic
    {
        /// <summary>
        /// 收款方字段（分录属性），对应表中前加F的列；第一个为对方账号
        /// </summary>
        private static readonly string[] PayeeFields = { "OPPOSITEBANKACCOUNT", "OPPOSITECCOUNTNAME", "OPPOSITEBANKNAME", "BankTypeRec", "CNAPS", "SwiftCode",
            "Country", "Province", "City", "District", "NProvince", "NCity", "NDistrict", "BankDetail", "DistrictCode", "OpenAddressRec", "RECTUNITTYPE", "RECTUNIT", "RecType" };

        /// <summary>
        /// Kept as passed in and read each time AutoGenData runs.
        /// </summary>
        private readonly DynamicObject[] bills;
        /// <summary>
        /// Names the entry collection read on each bill, and also picks the organisation field.
        /// </summary>
        private readonly string entryName;

        public SaveHistoryRecBankInfo(DynamicObject[] bills, string entryName)
        {
            this.bills = bills;
            this.entryName = entryName;
        }

        public override void AutoGenData(Context ctx)
        {
            // 付款结算单按资金组织，其他单据按结算组织
            string orgKey = entryName == "PAYSETTLEBILLENTRY" ? "FUNDSORGID_Id" : "SETTLEORGID_Id";
            // Skip(1) drops the account number from SET because it is the WHERE key. The indexes
            // come from before the skip, so the SET reads FOPPOSITECCOUNTNAME=@p1,
            // FOPPOSITEBANKNAME=@p2 and so on, matching the parameter list.
            string update = string.Format("UPDATE T_WB_RECBANKHISTORY SET {0} WHERE FORGID=@org AND FOPPOSITEBANKACCOUNT=@p0",
                string.Join(",", PayeeFields.Select((f, i) => "F" + f + "=@p" + i).Skip(1)));
            // Lists all 19 payee columns with @p0 to @p18, after FORGID.
            string insert = string.Format("INSERT INTO T_WB_RECBANKHISTORY (FORGID,{0}) VALUES (@org,{1})",
                string.Join(",", PayeeFields.Select(f => "F" + f)), string.Join(",", PayeeFields.Select((f, i) => "@p" + i)));
            foreach (var bill in bills)
            {
                // A bill without that entry collection is skipped.
                foreach (var entry in (bill[entryName] as DynamicObjectCollection) ?? new DynamicObjectCollection())
                {
                    // An entry whose account is null, DBNull or blank gives no history row.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["OPPOSITEBANKACCOUNT"]))
                    {
                        continue;
                    }
                    // One list serves both the update and the insert. Base-data values are reduced
                    // to their Id, and every value is bound as a string.
                    var param = PayeeFields.Select((f, i) => new SqlParam("@p" + i, KDDbType.String, ValueOf(entry[f]))).ToList();
                    // A missing organisation value converts to 0, so the row is filed under
                    // organisation 0.
                    param.Add(new SqlParam("@org", KDDbType.Int64, Convert.ToInt64(bill[orgKey])));
                    // Update first, insert only when no row changed. If two entries share an
                    // account, the first inserts and the second updates, so the later values win.
                    if (DBUtils.Execute(ctx, update, param) == 0)
                    {
                        DBUtils.Execute(ctx, insert, param);
                    }
                }
            }
        }

        /// <summary>
        /// 基础资料取其Id
        /// </summary>
        private static object ValueOf(object value)
        {
            // A base-data object stores as its Id; any other value passes through as it is.
            return value is DynamicObject data ? data["Id"] : value;
        }
    }
}

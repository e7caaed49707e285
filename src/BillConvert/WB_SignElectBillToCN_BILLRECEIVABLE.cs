/*
 * Completes receivable notes converted from electronic note sign-for bills.
 * OnQueryBuilderParemeter requests three extra source fields, and OnGetSourceData indexes the
 * source rows by note number. AfterConvert then looks up each generated bill by its BILLNUMBER and
 * fills in the receiving bank account, counterparty, main-book currency, exchange rate and local
 * amounts. That lookup depends on the conversion having written the note number into BILLNUMBER
 * and on OnGetSourceData having run first.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.K3.FIN.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BillConvert
{
    /// <summary>
    /// 电子票据签收单生成应收票据
    /// </summary>
    [Description("电子票据签收单To应收票据")]
    public class WB_SignElectBillToCN_BILLRECEIVABLE : Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.AbstractConvertPlugIn
    {
        /// <summary>
        /// Keyed by FNoteNo. Add throws on a duplicate note number, and AfterConvert throws if a
        /// bill's number has no entry here.
        /// </summary>
        protected Dictionary<string, DynamicObject> SourceData = new Dictionary<string, DynamicObject>();
        public override void OnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e)
        {
            base.OnQueryBuilderParemeter(e);
            //贴现账号
            e.SelectItems.Add(new SelectorItemInfo("FReplyerAcNo"));
            // 出票方
            e.SelectItems.Add(new SelectorItemInfo("FCollectBillOrgId"));
            //收票单位
            e.SelectItems.Add(new SelectorItemInfo("FApplicantAcName"));
        }
        public override void OnGetSourceData(GetSourceDataEventArgs e)
        {
            base.OnGetSourceData(e);
            foreach(var item in e.SourceData)
            {
                string id = item.GetValue<string>("FNoteNo");
                SourceData.Add(id, item);
            }
        }
        public override void AfterConvert(AfterConvertEventArgs e)
        {
            base.AfterConvert(e);
            var reqs = e.Result.FindByEntityKey("FBillHead");
            foreach(var row in reqs)
            {
                var source = SourceData[Convert.ToString(row.DataEntity["BILLNUMBER"])];
                //贴现人账号
                row.DataEntity["RECBANKACNTID_Id"] = GetBasicDataId(this.Context, Convert.ToString(source["FReplyerAcNo"]), Convert.ToInt64(source["FCollectBillOrgId"]));
                // GetBasicDataId returns 0 when the collecting org has no account with that
                // number; the account and bank fields then keep the values the conversion gave
                // them.
                if(Convert.ToInt64(row.DataEntity["RECBANKACNTID_Id"]) != 0)
                {
                    row.DataEntity["RECBANKACNTID"] = Kingdee.K3.FIN.Core.FINCommonFunc.GetDynamicObject(this.Context, row.DataEntity["RECBANKACNTID_Id"], "CN_BANKACNT");
                    // The bank is read from the account object just loaded, so RECBANKID matches
                    // the account that was found.
                    row.DataEntity["RECBANKID_Id"] = (row.DataEntity["RECBANKACNTID"] as DynamicObject)["BANKID_Id"];
                    row.DataEntity["RECBANKID"] = (row.DataEntity["RECBANKACNTID"] as DynamicObject)["BANKID"];
                }
                //往来单位，先客户在其他往来单位
                string sql = string.Format("SELECT A.FCUSTID FROM T_BD_CUSTOMER A INNER JOIN T_BD_CUSTOMER_L B ON A.FCUSTID=B.FCUSTID AND B.FLOCALEID={1} WHERE B.FNAME=@FName AND A.FUSEORGID={0}", Convert.ToInt64(source["FCollectBillOrgId"]), this.Context.UserLocale.LCID);
                //往来单位先查客户，再查供应商
                var customerId = DBUtils.ExecuteScalar<long>(this.Context, sql, 0, new SqlParam("@FName", KDDbType.String, Convert.ToString(source["FApplicantAcName"])));
                // The name must exactly match the customer's name in the current user's locale,
                // within the collecting org, and 0 is the default result when nothing matches. A
                // result of 0 sends the lookup on to suppliers, and if neither matches, the
                // counterparty fields keep their converted values.
                if(customerId != 0)
                {
                    row.DataEntity["FCONTACTUNITTYPE"] = "BD_Customer";
                    row.DataEntity["FCONTACTUNIT_Id"] = customerId;
                    row.DataEntity["FCONTACTUNIT"] = Kingdee.K3.FIN.Core.FINCommonFunc.GetDynamicObject(this.Context, customerId, "BD_Customer");
                }
                else
                {
                    sql = string.Format("SELECT A.FSUPPLIERID FROM T_BD_SUPPLIER A INNER JOIN T_BD_SUPPLIER_L B ON A.FSUPPLIERID=B.FSUPPLIERID AND B.FLOCALEID={1} WHERE B.FNAME=@FName AND A.FUSEORGID={0}", Convert.ToInt64(source["FCollectBillOrgId"]), this.Context.UserLocale.LCID);
                    var supplierId = DBUtils.ExecuteScalar<long>(this.Context, sql, 0, new SqlParam("@FName", KDDbType.String, Convert.ToString(source["FApplicantAcName"])));
                    if(supplierId != 0)
                    {
                        row.DataEntity["FCONTACTUNITTYPE"] = "BD_Supplier";
                        row.DataEntity["FCONTACTUNIT_Id"] = supplierId;
                        row.DataEntity["FCONTACTUNIT"] = Kingdee.K3.FIN.Core.FINCommonFunc.GetDynamicObject(this.Context, supplierId, "BD_Supplier");
                    }
                }
                // The default currency and rate type come from the payment org on the new bill. If
                // this returns null, currency, rate and amounts are left untouched, but BankSingin
                // is still set.
                var dy = Kingdee.K3.FIN.ServiceHelper.CommonServiceHelper.GetDefCurrencyAndExchangeTypeByBizOrgID(this.Context, Convert.ToInt64(row.DataEntity["FPAYORGID_Id"]), 0);
                if(dy != null)
                {
                    var currencyId = Convert.ToInt64(row.DataEntity["CURRENCYID_Id"]);
                    var mainBookCurId = Convert.ToInt64(dy["FCyForID"]);
                    var exchangeTypeId = Convert.ToInt64(dy["FRateType"]);
                    var funDate = new DateTime?(Convert.ToDateTime(row.DataEntity["Date"]));
                    row.DataEntity["MainBookCurId_Id"] = mainBookCurId;
                    if(mainBookCurId != 0)
                    {
                        row.DataEntity["MainBookCurId"] = Kingdee.K3.FIN.Core.FINCommonFunc.GetDynamicObject(this.Context, mainBookCurId, "BD_Currency");
                    }
                    row.DataEntity["ExchangeTypeId_Id"] = exchangeTypeId;
                    // No rate lookup is needed when the bill has no currency or already uses the
                    // main-book currency, so the rate is 1.
                    if(currencyId == 0L || currencyId.Equals(mainBookCurId))
                    {
                        row.DataEntity["ExchangeRate"] = 1;
                    }
                    else if(!funDate.HasValue)
                    {
                        row.DataEntity["ExchangeRate"] = 0;
                    }
                    else
                    {
                        // Otherwise the rate is the business rate between the two currencies for
                        // the rate type on the bill date.
                        row.DataEntity["ExchangeRate"] = Kingdee.K3.FIN.ServiceHelper.CommonServiceHelper.GetExchangeBusRate(this.Context, currencyId, mainBookCurId, exchangeTypeId, funDate.Value);
                    }
                    var curs = Kingdee.K3.FIN.App.Core.CommonFunction.GetCurrencyData(this.Context, mainBookCurId);
                    // Two decimals and ordinary rounding are used when the main-book currency
                    // returns no data row.
                    int amountDigits = 2;
                    var roundType = BOS.Core.Enums.BOSEnums.Enu_RoundType.Round;
                    if(!ObjectUtils.IsNullOrEmptyOrWhiteSpace(curs))
                    {
                        amountDigits = Convert.ToInt32(curs[0]["FAMOUNTDIGITS"]);
                        roundType = (BOS.Core.Enums.BOSEnums.Enu_RoundType)Convert.ToInt32(curs[0]["FROUNDTYPE"]);
                    }
                    // 计算折本金额
                    row.DataEntity["PARAMOUNT"] = BOS.Core.Util.FieldFormatterUtil.MathRound(Convert.ToDecimal(row.DataEntity["PARAMOUNTFOR"]) * Convert.ToDecimal(row.DataEntity["ExchangeRate"]), roundType, amountDigits);
                    // PARAMOUNTFOR 1000 at rate 6.5 gives PARAMOUNT 6500.00, and 1234.567 at rate
                    // 1 with two digits gives 1234.57. The due and trade amounts start equal to
                    // this local par amount.
                    row.DataEntity["DUEAMOUNT"] = row.DataEntity["PARAMOUNT"];
                    row.DataEntity["TRADEAMOUNT"] = row.DataEntity["PARAMOUNT"];
                }
                // Set on every generated bill, whatever the lookups above found.
                row.DataEntity["BankSingin"] = true;
            }
        }
        /// <summary>
        /// 获取账户的主键
        /// </summary>
        /// <param name="ctxt"></param>
        /// <param name="bankAcntNumber"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        private long GetBasicDataId(Context ctxt, string bankAcntNumber, long orgId)
        {
            // Queries bank accounts by number, passed as a parameter, within the given org.
            // Returns the first match's FBANKACNTID, or 0 when there is none.
            QueryBuilderParemeter queryParam = new QueryBuilderParemeter();
            queryParam.FormId = "CN_BANKACNT";
            queryParam.SelectItems = SelectorItemInfo.CreateItems("FBANKACNTID");
            queryParam.FilterClauseWihtKey = string.Format(" FNUMBER= @FNumber and FUSEORGID={0}", orgId);
            //acntDy为存在唯一匹配关系的银行信息
            var acntDy = QueryServiceHelper.GetDynamicObjectCollection(ctxt, queryParam, new List<SqlParam> { new SqlParam("@FNumber", KDDbType.String, bankAcntNumber) });
            if(acntDy == null || acntDy.Count == 0)
            {
                return 0;
            }
            return BillExtension.GetValue<long>(acntDy[0], "FBANKACNTID");
        }
    }
}

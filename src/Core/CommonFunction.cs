/*
 * Static helpers of the bank module: the hint shown when an audited bill has no line that can go
 * to the bank, the ordered payee fields to sign for each form, the SHA-256 hex signature of
 * payment text, and a lookup of saved receive plans by bank account number. The methods share no
 * state. FindAccountPlan is the only one that touches the database, and it does so through
 * parameterised SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.Common.Core.ObjectWB;

namespace Kingdee.K3.FIN.WB.App.Core
{
    /// <summary>
    /// 网银公共方法
    /// </summary>
    public static class CommonFunction
    {
        /// <summary>
        /// 审核的单据中没有可提交银行的分录时的提示
        /// </summary>
        public static string ReturnHintMessWhenNoRow()
        {
            return "没有可以提交银行的分录：分录的结算方式须为银行结算并支持银企直联支付。";
        }

        /// <summary>
        /// 各单据签名的付款字段，顺序固定：提交银行校验所读的对方账户字段
        /// </summary>
        public static List<SignatureField> GetSignatureField(string formId)
        {
            string[] keys;
            // The four payable forms share the opposite account number and name; each other listed
            // form signs one account field. An unknown form id gets an empty list, not an error.
            switch (formId)
            {
                case "AP_PAYBILL":
                case "AR_REFUNDBILL":
                case "SC_PAYSETTLEBILL":
                case "SC_LINKPAYBILL":
                    keys = new[] { "FOPPOSITEBANKACCOUNT", "FOPPOSITECCOUNTNAME" };
                    break;
                case "CN_BANKTRANSBILL":
                    keys = new[] { "FTOBANKACNTID" };
                    break;
                case "SC_FundsDown":
                    keys = new[] { "FOrgAccountID" };
                    break;
                case "SC_FundsTransf":
                    keys = new[] { "FENTRYBANKActID" };
                    break;
                case "SC_FundsUp":
                    keys = new[] { "FBankActID" };
                    break;
                case "SC_TransferRepay":
                case "CN_InnerAccountAdjust":
                    keys = new[] { "FOPPBANKACCTID" };
                    break;
                default:
                    keys = new string[0];
                    break;
            }
            // Each key becomes a SignatureField in switch order, so "AP_PAYBILL" gives
            // FOPPOSITEBANKACCOUNT then FOPPOSITECCOUNTNAME.
            return keys.Select(k => new SignatureField { FieldKey = k }).ToList();
        }

        /// <summary>
        /// 付款信息签名：UTF-8文本的SHA-256摘要（十六进制）
        /// </summary>
        public static string GetPaymentInfoSignature(string text)
        {
            // The text is encoded as UTF-8 and hashed, and the 32 bytes become 64 uppercase hex
            // characters. Equal text always gives the same signature, and any change to the text
            // changes it.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// 使用这些银行账号的已存收款方案：fid、ACCNUMBER、FCURRENCYID、FNUMBER
        /// </summary>
        public static DynamicObjectCollection FindAccountPlan(Context ctx, IEnumerable<string> accountNumbers)
        {
            var numbers = accountNumbers.ToList();
            // With no numbers, an empty collection is returned and no query runs.
            if (numbers.Count == 0)
            {
                return new DynamicObjectCollection();
            }
            // Adds one placeholder per number, so ["A","B"] gives IN (@n0,@n1), bound by the same
            // indexes below. The joins run plan, then entry, then bank account, so a plan gets one
            // row for each entry whose account matches.
            string sql = string.Format(@"SELECT P.FID AS fid, A.FNUMBER AS ACCNUMBER, P.FCURRENCYID, P.FNUMBER FROM T_WB_RECEIVEPLAN P
                INNER JOIN T_WB_RECEIVEPLANENTRY E ON E.FID=P.FID INNER JOIN T_CN_BANKACNT A ON A.FBANKACNTID=E.FBANKACCOUNTID
                WHERE A.FNUMBER IN ({0})", string.Join(",", numbers.Select((n, i) => "@n" + i)));
            return DBUtils.ExecuteDynamicObject(ctx, sql, numbers.Select((n, i) => new SqlParam("@n" + i, KDDbType.String, n)).ToArray());
        }
    }
}

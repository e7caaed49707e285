/*
 * After electronic statements are converted to bank statements, strips the time part from each
 * transaction date on every generated bill's CN_BANKACNTSTATEENTRY rows.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BillConvert
{
    /// <summary>
    /// 电子对账单生成银行对账单
    /// </summary>
    [Description("电子对账单To银行对账单")]
    public class ElectCheckToBankCheckConvert : Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.AbstractConvertPlugIn
    {
        private readonly string FBillHead = "FBillHead";
        public override void AfterConvert(AfterConvertEventArgs e)
        {
            base.AfterConvert(e);
            ExtendedDataEntity[] billHeads = e.Result.FindByEntityKey(FBillHead);
            for (int i = 0; i < billHeads.Length; i++)
            {
                DynamicObjectCollection statementEntry = billHeads[i]["CN_BANKACNTSTATEENTRY"] as DynamicObjectCollection;
                foreach (var row in statementEntry)
                {
                    // Formatting with ToShortDateString and parsing the result back drops the
                    // time, so 14:30 on a day becomes midnight of that day; a null date converts
                    // to DateTime.MinValue.
                    row["FTRANSDATE"] = Convert.ToDateTime(Convert.ToDateTime(row["FTRANSDATE"]).ToShortDateString());
                }
            }
        }
    }
}

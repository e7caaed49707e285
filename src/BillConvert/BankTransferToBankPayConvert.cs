/*
 * Conversion plug-in for bank transfer bills; AfterConvert only calls the base, so the converted
 * bills are exactly what the conversion rule produces.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System.ComponentModel;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BillConvert
{
    /// <summary>
    /// 银行转账单生成银行对账单
    /// </summary>
    [Description("银行转账单To银行对账单")]
    public class BankTransferToBankPayConvert : Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.AbstractConvertPlugIn
    {
        public override void AfterConvert(AfterConvertEventArgs e)
        {
            base.AfterConvert(e);
        }
    }
}

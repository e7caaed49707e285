/*
 * Records payee bank details from a bill's entry rows into history when the bill is audited. The
 * base class loads the payee fields. At the end of the operation transaction, it passes the
 * audited entities and the entry table name to SaveHistoryRecBankInfo, whose AutoGenData writes
 * the records. The three subclasses differ only in the entry table name they set in their
 * constructors. That name also decides which organization field is loaded.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.K3.FIN.WB.App.Core;
using System.ComponentModel;
namespace Kingdee.K3.FIN.WB.App.ServicePlugIn
{
    /// <summary>
    /// 单据审核时自动保存历史收款方信息
    /// </summary>
    public class SaveRecBankWhenAudit : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Names the entry table the history is read from. Each subclass sets it when it is
        /// created, so it is known when properties are prepared.
        /// </summary>
        public string BillEntry_ORM { get; set; }
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            //自动保存历史收款方信息
            e.FieldKeys.Add("FProvince");
            e.FieldKeys.Add("FCity");
            e.FieldKeys.Add("FDistrict");
            e.FieldKeys.Add("FBankTypeRec");
            e.FieldKeys.Add("FOPPOSITEBANKNAME");
            e.FieldKeys.Add("FNProvince");
            e.FieldKeys.Add("FNCity");
            e.FieldKeys.Add("FNDistrict");
            e.FieldKeys.Add("FCountry");
            e.FieldKeys.Add("FBankDetail");
            e.FieldKeys.Add("FDistrictCode");
            e.FieldKeys.Add("FOpenAddressRec");
            e.FieldKeys.Add("FOPPOSITEBANKACCOUNT");
            e.FieldKeys.Add("FOPPOSITECCOUNTNAME");// 对方账户名称
            e.FieldKeys.Add("FRecType");// 账户类型
            e.FieldKeys.Add("FCNAPS");
            e.FieldKeys.Add("FPayType");
            e.FieldKeys.Add("FRECTUNITTYPE");          
            e.FieldKeys.Add("FRECTUNIT");
            e.FieldKeys.Add("FSwiftCode");
            
            // The pay settle bill keeps its finance organization in FFUNDSORGID. Every other entry
            // name, including an unset one, loads FSETTLEORGID instead.
            if (BillEntry_ORM == "PAYSETTLEBILLENTRY")
            {//付款结算单使用的财务组织字段
                e.FieldKeys.Add("FFUNDSORGID");
            }
            else e.FieldKeys.Add("FSETTLEORGID");
        }
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);
            //保存历史收款方信息
            GenDataBasic generator = new SaveHistoryRecBankInfo(e.DataEntitys, BillEntry_ORM);
            generator.AutoGenData(this.Context);
        }
    }
    [Description("付款结算单单审核时候自动保存历史收款方信息")]
    public class SaveRecBankFromPaySettleBill : SaveRecBankWhenAudit
    {
        public SaveRecBankFromPaySettleBill()
        {
            // This entry name also makes OnPreparePropertys load FFUNDSORGID instead of
            // FSETTLEORGID.
            BillEntry_ORM = "PAYSETTLEBILLENTRY";
        }
    }
    [Description("收款退款单审核时候自动保存历史收款方信息")]
    public class SaveRecBankFromRefundBill : SaveRecBankWhenAudit
    {
        public SaveRecBankFromRefundBill()
        {
            // Refund bills fall into the default branch and load FSETTLEORGID as their
            // organization field.
            BillEntry_ORM = "REFUNDBILLENTRY";
        }
    }
    [Description("付款单审核时候自动保存历史收款方信息")]
    public class SaveRecBankFromPayBill : SaveRecBankWhenAudit
    {
        public SaveRecBankFromPayBill()
        {
            // Pay bills also load FSETTLEORGID as their organization field.
            BillEntry_ORM = "PAYBILLENTRY";
        }
    }
}

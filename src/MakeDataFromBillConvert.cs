/*
 * Base operation plug-in holding settable source form, target form and conversion rule keys for
 * its subclasses; it adds no behaviour of its own.
 */
namespace Kingdee.K3.FIN.WB.App.ServicePlugIn
{
    public class MakeDataFromBillConvert : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 源单标识
        /// </summary>
        public string SourceFormID { get; set; }
        /// <summary>
        /// 目标单标识
        /// </summary>
        public string TargetFormId { get; set; }
        /// <summary>
        /// 转换规则
        /// </summary>
        public string ConvertRuleKey { get; set; }
    }
}

/*
 * Operation plug-in that inherits MakeDataFromBillConvert and adds no members.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BasicData
{
    public class MakeHisotryBankInfo : MakeDataFromBillConvert 
    {

    }
}

/*
 * Holds one field key, as built by CommonFunction.GetSignatureField.
 */
namespace Kingdee.K3.FIN.WB.Common.Core.ObjectWB
{
    /// <summary>
    /// 签名字段
    /// </summary>
    public class SignatureField
    {
        public string FieldKey { get; set; }
    }
}

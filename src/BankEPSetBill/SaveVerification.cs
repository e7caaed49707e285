/*
 * Checks bank-enterprise connection settings when they are saved. The operation plug-in registers
 * a validator on the FSetEntity entry, and the platform passes that entry's rows to Validate. Each
 * row's service IP and port are tested against anchored regular expressions. Every failing field
 * adds its own error, so one row can collect two, and the message shows the row number as RowIndex
 * + 1.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Kingdee.K3.FIN.WB.App.ServicePlugIn.BankEPSetBill
{
    /// <summary>
    /// 银企互联设置校验服务插件
    /// </summary>
    [Description("银企互联设置保存时校验操作服务插件")]
    public class SaveVerification : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 校验器注册
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            ServiceIPValidator ipValidator = new ServiceIPValidator();
            // Binding the validator to FSetEntity makes it check the rows of that entry rather
            // than the bill header.
            ipValidator.EntityKey = "FSetEntity";
            e.Validators.Add(ipValidator);
        }
    }
    /// <summary>
    /// IP校验器
    /// </summary>
    public class ServiceIPValidator : AbstractValidator
    {
        /// <summary>
        /// 校验服务地址
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(Kingdee.BOS.Core.ExtendedDataEntity[] dataEntities, ValidateContext validateContext, BOS.Context ctx)
        {
            if(dataEntities == null || dataEntities.Length < 1)
            {
                return;
            }
            foreach(var row in dataEntities)
            {
                // Convert.ToString turns a null field into an empty string, which fails the
                // pattern and is reported as a format error instead of throwing.
                var service = Convert.ToString(row["FServiceIP"]);
                if(!IsIP(service))
                {
                    ValidationErrorInfo vfo = new ValidationErrorInfo(string.Empty, Convert.ToString(row["Id"]), row.DataEntityIndex, row.RowIndex, Convert.ToString(row["Id"]), string.Format(ResManager.LoadKDString("第{0}行，银企互联IP地址格式有误！（格式例如：0.0.0.0）", "003278000021869", SubSystemType.FI, new object[0]), Convert.ToString(row.RowIndex + 1)), ResManager.LoadKDString("格式校验", "003278000021871", SubSystemType.FI, new object[0]), ErrorLevel.Error);
                    validateContext.AddError(row, vfo);
                }
                var port = Convert.ToString(row["FServicePort"]);
                if(!IsPort(port))
                {
                    ValidationErrorInfo vfo = new ValidationErrorInfo(string.Empty, Convert.ToString(row["Id"]), row.DataEntityIndex, row.RowIndex, Convert.ToString(row["Id"]), string.Format(ResManager.LoadKDString("第{0}行，银企互联端口号格式有误！（格式：0-65535）", "003278000021870", SubSystemType.FI, new object[0]), Convert.ToString(row.RowIndex + 1)), ResManager.LoadKDString("格式校验", "003278000021871", SubSystemType.FI, new object[0]), ErrorLevel.Error);
                    validateContext.AddError(row, vfo);
                }
            }
        }
        /// <summary>
        /// 是否IP正则
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static bool IsIP(string ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
        /// <summary>
        /// 是否端口正则
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private static bool IsPort(string port)
        {
            // The alternatives run from one digit up to 6553[0-5], so 0–65535 pass while "65536"
            // and "080" fail; a leading zero is accepted only as the single digit 0.
            return Regex.IsMatch(port, @"^([0-9]|[1-9]\d{1,3}|[1-5]\d{4}|6[0-4]\d{3}|65[0-4]\d{2}|655[0-2]\d|6553[0-5])$");
        }
    }
}

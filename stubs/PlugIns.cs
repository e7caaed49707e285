// Stand-in of the host platform: the plug-in bases, their event arguments, validators, operation
// results and options, and the form metadata that the plug-ins read. Only the called members are here.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        /// <summary>The form's name by LCID.</summary>
        public Dictionary<int, string> Name { get; } = new Dictionary<int, string>();
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public string Key { get; set; }
        public DynamicMetadata DynamicProperty { get; set; }
    }

    public class BaseDataField : Field
    {
        /// <summary>The property that holds the referenced object's id.</summary>
        public DynamicMetadata RefIDDynamicProperty { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    public class BusinessInfo
    {
        private readonly Form form = new Form();

        /// <summary>A form named in the context's language (LCID 2052), whose main organisation is the
        /// base-data field of that key, kept in the property of the key without its leading F.</summary>
        public BusinessInfo(string formId, string formName, string mainOrgKey = null)
        {
            form.Id = formId;
            form.Name[2052] = formName;
            if (mainOrgKey != null)
            {
                string property = mainOrgKey.Substring(1);
                MainOrgField = new BaseDataField { Key = mainOrgKey, DynamicProperty = new DynamicMetadata(property), RefIDDynamicProperty = new DynamicMetadata(property + "_Id") };
            }
        }

        public Field MainOrgField { get; }

        public Form GetForm()
        {
            return form;
        }
    }

    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }
        public List<SelectorItemInfo> SelectItems { get; set; }
        public string FilterClauseWihtKey { get; set; }
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public static List<SelectorItemInfo> CreateItems(string keys)
        {
            return new List<string>(keys.Split(',')).ConvertAll(k => new SelectorItemInfo(k.Trim()));
        }
    }
}

namespace Kingdee.BOS.Orm
{
    public class OperateOption
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        private object callBackParameter;
        private Func<object, object> callBack;

        public void SetVariableValue(string name, object value)
        {
            variables[name] = value;
        }

        public bool ContainsVariable(string name)
        {
            return variables.ContainsKey(name);
        }

        public void SetCallBackFunc(object parameter, Func<object, object> func)
        {
            callBackParameter = parameter;
            callBack = func;
        }

        /// <summary>Host side: the workflow invokes the callback a plug-in left, later on.</summary>
        public object InvokeCallBackFunc()
        {
            return callBack?.Invoke(callBackParameter);
        }
    }

    public class CallBackFuncInParameter<T>
    {
        public T InputParam { get; set; }
    }

    public class CallBackFuncOutParameter<T>
    {
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum MessageType
    {
        None,
        Normal,
        Attention,
        Warning
    }

    public class OperateResult
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public bool SuccessStatus { get; set; }
        public object PKValue { get; set; }
    }

    public interface IOperationResult
    {
        List<OperateResult> OperateResult { get; set; }
        bool IsShowMessage { get; set; }
        List<ValidationErrorInfo> ValidationErrors { get; }
    }

    public class OperationResult : IOperationResult
    {
        public List<OperateResult> OperateResult { get; set; } = new List<OperateResult>();
        public bool IsShowMessage { get; set; }
        public List<ValidationErrorInfo> ValidationErrors { get; } = new List<ValidationErrorInfo>();
    }
}

namespace Kingdee.BOS.Core.Validation
{
    public enum ErrorLevel
    {
        Error,
        FatalError
    }

    public class ValidationErrorInfo
    {
        /// <summary>
        /// This stub keeps only the bill id, entity index and message, and drops the field key, row
        /// index, id, title and level passed in, unlike the platform class, which exposes those as
        /// properties too.
        /// </summary>
        public ValidationErrorInfo(string displayToFieldKey, string billPKID, int dataEntityIndex, int rowIndex, string id, string message, string title, ErrorLevel level)
        {
            BillPKID = billPKID;
            DataEntityIndex = dataEntityIndex;
            Message = message;
        }

        public string BillPKID { get; }
        public int DataEntityIndex { get; }
        public string Message { get; }
    }

    public class ValidateContext
    {
        public List<ValidationErrorInfo> Errors { get; } = new List<ValidationErrorInfo>();

        public void AddError(object dataEntity, ValidationErrorInfo error)
        {
            Errors.Add(error);
        }
    }

    public abstract class AbstractValidator
    {
        public string EntityKey { get; set; }
        public bool AlwaysValidate { get; set; }
        public Context Context { get; set; }

        public abstract void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx);
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class PreparePropertysEventArgs
    {
        public List<string> FieldKeys { get; } = new List<string>();
    }

    public class AddValidatorsEventArgs
    {
        public List<AbstractValidator> Validators { get; } = new List<AbstractValidator>();
    }

    public class OnPrepareOperationServiceEventArgs
    {
    }

    public class OperationTransactionArgs
    {
        public OperationTransactionArgs(DynamicObject[] dataEntitys)
        {
            DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; }
    }

    public class BeginOperationTransactionArgs : OperationTransactionArgs
    {
        public BeginOperationTransactionArgs(DynamicObject[] dataEntitys) : base(dataEntitys) { }
    }

    public class EndOperationTransactionArgs : OperationTransactionArgs
    {
        public EndOperationTransactionArgs(DynamicObject[] dataEntitys) : base(dataEntitys) { }
    }

    public class AfterExecuteOperationTransaction : OperationTransactionArgs
    {
        public AfterExecuteOperationTransaction(DynamicObject[] dataEntitys) : base(dataEntitys) { }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractOperationServicePlugIn
    {
        public Context Context { get; set; }
        public BusinessInfo BusinessInfo { get; set; }
        public OperateOption Option { get; set; }
        public IOperationResult OperationResult { get; set; }

        public virtual void OnPreparePropertys(PreparePropertysEventArgs e) { }
        public virtual void InitializeOperationResult(IOperationResult result) { OperationResult = result; }
        public virtual void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e) { }
        public virtual void OnAddValidators(AddValidatorsEventArgs e) { }
        public virtual void BeginOperationTransaction(BeginOperationTransactionArgs e) { }
        public virtual void EndOperationTransaction(EndOperationTransactionArgs e) { }
        public virtual void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e) { }
    }
}

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class QueryBuilderParemeterEventArgs
    {
        public List<SelectorItemInfo> SelectItems { get; } = new List<SelectorItemInfo>();
    }

    public class GetSourceDataEventArgs
    {
        public GetSourceDataEventArgs(DynamicObjectCollection sourceData)
        {
            SourceData = sourceData;
        }

        public DynamicObjectCollection SourceData { get; }
    }

    public class ConvertResult
    {
        private readonly DynamicObject[] bills;

        public ConvertResult(DynamicObject[] bills)
        {
            this.bills = bills;
        }

        public ExtendedDataEntity[] FindByEntityKey(string entityKey)
        {
            return ExtendedDataEntity.Of(bills, entityKey);
        }
    }

    public class AfterConvertEventArgs
    {
        public AfterConvertEventArgs(DynamicObject[] bills)
        {
            Result = new ConvertResult(bills);
        }

        public ConvertResult Result { get; }
    }
}

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn
{
    public abstract class AbstractConvertPlugIn
    {
        public Context Context { get; set; }

        public virtual void OnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e) { }
        public virtual void OnGetSourceData(GetSourceDataEventArgs e) { }
        public virtual void AfterConvert(AfterConvertEventArgs e) { }
    }
}

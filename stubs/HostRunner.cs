// Stand-in of the host platform, host side: creates the database and runs plug-ins the way the
// host does during an operation on a bill or a bill conversion. Not called by the plug-ins.
using System;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS
{
    public static class HostRunner
    {
        /// <summary>A new database file from the host's schema (host.sql) and the given schema
        /// scripts, all beside this assembly; returns a context on it.</summary>
        public static Context CreateDatabase(string databaseFile, params string[] schemaScripts)
        {
            File.Delete(databaseFile);
            var ctx = new Context { DatabaseFile = databaseFile };
            foreach (var script in new[] { "host.sql" }.Concat(schemaScripts))
            {
                HostDb.Execute(ctx, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script)), null);
            }
            return ctx;
        }

        /// <summary>Runs an operation plug-in on the bills. Validation errors stop the operation
        /// before its transaction.</summary>
        public static IOperationResult Run(AbstractOperationServicePlugIn plugIn, Context ctx, BusinessInfo businessInfo, OperateOption option, params DynamicObject[] bills)
        {
            IOperationResult result = new OperationResult();
            plugIn.Context = ctx;
            plugIn.BusinessInfo = businessInfo;
            plugIn.Option = option ?? new OperateOption();
            plugIn.OperationResult = result;
            plugIn.OnPreparePropertys(new PreparePropertysEventArgs());
            plugIn.InitializeOperationResult(result);
            plugIn.OnPrepareOperationServiceOption(new OnPrepareOperationServiceEventArgs());
            var validators = new AddValidatorsEventArgs();
            plugIn.OnAddValidators(validators);
            foreach (var validator in validators.Validators)
            {
                var validateContext = new ValidateContext();
                validator.Context = ctx;
                validator.Validate(ExtendedDataEntity.Of(bills, validator.EntityKey), validateContext, ctx);
                result.ValidationErrors.AddRange(validateContext.Errors);
            }
            if (result.ValidationErrors.Count > 0)
            {
                return result;
            }
            plugIn.BeginOperationTransaction(new BeginOperationTransactionArgs(bills));
            plugIn.EndOperationTransaction(new EndOperationTransactionArgs(bills));
            plugIn.AfterExecuteOperationTransaction(new AfterExecuteOperationTransaction(bills));
            return result;
        }

        /// <summary>Runs a conversion plug-in on the source rows and the bills converted from them.</summary>
        public static void Convert(AbstractConvertPlugIn plugIn, Context ctx, DynamicObjectCollection sourceRows, params DynamicObject[] targetBills)
        {
            plugIn.Context = ctx;
            plugIn.OnQueryBuilderParemeter(new QueryBuilderParemeterEventArgs());
            plugIn.OnGetSourceData(new GetSourceDataEventArgs(sourceRows));
            plugIn.AfterConvert(new AfterConvertEventArgs(targetBills));
        }
    }
}

// Stand-in of the host platform: the finance common services that the plug-ins call, each
// reading or writing a plain table of the context's SQLite database. Only the called members are here.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Microsoft.Data.Sqlite;

namespace Kingdee.K3.FIN.ServiceHelper
{
    public static class CommonServiceHelper
    {
        /// <summary>The organisations that hold the permission item on the form.</summary>
        public static List<long> GetPermissionOrgIdList(Context ctx, string formId, string permissionItemId)
        {
            return HostDb.Query(ctx, "SELECT FORGID FROM T_SEC_PERMISSION WHERE FFORMID=@form AND FPERMISSIONITEMID=@item", new[]
            {
                new SqlParam("@form", KDDbType.String, formId),
                new SqlParam("@item", KDDbType.String, permissionItemId)
            }).Select(r => Convert.ToInt64(r["FORGID"])).ToList();
        }

        /// <summary>FCyForID and FRateType of the organisation's main account book; null when it has none.</summary>
        public static DynamicObject GetDefCurrencyAndExchangeTypeByBizOrgID(Context ctx, long orgId, long acctBookId)
        {
            return HostDb.Query(ctx, "SELECT FCURRENCYID AS FCyForID, FRATETYPE AS FRateType FROM T_BD_ACCOUNTBOOK WHERE FORGID=@org AND FISMAINBOOK=1",
                new[] { new SqlParam("@org", KDDbType.Int64, orgId) }).FirstOrDefault();
        }

        /// <summary>The rate of that type between the two currencies in force on the date; 0 when there is none.</summary>
        public static decimal GetExchangeBusRate(Context ctx, long fromCurrencyId, long toCurrencyId, long rateTypeId, DateTime date)
        {
            var rows = HostDb.Query(ctx, "SELECT FEXCHANGERATE FROM T_BD_RATE WHERE FCYFORID=@from AND FCYTOID=@to AND FRATETYPEID=@type AND FBEGDATE<=@date AND FENDDATE>=@date", new[]
            {
                new SqlParam("@from", KDDbType.Int64, fromCurrencyId),
                new SqlParam("@to", KDDbType.Int64, toCurrencyId),
                new SqlParam("@type", KDDbType.Int64, rateTypeId),
                new SqlParam("@date", KDDbType.String, date.ToString("yyyy-MM-dd"))
            });
            return rows.Count == 0 ? 0m : Convert.ToDecimal(rows[0]["FEXCHANGERATE"]);
        }
    }
}

namespace Kingdee.K3.FIN.App.Core
{
    public static class CommonFunction
    {
        /// <summary>The organisation's start date of the subsystem, a system parameter of the
        /// subsystem; empty when it has none.</summary>
        public static string GetOrgStartDate(Context ctx, long orgId, string subSystem, string parameterName)
        {
            return Convert.ToString(SystemParameterServiceHelper.GetParamter(ctx, orgId, 0, subSystem, parameterName));
        }

        public static DynamicObjectCollection GetCurrencyData(Context ctx, long currencyId)
        {
            return HostDb.Query(ctx, "SELECT FAMOUNTDIGITS, FROUNDTYPE FROM T_BD_CURRENCY WHERE FCURRENCYID=@id",
                new[] { new SqlParam("@id", KDDbType.Int64, currencyId) });
        }
    }

    public static class AppServiceContext
    {
        public static SaveService SaveService { get; } = new SaveService();
    }

    public class SaveService
    {
        /// <summary>Writes each object's plain values to the table of its type, keyed by its id
        /// (column FID). A value goes to the column of its name, else of its name with a leading F;
        /// values without a column are left out. An object the database refuses is left unsaved
        /// and reported as a validation error of the result.</summary>
        public IOperationResult Save(Context ctx, DynamicObject[] dataEntities)
        {
            IOperationResult result = new OperationResult();
            foreach (var data in dataEntities)
            {
                string table = data.DynamicObjectType.Name;
                var columns = new HashSet<string>(HostDb.Query(ctx, "SELECT name FROM pragma_table_info(@t)", new[] { new SqlParam("@t", KDDbType.String, table) })
                    .Select(r => Convert.ToString(r["name"])), StringComparer.OrdinalIgnoreCase);
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var property in data.DynamicObjectType.Properties)
                {
                    string column = columns.Contains(property.Key) ? property.Key : "F" + property.Key;
                    if (columns.Contains(column) && !(property.Value is DynamicObject) && !(property.Value is DynamicObjectCollection))
                    {
                        values[column] = property.Value;
                    }
                }
                var parameters = values.Keys.Select((c, i) => new SqlParam("@p" + i, KDDbType.String, values[c])).ToList();
                parameters.Add(new SqlParam("@id", KDDbType.Int64, data["Id"]));
                string set = string.Join(",", values.Keys.Select((c, i) => c + "=@p" + i));
                try
                {
                    if (HostDb.Execute(ctx, string.Format("UPDATE {0} SET {1} WHERE FID=@id", table, set), parameters) == 0)
                    {
                        HostDb.Execute(ctx, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(",", values.Keys), string.Join(",", values.Keys.Select((c, i) => "@p" + i))), parameters);
                    }
                }
                catch (SqliteException ex)
                {
                    string id = Convert.ToString(data["Id"]);
                    result.ValidationErrors.Add(new ValidationErrorInfo("", id, 0, 0, id, ex.Message, "", ErrorLevel.Error));
                }
            }
            return result;
        }
    }
}

namespace Kingdee.K3.FIN.Core
{
    public static class FINCommonFunc
    {
        /// <summary>The row of the form's view whose FID is the id; null when there is none.</summary>
        public static DynamicObject GetDynamicObject(Context ctx, object id, string formId)
        {
            return HostDb.Query(ctx, string.Format("SELECT * FROM {0} WHERE FID=@id", formId), new[] { new SqlParam("@id", KDDbType.Int64, id) }).FirstOrDefault();
        }
    }

    public static class BillExtension
    {
        public static T GetValue<T>(this DynamicObject data, string name)
        {
            object value = data[name];
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}

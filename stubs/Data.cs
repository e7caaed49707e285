// Stand-in of the host platform: data access and the platform's query and parameter services,
// all kept in the context's SQLite database. Only the called members are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String,
        Int32,
        Int64
    }

    public class SqlParam
    {
        /// <summary>
        /// The type argument is dropped, so SQLite gets each value with its own .NET type, while
        /// the platform's SqlParam keeps the declared database type.
        /// </summary>
        public SqlParam(string name, KDDbType dbType, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>One UPDATE per row of the table; SET and WHERE values come from the named columns.</summary>
    public class BatchSqlParam
    {
        public BatchSqlParam(string tableName, DataTable data, string whereSql)
        {
            TableName = tableName;
            Data = data;
        }

        public string TableName { get; }
        public DataTable Data { get; }
        public string TableAliases { get; set; }
        internal List<KeyValuePair<string, string>> SetExpressions { get; } = new List<KeyValuePair<string, string>>();
        internal List<KeyValuePair<string, string>> WhereExpressions { get; } = new List<KeyValuePair<string, string>>();

        public void AddSetExpression(string fieldName, KDDbType dbType, string columnName)
        {
            SetExpressions.Add(new KeyValuePair<string, string>(fieldName, columnName));
        }

        public void AddWhereExpression(string fieldName, KDDbType dbType, string columnName, string tableAlias)
        {
            WhereExpressions.Add(new KeyValuePair<string, string>(fieldName, columnName));
        }
    }

    /// <summary>Connections to the context's database, and rows read as DynamicObjects.</summary>
    internal static class HostDb
    {
        public static SqliteConnection Open(Context ctx)
        {
            var connection = new SqliteConnection("Data Source=" + ctx.DatabaseFile);
            connection.Open();
            return connection;
        }

        public static SqliteCommand Command(SqliteConnection connection, string sql, IEnumerable<SqlParam> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var p in parameters ?? Enumerable.Empty<SqlParam>())
            {
                command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            }
            return command;
        }

        public static int Execute(Context ctx, string sql, IEnumerable<SqlParam> parameters)
        {
            using (var connection = Open(ctx))
            {
                return Command(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>Runs the statements, each with its parameters, in one transaction.</summary>
        public static void ExecuteAll(Context ctx, IEnumerable<(string Sql, IEnumerable<SqlParam> Parameters)> statements)
        {
            using (var connection = Open(ctx))
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var statement in statements)
                {
                    Command(connection, statement.Sql, statement.Parameters).ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        public static DynamicObjectCollection Query(Context ctx, string sql, IEnumerable<SqlParam> parameters)
        {
            var rows = new DynamicObjectCollection();
            using (var connection = Open(ctx))
            using (var reader = Command(connection, sql, parameters).ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new DynamicObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}

namespace Kingdee.BOS.App.Data
{
    public static class DBUtils
    {
        public static T ExecuteScalar<T>(Context ctx, string sql, T defaultValue, params SqlParam[] parameters)
        {
            using (var connection = HostDb.Open(ctx))
            {
                object value = HostDb.Command(connection, sql, parameters).ExecuteScalar();
                return value == null || value is DBNull ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public static int Execute(Context ctx, string sql, List<SqlParam> parameters)
        {
            return HostDb.Execute(ctx, sql, parameters);
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, params SqlParam[] parameters)
        {
            return HostDb.Query(ctx, sql, parameters);
        }

        /// <summary>Runs the statements in one transaction.</summary>
        public static void ExecuteBatch(Context ctx, List<string> sqls, int batchSize)
        {
            HostDb.ExecuteAll(ctx, sqls.Select(sql => (sql, Enumerable.Empty<SqlParam>())));
        }

        public static void BatchUpdate(Context ctx, BatchSqlParam param, string sql)
        {
            string set = string.Join(",", param.SetExpressions.Select(x => x.Key + "=@" + x.Value));
            string where = string.Join(" AND ", param.WhereExpressions.Select(x => x.Key + "=@" + x.Value));
            string update = string.Format("UPDATE {0} SET {1} WHERE {2}", param.TableName, set, where);
            var columns = param.SetExpressions.Concat(param.WhereExpressions).Select(x => x.Value).ToList();
            HostDb.ExecuteAll(ctx, param.Data.Rows.Cast<DataRow>().Select(row => (update, columns.Select(c => new SqlParam("@" + c, KDDbType.String, row[c])))));
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    using Kingdee.BOS.App.Data;

    public static class QueryServiceHelper
    {
        /// <summary>SELECT the items FROM the table or view named by the form id WHERE the filter.</summary>
        public static DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter param, List<SqlParam> paramList = null)
        {
            string sql = string.Format("SELECT {0} FROM {1}", string.Join(",", param.SelectItems.Select(s => s.Key)), param.FormId);
            if (!string.IsNullOrWhiteSpace(param.FilterClauseWihtKey))
            {
                sql += " WHERE " + param.FilterClauseWihtKey;
            }
            return HostDb.Query(ctx, sql, paramList);
        }
    }

    public static class SystemParameterServiceHelper
    {
        public static object GetParamter(Context ctx, long orgId, long acctBookId, string formId, string parameterName, object defaultValue = null)
        {
            var rows = HostDb.Query(ctx, "SELECT FVALUE FROM T_BAS_SYSPARAMETER WHERE FORGID=@org AND FACCTBOOKID=@book AND FFORMID=@form AND FKEY=@key", new[]
            {
                new SqlParam("@org", KDDbType.Int64, orgId),
                new SqlParam("@book", KDDbType.Int64, acctBookId),
                new SqlParam("@form", KDDbType.String, formId),
                new SqlParam("@key", KDDbType.String, parameterName)
            });
            return rows.Count == 0 ? defaultValue : rows[0]["FVALUE"];
        }
    }
}

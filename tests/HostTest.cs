/*
 * Serves as the base class for the tests below. Each test instance gets its own SQLite file in the
 * temp folder, built by HostRunner from EBank.sql, and xUnit's Dispose call after every test
 * deletes that file. The helpers run SQL or read rows with positional parameters, and wrap entry
 * rows in a collection for the bills handed to plug-ins.
 */
using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Microsoft.Data.Sqlite;

namespace EBankPlugIns.Tests
{
    /// <summary>Each test gets a fresh stand-in database with the host's and the e-banking schema.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly Context Ctx = HostRunner.CreateDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), "EBank.sql");

        public void Dispose()
        {
            // Pooled connections can keep the file open, so the pools are cleared first or the
            // delete may fail.
            SqliteConnection.ClearAllPools();
            File.Delete(Ctx.DatabaseFile);
        }

        /// <summary>Runs the SQL with the values as @p0, @p1, ...</summary>
        protected void Sql(string sql, params object[] values)
        {
            DBUtils.Execute(Ctx, sql, values.Select((v, i) => new SqlParam("@p" + i, KDDbType.String, v)).ToList());
        }

        protected static DynamicObjectCollection Entries(params DynamicObject[] rows)
        {
            var collection = new DynamicObjectCollection();
            collection.AddRange(rows);
            return collection;
        }

        protected DynamicObjectCollection Rows(string sql, params object[] values)
        {
            // Takes the same positional parameters as Sql and gives back the rows as dynamic
            // objects, read by column name.
            return DBUtils.ExecuteDynamicObject(Ctx, sql, values.Select((v, i) => new SqlParam("@p" + i, KDDbType.String, v)).ToArray());
        }
    }
}

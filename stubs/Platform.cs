// Stand-in of the host platform: context, data entities, resources and utilities that the
// plug-ins call. Only the called members are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS
{
    public class Context
    {
        public CultureInfo UserLocale { get; set; } = new CultureInfo("zh-CN");

        /// <summary>The SQLite database file that holds this context's data.</summary>
        public string DatabaseFile { get; set; }
    }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>Property bag: names are matched without regard to case; a property never set reads null.</summary>
    public class DynamicObject
    {
        public DynamicObject(string typeName = "")
        {
            DynamicObjectType = new DynamicObjectType(typeName);
        }

        public DynamicObjectType DynamicObjectType { get; }

        public object this[string name]
        {
            get { return DynamicObjectType.Properties.TryGetValue(name, out var value) ? value : null; }
            set { DynamicObjectType.Properties[name] = value; }
        }
    }

    public class DynamicObjectType
    {
        public DynamicObjectType(string name)
        {
            Name = name;
        }

        /// <summary>The table the objects of this type are kept in.</summary>
        public string Name { get; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicMetadata
    {
        public DynamicMetadata(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Kingdee.BOS.Core
{
    /// <summary>A bill or entry row handed to validators and conversion plug-ins.</summary>
    public class ExtendedDataEntity
    {
        public ExtendedDataEntity(DynamicObject dataEntity, int dataEntityIndex, int rowIndex)
        {
            DataEntity = dataEntity;
            DataEntityIndex = dataEntityIndex;
            RowIndex = rowIndex;
        }

        public DynamicObject DataEntity { get; }
        public int DataEntityIndex { get; }
        public int RowIndex { get; }

        public object this[string name]
        {
            get { return DataEntity[name]; }
        }

        /// <summary>The bills themselves for "FBillHead", else the rows of the entry of that name on each bill.</summary>
        public static ExtendedDataEntity[] Of(IList<DynamicObject> bills, string entityKey)
        {
            var entities = new List<ExtendedDataEntity>();
            for (int i = 0; i < bills.Count; i++)
            {
                if (entityKey == "FBillHead")
                {
                    entities.Add(new ExtendedDataEntity(bills[i], i, 0));
                    continue;
                }
                var rows = bills[i][entityKey] as DynamicObjectCollection ?? new DynamicObjectCollection();
                for (int j = 0; j < rows.Count; j++)
                {
                    entities.Add(new ExtendedDataEntity(rows[j], i, j));
                }
            }
            return entities.ToArray();
        }
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        FI,
        FIN,
        WB
    }

    public static class ResManager
    {
        /// <summary>The source language is the one language here, so the text is returned as given.</summary>
        public static string LoadKDString(string text, string resourceId, SubSystemType subSystem, params object[] args)
        {
            return text;
        }
    }
}

namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            if (value == null || value is DBNull)
            {
                return true;
            }
            if (value is string text)
            {
                return string.IsNullOrWhiteSpace(text);
            }
            return value is ICollection collection && collection.Count == 0;
        }
    }

    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Kingdee.BOS.Log
{
    public enum LogSubSystem
    {
        PAY
    }

    public static class Logger
    {
        public static void Info(string subSystem, string message)
        {
            Console.Error.WriteLine("[{0}] {1}", subSystem, message);
        }
    }
}

namespace Kingdee.BOS.Core.Enums
{
    public static class BOSEnums
    {
        public enum Enu_RoundType
        {
            Round = 1
        }
    }
}

namespace Kingdee.BOS.Core.Util
{
    using Kingdee.BOS.Core.Enums;

    public static class FieldFormatterUtil
    {
        public static decimal MathRound(decimal value, BOSEnums.Enu_RoundType roundType, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
    }
}

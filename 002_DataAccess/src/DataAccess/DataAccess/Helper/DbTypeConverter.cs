using System;
using System.Collections.Generic;
using System.Data;

namespace DataAccess.Helper
{
    /// <summary>
    /// Maps the CLR type of an entity property to its DbType.
    /// </summary>
    public static class DbTypeConverter
    {
        private static readonly Dictionary<Type, DbType> TypeMap = new Dictionary<Type, DbType>
        {
            { typeof(byte), DbType.Byte },
            { typeof(sbyte), DbType.SByte },
            { typeof(short), DbType.Int16 },
            { typeof(ushort), DbType.UInt16 },
            { typeof(int), DbType.Int32 },
            { typeof(uint), DbType.UInt32 },
            { typeof(long), DbType.Int64 },
            { typeof(ulong), DbType.UInt64 },
            { typeof(float), DbType.Single },
            { typeof(double), DbType.Double },
            { typeof(decimal), DbType.Decimal },
            { typeof(bool), DbType.Boolean },
            { typeof(string), DbType.String },
            { typeof(char), DbType.StringFixedLength },
            { typeof(Guid), DbType.Guid },
            { typeof(DateTime), DbType.DateTime },
            { typeof(DateTimeOffset), DbType.DateTimeOffset },
            { typeof(TimeSpan), DbType.Time },
            { typeof(byte[]), DbType.Binary },
        };

        /// <summary>
        /// Returns the DbType of a CLR type; Nullable&lt;T&gt; is unwrapped and enums map to their underlying type.
        /// </summary>
        public static DbType ConvertFromSystemType(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                t = Enum.GetUnderlyingType(t);
            return TypeMap.TryGetValue(t, out DbType dbType) ? dbType : DbType.Object;
        }
    }
}

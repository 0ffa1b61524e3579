/*
 * Describes one database column and the object property it maps to, with the column's DbType and
 * flags for auto value, identifier and nullable.
 */
using System.Data;

namespace DataAccess
{
    public class ColumnDefinition
    {
        public string? ColumnName { get; set; }
        public string? AssociatedPropertyName { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoValue { get; set; }
        public bool IsIdentifier { get; set; }
        public bool IsNullable { get; set; }

        /// <summary>
        /// The defaults describe a nullable, non-identifier, non-auto-value column, while
        /// ColumnName and AssociatedPropertyName stay null until they are set.
        /// </summary>
        public ColumnDefinition()
        {
            IsAutoValue = false;
            IsIdentifier = false;
            IsNullable = true;

        }

        public ColumnDefinition(string columnName, string associatedPropertyName, DbType dbType, bool isAutoValue, bool isIdentifier, bool isNullable)
        {
            ColumnName= columnName;
            AssociatedPropertyName= associatedPropertyName;
            DbType= dbType;
            IsAutoValue = isAutoValue;
            IsIdentifier= isIdentifier;
            IsNullable= isNullable;
        }
    }
}

using System;

namespace DataAccess
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DatabaseTableAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    /// <summary>
    /// Marks a property as a column in a database table
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DatabaseColumnAttribute : Attribute
    {
        /// <summary>
        /// The column name corresonding to the property
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// True if the column is a primary key or part of one
        /// </summary>
        public bool IsIdentifier { get; set; }

        /// <summary>
        /// True if the column is Nullable
        /// </summary>
        public bool IsNullable { get; set; }

        /// <summary>
        /// True if the column will be automatically populated
        /// when loaded from the database
        /// </summary>
        public bool IsAutoValue { get; set; }
    }
}

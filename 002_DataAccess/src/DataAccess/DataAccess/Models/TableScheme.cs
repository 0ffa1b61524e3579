/*
 * Pairs a table name with its column definitions; both stay null until assigned.
 */
using System.Collections.Generic;

namespace DataAccess
{
    public class TableScheme
    {
        public string TableName { get; set; }
        public List<ColumnDefinition> Columns { get; set; }
    }
}

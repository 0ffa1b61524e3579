/*
 * Names the supported database kinds; later members are aliases that reuse an earlier member's
 * numeric value.
 */
namespace DataAccess
{
    /// <summary>
    /// Supported database types.
    /// </summary>
    public enum DatabaseType
    {
        Unknown = 0,
        MSSql = 1,
        MySql = 2,
        SQLite = 3,
        Access = 4,
        OleDb = 5,
        /// <summary>
        /// Aliases equal their target, so a switch cannot have a case for both.
        /// </summary>
        Undefined = Unknown,
        SqlServer = MSSql,
        SQLserver = MSSql,
        OleDB = SQLite,
        Excel = Access,
        MSAccess = Access,
        CSV = OleDb,
    }
}

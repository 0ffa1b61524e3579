/*
 * Wraps ADO.NET connections for SQL Server, MySQL, SQLite and OLE DB behind one provider class,
 * and maps plain classes to tables by reflection; Access uses the OLE DB classes. The constructor
 * builds and opens one shared connection. Commands, parameters and all query helpers then use that
 * connection and pick provider-specific types from the database type. Entity methods derive a
 * TableScheme from a type's attributes or naming convention, build SQL text with one named
 * parameter per column, and read rows back by column name into new instances. Predicate-based
 * Select, Update and Delete load the whole table first and filter in memory, and state changes of
 * every connection the class creates are forwarded through one event.
 */
using DataAccess.Helper;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace DataAccess
{
    /// <summary>
    /// Each instance fixes one database type and one connection string at construction; every
    /// overload that omits a connection, connection string or database type falls back to
    /// DBConnection, ConnectionString or Database.
    /// </summary>
    public class DataAccessProvider
    {

        // private dbConenctions
        private SqlConnection? sqlConnection;
        /// <summary>
        /// With sqlConnection above, these fields hold the most recent connection CreateConnection
        /// built for each provider, so a later call can unsubscribe and dispose it; Access and
        /// OleDb share oleDbConnection.
        /// </summary>
        private MySqlConnection? mySqlConnection;
        private SqliteConnection? SqliteConnection;
        private OleDbConnection? oleDbConnection;

        // public properties
        public DatabaseType Database { get; private set; }
        public string ConnectionString { get; private set; }
        /// <summary>
        /// Set only in the constructor: the connection's DataSource for SQLite, Access and OleDb,
        /// an empty string for the server types.
        /// </summary>
        public string FileName { get; private set; }
        public IDbConnection? DBConnection { get; private set; }

        /// <summary>
        /// Raised for every connection built by CreateConnection, including the shared one while
        /// the constructor opens it, which is before any caller can subscribe.
        /// </summary>
        public event StateChangeEventHandler? StateChange;

        // public dataaccessprovider element
        public DataAccessProvider(string connectionString, DatabaseType databaseType)
        {
            // Both values must be assigned before CreateConnection, because its parameterless
            // overload reads them.
            Database = databaseType;
            ConnectionString = connectionString;

            try
            {
                // Open throws on a bad connection string or an unreachable data source; the catch
                // below then closes and clears the connection and rethrows, so a failed
                // construction never hands out an instance.
                DBConnection = CreateConnection();
                DBConnection.Open();

                switch (databaseType)
                {
                    case DatabaseType.MSSql:
                        FileName = string.Empty;
                        break;
                    case DatabaseType.MySql:
                        FileName = string.Empty;
                        break;
                    case DatabaseType.SQLite:
                        // The as-casts match the connection types built by CreateConnection for
                        // these enum values.
                        FileName = (DBConnection as SqliteConnection).DataSource;
                        break;
                    case DatabaseType.Access:
                        FileName = (DBConnection as OleDbConnection).DataSource;
                        break;
                    case DatabaseType.OleDb:
                        FileName = (DBConnection as OleDbConnection).DataSource;
                        break;
                    default:
                        FileName = string.Empty;
                        break;
                }
            }
            catch
            {
                // Closing before rethrowing releases whatever part of the connection was opened.
                CloseConnection();
                DBConnection = null;
                throw;
            }
        }

        /// <summary>
        /// False both when no connection exists and when the connection is in any state other than
        /// Open, such as Closed or Broken.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if(DBConnection == null)
                {
                    return false;
                }
                return DBConnection.State == ConnectionState.Open;
            }
        }

        /// <summary>
        /// Reports the database name the provider reads from the connection, or an empty string
        /// when there is no connection.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if(DBConnection == null)
                {
                    return string.Empty;
                }

                return DBConnection.Database;
            }
        }

        /// <summary>
        /// Only closes; DBConnection keeps its reference, so IsConnected turns false and the same
        /// object can still be reopened by callers.
        /// </summary>
        public void CloseConnection()
        {
            if (DBConnection != null)
            {
                DBConnection.Close();
            }
        }

        // Database Operations

        public IDbConnection CreateConnection()
        {
            // Builds an unopened connection from the instance's own connection string and type.
            return CreateConnection(ConnectionString, Database);
        }

        /// <summary>
        /// Uses a different connection string but the instance's database type.
        /// </summary>
        public IDbConnection CreateConnection(string connectionString)
        {
            return CreateConnection(connectionString, Database);
        }

        /// <summary>
        /// Returns a new, unopened connection of the provider for the given type, wired to
        /// StateChange; the caller must open it.
        /// </summary>
        public IDbConnection CreateConnection(string connectionString, DatabaseType database)
        {
            // clear potientially old or unmastched connectiosn
            if (sqlConnection != null && sqlConnection != DBConnection)
            {
                // A cached connection is disposed only when it is not the shared DBConnection, so
                // a connection returned by an earlier call is disposed by the next call while the
                // shared one survives. Unsubscribing first keeps the close raised by Dispose out
                // of StateChange.
                sqlConnection.StateChange -= Conn_StateChange;
                sqlConnection.Dispose();
                sqlConnection = null;
            }
            if (mySqlConnection != null && mySqlConnection != DBConnection)
            {
                mySqlConnection.StateChange -= Conn_StateChange;
                mySqlConnection.Dispose();
                mySqlConnection = null;
            }
            if (SqliteConnection != null && SqliteConnection != DBConnection)
            {
                SqliteConnection.StateChange -= Conn_StateChange;
                SqliteConnection.Dispose();
                SqliteConnection = null;
            }
            if (oleDbConnection != null && oleDbConnection != DBConnection)
            {
                oleDbConnection.StateChange -= Conn_StateChange;
                oleDbConnection.Dispose();
                oleDbConnection = null;
            }

            IDbConnection connection;

            // build new correct connection
            switch (database)
            {
                case DatabaseType.MSSql:
                    sqlConnection = new SqlConnection();
                    sqlConnection.StateChange += Conn_StateChange;
                    connection = sqlConnection;
                    break;
                case DatabaseType.MySql:
                    mySqlConnection = new MySqlConnection();
                    mySqlConnection.StateChange += Conn_StateChange;
                    connection = mySqlConnection;
                    break;
                case DatabaseType.SQLite:
                    SqliteConnection = new SqliteConnection();
                    SqliteConnection.StateChange += Conn_StateChange;
                    connection = SqliteConnection;
                    break;
                // Access and OleDb build the same OleDbConnection; only the enum value differs.
                case DatabaseType.Access:
                    oleDbConnection = new OleDbConnection();
                    oleDbConnection.StateChange += Conn_StateChange;
                    connection = oleDbConnection;
                    break;
                case DatabaseType.OleDb:
                    oleDbConnection = new OleDbConnection();
                    oleDbConnection.StateChange += Conn_StateChange;
                    connection = oleDbConnection;
                    break;
                // Any other value, including Unknown, falls back to SQL Server.
                default:
                    sqlConnection = new SqlConnection();
                    sqlConnection.StateChange += Conn_StateChange;
                    connection = sqlConnection;
                    break;
            }
            // The connection string is only assigned here; it is parsed by the provider and any
            // error surfaces either now or on Open.
            connection.ConnectionString = connectionString;

            return connection;
        }

        private void Conn_StateChange(object sender, StateChangeEventArgs e)
        {
            // Forwards with the original sender, so subscribers can tell which connection changed
            // state.
            if (StateChange != null) { StateChange(sender, e); }
        }


        // generic Database Operations

        public IDbCommand CreateCommand()
        {
            // Creates a command with empty text bound to the shared connection; the caller sets
            // CommandText before executing.
            return CreateCommand("");
        }

        public IDbCommand CreateCommand(IDbConnection connection)
        {
            return CreateCommand("", connection);
        }

        public IDbCommand CreateCommand(string commandText, IDbConnection connection = null)
        {
            // A null argument means the shared connection.
            if (connection == null)
            {
                connection = DBConnection;
            }

            IDbCommand command;

            // The provider type comes from the connection's runtime type when one is present,
            // otherwise from Database; GetDatabaseType maps unrecognized connection types to
            // Unknown, which takes the default branch below.
            DatabaseType databaseType = connection == null ? Database : GetDatabaseType(connection);

            switch (databaseType)
            {
                case DatabaseType.MSSql:
                    command = new SqlCommand(commandText, (SqlConnection)connection);
                    break;
                case DatabaseType.MySql:
                    command = new MySqlCommand(commandText, (MySqlConnection)connection);
                    break;
                case DatabaseType.SQLite:
                    command = new SqliteCommand(commandText, (SqliteConnection)connection);
                    break;
                case DatabaseType.Access:
                    // The casts require the connection to match its branch; for example an
                    // SqliteConnection passed here is detected as SQLite and gets an
                    // SqliteCommand.
                    command = new OleDbCommand(commandText, (OleDbConnection)connection);
                    break;
                case DatabaseType.OleDb:
                    command = new OleDbCommand(commandText, (OleDbConnection)connection);
                    break;
                // The default branch casts to SqlConnection, so it only accepts a SQL Server
                // connection or null.
                default:
                    command = new SqlCommand(commandText, (SqlConnection)connection);
                    break;
            }

            return command;
        }

        public IDataParameter CreateParameter()
        {
            // An unnamed string parameter holding DBNull.Value, typed for the instance's database.
            return CreateParameter("", DbType.String, null, Database);
        }

        public IDataParameter CreateParameter(string parameterName, DbType dbType, object? value)
        {
            return CreateParameter(parameterName, dbType, value, Database);
        }
        public IDataParameter? CreateParameter(string parameterName, DbType dbType, object? value, DatabaseType database)
        {
            IDataParameter? parameter = null;
            // A null value is stored as DBNull.Value, the form ADO.NET providers use to send SQL
            // NULL.
            value ??= DBNull.Value;
            switch (database)
            {
                case DatabaseType.MSSql:
                    parameter = new SqlParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
                case DatabaseType.MySql:
                    parameter = new MySqlParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
                case DatabaseType.SQLite:
                    parameter = new SqliteParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
                case DatabaseType.Access:
                    parameter = new OleDbParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
                case DatabaseType.OleDb:
                    parameter = new OleDbParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
                // Unknown yields no parameter at all, so callers receive null; other unlisted
                // values get an SqlParameter below.
                case DatabaseType.Unknown:
                    break;
                default:
                    parameter = new SqlParameter()
                    {
                        ParameterName = parameterName,
                        DbType = dbType,
                        Value = value
                    };
                    break;
            }
            return parameter;
        }

        public bool ExecuteReader(string query, ref IDbCommand command, ref IDataReader reader)
        {
            // Runs the query with no parameters.
            return ExecuteReader(query, new List<IDataParameter>(), ref command, ref reader);
        }

        public bool ExecuteReader(string query, List<IDataParameter> parameters, ref IDbCommand command, ref IDataReader reader)
        {
            // Rejects query text containing the uppercase words INSERT, DROP, UPDATE or ALTER and
            // returns false without touching command or reader. The check is a case-sensitive
            // substring test, so a SELECT naming a column UPDATED_AT is also rejected, while
            // lowercase "insert" is not.
            try
            {
                // fail if query contains non reader queries
                if (query.Contains("INSERT") || query.Contains("DROP")
                    || query.Contains("UPDATE") || query.Contains("ALTER"))
                {
                    return false;
                }

                // Always runs on the shared connection, never on one created separately.
                command = CreateCommand(query, DBConnection);

                foreach (IDataParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }

                // On success the caller owns both the command and the open reader and must dispose
                // them; the reader keeps the connection busy until then.
                reader = command.ExecuteReader();

                return true;
            }
            catch
            {
                // Any exception is swallowed; both outputs are cleared and false returned, just as
                // for a rejected query.
                command = null;
                reader = null;
                return false;
            }
        }

        public object? ExecuteScalar(string query)
        {
            return ExecuteScalar(query, new List<IDataParameter>());
        }

        public object? ExecuteScalar(string query, List<IDataParameter> parameters)
        {
            // Null is returned for a rejected query, for any exception, and also when the query
            // itself yields no value, so callers cannot tell these apart from the result alone.
            try
            {
                // fail if query contains non reader queries
                if (query.Contains("INSERT") || query.Contains("DROP")
                    || query.Contains("UPDATE") || query.Contains("ALTER"))
                {
                    return null;
                }

                // The command is disposed as soon as the first column of the first row has been
                // read.
                using (IDbCommand command = CreateCommand(query, DBConnection))
                {
                    foreach (IDataParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    object value = command.ExecuteScalar();
                    return value;
                }
            }
            catch
            {
                return null;
            }
        }

        public int? ExecuteNonQuery(string query)
        {
            return ExecuteNonQuery(query, new List<IDataParameter>());
        }

        public int? ExecuteNonQuery(string query, List<IDataParameter> parameters)
        {
            // Has no keyword filter, so any statement runs here; Insert, Update and Delete rely on
            // it and turn its null result on exception into 0.
            try
            {
                using (IDbCommand command = CreateCommand(query, DBConnection))
                {
                    foreach (IDataParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    // The provider's count of affected rows.
                    int value = command.ExecuteNonQuery();

                    return value;
                }
            }
            catch
            {
                return null;
            }
        }

        public List<object> SelectAll(string tableName)
        {
            // Each row becomes an ExpandoObject keyed by column name, so callers use the result
            // through dynamic.
            List<object> dynamicResults = new List<object>();
            IDbCommand? command = null;
            IDataReader? reader = null;
            // The table name is appended directly to the query text; if the reader cannot be
            // opened the list stays empty.
            if (ExecuteReader("Select * From " + tableName, ref command, ref reader))
            {
                while (reader.Read())
                {
                    dynamic obj = new ExpandoObject();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Adding a second column with the same name to the expando dictionary
                        // throws, so result sets with duplicate column names end the loop with an
                        // exception.
                        var columnName = reader.GetName(i);
                        ((IDictionary<string, object>)obj).Add(columnName, reader[columnName]);
                    }

                    dynamicResults.Add(obj);
                }

                reader.Dispose();
                command.Dispose();
            }

            return dynamicResults;
        }

        public List<T> SelectAll<T>() where T : new()
        {
            // An empty where clause loads every row of the mapped table.
            return SelectAll<T>("");
        }

        public List<T> SelectAll<T>(string whereClause) where T : new()
        {
            List<T> typedResults = new List<T>();

            // load data from db
            var type = typeof(T);
            TableScheme scheme = GetTableSchemeFromType(type);

            // The clause is appended as written and must carry its own keyword, e.g. "where Age >
            // 30" gives "Select * From Person where Age > 30".
            string selectQuery = "Select * From " + scheme.TableName + " " + whereClause;

            IDbCommand? command = null;
            IDataReader? reader = null;

            if (ExecuteReader(selectQuery, ref command, ref reader))
            {
                // Parsing consumes the reader to its end and disposes it inside
                // ParseDataReaderToEntityList.
                typedResults = ParseDataReaderToEntityList<T>(reader, scheme);

                reader.Dispose();
                command.Dispose();

            }

            return typedResults;
        }

        public List<T> SelectAll<T>(string selectQuery, List<IDataParameter> parameters) where T : new()
        {
            List<T> _return = new List<T>();

            // The scheme here only maps columns to properties; the query text is used as given, so
            // its result must contain every column of the scheme, since each is read by name.
            TableScheme scheme = GetTableSchemeFromType(typeof(T));

            IDbCommand? command = null;
            IDataReader? reader = null;

            if (ExecuteReader(selectQuery, parameters, ref command, ref reader))
            {
                _return = ParseDataReaderToEntityList<T>(reader, scheme);

                reader.Dispose();
                command.Dispose();
            }

            return _return;
        }

        public List<dynamic> Select(string tableName, Func<object, bool> predicate)
        {
            // Loads the whole table and applies the predicate in memory.
            return SelectAll(tableName).Where(predicate).ToList();
        }

        public List<dynamic> Select(string tableName, Func<dynamic, bool> predicate, Func<dynamic, object> orderBy)
        {
            return SelectAll(tableName).Where(predicate).OrderBy(orderBy).ToList();
        }

        public List<dynamic> Select(string tableName, Func<dynamic, bool> predicate, Func<dynamic, object> orderBy, SortOrder orderType)
        {
            // Unspecified sorts ascending like Ascending; every other value sorts descending.
            if (orderType == SortOrder.Ascending || orderType == SortOrder.Unspecified)
            {
                return SelectAll(tableName).Where(predicate).OrderBy(orderBy).ToList();
            }
            else
            {
                return SelectAll(tableName).Where(predicate).OrderByDescending(orderBy).ToList();
            }
        }

        public List<T> Select<T>(Func<T, bool> predicate) where T : new()
        {
            // Typed counterpart: maps the whole table to T, then filters in memory.
            return SelectAll<T>().Where(predicate).ToList();
        }

        public List<T> Select<T>(Func<T, bool> predicate, Func<T, object> orderBy) where T : new()
        {
            return SelectAll<T>().Where(predicate).OrderBy(orderBy).ToList();
        }

        public List<T> Select<T>(Func<T, bool> predicate, Func<T, object> orderBy, SortOrder orderType) where T : new()
        {
            // Same ordering rule as the dynamic overload.
            if (orderType == SortOrder.Ascending || orderType == SortOrder.Unspecified)
            {
                return SelectAll<T>().Where(predicate).OrderBy(orderBy).ToList();
            }
            else
            {
                return SelectAll<T>().Where(predicate).OrderByDescending(orderBy).ToList();
            }
        }

        /// <summary>
        /// Inserts one row for the object and returns the affected-row count, or 0 when execution
        /// fails.
        /// </summary>
        public int Insert<T>(T databaseObject) where T : new()
        {
            Type objectType = typeof(T);
            List<IDataParameter> parameters = new List<IDataParameter>();

            // form statement
            TableScheme scheme = GetTableSchemeFromType(objectType);
            StringBuilder queryBuilder = new StringBuilder("Insert Into " + scheme.TableName);
            StringBuilder insertBuilder = new StringBuilder();

            queryBuilder.Append(" (");
            insertBuilder.Append("values (");
            // insert fields and parameters
            int i = 0;
            foreach (ColumnDefinition columnDef in scheme.Columns)
            {
                i++;
                // Auto-value columns are left out so the database fills them; convention-detected
                // ID columns are auto values too.
                if (columnDef.IsAutoValue == false)
                {
                    // A comma follows a column unless every later column is an auto value.
                    // Example: columns Id (auto), Name, Age: Name gets ",", Age gets "", giving
                    // "Insert Into Person (Name,Age) values (@Name,@Age)".
                    string separator = scheme.Columns.Skip(i).All(c => c.IsAutoValue) ? "" : ",";
                    insertBuilder.Append("@" + columnDef.ColumnName);
                    insertBuilder.Append(separator);

                    queryBuilder.Append(columnDef.ColumnName ?? "");
                    queryBuilder.Append(separator);

                    // The parameter is named after the column, but its value comes from the mapped
                    // property, which may have a different name.
                    parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                }
            }
            insertBuilder.Append(")");
            queryBuilder.Append(") ");

            queryBuilder.Append(insertBuilder);

            int result = ExecuteNonQuery(queryBuilder.ToString(), parameters) ?? 0;

            return result;
        }

        public int Insert(string tableName, object databaseObject)
        {
            // Uses the runtime type of the object, so anonymous or untyped objects can be inserted
            // under an explicit table name.
            Type objectType = databaseObject.GetType();
            List<IDataParameter> parameters = new List<IDataParameter>();

            // form statement
            TableScheme scheme = GetTableSchemeFromType(databaseObject.GetType());
            // The scheme is built fresh for each call, so overriding its table name affects only
            // this statement.
            scheme.TableName = tableName;

            StringBuilder queryBuilder = new StringBuilder("Insert Into " + scheme.TableName);
            StringBuilder insertBuilder = new StringBuilder();

            queryBuilder.Append(" (");
            insertBuilder.Append("values (");
            // insert fields and parameters
            int i = 0;
            foreach (ColumnDefinition columnDef in scheme.Columns)
            {
                i++;
                if (columnDef.IsAutoValue == false)
                {
                    string separator = scheme.Columns.Skip(i).All(c => c.IsAutoValue) ? "" : ",";
                    insertBuilder.Append("@" + columnDef.ColumnName);
                    insertBuilder.Append(separator);

                    queryBuilder.Append(columnDef.ColumnName ?? "");
                    queryBuilder.Append(separator);

                    parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                }
            }
            insertBuilder.Append(")");
            queryBuilder.Append(") ");

            queryBuilder.Append(insertBuilder);

            var result = ExecuteNonQuery(queryBuilder.ToString(), parameters) ?? 0;

            return result;
        }

        /// <summary>
        /// Updates the row matched by the identifier columns and returns the affected-row count; a
        /// type without identifier columns updates nothing and returns 0.
        /// </summary>
        public int Update<T>(T databaseObject) where T : new()
        {
            Type objectType = typeof(T);
            TableScheme scheme = GetTableSchemeFromType(objectType);
            List<IDataParameter> parameters = new List<IDataParameter>();

            // form statement
            StringBuilder queryBuilder = new StringBuilder("Update " + scheme.TableName + " Set ");
            StringBuilder whereBuilder = new StringBuilder(" where ");
            bool identifierSet = false;
            foreach (ColumnDefinition columnDef in scheme.Columns)
            {
                // Identifier columns go into the where clause and are never set; since convention
                // IDs are flagged as both identifier and auto value, this branch is checked first
                // so they still land here.
                if (columnDef.IsIdentifier)
                {
                    whereBuilder.Append(columnDef.ColumnName);
                    whereBuilder.Append(" = @");
                    whereBuilder.Append(columnDef.ColumnName);
                    whereBuilder.Append(" and ");

                    parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                    identifierSet = true;
                }
                else if (!columnDef.IsAutoValue)
                {
                    // Every other non-auto column is written back from its property.
                    queryBuilder.Append(columnDef.ColumnName);
                    queryBuilder.Append(" = @");
                    queryBuilder.Append(columnDef.ColumnName);
                    queryBuilder.Append(",");

                    parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                }
            }
            // A marker is appended so the trailing separator can be stripped by one Replace.
            // Example: "Set Name = @Name,Age = @Age,|end" becomes "Set Name = @Name,Age = @Age",
            // and " where Id = @Id and |end" becomes " where Id = @Id".
            queryBuilder.Append("|end");
            queryBuilder.Replace(",|end", "");
            whereBuilder.Append("|end");
            whereBuilder.Replace(" and |end", "");
            queryBuilder.Append(identifierSet ? whereBuilder.ToString() : "");

            // Without an identifier no statement is executed.
            int result = identifierSet ? (ExecuteNonQuery(queryBuilder.ToString(), parameters) ?? 0) : 0;

            return result;
        }

        public int Update<T>(Func<T, bool> selectionPredicate, Action<T> updatePredicate) where T : new()
        {
            int rowsAffected = 0;
            // Loads and filters the whole table in memory, then lets the action change each
            // selected object before it is written back.
            List<T> values = Select(selectionPredicate);
            foreach (T value in values)
            {
                updatePredicate(value);
                // One UPDATE statement per selected row; the counts are summed.
                rowsAffected += Update(value);
            }

            return rowsAffected;
        }

        public int Delete<T>(T databaseObject) where T : new()
        {
            int rowsAffected = 0;

            Type objectType = typeof(T);
            TableScheme scheme = GetTableSchemeFromType(objectType);
            List<IDataParameter> parameters = new List<IDataParameter>();

            bool multipleParameters = false;
            // Chooses between matching on the key and matching on every column.
            bool hasId = scheme.Columns.Where(x => x.IsIdentifier).Count() > 0;

            // build query
            StringBuilder builder = new StringBuilder("Delete From " + scheme.TableName + " Where ");
            if (hasId)
            {
                // Only the first identifier column goes into the Where clause.
                ColumnDefinition columnDef = scheme.Columns.Where(x => x.IsIdentifier).First();
                builder.Append(columnDef.ColumnName + "= @" + columnDef.ColumnName);
                parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                multipleParameters = true;
            }
            else
            {
                // Without an identifier, the row is matched on all mapped columns joined with And.
                foreach (ColumnDefinition columnDef in scheme.Columns)
                {
                    builder.Append(columnDef.ColumnName + "= @" + columnDef.ColumnName + " And ");
                    parameters.Add(CreateParameter("@" + columnDef.ColumnName, columnDef.DbType, objectType.GetProperty(columnDef.AssociatedPropertyName).GetValue(databaseObject)));
                    multipleParameters = multipleParameters == false ? true : multipleParameters;
                }
                // Same marker trick as in Update: the trailing " And " is removed by one Replace.
                builder.Append("_END_");
                builder = builder.Replace(" And _END_", "");
            }

            // The flag is true once any parameter was added; a type with no mapped columns
            // therefore runs no statement and returns 0.
            if (multipleParameters)
            {
                rowsAffected = ExecuteNonQuery(builder.ToString(), parameters) ?? 0;
            }

            return rowsAffected;
        }

        public int Delete<T>(Func<T, bool> predicate) where T : new()
        {
            int rowsAffected = 0;
            // Selects matching rows in memory, then deletes them one by one through Delete(T),
            // summing the affected rows.
            List<T> values = Select(predicate);
            foreach (T value in values)
            {
                rowsAffected += Delete(value);
            }
            return rowsAffected;
        }

        // helper functions, mostly translating between objects tables and columns

        private DatabaseType GetDatabaseType(IDbConnection connection)
        {
            // Access connections are reported as OleDb; both build the same OleDbCommand, so the
            // result is the same command type.
            DatabaseType databaseType = DatabaseType.Unknown;

            if (connection is SqlConnection)
            {
                databaseType = DatabaseType.MSSql;
            }
            else if (connection is MySqlConnection)
            {
                databaseType = DatabaseType.MySql;
            }
            else if (connection is SqliteConnection)
            {
                databaseType = DatabaseType.SQLite;
            }
            else if (connection is OleDbConnection)
            {
                databaseType = DatabaseType.OleDb;
            }

            return databaseType;
        }

        /// <summary>
        /// Describes how a type maps to a table: the table name and, for every public property, its
        /// column name, DbType and flags.
        /// </summary>
        private TableScheme GetTableSchemeFromType(Type type)
        {
            TableScheme scheme = new TableScheme();
            string tableName;
            List<ColumnDefinition> columns = new List<ColumnDefinition>();

            var classDefinedAttributes = type.GetCustomAttributes(typeof(DatabaseTableAttribute), false);
            // With a DatabaseTableAttribute, each property is configured by its
            // DatabaseColumnAttribute, or by naming convention when it has none.
            if (classDefinedAttributes.Count() > 0)
            {
                DatabaseTableAttribute attribute = classDefinedAttributes[0] as DatabaseTableAttribute;
                // An empty or missing TableName falls back to the class name.
                tableName = string.IsNullOrEmpty(attribute.TableName) ? type.Name : attribute.TableName;

                var properties = type.GetProperties();
                foreach (var prop in properties)
                {
                    var propertyDefinedAttributes = prop.GetCustomAttributes(typeof(DatabaseColumnAttribute), false);

                    if (propertyDefinedAttributes.Count() > 0)
                    {
                        DatabaseColumnAttribute atr = propertyDefinedAttributes[0] as DatabaseColumnAttribute;

                        // An empty column name falls back to the property name; the DbType always
                        // comes from the property's type, not from the attribute.
                        string columnName = string.IsNullOrEmpty(atr.ColumnName) ? prop.Name : atr.ColumnName;
                        DbType dbType = DbTypeConverter.ConvertFromSystemType(prop.PropertyType);
                        bool isAutoValue = atr.IsAutoValue;
                        bool isIdentifier = atr.IsIdentifier;
                        bool isNullable = atr.IsNullable;
                        columns.Add(new ColumnDefinition(columnName, prop.Name, dbType, isAutoValue, isIdentifier, isNullable));
                    }
                    else
                    {
                        // A property named ID or table name plus ID, compared case-insensitively,
                        // is both identifier and auto value. Example: table "Customers" matches Id
                        // or CustomersId, but not CustomerId.
                        bool isIdentifier = prop.Name.ToUpper() == "ID" || prop.Name.ToUpper() == tableName.ToUpper() + "ID";
                        columns.Add(new ColumnDefinition(prop.Name, prop.Name, DbTypeConverter.ConvertFromSystemType(prop.PropertyType), isIdentifier, isIdentifier, true));
                    }
                }
            }
            else
            {
                // Without a class attribute every property uses the convention and any
                // DatabaseColumnAttribute on a property is ignored.
                tableName = type.Name;
                var properties = type.GetProperties();
                foreach (var prop in properties)
                {
                    bool isIdentifier = prop.Name.ToUpper() == "ID" || prop.Name.ToUpper() == tableName.ToUpper() + "ID";
                    columns.Add(new ColumnDefinition(prop.Name, prop.Name, DbTypeConverter.ConvertFromSystemType(prop.PropertyType), isIdentifier, isIdentifier, true));
                }
            }

            scheme.TableName = tableName;
            scheme.Columns = columns;

            return scheme;
        }

        /// <summary>
        /// Builds one new T per row, filling each scheme column into its mapped property.
        /// </summary>
        private List<T> ParseDataReaderToEntityList<T>(IDataReader reader, TableScheme dbTable) where T : new()
        {
            Type type = typeof(T);
            var results = new List<T>();

            // The using disposes the reader once all rows are read, even on an exception.
            using (reader)
            {
                while (reader.Read())
                {
                    var item = new T();
                    foreach (var column in dbTable.Columns)
                    {
                        var prop = type.GetProperty(column.AssociatedPropertyName);
                        // Each column is looked up by name, so the result set must contain every
                        // column of the scheme.
                        object value = reader[column.ColumnName];
                        Type propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                        // DBNull becomes null, enums are built from their underlying value, and
                        // anything else is converted to the property type, unwrapping Nullable
                        // first; for example a long 5 read for an int? property is converted to
                        // int 5.
                        prop.SetValue(item, value == DBNull.Value ? null : propType.IsEnum ? Enum.ToObject(propType, value) : Convert.ChangeType(value, propType));
                    }

                    results.Add(item);
                }
            }

            return results;
        }

    }
}

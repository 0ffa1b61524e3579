// Stand-in for SqlDependencyEx (the ServiceBrokerListener class, not served by any registry): SQL Server
// table change notification. Written anew over Microsoft.Data.SqlClient: a trigger on the table sends a
// Service Broker message to a queue of its own, and a listener waits on that queue and raises TableChanged.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

public class SqlDependencyEx : IDisposable
{
    [Flags]
    public enum NotificationTypes
    {
        None = 0,
        Insert = 1 << 1,
        Update = 1 << 2,
        Delete = 1 << 3
    }

    public class TableChangedEventArgs : EventArgs
    {
        public TableChangedEventArgs(string data) { Data = data; }

        /// <summary>The changed rows as XML (&lt;root&gt;&lt;inserted&gt;…&lt;deleted&gt;…), when details are received.</summary>
        public string Data { get; }
    }

    public event EventHandler<TableChangedEventArgs> TableChanged;

    readonly string connectionString, databaseName, table, queue, service, trigger;
    readonly NotificationTypes listenerType;
    readonly bool receiveDetails;
    CancellationTokenSource cancel;
    Task listener;

    public SqlDependencyEx(string connectionString, string databaseName, string tableName, string schemaName = "dbo",
        NotificationTypes listenerType = NotificationTypes.Insert | NotificationTypes.Update | NotificationTypes.Delete,
        bool receiveDetails = true, int identity = 1)
    {
        this.connectionString = connectionString;
        this.databaseName = databaseName;
        this.listenerType = listenerType;
        this.receiveDetails = receiveDetails;
        table = Quote(schemaName) + "." + Quote(tableName);
        queue = Quote(schemaName) + "." + Quote("ListenerQueue_" + identity);
        service = "ListenerService_" + identity;
        trigger = Quote(schemaName) + "." + Quote("tr_Listener_" + identity);
    }

    static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

    /// <summary>Installs the queue, service and trigger, then listens.</summary>
    public void Start()
    {
        Stop();
        string events = string.Join(", ", new[] { "INSERT", "UPDATE", "DELETE" }.Where((e, i) => listenerType.HasFlag((NotificationTypes)(2 << i))));
        string body = receiveDetails
            ? "N'<root>' + ISNULL((SELECT * FROM inserted FOR XML PATH('row'), ROOT('inserted')), N'') + ISNULL((SELECT * FROM deleted FOR XML PATH('row'), ROOT('deleted')), N'') + N'</root>'"
            : "N'<root/>'";
        Execute($"IF OBJECT_ID('{queue}', 'SQ') IS NULL CREATE QUEUE {queue};" +
                $"IF NOT EXISTS (SELECT 1 FROM sys.services WHERE name = '{service}') CREATE SERVICE [{service}] ON QUEUE {queue} ([DEFAULT]);" +
                $"IF OBJECT_ID('{trigger}', 'TR') IS NOT NULL DROP TRIGGER {trigger};");
        Execute($@"CREATE TRIGGER {trigger} ON {table} AFTER {events} AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM inserted) AND NOT EXISTS (SELECT 1 FROM deleted) RETURN;
    IF NOT EXISTS (SELECT 1 FROM sys.services WHERE name = '{service}') RETURN;
    DECLARE @body VARBINARY(MAX) = CAST({body} AS VARBINARY(MAX));
    DECLARE @h UNIQUEIDENTIFIER;
    BEGIN DIALOG CONVERSATION @h FROM SERVICE [{service}] TO SERVICE '{service}', 'CURRENT DATABASE' ON CONTRACT [DEFAULT] WITH ENCRYPTION = OFF;
    SEND ON CONVERSATION @h MESSAGE TYPE [DEFAULT] (@body);
    END CONVERSATION @h;
END");
        cancel = new CancellationTokenSource();
        CancellationToken token = cancel.Token;
        listener = Task.Run(() => Listen(token));
    }

    async Task Listen(CancellationToken token)
    {
        string receive = $@"DECLARE @h UNIQUEIDENTIFIER, @m VARBINARY(MAX);
WAITFOR (RECEIVE TOP(1) @h = conversation_handle, @m = message_body FROM {queue}), TIMEOUT 10000;
BEGIN TRY END CONVERSATION @h; END TRY BEGIN CATCH END CATCH;
SELECT CAST(@m AS NVARCHAR(MAX));";
        while (!token.IsCancellationRequested)
        {
            try
            {
                using SqlConnection connection = new SqlConnection(connectionString);
                await connection.OpenAsync(token);
                connection.ChangeDatabase(databaseName);
                while (!token.IsCancellationRequested)
                {
                    using SqlCommand command = new SqlCommand(receive, connection) { CommandTimeout = 30 };
                    // end-of-dialog messages have no body
                    if (await command.ExecuteScalarAsync(token) is string message && message.Length > 0)
                        TableChanged?.Invoke(this, new TableChangedEventArgs(message));
                }
            }
            catch
            {
                // connection lost: try again a second later
                if (!token.IsCancellationRequested)
                    await Task.Delay(1000, token).ContinueWith(_ => { });
            }
        }
    }

    /// <summary>Stops listening and removes the trigger, service and queue.</summary>
    public void Stop()
    {
        if (cancel == null)
            return;
        cancel.Cancel();
        try { listener.Wait(2000); } catch { }
        cancel.Dispose();
        cancel = null;
        try
        {
            Execute($"IF OBJECT_ID('{trigger}', 'TR') IS NOT NULL DROP TRIGGER {trigger};" +
                    $"IF EXISTS (SELECT 1 FROM sys.services WHERE name = '{service}') DROP SERVICE [{service}];" +
                    $"IF OBJECT_ID('{queue}', 'SQ') IS NOT NULL DROP QUEUE {queue};");
        }
        catch (SqlException)
        {
            // server gone: the next Start replaces the objects left behind
        }
    }

    void Execute(string sql)
    {
        using SqlConnection connection = new SqlConnection(connectionString);
        connection.Open();
        connection.ChangeDatabase(databaseName);
        using SqlCommand command = new SqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        Stop();
    }
}

// Stand-in for the ACE event-log client: reads the access-event log (table accessevents of the
// ACE database) and hands each entry, as the event's JSON, to the client.
using System;
using System.Threading;
using Ixdalin.Ace.Loggifier.Client.Filters;
using Npgsql;

namespace Ixdalin.Ace.Loggifier.Client
{
    public class LoggifierAdapter : IDisposable
    {
        private const string SelectMessages =
            "SELECT json_build_object('LogNumber', logno, 'Sender', sender, 'CreationTime', creationtime, " +
            "'Items', items, 'OptionalItems', optionalitems)::text FROM accessevents WHERE logno = @logNo ORDER BY logno LIMIT @limit";

        private LoggifierOptions _options;
        private LoggifierClient _client;

        public bool IsInitialized => _client != null;

        public void Initialize(LoggifierOptions options, LoggifierClient client)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Reads, on a worker thread, up to Limit entries with the log number, calls OnNotification
        /// for each, then OnStop; OnTerminate when reading fails.
        /// </summary>
        public void StartNotification(NotificationOptions options, LogbookFilter filter)
        {
            var client = _client ?? throw new InvalidOperationException("The adapter is not initialized.");
            var connectionString = _options.DbConnection;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    using (var connection = new NpgsqlConnection(connectionString))
                    using (var command = new NpgsqlCommand(SelectMessages, connection))
                    {
                        command.Parameters.AddWithValue("logNo", options.LogNo);
                        command.Parameters.AddWithValue("limit", options.Limit);
                        connection.Open();
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                client.OnNotification(reader.GetString(0));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    client.OnTerminate();
                    return;
                }

                client.OnStop();
            });
        }

        public void Dispose()
        {
            _client = null;
        }
    }
}

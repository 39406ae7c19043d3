/*
 * Builds EventManagerOptions from three string parameters read under the Global topic of a
 * DataExchangeSpc connection: the master address, the database connection and the database driver.
 * GetSettings opens and connects a new client on every call, reads the values and disposes the
 * client when the using block ends, including on failure. Any exception is logged with its message
 * and then rethrown.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Ace.Common;
using Ixdalin.Ace.Events;
using IxdalinST_ACE;


namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public class EventManagerSettingsProvider : ISettingsProvider<EventManagerOptions>
    {
        private readonly IAceLogger _logger;

        private const string GlobalSpcTopic = "Global";
        private const string MasterSpcKey = "PS_MASTER";
        private const string DbConnectionSpcKey = "DB_CONNECTION";
        private const string DbDriverSpcKey = "DB_DRIVER";

        public EventManagerSettingsProvider(IAceLogger logger)
        {
            _logger = logger;
        }

        public EventManagerOptions GetSettings()
        {
            return GetSettings(null);
        }
        /// <summary>
        /// The parameters dictionary is never read, and the parameterless overload simply passes
        /// null.
        /// </summary>
        public EventManagerOptions GetSettings(IDictionary<string, string> parameters)
        {
            try
            {
                using (DataExchangeSpc spClient = new DataExchangeSpc())
                {
                    spClient.Connect();

                    return GetAceEventManagerOptions(spClient);
                }
            } catch (Exception e)
            {
                _logger.LogError("Failed to connect to ACE: {0}", e.Message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }


        }

        private EventManagerOptions GetAceEventManagerOptions(DataExchangeSpc spClient)
        {
            string masterAddress = spClient.GetStringPar(GlobalSpcTopic, MasterSpcKey);
            string dbConnection = spClient.GetStringPar(GlobalSpcTopic, DbConnectionSpcKey);
            string dbDriver = spClient.GetStringPar(GlobalSpcTopic, DbDriverSpcKey);
            // Only the master address is logged; the connection string and driver are not written
            // out.
            _logger.LogInformation("ACE master address set to: {0}", masterAddress);
            return new EventManagerOptions
            {
                MasterAddress = masterAddress,
                DbConnection = dbConnection,
                DbDriver = dbDriver
            };
        }
    }
}

/*
 * Checks that the event manager settings provider turns the Global topic of a parameter file into
 * its options and logs nothing else along the way. The test first writes a parameter file through
 * the shared test environment, then builds the provider with a logger that only records messages,
 * and finally compares the options and the full message list.
 */
using System.Collections.Generic;
using Ixdalin.Ace.Common;
using Ixdalin.Ace.ManagedDialogs.Common;
using Xunit;

namespace Ixdalin.Ace.ManagedDialogs.Tests.Anomalies
{
    public class EventManagerSettingsProviderTests
    {
        [Fact]
        public void ReadsTheEventManagerOptionsFromTheGlobalTopic()
        {
            // Must run before the provider is built, because the provider finds the file through
            // the environment variable this call sets.
            TestEnvironment.WriteParameterStore();
            var logger = new RecordingLogger();

            var options = new EventManagerSettingsProvider(logger).GetSettings();

            Assert.Equal("127.0.0.1", options.MasterAddress);
            Assert.Equal(TestEnvironment.ConnectionString, options.DbConnection);
            Assert.Equal("Npgsql", options.DbDriver);
            // The whole list is compared, so any extra log line at any level makes the test fail.
            Assert.Equal(new[] { "ACE master address set to: 127.0.0.1" }, logger.Messages);
        }

        /// <summary>
        /// Every level formats the message with its arguments the same way and appends it, so the
        /// level itself is not recorded.
        /// </summary>
        private sealed class RecordingLogger : IAceLogger
        {
            public List<string> Messages { get; } = new List<string>();

            public void LogCritical(string message, params object[] args) => Messages.Add(string.Format(message, args));
            public void LogDebug(string message, params object[] args) => Messages.Add(string.Format(message, args));
            public void LogError(string message, params object[] args) => Messages.Add(string.Format(message, args));
            public void LogInformation(string message, params object[] args) => Messages.Add(string.Format(message, args));
            public void LogTrace(string message, params object[] args) => Messages.Add(string.Format(message, args));
            public void LogWarning(string message, params object[] args) => Messages.Add(string.Format(message, args));
        }
    }
}

/*
 * Checks that after initialization, a warning from the dialog logger ends up, with its level, in
 * the single rolling log file under the common application data folder.
 */
using System;
using System.IO;
using System.Linq;
using Ixdalin.Ace.ManagedDialogs.Common;
using log4net;
using log4net.Appender;
using Xunit;

namespace Ixdalin.Ace.ManagedDialogs.Tests.Common
{
    public class LogConfiguratorTests
    {
        [Fact]
        public void DialogLoggerMessagesLandInTheFileThatInitializeNames()
        {
            LogConfigurator.Initialize();
            // Single throws unless the repository of the LogConfigurator assembly holds exactly
            // one rolling file appender.
            var file = LogManager.GetRepository(typeof(LogConfigurator).Assembly).GetAppenders().OfType<RollingFileAppender>().Single().File;
            // The N format gives 32 hex digits without dashes, so this run's line can be told
            // apart from older lines in the same file.
            var marker = Guid.NewGuid().ToString("N");

            new DialogLogger().LogWarning("Door {0} forced", marker);

            var logsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixdalin Sicherheitssysteme", "Access Management System", "Logs");
            Assert.Equal(Path.Combine(logsFolder, "Ixdalin.Ace.ManagedDialogs.log"), file);
            // Lines before the first one holding the marker are dropped, so entry[0] is this run's
            // message line.
            var entry = File.ReadAllLines(file).SkipWhile(line => !line.Contains("Door " + marker + " forced")).ToArray();
            Assert.NotEmpty(entry);
            // This only holds if the layout puts the level at the start of each line.
            Assert.StartsWith("WARN", entry[0]);
        }
    }
}

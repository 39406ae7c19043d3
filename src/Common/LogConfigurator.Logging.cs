/*
 * Sends all logging of this assembly's log4net repository to one size-rolled file, replacing the
 * root's earlier appenders, then logs that file's path.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.IO;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public static partial class LogConfigurator
    {
        /// <summary>
        /// Sends every logger's messages to a rolling log file in the folder, written with LogPattern.
        /// </summary>
        private static void ConfigureLogging(string folder, string fileName)
        {
            // Creates the folder if it is missing, because the appender cannot open its file
            // otherwise.
            Directory.CreateDirectory(folder);

            var layout = new PatternLayout(LogPattern);
            layout.ActivateOptions();

            // At 10 MB the file becomes a numbered backup and a fresh file starts under the same
            // name, with at most 5 backups kept; MinimalLock holds the file only while writing.
            _fileAppender = new RollingFileAppender
            {
                File = Path.Combine(folder, fileName),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            _fileAppender.ActivateOptions();

            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogConfigurator).Assembly);
            // Clearing first keeps a repeated call from writing every message twice.
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(_fileAppender);
            hierarchy.Root.Level = log4net.Core.Level.All;
            hierarchy.Configured = true;

            _logger = LogManager.GetLogger(typeof(LogConfigurator));
            _logger.InfoFormat("Logging to {0}", _fileAppender.File);
        }
    }
}

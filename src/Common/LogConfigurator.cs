/*
 * Sets up file logging. It picks a logs folder under the common application data folder, or the
 * folder next to the binaries when a debugger is attached, and names the log after the executing
 * assembly. It then hands both the folder and the name to ConfigureLogging.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using System;
using System.IO;
using Environment = System.Environment;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public static partial class LogConfigurator
    {
        private const string LogPattern = "%date{HH:mm:ss.fff dd-MM-yy} %-50.50logger [%thread]%newline%-12level %message%newline%newline";

        private static RollingFileAppender _fileAppender;
        private static ILog _logger;

        public static void Initialize()
        {
            var commonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixdalin Sicherheitssysteme");
            var aceAppData = Path.Combine(commonAppData, "Access Management System");
            var logsFolder = Path.Combine(aceAppData, "Logs");
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Running in debugger. Put the log folder next to the binaries.
                UriBuilder uri = new UriBuilder(assembly.CodeBase);
                // CodeBase is a URI, so its path is unescaped, for example %20 back to a space,
                // before the directory is taken.
                logsFolder = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }

            // An assembly named Dialogs would log to Dialogs.log.
            var logName = $"{assembly.GetName().Name}.log";
            ConfigureLogging(logsFolder, logName);
        }

    }
}

// Stand-in for the ACE common library: the logging interface.
namespace Ixdalin.Ace.Common
{
    public interface IAceLogger
    {
        void LogCritical(string message, params object[] args);
        void LogDebug(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogInformation(string message, params object[] args);
        void LogTrace(string message, params object[] args);
        void LogWarning(string message, params object[] args);
    }
}

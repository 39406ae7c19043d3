// Stand-in for the ACE event-log client: the receiver of a notification run's messages.
namespace Ixdalin.Ace.Loggifier.Client
{
    public class LoggifierClient
    {
        public LoggifierClient(string clientName)
        {
        }

        public virtual void OnNotification(string message) { }

        public virtual void OnStop() { }

        public virtual void OnTerminate() { }
    }
}

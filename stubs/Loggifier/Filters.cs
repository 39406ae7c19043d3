// Stand-in for the ACE event-log client: what a notification run reads.
using Ixdalin.Ace.Loggifier.Native;

namespace Ixdalin.Ace.Loggifier.Client.Filters
{
    public class NotificationOptions
    {
        public LogbookType LogbookType { get; set; }
        public long LogNo { get; set; }
        public int Limit { get; set; }
    }

    public class LogbookFilter
    {
    }
}

namespace Ixdalin.Ace.Loggifier.Native
{
    public enum LogbookType
    {
        AccessEvent
    }
}

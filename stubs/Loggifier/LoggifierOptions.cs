// Stand-in for the ACE event-log client: where the event log is.
namespace Ixdalin.Ace.Loggifier.Client
{
    public class LoggifierOptions
    {
        public string ClientName { get; set; }
        public string MasterAddress { get; set; }
        /// <summary>The ACE database's connection string.</summary>
        public string DbConnection { get; set; }
        public string DbDriver { get; set; }
    }
}

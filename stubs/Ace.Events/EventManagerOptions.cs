// Stand-in for the ACE event library: where the event manager finds the master and the database.
namespace Ixdalin.Ace.Events
{
    public class EventManagerOptions
    {
        public string MasterAddress { get; set; }
        public string DbConnection { get; set; }
        public string DbDriver { get; set; }
    }
}

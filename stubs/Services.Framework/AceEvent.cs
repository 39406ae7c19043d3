// Stand-in for the ACE services framework: one event of the event log.
using System;
using System.Collections.Generic;

namespace Ixdalin.Ace.Services.Framework.Events
{
    public class AceEvent
    {
        public long LogNumber { get; set; }
        public string Sender { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public Dictionary<string, string> Items { get; set; } = new Dictionary<string, string>();
        public List<KeyValuePair<string, string>> OptionalItems { get; set; } = new List<KeyValuePair<string, string>>();
    }
}

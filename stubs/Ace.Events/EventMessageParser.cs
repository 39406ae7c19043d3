// Stand-in for the ACE event library: reads an event-log message (the event as JSON) back into
// an AceEvent.
using Ixdalin.Ace.Services.Framework.Events;
using Newtonsoft.Json;

namespace Ixdalin.Ace.Events
{
    public class EventMessageParser
    {
        public bool TryParse(string message, out AceEvent aceEvent)
        {
            aceEvent = null;
            try
            {
                aceEvent = JsonConvert.DeserializeObject<AceEvent>(message);
            }
            catch (JsonException)
            {
                return false;
            }

            return aceEvent != null && aceEvent.Items != null && aceEvent.OptionalItems != null;
        }
    }
}

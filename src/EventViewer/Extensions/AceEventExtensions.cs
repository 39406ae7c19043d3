using Ixdalin.Ace.Services.Framework.Events;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Extensions
{
    /// <summary>   Static class for methods which extends AceEvent. </summary>
    public static class AceEventExtensions
    {
        /// <summary>   Gets a key value. </summary>
        /// <param name="ev">   The Ace event. </param>
        /// <param name="key">  The key. </param>
        /// <returns>   The key value. </returns>
        public static string GetKeyValue(this AceEvent ev, string key)
        {
            // A null event yields null instead of throwing.
            if (ev == null)
            {
                return null;
            }

            string keyValue = null;

            // search in common items
            if (ev.Items.TryGetValue(key, out keyValue))
            {
                return keyValue;
            }
            else // search in optional items
            {
                // Optional items are searched in order, and the first matching key wins.
                foreach (var item in ev.OptionalItems)
                {
                    if (item.Key == key)
                    {
                        return item.Value;
                    }
                }
            }

            // keyValue is null here when neither collection holds the key.
            return keyValue;
        }
    }
}

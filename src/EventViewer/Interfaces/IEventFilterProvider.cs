using Ixdalin.Ace.Services.Framework.Events;
using Ixdalin.Ace.Services.Framework.Events.Filters;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Interfaces
{
    /// <summary>Represents a validatable database access event filter context with a filter predicate.</summary>
    public interface IEventFilterProvider
    {
        /// <summary>Gets the access event filter to use for the query.</summary>
        EventFilter Filter { get; }

        /// <summary>Validates user input for the derived type and displays a message box for errors, if any.</summary>
        /// <returns>True if valid.</returns>
        bool Validate();

        /// <summary>Determines whether the specified event matches the derived filter predicate.</summary>
        bool Matches(AceEvent aceEvent);
    }
}

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    public enum FilterMode
    {
        /// <summary>Built-In Simple criteria: Date/Time range, Owner, Login Name, Event Type.</summary>
        Simple,
        /// <summary>Built-In Time Availability (Shift Restrictions Schedule start) criteria: Date/Time Range,
        /// Time Slot positional enumeration (4 periods).</summary>
        Advanced,
    }
}

/*
 * A bindable row for one access event in the anomaly details pane. It is created with only its log
 * number, and its text and date are filled in once the event lookup returns.
 */
using Ixdalin.Ace.ManagedDialogs.Common;
using System;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
    public class AccessEvent : BindableBase
    {
        private string _eventText;
        private DateTime? _eventDate;

        public long LogNo { get; set; }

        public string EventText
        {
            get => _eventText;
            set => SetProperty(ref _eventText, value);
        }

        public DateTime? EventDate
        {
            get => _eventDate;
            set => SetProperty(ref _eventDate, value);
        }
    }
}

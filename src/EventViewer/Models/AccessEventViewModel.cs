using System;
using System.Collections.Generic;
using Ixdalin.DialogManager.Client.Models;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Models
{
    /// <summary>
    /// One row of the event list: the event with its type name and host name looked up.
    /// </summary>
    public class AccessEventViewModel
    {
        /// <summary>Shown for an empty device or entrance.</summary>
        private const string EmptyPart = "—";

        /// <summary>
        /// The dictionaries may be null when the definitions could not be loaded; an unknown type
        /// or client then shows its id.
        /// </summary>
        public AccessEventViewModel(EventModel model, Dictionary<string, EventCategory> categories, Dictionary<string, EventType> types, Dictionary<string, string> clients)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            Type = types != null && model.EventTypeId != null && types.TryGetValue(model.EventTypeId, out var type) ? type.Name : model.EventTypeId;
            CreationTime = model.CreationTime;
            LogTime = model.LogTime;
            Host = clients != null && model.ClientId != null && clients.TryGetValue(model.ClientId, out var host) ? host : model.ClientId;
            Application = model.Application;
            Message = model.Message;
            LastName = model.LastName;
            PersNo = model.PersNo;
            CardNo = model.CardNo;
            TriggeringDevice = OrEmptyPart(model.DeviceName) + Environment.NewLine + OrEmptyPart(model.EntranceName);
        }

        public string Type { get; }
        public DateTime CreationTime { get; }
        public DateTime LogTime { get; }
        public string Host { get; }
        public string Application { get; }
        public string Message { get; }
        public string LastName { get; }
        public string PersNo { get; }
        public string CardNo { get; }

        /// <summary>The device, a line break, and the entrance.</summary>
        public string TriggeringDevice { get; }

        private static string OrEmptyPart(string part) => string.IsNullOrEmpty(part) ? EmptyPart : part;
    }
}

// Stand-in for the Dialog Manager client library: the models that travel between the client and
// the Dialog Manager server (stubs/DialogManagerServer) as JSON.
using System;
using System.Collections.Generic;

namespace Ixdalin.DialogManager.Client.Models
{
    public class EventCategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class EventType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The ids of the categories the type belongs to.</summary>
        public IList<string> Categories { get; set; } = new List<string>();
    }

    /// <summary>An events query; every field that has a value filters.</summary>
    public class EventFilterRequest
    {
        public EventFilterRequest(string divisionId, IList<string> eventTypeIds, DateTime fromDateTime, DateTime untilDateTime,
            string firstName, string lastName, string personNumber, string cardNumber, string userName, string deviceName,
            string areaName, int? limit, bool? timeSlotMode, string cursor)
        {
            DivisionId = divisionId;
            EventTypeIds = eventTypeIds;
            FromDateTime = fromDateTime;
            UntilDateTime = untilDateTime;
            FirstName = firstName;
            LastName = lastName;
            PersonNumber = personNumber;
            CardNumber = cardNumber;
            UserName = userName;
            DeviceName = deviceName;
            AreaName = areaName;
            Limit = limit;
            TimeSlotMode = timeSlotMode;
            Cursor = cursor;
        }

        public string DivisionId { get; }
        public IList<string> EventTypeIds { get; }
        public DateTime FromDateTime { get; }
        public DateTime UntilDateTime { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string PersonNumber { get; }
        public string CardNumber { get; }
        public string UserName { get; }
        public string DeviceName { get; }
        public string AreaName { get; }
        public int? Limit { get; }
        public bool? TimeSlotMode { get; }
        public string Cursor { get; }
    }

    /// <summary>One page of events; Cursor asks for the next page and is null after the last.</summary>
    public class EventQueryResponse
    {
        public IList<EventModel> Events { get; set; } = new List<EventModel>();
        public string Cursor { get; set; }
    }

    public class EventModel
    {
        public string EventTypeId { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LogTime { get; set; }
        public string ClientId { get; set; }
        public string Application { get; set; }
        public string Message { get; set; }
        public string LastName { get; set; }
        public string PersNo { get; set; }
        public string CardNo { get; set; }
        public string DeviceName { get; set; }
        public string EntranceName { get; set; }
    }

    public class RpsApiEndpoint
    {
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>ErrorCode 200 when the endpoint answers, 404 when it does not.</summary>
    public class ValidationResult
    {
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}

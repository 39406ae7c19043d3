// Stand-in for the ACE services framework: an event filter and its criteria.
using System;
using System.Collections.Generic;

namespace Ixdalin.Ace.Services.Framework.Events.Filters
{
    public class EventFilter
    {
        public EventFilter(string name, int id, DateTime startDate, DateTime endDate, bool useTimeWindow, IList<FilterCriteria> criteria, int limit)
        {
            StartDate = startDate;
            EndDate = endDate;
            UseTimeWindow = useTimeWindow;
            Criteria = new List<FilterCriteria>(criteria);
            Limit = limit;
        }

        public DateTimeOffset? StartDate { get; }
        public DateTimeOffset? EndDate { get; }
        public bool UseTimeWindow { get; }
        public IReadOnlyList<FilterCriteria> Criteria { get; }
        public int Limit { get; }
    }

    public abstract class FilterCriteria
    {
    }

    public class TextCriteria : FilterCriteria
    {
        public TextCriteria(string fieldName, string fieldValue)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }

        public string FieldName { get; }
        public string FieldValue { get; }
    }

    public class IntegerCriteria : FilterCriteria
    {
        public IntegerCriteria(string fieldName, int fieldValue)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }

        public string FieldName { get; }
        public int FieldValue { get; }
    }

    public class EventTypeCriteria : FilterCriteria
    {
        public EventTypeCriteria(string fieldValue)
        {
            FieldValue = fieldValue;
        }

        public string FieldValue { get; }
    }
}

/*
 * A bindable anomaly as shown in the list, holding resolved persons and access points where the
 * contract form holds only ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Ace.ManagedDialogs.Common;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
    public class Anomaly : BindableBase
    {
		private byte[] _id;
		private string _description;
		private string _sourceDetector;
		private DateTime _startDate;
		private Person[] _persons;
		private AccessPoint[] _accessPoints;
		private string[] _eventIds;

		public byte[] Id
		{
			get => _id;
			set
			{
				if (SetProperty(ref _id, value))
				{
					// DisplayId is computed from Id, so bindings are told to read it again
					// whenever Id changes.
					OnPropertyChanged("DisplayId");
				}
			}
		}

	    public string DisplayId
	    {
		    get
		    {
			    if (Id == null)
			    {
				    return string.Empty;
			    }

				// The binary id is shown as Base64 text, so the bytes 01 02 03 become "AQID"; a
				// null Id gives an empty string.
				return Convert.ToBase64String(Id);
		    }
	    }

	    public string Description
	    {
		    get => _description;
		    set => SetProperty(ref _description, value);
	    }

	    public string SourceDetector
	    {
		    get => _sourceDetector;
		    set => SetProperty(ref _sourceDetector, value);
	    }

	    public DateTime StartDate
	    {
		    get => _startDate;
		    set => SetProperty(ref _startDate, value);
	    }

	    public IEnumerable<Person> Persons
		{
			get { return _persons; }
		    // The incoming sequence is copied into an array, so later enumeration sees a fixed
		    // snapshot; a null value stays null.
		    set => SetProperty(ref _persons, value?.ToArray());
	    }

	    public IEnumerable<AccessPoint> AccessPoints
		{
			get { return _accessPoints; }
			set => SetProperty(ref _accessPoints, value?.ToArray());
	    }

	    public IEnumerable<string> EventIds
	    {
		    get => _eventIds;
		    set => SetProperty(ref _eventIds, value?.ToArray());
	    }
	}
}

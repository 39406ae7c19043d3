/*
 * Resolves person and access-point Ids to master-data records read through a data-exchange service
 * that is connected lazily. The first lookup of either kind loads the full Persons and Devices
 * tables into dictionaries. An Id missing from those dictionaries is queried on its own and cached
 * if found. Disposal closes the connection only if it was ever opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ixdalin.Ace.ManagedDialogs.Common;
using IxdalinST_ACE;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public class MasterDataRepository : IMasterDataRepository, IDisposable
	{
	    /// <summary>
	    /// Connects on first use. Lazy caches a failed creation, so a connection error is thrown
	    /// again on every later lookup.
	    /// </summary>
	    private readonly Lazy<DataExchange> _dataExchange = new Lazy<DataExchange>(CreateAndConnectDataExchange);

	    private bool _initialLoadDone;
		private Dictionary<string, Person> _persons;
		private Dictionary<string, AccessPoint> _accessPoints;

		public bool TryGetPersonById(string personId, out Person person)
		{
			Guard.NotNull(personId, nameof(personId));

			EnsureInitialLoadDone();

			// On a cache miss, a single-row query runs. Only a found record is cached, so an
			// unknown Id is queried again on every call.
			if (!_persons.ContainsKey(personId))
			{
				if (TryLoadPersonById(_dataExchange.Value, personId, out person))
				{
					_persons[personId] = person;
				}
			}

			return _persons.TryGetValue(personId, out person);
		}

		public bool TryGetAccessPointById(string accessPointId, out AccessPoint accessPoint)
		{
			Guard.NotNull(accessPointId, nameof(accessPointId));

			EnsureInitialLoadDone();

			if (!_accessPoints.ContainsKey(accessPointId))
			{
				if (TryLoadAccessPointById(_dataExchange.Value, accessPointId, out accessPoint))
				{
					_accessPoints[accessPointId] = accessPoint;
				}
			}

			return _accessPoints.TryGetValue(accessPointId, out accessPoint);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _dataExchange.IsValueCreated)
			{
				_dataExchange.Value.Dispose();
			}
		}

		private static DataExchange CreateAndConnectDataExchange()
		{
			var dataExchange = new DataExchange
			{
				Workstation = Environment.MachineName,
				UseOdbc = false,
				Username = "Administrator"
			};

			// A false result from Connect becomes an InvalidOperationException with a localized
			// message.
			if (!dataExchange.Connect())
			{
				throw new InvalidOperationException(AnomalyViewerResources.Error_FailedToConnectToDataExchangeService);
			}

			return dataExchange;
		}

		/// <summary>
		/// Runs once. The flag is set only after both dictionaries are filled, so an exception
		/// during loading leaves it unset and the next lookup tries again.
		/// </summary>
		private void EnsureInitialLoadDone()
		{
			if (!_initialLoadDone)
			{
				_persons = LoadAllPersons(_dataExchange.Value);
				_accessPoints = LoadAllAccessPoints(_dataExchange.Value);
				_initialLoadDone = true;
			}
		}

		private static Dictionary<string, Person> LoadAllPersons(DataExchange dataExchange)
		{
			var personsDataTable = LoadPersonsTable(dataExchange);
			// ToDictionary throws on a duplicate Id, and on a null Id, which a row yields when its
			// value is not a string.
			return personsDataTable.Rows
				.Cast<DataRow>()
				.Select(MapDataRowToPerson)
				.ToDictionary(p => p.Id);
		}

		private static Dictionary<string, AccessPoint> LoadAllAccessPoints(DataExchange dataExchange)
		{
			var accessPointDataTable = LoadDevicesTable(dataExchange);
			return accessPointDataTable.Rows
				.Cast<DataRow>()
				.Select(MapDataRowToAccessPoint)
				.ToDictionary(a => a.Id);
		}

		private static bool TryLoadPersonById(DataExchange dataExchange, string personId, out Person person)
		{
			var table = LoadPersonsTable(dataExchange, personId: personId);
			// Takes the first row if several match; the result is false when none match.
			person = (from DataRow row in table.Rows
				select MapDataRowToPerson(row)).FirstOrDefault();
			return person != null;
		}

		private static bool TryLoadAccessPointById(DataExchange dataExchange, string accessPointId, out AccessPoint accessPoint)
		{
			var table = LoadDevicesTable(dataExchange, accessPointId: accessPointId);
			accessPoint = (from DataRow row in table.Rows
				select MapDataRowToAccessPoint(row)).FirstOrDefault();
			return accessPoint != null;
		}

		private static DataTable LoadPersonsTable(DataExchange dataExchange, string personId = null)
		{
			var table = new DataTable();
			// An empty condition loads the whole table. Otherwise the Id becomes a Unicode literal
			// with single quotes doubled, so ab'c becomes N'ab''c'.
			var condition = personId == null ? String.Empty : $"PersId = N'{SqlEscape(personId)}'";
			dataExchange.LoadTable(table, "Persons", "PersId, LastName, FirstName", condition);
			return table;
		}

		private static DataTable LoadDevicesTable(DataExchange dataExchange, string accessPointId = null)
		{
			var table = new DataTable();
			var condition = accessPointId == null ? String.Empty : $"Id = N'{SqlEscape(accessPointId)}'";
			dataExchange.LoadTable(table, "Devices", "Id, DisplayText, Description", condition);
			return table;
		}

		private static Person MapDataRowToPerson(DataRow row)
		{
			// The as-casts give null for DBNull or non-string column values.
			return new Person
			{
				Id = row["PersId"] as string,
				LastName = row["LastName"] as string,
				FirstName = row["FirstName"] as string
			};
		}

		private static AccessPoint MapDataRowToAccessPoint(DataRow row)
		{
			return new AccessPoint
			{
				Id = row["Id"] as string,
				Name = row["DisplayText"] as string,
				Description = row["Description"] as string
			};
		}

		private static string SqlEscape(string str)
		{
			return str.Replace("'", "''");
		}
	}
}

/*
 * Turns the raw anomaly stream into model anomalies. Updates are marshalled to the constructing
 * thread's synchronization context when there is one. Every anomaly seen is remembered by Id, so a
 * new subscriber first gets the latest version of each. Each DTO is mapped to a model whose person
 * and access-point Ids are resolved through master data, with Id-only placeholders for unknown
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Common;
using Ixdalin.Ace.ManagedDialogs.Common;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
    public class AnomalyRepository : IAnomalyRepository
    {
		private readonly IMasterDataRepository _masterDataRepository;

		public AnomalyRepository(IAnomalySource anomalySource, IMasterDataRepository masterDataRepository)
		{
			Guard.NotNull(anomalySource, nameof(anomalySource));
			Guard.NotNull(masterDataRepository, nameof(masterDataRepository));

			_masterDataRepository = masterDataRepository;

			var anomalies = anomalySource.Anomalies;
			var isConnecting = anomalySource.IsConnecting;

			// Captured at construction, so building the repository on the UI thread makes
			// observers run there.
			var syncContext = SynchronizationContext.Current;
			if (syncContext != null)
			{
				anomalies = anomalies.ObserveOn(syncContext);
				isConnecting = isConnecting.ObserveOn(syncContext);
			}

			Anomalies = CacheByKey(anomalies).Select(MapDtoToAnomaly);
			IsConnecting = isConnecting;
		}

		public IObservable<Anomaly> Anomalies { get; }
		public IObservable<bool> IsConnecting { get; }

		private Anomaly MapDtoToAnomaly(Contracts.Anomaly dto)
		{
		    // Select is deferred: master-data lookups run each time Persons is enumerated, not
		    // here, and a null Id list stays null.
		    var persons = dto.PersonIds?.Select(personId =>
		    {
		        if (!_masterDataRepository.TryGetPersonById(personId, out var person))
		        {
		            person = new Person
		            {
		                Id = personId
		            };
		        }
		        return person;
		    });

		    // Same deferred resolution as for persons, with an Id-only placeholder when master
		    // data has no match.
		    var accessPoints = dto.AccessPointIds?.Select(accessPointId =>
		    {
		        if (!_masterDataRepository.TryGetAccessPointById(accessPointId, out var accessPoint))
		        {
		            accessPoint = new AccessPoint
		            {
		                Id = accessPointId
		            };
		        }
		        return accessPoint;
		    });

		    return new Anomaly
			{
				Id = dto.Id,
				Description = dto.Description,
				SourceDetector = dto.SourceDetector,
				StartDate = dto.StartDate.ToLocalTime(),
				Persons = persons,
				AccessPoints = accessPoints,
			    EventIds = dto.EventIds?.ToArray()
			};
		}

		/// <summary>
		/// The cache lives as long as the repository and is shared by all subscribers. Each new
		/// subscriber first gets the cached anomalies, then live ones from a fresh source
		/// subscription. A later anomaly with the same Id bytes replaces the earlier entry.
		/// </summary>
		private IObservable<Contracts.Anomaly> CacheByKey(IObservable<Contracts.Anomaly> source)
        {
            var cache = new Dictionary<byte[], Contracts.Anomaly>(new ByteArrayEqualityComparer());
            return Observable.Create<Contracts.Anomaly>(observer =>
            {
                foreach (var value in cache.Values)
                {
                    observer.OnNext(value);
                }
                return source.Subscribe(
                    value => observer.OnNext(cache[value.Id] = value),
                    observer.OnError,
                    observer.OnCompleted);
            });
        }
    }
}

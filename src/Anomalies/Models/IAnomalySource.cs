/*
 * Contract for the stream of raw anomaly DTOs and the stream of connecting states.
 */
using System;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public interface IAnomalySource
	{
		IObservable<Contracts.Anomaly> Anomalies { get; }
		IObservable<bool> IsConnecting { get; }
	}
}

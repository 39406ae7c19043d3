/*
 * Contract for the stream of model anomalies and the stream of connecting states.
 */
using System;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
    public interface IAnomalyRepository
    {
		IObservable<Anomaly> Anomalies { get; }
        IObservable<bool> IsConnecting { get; }
    }
}

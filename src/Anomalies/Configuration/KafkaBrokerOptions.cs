/*
 * Holds the Kafka bootstrap server string that is read at startup for the anomaly source.
 */
namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Configuration
{
    public class KafkaBrokerOptions
    {
        public string BootstrapServers { get; set; }
    }
}

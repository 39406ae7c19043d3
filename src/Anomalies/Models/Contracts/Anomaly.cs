/*
 * A flat anomaly record that refers to persons, access points and events only by id strings, next
 * to a binary id and a start date.
 */
namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models.Contracts
{
    public class Anomaly
    {
        public byte[] Id { get; set; }
        public string Description { get; set; }
        public string SourceDetector { get; set; }
        public string[] EventIds { get; set; }
        public string[] PersonIds { get; set; }
        public string[] AccessPointIds { get; set; }
        public System.DateTime StartDate { get; set; }
    }
}

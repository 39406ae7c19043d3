/*
 * A plain access point record that shows its name when displayed in lists.
 */
namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
    public class AccessPoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString() => Name;
    }
}

/*
 * Contract for resolving persons and access points by string Id, returning false when an Id is
 * unknown.
 */
namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public interface IMasterDataRepository
	{
		bool TryGetPersonById(string personId, out Person person);
		bool TryGetAccessPointById(string accessPointId, out AccessPoint accessPoint);
	}
}

/*
 * Contract for looking up a single access event asynchronously by its log number.
 */
using System.Threading.Tasks;
using Ixdalin.Ace.Services.Framework.Events;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public interface IAccessEventRepository
	{
		Task<AceEvent> TryGetEventAsync(long logNo);
	}
}

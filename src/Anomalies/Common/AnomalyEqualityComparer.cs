/*
 * Two anomalies are equal when their Id byte arrays hold the same bytes; equality and hashing both
 * go to the byte-array comparer, and a null anomaly counts as a null Id.
 */
using System.Collections.Generic;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Common
{
	public class AnomalyEqualityComparer : EqualityComparer<Models.Anomaly>
	{
		private readonly ByteArrayEqualityComparer _idComparer = new ByteArrayEqualityComparer();

		public override bool Equals(Models.Anomaly x, Models.Anomaly y)
		{
			return _idComparer.Equals(x?.Id, y?.Id);
		}

		public override int GetHashCode(Models.Anomaly obj)
		{
			return _idComparer.GetHashCode(obj?.Id);
		}
	}
}

/*
 * Compares byte arrays by content rather than by reference, so distinct arrays with the same bytes
 * are equal and hash alike, which lets them work as dictionary keys.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Common
{
	public class ByteArrayEqualityComparer : EqualityComparer<byte[]>
	{
		public override bool Equals(byte[] x, byte[] y)
		{
			return StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
		}

		public override int GetHashCode(byte[] obj)
		{
			return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
		}
	}
}

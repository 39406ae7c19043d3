/*
 * Person record whose display text joins first and last name with a space and skips empty parts,
 * so a person with only a last name shows just that name.
 */
using System.Linq;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public class Person
	{
		public string Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }

		public override string ToString()
		{
			return string.Join(" ", new[] {FirstName, LastName}.Where(part => !string.IsNullOrEmpty(part)));
		}
	}
}

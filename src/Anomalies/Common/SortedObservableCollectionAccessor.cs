/*
 * Keeps an ObservableCollection sorted as items are added. One comparer decides identity and
 * another decides order, so re-adding a known item replaces it and moves it instead of duplicating
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixdalin.Ace.ManagedDialogs.Common;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Common
{
	public class SortedObservableCollectionAccessor<T> where T : class
	{
		public SortedObservableCollectionAccessor(ObservableCollection<T> collection, IEqualityComparer<T> identityComparer, IComparer<T> orderComparer)
		{
			Guard.NotNull(collection, nameof(collection));
			Guard.NotNull(identityComparer, nameof(identityComparer));
			Guard.NotNull(orderComparer, nameof(orderComparer));

			Collection = collection;
			IdentityComparer = identityComparer;
			OrderComparer = orderComparer;
		}

		public ObservableCollection<T> Collection { get; }
		public IEqualityComparer<T> IdentityComparer { get; }
		public IComparer<T> OrderComparer { get; }

		public void Add(T item)
		{
			// Linear scan: the item goes before the first element it does not sort after, so it
			// lands ahead of existing elements that compare equal.
			int insertIndex = 0;
			while (insertIndex < Collection.Count && OrderComparer.Compare(item, Collection[insertIndex]) > 0)
			{
				insertIndex++;
			}

			// Relies on at most one element per identity, because SingleOrDefault throws when more
			// than one matches.
			var existingItem = Collection.SingleOrDefault(x => IdentityComparer.Equals(x, item));

			if (!Equals(existingItem, null))
			{
				var oldIndex = Collection.IndexOf(existingItem);
				Collection[oldIndex] = item;
				if (insertIndex != oldIndex)
				{
					// insertIndex was counted with the old copy still in the list, so when that
					// copy sits before the target, Move shifts the target down by one: old index 1
					// with computed index 4 moves to 3.
					if (insertIndex > oldIndex)
					{
						insertIndex--;
					}

					Collection.Move(oldIndex, insertIndex);
				}
			}
			else
			{
				Collection.Insert(insertIndex, item);
			}
		}
	}
}

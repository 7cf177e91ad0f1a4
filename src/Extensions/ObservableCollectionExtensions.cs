/*
 * Removes every item matching a predicate from an observable collection in place.
 */
namespace Brimeto.Empower.Hub.Extensions
{
	using System;
	using System.Collections.ObjectModel;

	public static class ObservableCollectionExtensions
	{
		public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
		{
			// Walking backwards keeps the indices of unvisited items stable after each RemoveAt.
			for (var i = collection.Count - 1; i >= 0; i--)
			{
				if (condition(collection[i]))
				{
					collection.RemoveAt(i);
				}
			}
		}
	}
}

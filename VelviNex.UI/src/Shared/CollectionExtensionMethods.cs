using System;
using System.Collections.Generic;

namespace VelviNex.UI.Shared
{
	public static class CollectionExtensionMethods
	{
		/// <summary>
		/// Adds the items to the collection in order.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			foreach (var item in items ?? throw new ArgumentNullException(nameof(items)))
			{
				collection.Add(item);
			}
		}
	}
}

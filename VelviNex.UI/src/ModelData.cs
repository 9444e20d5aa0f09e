/*
 * Pairs a collection with one of its items and keeps both typed; the explicit interface members
 * expose the same values as IEnumerable and object for code that only knows IModelData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace VelviNex.UI
{
	public class ModelData<TCollection, TItem> : IModelData<TCollection, TItem>
		where TCollection : IEnumerable
	{
		#region IModelData<TCollection, TItem> Members

		public TCollection Collection { get; }

		IEnumerable IModelData.Collection => Collection;

		public TItem Item { get; }

		object IModelData.Item => Item;

		#endregion

		#region Constructors

		public ModelData(TCollection collection, TItem item)
		{
			Collection = collection;
			Item = item;
		}

		#endregion
	}
}

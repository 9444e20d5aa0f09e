using System.Collections;

namespace VelviNex.UI
{
	/// <summary>
	/// An item together with the collection it belongs to, as carried by drag and drop.
	/// </summary>
	public interface IModelData
	{
		IEnumerable Collection { get; }

		object Item { get; }
	}

	/// <summary>
	/// A typed <see cref="IModelData"/>.
	/// </summary>
	public interface IModelData<out TCollection, out TItem> : IModelData
		where TCollection : IEnumerable
	{
		new TCollection Collection { get; }

		new TItem Item { get; }
	}
}

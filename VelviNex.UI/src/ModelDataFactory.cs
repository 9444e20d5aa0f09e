/*
 * Supplies the data format name under which model data travels in drag and drop, and creates
 * ModelData instances typed by the runtime types of the collection and the item.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace VelviNex.UI
{
	public static class ModelDataFactory
	{
		#region Fields

		public static readonly string Name = "http://www.velvinex.com/xaml/ModelDataFactory";
		public static readonly DataFormat Format = DataFormats.GetDataFormat(Name);

		#endregion

		#region Methods

		public static IModelData FromItem(IEnumerable collection, object item)
		{
			// A null collection or item closes the type over IEnumerable or object instead.
			return (IModelData)Activator.CreateInstance(
				typeof(ModelData<,>).MakeGenericType(collection?.GetType() ?? typeof(IEnumerable), item?.GetType() ?? typeof(object))!,
				collection, item)!;
		}

		#endregion
	}
}

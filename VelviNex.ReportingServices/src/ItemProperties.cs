/*
 * Collects string constants naming properties common to catalog items; each value is exactly the
 * same text as its field name.
 */
using System;

namespace VelviNex.ReportingServices
{
	/// <summary>
	/// Being const, these values are compiled into calling code, so changing one means rebuilding
	/// those callers.
	/// </summary>
	public static class ItemProperties
	{
		public const string CreatedBy = "CreatedBy";

		public const string CreationDate = "CreationDate";

		public const string Description = "Description";

		public const string Hidden = "Hidden";

		public const string ID = "ID";

		public const string ModifiedBy = "ModifiedBy";

		public const string ModifiedDate = "ModifiedDate";

		public const string Name = "Name";

		public const string Path = "Path";

		public const string Size = "Size";

		public const string Type = "Type";

		public const string VirtualPath = "VirtualPath";
	}
}

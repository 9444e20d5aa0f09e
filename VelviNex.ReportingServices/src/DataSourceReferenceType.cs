namespace VelviNex.ReportingServices
{
	/// <summary>
	/// The type of reference for the data source.
	/// </summary>
	public enum DataSourceReferenceType
	{
        /// <summary>
        /// Invalid
        /// </summary>
		Invalid = 0,
        /// <summary>
        /// The item is a reference to a shared data source on the report server.
        /// </summary>
		Shared = 1,
        /// <summary>
        /// The item is an embedded list of data source properties.
        /// </summary>
		Embedded = 2
	}
}

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// Names shared by the serialized build-tools models.
    /// </summary>
    public static class XmlSerializationExtensions
    {
        /// <summary>
        /// The XML namespace of the build-tools data contracts.
        /// </summary>
        public const string BuildToolsNamespace = "http://www.velvinex.com/buildtools";
    }
}

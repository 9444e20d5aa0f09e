// The Reporting Services management endpoint (reportservice2010.asmx) as a WCF client: SOAP 1.1,
// XmlSerializer, with only the operations and data members this library calls.
namespace Microsoft.ReportingServices.ReportService2010
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    /// <summary>
    /// Holds the XML namespace of every contract type here, and the prefix of the SOAP actions.
    /// </summary>
    internal static class Namespaces
    {
        public const string ReportService = "http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer";
        /// <summary>
        /// With the trailing slash, the ListChildren action becomes the namespace followed by
        /// "/ListChildren".
        /// </summary>
        public const string Action = ReportService + "/";
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class TrustedUserHeader
    {
        public string UserName { get; set; }

        public byte[] UserToken { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class Property
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A catalog entry, as returned by ListChildren, CreateFolder and CreateCatalogItem.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportService)]
    public class CatalogItem
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string VirtualPath { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// Value-type members here are paired with an XmlIgnore'd ...Specified flag. By the
        /// XmlSerializer convention, the element is written only when the flag is true, and on
        /// reading the flag tells whether the element was present. So a Size of 0 with
        /// SizeSpecified false means that no size was sent.
        /// </summary>
        public int Size { get; set; }

        [XmlIgnore]
        public bool SizeSpecified { get; set; }

        public string Description { get; set; }

        public bool Hidden { get; set; }

        [XmlIgnore]
        public bool HiddenSpecified { get; set; }

        /// <summary>
        /// DateTime members follow the same Specified rule. An unset CreationDate, which is
        /// DateTime.MinValue, is not written unless CreationDateSpecified is set.
        /// </summary>
        public DateTime CreationDate { get; set; }

        [XmlIgnore]
        public bool CreationDateSpecified { get; set; }

        public DateTime ModifiedDate { get; set; }

        [XmlIgnore]
        public bool ModifiedDateSpecified { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// Serialized as an ItemMetadata element that holds one Property element per entry.
        /// </summary>
        public Property[] ItemMetadata { get; set; }
    }

    /// <summary>
    /// Members go over the wire by their names, as XML enumeration text.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportService)]
    public enum CredentialRetrievalEnum
    {
        /// <summary>
        /// Prompt is the value 0, so a DataSourceDefinition whose CredentialRetrieval is never set
        /// is sent with Prompt.
        /// </summary>
        Prompt,
        Store,
        Integrated,
        None,
    }

    /// <summary>
    /// The XmlInclude attributes let the serializer write and read the three subclasses wherever
    /// this base type is declared, with xsi:type naming the concrete one.
    /// </summary>
    [XmlInclude(typeof(DataSourceDefinition))]
    [XmlInclude(typeof(DataSourceReference))]
    [XmlInclude(typeof(InvalidDataSourceReference))]
    [XmlType(Namespace = Namespaces.ReportService)]
    public class DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension { get; set; }

        public string ConnectString { get; set; }

        /// <summary>
        /// Plain bool members that have no Specified partner are always written, as false when left
        /// at their default.
        /// </summary>
        public bool UseOriginalConnectString { get; set; }

        public bool OriginalConnectStringExpressionBased { get; set; }

        public CredentialRetrievalEnum CredentialRetrieval { get; set; }

        public bool WindowsCredentials { get; set; }

        public bool ImpersonateUser { get; set; }

        /// <summary>
        /// ImpersonateUser and Enabled are written only when their Specified flag is true.
        /// </summary>
        [XmlIgnore]
        public bool ImpersonateUserSpecified { get; set; }

        public string Prompt { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool Enabled { get; set; }

        [XmlIgnore]
        public bool EnabledSpecified { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class InvalidDataSourceReference : DataSourceDefinitionOrReference
    {
    }

    /// <summary>
    /// A named data source of an item, holding either an inline definition or a reference.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportService)]
    public class DataSource
    {
        public string Name { get; set; }

        /// <summary>
        /// The element name decides the concrete type on reading, so a DataSourceReference element
        /// becomes a DataSourceReference object. On writing, the object's type picks the element
        /// name.
        /// </summary>
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        [XmlElement("InvalidDataSourceReference", typeof(InvalidDataSourceReference))]
        public DataSourceDefinitionOrReference Item { get; set; }
    }

    /// <summary>
    /// A report parameter, as read by GetItemParameters and written back by SetItemParameters.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportService)]
    public class ItemParameter
    {
        public string Name { get; set; }

        public string ParameterTypeName { get; set; }

        public bool MultiValue { get; set; }

        [XmlIgnore]
        public bool MultiValueSpecified { get; set; }

        public bool PromptUser { get; set; }

        [XmlIgnore]
        public bool PromptUserSpecified { get; set; }

        public string Prompt { get; set; }

        /// <summary>
        /// Serialized as a DefaultValues element that contains one Value element per string.
        /// </summary>
        [XmlArrayItem("Value")]
        public string[] DefaultValues { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class Role
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// One group or user, and the roles it holds on an item.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportService)]
    public class Policy
    {
        public string GroupUserName { get; set; }

        public Role[] Roles { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class Warning
    {
        public string Code { get; set; }

        public string Severity { get; set; }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// XmlSerializerFormat selects XmlSerializer, so the Xml attributes on the types in this
    /// namespace shape the SOAP bodies. Parameters keep their names as element names, which is why
    /// they are capitalized.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.ReportService, ConfigurationName = "ReportingService2010Soap")]
    [XmlSerializerFormat]
    public interface ReportingService2010Soap
    {
        /// <summary>
        /// MessageParameter gives the result element the name used in the server's reply, instead
        /// of WCF's default of the operation name plus Result.
        /// </summary>
        [OperationContract(Action = Namespaces.Action + "ListChildren")]
        [return: MessageParameter(Name = "CatalogItems")]
        CatalogItem[] ListChildren(string ItemPath, bool Recursive);

        [OperationContract(Action = Namespaces.Action + "GetItemType")]
        [return: MessageParameter(Name = "Type")]
        string GetItemType(string ItemPath);

        [OperationContract(Action = Namespaces.Action + "GetProperties")]
        [return: MessageParameter(Name = "Values")]
        Property[] GetProperties(string ItemPath, Property[] Properties);

        [OperationContract(Action = Namespaces.Action + "SetProperties")]
        void SetProperties(string ItemPath, Property[] Properties);

        [OperationContract(Action = Namespaces.Action + "GetItemDefinition")]
        [return: MessageParameter(Name = "Definition")]
        byte[] GetItemDefinition(string ItemPath);

        [OperationContract(Action = Namespaces.Action + "GetItemParameters")]
        [return: MessageParameter(Name = "Parameters")]
        ItemParameter[] GetItemParameters(string ItemPath, string HistoryID, bool ForRendering, ParameterValue[] Values, DataSourceCredentials[] Credentials);

        [OperationContract(Action = Namespaces.Action + "SetItemParameters")]
        void SetItemParameters(string ItemPath, ItemParameter[] Parameters);

        [OperationContract(Action = Namespaces.Action + "GetItemDataSources")]
        [return: MessageParameter(Name = "DataSources")]
        DataSource[] GetItemDataSources(string ItemPath);

        [OperationContract(Action = Namespaces.Action + "SetItemDataSources")]
        void SetItemDataSources(string ItemPath, DataSource[] DataSources);

        [OperationContract(Action = Namespaces.Action + "SetDataSourceContents")]
        void SetDataSourceContents(string DataSource, DataSourceDefinition Definition);

        /// <summary>
        /// The out parameter is read from the reply as a further body element next to the Policies
        /// result.
        /// </summary>
        [OperationContract(Action = Namespaces.Action + "GetPolicies")]
        [return: MessageParameter(Name = "Policies")]
        Policy[] GetPolicies(string ItemPath, out bool InheritParent);

        [OperationContract(Action = Namespaces.Action + "SetPolicies")]
        void SetPolicies(string ItemPath, Policy[] Policies);

        [OperationContract(Action = Namespaces.Action + "DeleteItem")]
        void DeleteItem(string ItemPath);

        [OperationContract(Action = Namespaces.Action + "CreateFolder")]
        [return: MessageParameter(Name = "ItemInfo")]
        CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties);

        /// <summary>
        /// Warnings is an out parameter read from the same reply as the created item.
        /// </summary>
        [OperationContract(Action = Namespaces.Action + "CreateCatalogItem")]
        [return: MessageParameter(Name = "ItemInfo")]
        CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, byte[] Definition, Property[] Properties, out Warning[] Warnings);
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class ParameterValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportService)]
    public class DataSourceCredentials
    {
        public string DataSourceName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// The response classes from here on are plain holders that the client fills after a call. They
    /// are not message contracts and never go on the wire themselves.
    /// </summary>
    public class ListChildrenResponse
    {
        public CatalogItem[] CatalogItems { get; set; }
    }

    public class GetItemTypeResponse
    {
        public string Type { get; set; }
    }

    public class GetPropertiesResponse
    {
        public Property[] Values { get; set; }
    }

    public class GetItemDefinitionResponse
    {
        public byte[] Definition { get; set; }
    }

    public class GetItemParametersResponse
    {
        public ItemParameter[] Parameters { get; set; }
    }

    public class GetItemDataSourcesResponse
    {
        public DataSource[] DataSources { get; set; }
    }

    /// <summary>
    /// An immutable request passed whole to GetPoliciesAsync, which takes ItemPath from it.
    /// </summary>
    public class GetPoliciesRequest
    {
        public GetPoliciesRequest(TrustedUserHeader trustedUserHeader, string itemPath)
        {
            TrustedUserHeader = trustedUserHeader;
            ItemPath = itemPath;
        }

        public TrustedUserHeader TrustedUserHeader { get; }

        public string ItemPath { get; }
    }

    /// <summary>
    /// InheritParent carries the operation's out value.
    /// </summary>
    public class GetPoliciesResponse
    {
        public Policy[] Policies { get; set; }

        public bool InheritParent { get; set; }
    }

    public class CreateCatalogItemResponse
    {
        public CatalogItem ItemInfo { get; set; }

        public Warning[] Warnings { get; set; }
    }

    /// <summary>
    /// The client of the management endpoint. The trusted user header is accepted for the callers'
    /// sake and not sent.
    /// </summary>
    public class ReportingService2010SoapClient : ClientBase<ReportingService2010Soap>
    {
        public ReportingService2010SoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Runs a blocking channel call on a thread-pool thread. The task carries its result, or
        /// the exception it throws, such as a fault from the server.
        /// </summary>
        private Task<T> CallAsync<T>(Func<ReportingService2010Soap, T> call) => Task.Run(() => call(Channel));

        /// <summary>
        /// The same for operations that return no result.
        /// </summary>
        private Task CallAsync(Action<ReportingService2010Soap> call) => Task.Run(() => call(Channel));

        /// <summary>
        /// ConfigureAwait(false) lets the wrapping into the response object continue on any thread
        /// instead of the caller's context.
        /// </summary>
        public async Task<ListChildrenResponse> ListChildrenAsync(TrustedUserHeader trustedUserHeader, string itemPath, bool recursive) =>
            new() { CatalogItems = await CallAsync(c => c.ListChildren(itemPath, recursive)).ConfigureAwait(false) };

        public async Task<GetItemTypeResponse> GetItemTypeAsync(TrustedUserHeader trustedUserHeader, string itemPath) =>
            new() { Type = await CallAsync(c => c.GetItemType(itemPath)).ConfigureAwait(false) };

        public async Task<GetPropertiesResponse> GetPropertiesAsync(TrustedUserHeader trustedUserHeader, object itemNamespaceHeader, string itemPath, Property[] properties) =>
            new() { Values = await CallAsync(c => c.GetProperties(itemPath, properties)).ConfigureAwait(false) };

        public Task SetPropertiesAsync(TrustedUserHeader trustedUserHeader, string itemPath, Property[] properties) =>
            CallAsync(c => c.SetProperties(itemPath, properties));

        public async Task<GetItemDefinitionResponse> GetItemDefinitionAsync(TrustedUserHeader trustedUserHeader, string itemPath) =>
            new() { Definition = await CallAsync(c => c.GetItemDefinition(itemPath)).ConfigureAwait(false) };

        /// <summary>
        /// A reply with no parameters element comes back as null. It is replaced by an empty array,
        /// so callers can enumerate the result without checking for null.
        /// </summary>
        public async Task<GetItemParametersResponse> GetItemParametersAsync(TrustedUserHeader trustedUserHeader, string itemPath, string historyId, bool forRendering, ParameterValue[] values, DataSourceCredentials[] credentials) =>
            new() { Parameters = await CallAsync(c => c.GetItemParameters(itemPath, historyId, forRendering, values, credentials)).ConfigureAwait(false) ?? Array.Empty<ItemParameter>() };

        public Task SetItemParametersAsync(TrustedUserHeader trustedUserHeader, string itemPath, ItemParameter[] parameters) =>
            CallAsync(c => c.SetItemParameters(itemPath, parameters));

        /// <summary>
        /// The same null-to-empty rule applies to data sources.
        /// </summary>
        public async Task<GetItemDataSourcesResponse> GetItemDataSourcesAsync(TrustedUserHeader trustedUserHeader, string itemPath) =>
            new() { DataSources = await CallAsync(c => c.GetItemDataSources(itemPath)).ConfigureAwait(false) ?? Array.Empty<DataSource>() };

        public Task SetItemDataSourcesAsync(TrustedUserHeader trustedUserHeader, string itemPath, DataSource[] dataSources) =>
            CallAsync(c => c.SetItemDataSources(itemPath, dataSources));

        public Task SetDataSourceContentsAsync(TrustedUserHeader trustedUserHeader, string dataSource, DataSourceDefinition definition) =>
            CallAsync(c => c.SetDataSourceContents(dataSource, definition));

        /// <summary>
        /// An out value can't leave the delegate by itself, so the whole response is built inside
        /// the call on the pool thread, with Policies defaulting to an empty array.
        /// </summary>
        public Task<GetPoliciesResponse> GetPoliciesAsync(GetPoliciesRequest request) =>
            CallAsync(c => new GetPoliciesResponse { Policies = c.GetPolicies(request.ItemPath, out var inheritParent) ?? Array.Empty<Policy>(), InheritParent = inheritParent });

        public Task SetPoliciesAsync(TrustedUserHeader trustedUserHeader, string itemPath, Policy[] policies) =>
            CallAsync(c => c.SetPolicies(itemPath, policies));

        public Task DeleteItemAsync(TrustedUserHeader trustedUserHeader, string itemPath) =>
            CallAsync(c => c.DeleteItem(itemPath));

        /// <summary>
        /// Returns the server's CatalogItem as it is, with no response wrapper.
        /// </summary>
        public Task<CatalogItem> CreateFolderAsync(TrustedUserHeader trustedUserHeader, string folder, string parent, Property[] properties) =>
            CallAsync(c => c.CreateFolder(folder, parent, properties));

        /// <summary>
        /// The item and its warnings come from one call, so they are paired inside the delegate. A
        /// null warnings array becomes empty, which lets CreateReportItemAsync project the warnings
        /// with no null check.
        /// </summary>
        public Task<CreateCatalogItemResponse> CreateCatalogItemAsync(TrustedUserHeader trustedUserHeader, string itemType, string name, string parent, bool overwrite, byte[] definition, Property[] properties) =>
            CallAsync(c => new CreateCatalogItemResponse { ItemInfo = c.CreateCatalogItem(itemType, name, parent, overwrite, definition, properties, out var warnings), Warnings = warnings ?? Array.Empty<Warning>() });
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VelviNex.ReportingServices.Models;


namespace VelviNex.ReportingServices
{
    /// <summary>
    /// <para>Represents a client's connection to a Microsoft SQL Reporting Service Server.</para>
    /// <para>A <see cref="ReportServerConnection"/> is the primary interface to the <see cref="!:https://learn.microsoft.com/en-us/sql/reporting-services/report-server-web-service/web-service-rsreportserver-exposed-by-native-mode-report-server?view=sql-server-ver16">Report Server's Web Service Application</see>.
    /// It provides the ability to determine the <see cref="Report"/>'s parameters, download the <see cref="Report"/>'s binary representation, and also to <see cref="CatalogItem.Load"/>, <see cref="CatalogItem.Create"/>, <see cref="CatalogItem.Update"/>, and <see cref="CatalogItem.Delete"/> various report items such as <see cref="Report"/>|s, <see cref="DataSource">DataSources</see>, <see cref="File">Files</see>, <see cref="Folder">Folders</see>, <see cref="Model">Models</see> and <see cref="LinkedReport">LinkedReports</see>.</para>
    /// </summary>
    public interface IReportServer : IDisposable
    {
        /// <summary>
        /// <para>Gets a dictionary of parameter names and the values that are available to nearly all Reports.</para>
        /// <para>If the <see cref="Report"/>'s Parameter is not present in the <see cref="StandardParameterValues"/> collection, the default value will be the one specified in the <see cref="Report"/>'s definition.</para>
        /// <para>When specifying Report parameters for execution/rendering, parameters that are present in the <see cref="StandardParameterValues"/> do not have to be specified. If a Parameter is specified that is already in the <see cref="StandardParameterValues"/> dictionary, it will be overriden for that execution.</para>
        /// </summary>
        IDictionary<string, ICollection<string>> StandardParameterValues { get; }

        /// <summary>
        /// Gets the <see cref="!:https://learn.microsoft.com/en-us/dotnet/api/system.uri">URI</see> of the connected Report Server's Web Service Application.
        /// </summary>
        Uri ReportServerUri { get; }

        /// <summary>
        /// Gets the <see cref="!:https://learn.microsoft.com/en-us/dotnet/api/system.uri">URI</see> of Report Manager web application at the target Report Server.
        /// </summary>
        Uri ReportManagerUri { get; }

        /// <summary>
        /// Gets a <see cref="ReportRenderUri"/> that only has ReportServerUri and ReportItemPath set.
        /// </summary>
        /// <param name="reportItemPath">- The <see cref="ReportItemBase.Path"/> to use as the BaseReportPath when generating the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameters">- Report Parameters to initialize the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameterVisibility">- The ReportParameterVisibility to use when the <see cref="ReportRenderUri"/> is rendered.</param>
        Uri GetRenderUri(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default);

        /// <summary>
        /// Gets a <see cref="ReportRenderUri"/> that only has ReportServerUri and ReportItemPath set.
        /// </summary>
        /// <param name="reportItemPath">- The <see cref="ReportItemBase.Path"/> to use as the BaseReportPath when generating the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameters">- Report Parameters to initialize the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameterVisibility">- The ReportParameterVisibility to use when the <see cref="ReportRenderUri"/> is rendered.</param>
        Task<Uri> GetRenderUriAsync(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default);

        /// <summary>
        /// Gets a <see cref="ReportRenderUri"/> that only has ReportServerUri and ReportItemPath set.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase.Path"/> that the    <see cref="ReportRenderUri"/> will reference.</param>
        /// <param name="parameters">- Report Parameters to initialize the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameterVisibility">- The ReportParameterVisibility to use when the <see cref="ReportRenderUri"/> is rendered.</param>
        Uri GetRenderUri(ReportItemBase item, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default);

        /// <summary>
        /// Gets a <see cref="ReportRenderUri"/> that only has ReportServerUri and ReportItemPath set.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase.Path"/> that the    <see cref="ReportRenderUri"/> will reference.</param>
        /// <param name="parameters">- Report Parameters to initialize the <see cref="ReportRenderUri"/>.</param>
        /// <param name="parameterVisibility">- The ReportParameterVisibility to use when the <see cref="ReportRenderUri"/> is rendered.</param>
        Task<Uri> GetRenderUriAsync(ReportItemBase item, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default);

        /// <summary>
        /// Loads the <see cref="Parameter">Parameters</see> of a <see cref="Report"/>.
        /// </summary>
        /// <param name="reportItemPath">- The path of the <see cref="Report"/> whose <see cref="Parameter">Parameters</see> are loaded.</param>
        ICollection<Parameter> LoadReportParameters(string reportItemPath);

        /// <summary>
        /// Asynchronously loads the <see cref="Parameter">Parameters</see> of a <see cref="Report"/>.
        /// </summary>
        /// <param name="reportItemPath">- The path of the <see cref="Report"/> whose <see cref="Parameter">Parameters</see> are loaded.</param>
        Task<ICollection<Parameter>> LoadReportParametersAsync(string reportItemPath);

        /// <summary>
        /// Loads the <see cref="Parameter">Parameters</see> to a <see cref="Report"/>.
        /// </summary>
        /// <param name="report">- The <see cref="Report"/> to load the <see cref="Parameter">Parameters</see> into.</param>
        void LoadReportParameters(Report report);

        /// <summary>
        /// Asynchronously loads the <see cref="Parameter">Parameters</see> to a <see cref="Report"/>.
        /// </summary>
        /// <param name="report">- The <see cref="Report"/> to load the <see cref="Parameter">Parameters</see> into.</param>
        Task LoadReportParametersAsync(Report report);

        /// <summary>
        /// Loads the definition of the <see cref="ReportItemBase"/>. This is only valid for <see cref="CatalogItemType.Resource"/> and <see cref="CatalogItemType.Model"/> reports.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase"/> to load the definition for.</param>
        void LoadDefinition(ReportItemBase item);

        /// <summary>
        /// Asynchronously loads the definition of the <see cref="ReportItemBase"/>. This is only valid for <see cref="CatalogItemType.Resource"/> and <see cref="CatalogItemType.Model"/> reports.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase"/> to load the definition for.</param>
        Task LoadDefinitionAsync(ReportItemBase item);

        /// <summary>
        /// Loads the permissions of the <see cref="ReportItemBase"/>.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase"/> to load the permissions for.</param>
        void LoadPermissions(ReportItemBase item);

        /// <summary>
        /// Asynchronously loads the permissions of the <see cref="ReportItemBase"/>.
        /// </summary>
        /// <param name="item">- The <see cref="ReportItemBase"/> to load the permissions for.</param>
        Task LoadPermissionsAsync(ReportItemBase item);

        /// <summary>
        /// Loads the catalog item at the specified Path.
        /// </summary>
        /// <param name="path">The absolute Path of the Catalog Item to load.</param>
        TReportItem LoadItem<TReportItem>(string path, bool includeParameters = false, bool includePermissions = false, bool includeDataSourceReferences = false) where TReportItem : ReportItemBase;

        /// <summary>
        /// Asynchronously loads the catalog item at the specified Path.
        /// </summary>
        /// <param name="path">The absolute Path of the Catalog Item to load.</param>
        Task<TReportItem> LoadItemAsync<TReportItem>(string path, bool includeParameters = false, bool includePermissions = false, bool includeDataSourceReferences = false) where TReportItem : ReportItemBase;

        /// <summary>
        /// Loads the data sources that the specified <see cref="Report"/> references.
        /// </summary>
        /// <param name="report">The <see cref="Report"/> to load the datasource definition for.</param>
        void LoadReportDataSources(Report report);

        /// <summary>
        /// Asynchronously loads the data sources that the specified <see cref="Report"/> references.
        /// </summary>
        /// <param name="report">The <see cref="Report"/> to load the datasource definition for.</param>
        Task LoadReportDataSourcesAsync(Report report);

        /// <summary>
        /// Loads an <see cref="Folder"/> with its child items restricted to Reports.
        /// </summary>
        Folder LoadReportFolder(string path, bool recursive = false, bool includeParameters = false, bool includePermissions = false, IEnumerable<CatalogItemType> includeItemTypes = null);

        /// <summary>
        /// Asynchronously loads an <see cref="Folder"/> with its child items restricted to Reports.
        /// </summary>
        Task<Folder> LoadReportFolderAsync(string path, bool recursive = false, bool includeParameters = false, bool includePermissions = false, IEnumerable<CatalogItemType> includeItemTypes = null);

        /// <summary>
        /// Refreshes the specified Object
        /// </summary>
        /// <param name="item">The <see cref="ReportItemBase">ReportItem</see> to be refreshed</param>
        void RefreshItem(ReportItemBase item);

        /// <summary>
        /// Asynchronously refreshes the specified Object
        /// </summary>
        /// <param name="item">The <see cref="ReportItemBase">ReportItem</see> to be refreshed</param>
        Task RefreshItemAsync(ReportItemBase item);

        /// <summary>
        /// Updates the specified <see cref="ReportItemBase">ReportItem</see>
        /// </summary>
        /// <param name="item">The Item to update</param>
        void UpdateReportItem(ReportItemBase item);

        /// <summary>
        /// Asynchronously updates the specified <see cref="ReportItemBase">ReportItem</see>
        /// </summary>
        /// <param name="item">The Item to update</param>
        Task UpdateReportItemAsync(ReportItemBase item);

        /// <summary>
        /// Creates the specified <see cref="ReportItemBase">ReportItem</see>
        /// </summary>
        /// <param name="item">The Item to create.</param>
        void CreateReportItem(ReportItemBase item);

        /// <summary>
        /// Creates the specified <see cref="ReportItemBase">ReportItem</see> asynchronously.
        /// </summary>
        /// <param name="item">The Item to create.</param>
        /// <param name="allowOverwrite">If this is true and an item already exists at this path, then delete the old item and re-create.</param>
        Task<ICollection<ItemWarning>> CreateReportItemAsync(ReportItemBase item, bool allowOverwrite = false);

        /// <summary>
        /// Deletes the specified <see cref="ReportItemBase">ReportItem</see>
        /// </summary>
        /// <param name="item">The Item to delete</param>
        void DeleteReportItem(ReportItemBase item);

        /// <summary>
        /// Asynchronously deletes the specified <see cref="ReportItemBase">ReportItem</see>
        /// </summary>
        /// <param name="item">The Item to delete</param>
        Task DeleteReportItemAsync(ReportItemBase item);

        /// <summary>
        /// Returns a byte[] for the RDL file
        /// </summary>
        /// <param name="parameters">- The parameters to render the <see cref="Report"/> with.
        /// If some of the <see cref="Parameter">Report Parameters</see> are not present in the collection, they will be rendered with the default value present in the <see cref="Parameter.DefaultValues">DefaultValues</see> collection.
        /// If the <see cref="Parameter">Report Parameters</see> is present in the <see cref="StandardParameterValues"/> dictionary, it will be rendered it with the corresponding value from the <see cref="StandardParameterValues"/> dictionary.
        /// Use the <see cref="LoadReportParameters"/> to acquire a list of the report's Parameters.</param>
        /// <param name="format">- The IRenderFormat to render as.</param>
        /// <param name="filterParameters">- Remove parameters from the collection that don't exist in the Report. Invalid parameters will cause a Remote exception when sent.</param>
        Byte[] RenderReport(Report report, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true);

        /// <summary>
        /// Asynchronously returns a byte[] for the RDL file
        /// </summary>
        /// <param name="parameters">- The parameters to render the <see cref="Report"/> with.
        /// If some of the <see cref="Parameter">Report Parameters</see> are not present in the collection, they will be rendered with the default value present in the <see cref="Parameter.DefaultValues">DefaultValues</see> collection.
        /// If the <see cref="Parameter">Report Parameters</see> is present in the <see cref="StandardParameterValues"/> dictionary, it will be rendered it with the corresponding value from the <see cref="StandardParameterValues"/> dictionary.
        /// Use the <see cref="LoadReportParameters"/> to acquire a list of the report's Parameters.</param>
        /// <param name="format">- The IRenderFormat to render as.</param>
        /// <param name="filterParameters">- Remove parameters from the collection that don't exist in the Report. Invalid parameters will cause a Remote exception when sent.</param>
        Task<Byte[]> RenderReportAsync(Report report, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true);

        /// <summary>
        /// Returns a byte[] for the RDL file
        /// </summary>
        /// <param name="parameters">- The parameters to render the <see cref="Report"/> with.
        /// If some of the <see cref="Parameter">Report Parameters</see> are not present in the collection, they will be rendered with the default value present in the <see cref="Parameter.DefaultValues">DefaultValues</see> collection.
        /// If the <see cref="Parameter">Report Parameters</see> is present in the <see cref="StandardParameterValues"/> dictionary, it will be rendered it with the corresponding value from the <see cref="StandardParameterValues"/> dictionary.
        /// Use the <see cref="LoadReportParameters"/> to acquire a list of the report's Parameters.</param>
        /// <param name="format">- The IRenderFormat to render as.</param>
        /// <param name="filterParameters">- Remove parameters from the collection that don't exist in the Report. Invalid parameters will cause a Remote exception when sent.</param>
        Byte[] RenderReport(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true);

        /// <summary>
        /// Asynchronously returns a byte[] for the RDL file
        /// </summary>
        /// <param name="parameters">- The parameters to render the <see cref="Report"/> with.
        /// If some of the <see cref="Parameter">Report Parameters</see> are not present in the collection, they will be rendered with the default value present in the <see cref="Parameter.DefaultValues">DefaultValues</see> collection.
        /// If the <see cref="Parameter">Report Parameters</see> is present in the <see cref="StandardParameterValues"/> dictionary, it will be rendered it with the corresponding value from the <see cref="StandardParameterValues"/> dictionary.
        /// Use the <see cref="LoadReportParameters"/> to acquire a list of the report's Parameters.</param>
        /// <param name="format">- The IRenderFormat to render as.</param>
        /// <param name="filterParameters">- Remove parameters from the collection that don't exist in the Report. Invalid parameters will cause a Remote exception when sent.</param>
        Task<Byte[]> RenderReportAsync(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true);
    }
}

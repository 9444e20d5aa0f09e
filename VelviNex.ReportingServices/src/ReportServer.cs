/*
 * Wraps a SQL Server Reporting Services server behind two SOAP clients: ReportingService2010 for
 * catalog items, properties, parameters, data sources and permissions, and ReportExecution2005 for
 * rendering. Create turns one or two addresses into a normalized service URI and manager URI,
 * derives both .asmx endpoints from the service URI, and builds clients that share one NTLM
 * binding and one credential. Items are loaded by asking the server for the item type, creating
 * the matching model, filling its attributed properties by reflection, then loading any requested
 * parameters, data sources or permissions. Render URIs and rendered bytes take parameter values
 * that start from StandardParameterValues, are overridden by the caller's values, and are trimmed
 * to the report's prompted parameters. Each synchronous method blocks on its async counterpart.
 */
using Microsoft.ReportingServices.ReportService2010;
using VelviNex.ReportingServices.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;

namespace VelviNex.ReportingServices
{
    public sealed partial class ReportServer : IReportServer, IDisposable
    {
        
        /// <summary>
        /// Create uses these folder names to derive whichever address is missing, and
        /// SanitizeReportUri uses them as the path segment when a URI has no path.
        /// </summary>
        public const string DefaultManagementFolder = "reports";
        public const string DefaultServiceFolder = "reportserver";
        public const int DefaultServicePort = 80;
        public const int DefaultServiceSslPort = 443;

        /// <summary>
        /// Base for server render URIs and for both SOAP endpoints. When built by Create it holds
        /// only the authority plus one path segment and ends with a slash.
        /// </summary>
        public Uri ReportServerUri { get; }

        /// <summary>
        /// Base for render URIs of items flagged to render in the report manager.
        /// </summary>
        public Uri ReportManagerUri { get; }

        /// <summary>
        /// Management client, used for every catalog read and write in this class.
        /// </summary>
        public Microsoft.ReportingServices.ReportService2010.ReportingService2010SoapClient ReportService { get; }

        /// <summary>
        /// Execution client. In this class only the path overload of RenderReportAsync calls it.
        /// </summary>
        public Microsoft.ReportingServices.ReportExecution2005.ReportExecutionServiceSoapClient ExecutionService { get; }

        /// <summary>
        /// Both clients share one binding instance and one credential, so they always authenticate
        /// the same way.
        /// </summary>
        public ReportServer(Uri reportServerUri, Uri reportManagerUri, EndpointAddress reportServiceEndpoint, EndpointAddress reportExecutionEndpoint, System.Net.NetworkCredential credentials = null)
        {
            if (reportServiceEndpoint == null)
            {
                throw new ArgumentNullException(nameof(reportServiceEndpoint));
            }
            if (reportExecutionEndpoint == null)
            {
                throw new ArgumentNullException(nameof(reportExecutionEndpoint));
            }
            // With no credentials given, NTLM authenticates as the Windows identity the process
            // runs under.
            if (credentials == null)
            {
                credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
            }
            ReportServerUri = reportServerUri ?? throw new ArgumentNullException(nameof(reportServerUri));
            ReportManagerUri = reportManagerUri ?? throw new ArgumentNullException(nameof(reportManagerUri));

            // Starts empty. Callers fill it with values that every render merges in beneath their
            // own values.
            this.StandardParameterValues = new Dictionary<string, ICollection<string>>();

            CustomBinding binding = new CustomBinding();
            binding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap11, System.Text.Encoding.UTF8));
            // 10485760 is 10 × 1024 × 1024 bytes, so any response over 10 MiB fails on receive,
            // including rendered report bytes.
            binding.Elements.Add(new HttpTransportBindingElement { AuthenticationScheme = System.Net.AuthenticationSchemes.Ntlm, MaxReceivedMessageSize = 10485760 });

            ReportService = new ReportingService2010SoapClient(binding, reportServiceEndpoint);
            if (ReportService.ClientCredentials != null)
            {
                // Impersonation level lets the server act as the client identity when it calls
                // other resources.
                ReportService.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
                ReportService.ClientCredentials.Windows.ClientCredential = credentials;
            } 

            ExecutionService = new Microsoft.ReportingServices.ReportExecution2005.ReportExecutionServiceSoapClient(binding, reportExecutionEndpoint);
            if (ExecutionService.ClientCredentials != null)
            {
                ExecutionService.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
                ExecutionService.ClientCredentials.Windows.ClientCredential = credentials;
            }
        }

        public static IReportServer Create(string reportServiceAddress = null, string reportManagerAddress = null, System.Net.NetworkCredential credentials = null)
        {
            if (String.IsNullOrEmpty(reportServiceAddress) && String.IsNullOrEmpty(reportManagerAddress))
            {
                throw new ArgumentException("Report server addresses cannot be blank.", nameof(reportServiceAddress));
            }

            // TryCreate leaves the out value null for null, empty or unparseable input, so an
            // unreadable address is handled the same way as an omitted one.
            Uri.TryCreate(reportServiceAddress, UriKind.Absolute, out Uri serviceUri);
            Uri.TryCreate(reportManagerAddress, UriKind.Absolute, out Uri managerUri);
            if (serviceUri == null && managerUri == null)
            {
                throw new ArgumentException("Unable to parse report service and manager addresses.", nameof(reportServiceAddress));
            }
            if (serviceUri == null)
            {
                // The leading slash resolves against the authority, so any path on the manager
                // address is dropped, not extended.
                serviceUri = new Uri(managerUri, "/" + DefaultServiceFolder);
            }
            else if (managerUri == null)
            {
                managerUri = new Uri(serviceUri, "/" + DefaultManagementFolder);
            }

            // Sanitizing after derivation guarantees the trailing slash that the endpoint
            // resolution below relies on.
            serviceUri = ReportServer.SanitizeReportUri(serviceUri, DefaultServiceFolder);
            managerUri = ReportServer.SanitizeReportUri(managerUri, DefaultManagementFolder);

            // Relative resolution appends the file name only because the base ends in "/". Without
            // it, the last segment would be replaced.
            EndpointAddress serviceEndpoint = new EndpointAddress(new Uri(serviceUri, "reportservice2010.asmx"));
            EndpointAddress executionEndpoint = new EndpointAddress(new Uri(serviceUri, "reportexecution2005.asmx"));

            return new ReportServer(serviceUri, managerUri, serviceEndpoint, executionEndpoint, credentials);
        }

        public static Uri SanitizeReportUri(Uri uri, string defaultFolderName)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            string sanitizedUri = uri.GetLeftPart(UriPartial.Authority) + "/" + (uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? defaultFolderName) + "/";

            // An input that is already in normalized form comes back as the same instance instead
            // of a new Uri.
            if (String.Equals(sanitizedUri, uri.AbsoluteUri))
            {
                return uri;
            }

            return new Uri(sanitizedUri);
        }

        /// <summary>
        /// try/finally disposes the execution client even if disposing the management client
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ((IDisposable)ReportService).Dispose();
            }
            finally
            {
                ((IDisposable)ExecutionService).Dispose();
            }
        }

        /// <summary>
        /// Shared by every later call on this instance. A caller value with the same key replaces
        /// the standard value for that call only.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, ICollection<string>> StandardParameterValues { get; }

        /// <summary>
        /// Merges the values, then trims them against the report's defined parameters. It loads
        /// those definitions into the Report object the first time, so later calls for the same
        /// object need no server call.
        /// </summary>
        private async Task<ICollection<KeyValuePair<string, ICollection<string>>>> FilterReportParametersAsync(ReportItemBase item, ICollection<KeyValuePair<string, ICollection<string>>> parameters)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Standard values go first so caller values win. Standard {Region:[East]} and caller
            // {Region:[West], Year:[2020]} merge to {Region:[West], Year:[2020]}.
            parameters = MergeReportParameterValues(this.StandardParameterValues, parameters);

            if (parameters.Count == 0)
            {
                // With nothing to send, the server call is skipped and the empty merge result is
                // returned.
                return parameters;
            }

            Report report = item as Report;
            if (report == null)
            {
                // Items that are not reports receive no parameter values at all, even when values
                // were supplied.
                return new KeyValuePair<string, ICollection<string>>[0];
            }

            if (!report.HasLoadedParameters)
            {
                try
                {
                    await this.LoadReportParametersAsync(report).ConfigureAwait(false);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    // When the definitions can't be fetched, the merged values pass through
                    // untrimmed, so rendering can still go ahead.
                    return parameters;
                }
            }

            return FilterReportParameters(parameters, report.Parameters);
        }

        /// <summary>
        /// Unlike the item overload, this one queries the server on every call because it has no
        /// Report object to hold the definitions.
        /// </summary>
        private async Task<ICollection<KeyValuePair<string, ICollection<string>>>> FilterReportParametersAsync(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters)
        {
            if (String.IsNullOrEmpty(reportItemPath))
            {
                throw new ArgumentException("Report item path cannot be empty", nameof(reportItemPath));
            }

            parameters = MergeReportParameterValues(this.StandardParameterValues, parameters);

            if (parameters.Count == 0)
            {
                return parameters;
            }

            ICollection<Parameter> definedParameters;
            try
            {
                definedParameters = await this.LoadReportParametersAsync(reportItemPath).ConfigureAwait(false);
            }
            catch (CommunicationException)
            {
                return parameters;
            }

            return FilterReportParameters(parameters, definedParameters);
        }

        /// <summary>
        /// Later lists override earlier ones key by key, and null lists are skipped. Keys compare
        /// with the dictionary's default case-sensitive ordinal comparer, so "year" and "Year" stay
        /// separate entries.
        /// </summary>
        private static ICollection<KeyValuePair<string, ICollection<string>>> MergeReportParameterValues(params ICollection<KeyValuePair<string, ICollection<string>>>[] parameterLists)
        {
            Dictionary<string, ICollection<string>> parameters = new Dictionary<string, ICollection<string>>();

            foreach (var parameter in parameterLists.Where(pl => pl != null).SelectMany(pl => pl))
            {
                parameters[parameter.Key] = parameter.Value;
            }

            return parameters;
        }

        /// <summary>
        /// Keeps only values whose name matches a defined parameter exactly (case-sensitive) that
        /// prompts the user. Single-value parameters are cut to their first value. With defined
        /// Year (prompted, single) and Id (not prompted), input {Year:[2019,2020], Id:[5], Foo:[x]}
        /// becomes [Year:[2019]]. An empty value list for a single-value parameter becomes one
        /// null, which BuildServerRenderUri sends as IsNull.
        /// </summary>
        private ICollection<KeyValuePair<string, ICollection<string>>> FilterReportParameters(ICollection<KeyValuePair<string, ICollection<string>>> parameters, ICollection<Parameter> definedParameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (definedParameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            
            if (parameters.Count == 0)
            {
                // no parameters passed
                return parameters;
            }

            // pull from the parameter values only defined parameters that prompt the user (so as not to conflict with internal parameters)
            // additionally, if a defined parameter is NOT multi-value, only keep the first value passed
            return parameters
                .Select(p => new { p, def = definedParameters.Where(df => p.Key == df.Name).FirstOrDefault() })
                .Where(c => c.def?.PromptUser ?? false)
                .Select(c => new KeyValuePair<string, ICollection<string>>(c.p.Key, c.def.SupportsMultipleValues ? c.p.Value : new[] { c.p.Value.FirstOrDefault() }))
                .ToList();
        }

        /// <summary>
        /// GetAwaiter().GetResult() rethrows the original exception rather than an
        /// AggregateException.
        /// </summary>
        public Uri GetRenderUri(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default)
        {
            return GetRenderUriAsync(reportItemPath, parameters, parameterVisibility).GetAwaiter().GetResult();
        }

        public async Task<Uri> GetRenderUriAsync(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default)
        {
            if (String.IsNullOrEmpty(reportItemPath))
            {
                throw new ArgumentException("Report item path cannot be empty", nameof(reportItemPath));
            }

            // Parameters are loaded together with the item only when there are values to filter,
            // so the following filtering step normally needs no second server call.
            ReportItemBase item = await this.LoadItemAsync<ReportItemBase>(reportItemPath,
                includeParameters: (this.StandardParameterValues.Count > 0 || parameters?.Count > 0),
                includePermissions: false,
                includeDataSourceReferences: false
                ).ConfigureAwait(false);

            return await GetRenderUriAsync(item, parameters, parameterVisibility).ConfigureAwait(false);
        }

        public Uri GetRenderUri(ReportItemBase item, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default)
        {
            return GetRenderUriAsync(item, parameters, parameterVisibility).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Items rendered in the report manager return early, so parameters and parameterVisibility
        /// have no effect on them.
        /// </summary>
        public async Task<Uri> GetRenderUriAsync(ReportItemBase item, ICollection<KeyValuePair<string, ICollection<string>>> parameters = null, ReportParameterVisibility parameterVisibility = ReportParameterVisibility.Default)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.RenderInReportManager)
            {
                return BuildManagerRenderUri(item.Path, item.RenderCommand);
            }

            parameters = await FilterReportParametersAsync(item, parameters).ConfigureAwait(false);

            return BuildServerRenderUri(item.Path, item.RenderCommand, parameters, parameterVisibility);
        }

        /// <summary>
        /// Appends the render command and then the item path to the manager path, and replaces any
        /// existing query with rs:Embed=true.
        /// </summary>
        private Uri BuildManagerRenderUri(string reportItemPath, string renderCommand)
        {
            if (String.IsNullOrEmpty(reportItemPath))
            {
                throw new ArgumentException("Report item path cannot be empty", nameof(reportItemPath));
            }

            UriBuilder builder = new UriBuilder(this.ReportManagerUri);
            builder.Path += renderCommand + reportItemPath;
            builder.Query = "rs:Embed=true";

            return builder.Uri;
        }

        /// <summary>
        /// Builds a URL-access query whose first token is the escaped item path, where slashes
        /// become %2F. Path "/Sales/Q1", command "Render" and {Year:[2020,2021]} give
        /// "?%2FSales%2FQ1&amp;rs:Command=Render&amp;Year=2020&amp;Year=2021". A multi-value
        /// parameter repeats its name once per value.
        /// </summary>
        private Uri BuildServerRenderUri(string reportItemPath, string renderCommand, ICollection<KeyValuePair<string, ICollection<string>>> parameters, ReportParameterVisibility parameterVisibility)
        {
            if (String.IsNullOrEmpty(reportItemPath))
            {
                throw new ArgumentException("Report item path cannot be empty", nameof(reportItemPath));
            }

            UriBuilder builder = new UriBuilder(ReportServerUri);

            StringBuilder queryBuilder = new StringBuilder(Uri.EscapeDataString(reportItemPath));
            if (!String.IsNullOrEmpty(renderCommand))
            {
                queryBuilder.Append("&rs:Command=").Append(Uri.EscapeDataString(renderCommand));
            }

            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    foreach (var value in parameter.Value)
                    {
                        // A null value becomes "Name:IsNull=True" instead of an empty assignment,
                        // so the server receives null rather than an empty string.
                        queryBuilder.Append('&').Append(Uri.EscapeDataString(parameter.Key)).Append(value == null ? ":IsNull=True" : "=" + Uri.EscapeDataString(value));
                    }
                }
            }

            // Default adds nothing, which leaves the server's own parameter-pane setting in
            // effect.
            switch (parameterVisibility)
            {
                case ReportParameterVisibility.Hidden:
                    queryBuilder.Append("&rc:Parameters=False");
                    break;
                case ReportParameterVisibility.Visible:
                    queryBuilder.Append("&rc:Parameters=True");
                    break;
                case ReportParameterVisibility.Collapsed:
                    queryBuilder.Append("&rc:Parameters=Collapsed");
                    break;
            }

            builder.Query = queryBuilder.ToString();

            return builder.Uri;
        }

        public ICollection<Parameter> LoadReportParameters(string reportItemPath)
        {
            return LoadReportParametersAsync(reportItemPath).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asks for the defined parameters with rendering set to false and no values supplied, and
        /// wraps each one. Nothing is cached; every call goes to the server.
        /// </summary>
        public async Task<ICollection<Parameter>> LoadReportParametersAsync(string reportItemPath)
        {
            if (String.IsNullOrEmpty(reportItemPath))
            {
                throw new ArgumentException("Report item path cannot be empty", nameof(reportItemPath));
            }

            return (await this.ReportService.GetItemParametersAsync(null, reportItemPath, null, false, null, null).ConfigureAwait(false)).Parameters.Select(p => new Parameter(p)).ToList();
        }

        public void LoadReportParameters(Report report)
        {
            this.LoadReportParametersAsync(report).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Stores the definitions on the report itself, which FilterReportParametersAsync checks
        /// through HasLoadedParameters before calling here again.
        /// </summary>
        public async Task LoadReportParametersAsync(Report report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            var result = await this.ReportService.GetItemParametersAsync(null, report.Path, null, false, null, null).ConfigureAwait(false);

            report.SetParameters(result.Parameters.Select(p => new Parameter(p)));
        }

        public void LoadReportDataSources(Report report)
        {
            LoadReportDataSourcesAsync(report).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Replaces the report's data source references with those currently on the server.
        /// </summary>
        public async Task LoadReportDataSourcesAsync(Report report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            
            var result = await this.ReportService.GetItemDataSourcesAsync(null, report.Path).ConfigureAwait(false);

            report.SetDataSourceReferences(result.DataSources.Select(ds => new Models.DataSourceReference(ds)));
        }

        public void LoadDefinition(ReportItemBase item)
        {
            LoadDefinitionAsync(item).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Folders have no definition and are left unchanged. A mobile report takes its definition
        /// from a child named "&lt;name&gt;.rsmobile", matched case-insensitively. If no such child
        /// exists, a Resource child is created and added first, then loaded through the general
        /// branch. That recursion goes only one level, because the child is a Resource and not a
        /// MobileReport.
        /// </summary>
        public async Task LoadDefinitionAsync(ReportItemBase item)
        {
            if (item == null) 
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (item is Folder)
            {
                return;
            }
            else if (item is MobileReport mr)
            {
                // handle rsmobile files
                ReportItemBase definitionItem = mr.Children.FirstOrDefault(c=>String.Equals(c.Name,mr.Name+ ".rsmobile", StringComparison.OrdinalIgnoreCase));
                if (definitionItem == null)
                {
                    definitionItem = new Resource() { Name = mr.Name + ".rsmobile", MimeType = "application/octet-stream" };
                    mr.AddItem(definitionItem);
                }
                if (definitionItem.Definition == null)
                {
                    await this.LoadDefinitionAsync(definitionItem).ConfigureAwait(false);
                }
                item.Definition = definitionItem.Definition;
            }
            else
            {
                var result = await this.ReportService.GetItemDefinitionAsync(null, item.Path).ConfigureAwait(false);

                item.Definition = result.Definition;
            }
        }

        public void LoadPermissions(ReportItemBase item)
        {
            LoadPermissionsAsync(item).GetAwaiter().GetResult();
        }

        public async Task LoadPermissionsAsync(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            GetPoliciesResponse response = await this.ReportService.GetPoliciesAsync(new GetPoliciesRequest(null, item.Path)).ConfigureAwait(false);

            // Stores both the inherit-from-parent flag and the explicit policies, so a later
            // UpdateReportItemAsync can write them back.
            item.SetPermissions(response.InheritParent, response.Policies.Select(p => new Permission(p)));
        }

        public TReportItem LoadItem<TReportItem>(string path,
            bool includeParameters = false,
            bool includePermissions = false,
            bool includeDataSourceReferences = false
            ) where TReportItem : ReportItemBase
        {
            return LoadItemAsync<TReportItem>(path, includeParameters, includePermissions, includeDataSourceReferences).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Costs one server call for the type, then checks it against TReportItem before any
        /// further calls. After that it sets the path, refreshes properties, and loads the optional
        /// extras. A type mismatch throws InvalidOperationException after that first call.
        /// </summary>
        public async Task<TReportItem> LoadItemAsync<TReportItem>(string path,
            bool includeParameters = false,
            bool includePermissions = false,
            bool includeDataSourceReferences = false
            ) where TReportItem : ReportItemBase
        {
            var typeResult = await this.ReportService.GetItemTypeAsync(null, path).ConfigureAwait(false);
            var itemType = ReportItemBase.GetCatalogItemType(typeResult.Type);
            // hack for mobile reports
            if (itemType == CatalogItemType.Unknown )
            {
                itemType = CatalogItemType.MobileReport;
            }
            
            ReportItemBase item = ReportItemBase.Create(itemType);

            if (!(item is TReportItem))
            {
                throw new InvalidOperationException($"The item '{path}' is not the requested type '{typeof(TReportItem).Name}'");
            }

            item.SetPath(path);            

            await RefreshItemAsync(item).ConfigureAwait(false);

            // Parameters and data sources apply only to Report items and are silently skipped for
            // others. Permissions below load for every item type.
            if (includeParameters || includeDataSourceReferences)
            {
                Report report = item as Report;
                if (report != null)
                {
                    if (includeParameters)
                    {
                        await this.LoadReportParametersAsync(report).ConfigureAwait(false);
                    }
                    if (includeDataSourceReferences)
                    {
                        await this.LoadReportDataSourcesAsync(report).ConfigureAwait(false);
                    }
                }
            }

            if (includePermissions)
            {
                await this.LoadPermissionsAsync(item).ConfigureAwait(false);
            }

            return (TReportItem)item;
        }

        public Folder LoadReportFolder(string path, 
            bool recursive = false, 
            bool includeParameters = false, 
            bool includePermissions = false, 
            IEnumerable<CatalogItemType> includeItemTypes = null)
        {
            return LoadReportFolderAsync(path, recursive, includeParameters, includePermissions, includeItemTypes).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Lists the children with a single server call and builds the tree from it. Only the root
        /// folder's properties are refreshed by GetProperties. Parameters and permissions load one
        /// item after another, so a folder with N reports costs N extra round trips when
        /// includeParameters is set.
        /// </summary>
        public async Task<Folder> LoadReportFolderAsync(string path, 
            bool recursive = false, 
            bool includeParameters = false, 
            bool includePermissions = false, 
            IEnumerable<CatalogItemType> includeItemTypes = null)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Folder path cannot be empty", nameof(path));
            }

            if (includeItemTypes == null)
            {
                // No filter means every CatalogItemType value is accepted.
                includeItemTypes = (CatalogItemType[])Enum.GetValues(typeof(CatalogItemType));
            }

            var folderInfo = await this.ReportService.ListChildrenAsync(null, path, recursive).ConfigureAwait(false);
            Folder result = Folder.BuildHierarchy(path, folderInfo.CatalogItems, includeItemTypes);

            await this.RefreshItemAsync(result).ConfigureAwait(false);

            if (includeParameters)
            {
                foreach (var report in result.AllChildren.OfType<Report>())
                {
                    await this.LoadReportParametersAsync(report).ConfigureAwait(false);
                }
            }
            if (includePermissions)
            {
                foreach (var item in result.AllItems)
                {
                    await this.LoadPermissionsAsync(item).ConfigureAwait(false);
                }
            }
            return result;
        }

        public void RefreshItem(ReportItemBase item)
        {
            RefreshItemAsync(item).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches the item's properties without naming any, then copies each server property into
        /// every settable CLR property, including private setters, whose SsrsPropertyAttribute name
        /// matches exactly (ordinal). Values convert with the invariant culture, so "1.5" parses
        /// the same whatever the thread culture.
        /// </summary>
        public async Task RefreshItemAsync(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            var itemProperties = await this.ReportService.GetPropertiesAsync(null, null, item.Path, null).ConfigureAwait(false);

            var singleProperties =
                from clrProperty in item.GetType().GetProperties().Where(p => p.GetSetMethod(true) != null)
                from ssrsProperty in clrProperty.GetCustomAttributes(typeof(SsrsPropertyAttribute), false).Cast<SsrsPropertyAttribute>()
                from serverProperty in itemProperties.Values
                where String.Equals(serverProperty.Name, ssrsProperty.PropertyName, StringComparison.Ordinal)
                select new { clrProperty, value = Convert.ChangeType(serverProperty.Value, clrProperty.PropertyType, CultureInfo.InvariantCulture) };

            // The query runs lazily inside this loop. If a conversion throws, properties set
            // earlier in the loop keep their new values.
            foreach (var property in singleProperties)
            {
                property.clrProperty.SetValue(item, property.value, null);
            }
        }

        public void UpdateReportItem(ReportItemBase item)
        {
            UpdateReportItemAsync(item).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes properties first. Parameters, data sources and permissions are written only if
        /// they were loaded earlier, so collections never fetched are not overwritten with empty
        /// lists. A data source definition is sent only when marked modified. The final refresh
        /// pulls back values the server computes.
        /// </summary>
        public async Task UpdateReportItemAsync(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var serverProperties = GetServerProperties(item);
            
            await this.ReportService.SetPropertiesAsync(null, item.Path, serverProperties).ConfigureAwait(false);

            Report report = item as Report;
            if (report != null)
            {
                if (report.HasLoadedParameters)
                {
                    await this.ReportService.SetItemParametersAsync(null, report.Path, report.Parameters.Select(p => p.Item).ToArray()).ConfigureAwait(false);
                }
                if (report.HasLoadedDataSourceReferences)
                {
                    await this.ReportService.SetItemDataSourcesAsync(null, report.Path, report.DataSourceReferences.Select(ds => ds.Item).ToArray()).ConfigureAwait(false);
                }
            }

            Models.DataSource dataSource = item as Models.DataSource;
            if (dataSource != null)
            {
                if (dataSource.IsDefinitionModified)
                {
                    await this.ReportService.SetDataSourceContentsAsync(null, dataSource.Path, dataSource.Definition).ConfigureAwait(false);
                }
            }

            if (item.HasLoadedPermissions)
            {
                await this.ReportService.SetPoliciesAsync(null, item.Path, item.Permissions.Select(p => p.Item).ToArray()).ConfigureAwait(false);
            }

            await RefreshItemAsync(item).ConfigureAwait(false);
        }

        public void CreateReportItem(ReportItemBase item)
        {
            CreateReportItemAsync(item, false).GetAwaiter().GetResult();
        }

        public void DeleteReportItem(ReportItemBase item)
        {
            DeleteReportItemAsync(item).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes by path on the server. The local item object is left as it is.
        /// </summary>
        public async Task DeleteReportItemAsync(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            await this.ReportService.DeleteItemAsync(null, item.Path).ConfigureAwait(false);
        }

        /// <summary>
        /// .Result surfaces failures wrapped in AggregateException, unlike the
        /// GetAwaiter().GetResult() wrappers elsewhere.
        /// </summary>
        public byte[] RenderReport(Report report, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true)
        {
            return RenderReportAsync(report, parameters, format, filterParameters).Result;
        }

        public async Task<byte[]> RenderReportAsync(Report report, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            // Null parameters skip filtering, and the path overload then sets no parameters, so
            // StandardParameterValues are not applied when parameters is null.
            if (parameters != null && filterParameters)
            {
                parameters = await FilterReportParametersAsync(report, parameters).ConfigureAwait(false);
            }
            // filterParameters is forced to false so the values already filtered through the
            // Report object are not filtered again by path.
            return await RenderReportAsync(report.Path, parameters, format, filterParameters: false).ConfigureAwait(false);
        }

        public byte[] RenderReport(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true)
        {
            return RenderReportAsync(reportItemPath, parameters, format, filterParameters).Result;
        }

        /// <summary>
        /// LoadReport opens an execution session, and the header carrying its ExecutionID links the
        /// parameter and render calls to that same session. A header from one call can't be reused
        /// for another report.
        /// </summary>
        public async Task<byte[]> RenderReportAsync(string reportItemPath, ICollection<KeyValuePair<string, ICollection<string>>> parameters, IRenderFormat format = null, bool filterParameters = true)
        {
            var loadResponse = await this.ExecutionService.LoadReportAsync(null, reportItemPath, null).ConfigureAwait(false);
            Microsoft.ReportingServices.ReportExecution2005.ExecutionHeader header = new Microsoft.ReportingServices.ReportExecution2005.ExecutionHeader() { ExecutionID = loadResponse.executionInfo.ExecutionID };

            if (parameters != null)
            {
                if (filterParameters)
                {
                    parameters = await FilterReportParametersAsync(reportItemPath, parameters).ConfigureAwait(false);
                }
                // Flattens the values into one ParameterValue per value, so {Year:[2020,2021]}
                // sends two entries named Year. An empty collection still sends an empty array.
                await this.ExecutionService.SetExecutionParametersAsync(header, null,
                    parameters.SelectMany(p => p.Value, (p, pv) => new Microsoft.ReportingServices.ReportExecution2005.ParameterValue() { Name = p.Key, Value = pv })
                    .ToArray(), null).ConfigureAwait(false);
            }

            if (format == null)
            {
                // PDF is used when no format is given.
                format = RenderFormat.Pdf;
            }
            var formatSettings = format.GetDeviceSettings();
            string deviceInfo = null;
            if (formatSettings != null && formatSettings.Count > 0)
            {
                // Each setting becomes an escaped XML element. {PageWidth: "8.5in"} gives
                // "<DeviceInfo><PageWidth>8.5in</PageWidth></DeviceInfo>". With no settings,
                // deviceInfo stays null and the server defaults apply.
                deviceInfo = "<DeviceInfo>" + String.Concat(formatSettings.Select(setting => string.Format("<{0}>{1}</{0}>", System.Security.SecurityElement.Escape(setting.Key), System.Security.SecurityElement.Escape(setting.Value)))) + "</DeviceInfo>";
            }
            
            var result = await this.ExecutionService.RenderAsync(new Microsoft.ReportingServices.ReportExecution2005.RenderRequest(header, null, format.ExtensionName, deviceInfo)).ConfigureAwait(false);
            // The whole rendered output is returned in memory, bounded by the binding's 10 MiB
            // receive limit.
            return result.Result;
        }
    }
}

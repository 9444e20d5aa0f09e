// Part of the Reporting Services stand-in: the in-memory catalog of folders and items, and the two
// SOAP services that work on it. Render is a renderer's stand-in: it answers with bytes made from
// the request (the item, its parameter values and the format).
using System.Collections.Concurrent;
using System.Globalization;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Microsoft.ReportingServices.ReportExecution2005;
using Microsoft.ReportingServices.ReportService2010;
using DataSource = Microsoft.ReportingServices.ReportService2010.DataSource;
using DataSourceReference = Microsoft.ReportingServices.ReportService2010.DataSourceReference;
using Warning = Microsoft.ReportingServices.ReportService2010.Warning;

namespace VelviNex.Stubs.ReportServer;

public sealed class CatalogEntry
{
    public CatalogItem Item { get; init; }

    public byte[] Definition { get; set; }

    public Dictionary<string, string> Properties { get; } = new(StringComparer.OrdinalIgnoreCase);

    public ItemParameter[] Parameters { get; set; }

    public DataSource[] DataSources { get; set; }

    public DataSourceDefinition Contents { get; set; }

    public Policy[] Policies { get; set; }
}

public sealed class ReportCatalog
{
    /// <summary>
    /// The catalog is held only in memory, so each run starts with just the root folder, whereas a
    /// real report server keeps its catalog in its database across restarts.
    /// </summary>
    private readonly ConcurrentDictionary<string, CatalogEntry> _entries = new(StringComparer.OrdinalIgnoreCase);

    public ReportCatalog()
    {
        _entries["/"] = new CatalogEntry
        {
            Item = new CatalogItem { ID = Guid.NewGuid().ToString(), Name = string.Empty, Path = "/", TypeName = "Folder" },
            Policies = new[] { new Policy { GroupUserName = @"BUILTIN\Administrators", Roles = new[] { new Role { Name = "Content Manager" } } } }
        };
    }

    public CatalogEntry Find(string path) => path != null && _entries.TryGetValue(Normalize(path), out var entry) ? entry : null;

    public CatalogEntry Get(string path) => Find(path) ?? throw new FaultException($"The item '{path}' cannot be found.");

    public IEnumerable<CatalogEntry> Children(string path, bool recursive)
    {
        var prefix = Normalize(path) == "/" ? "/" : Normalize(path) + "/";
        return _entries.Values
            .Where(e => e.Item.Path != "/" && e.Item.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (recursive || e.Item.Path.IndexOf('/', prefix.Length) < 0))
            .OrderBy(e => e.Item.Path, StringComparer.OrdinalIgnoreCase);
    }

    public CatalogEntry Add(string typeName, string name, string parent, bool overwrite, byte[] definition, Property[] properties)
    {
        var parentEntry = Get(parent);
        if (parentEntry.Item.TypeName != "Folder")
        {
            throw new FaultException($"The item '{parent}' is not a folder.");
        }

        var path = (Normalize(parent) == "/" ? "/" : Normalize(parent) + "/") + name;
        if (Find(path) != null && !overwrite)
        {
            throw new FaultException($"The item '{path}' already exists.");
        }

        var now = DateTime.Now;
        var entry = new CatalogEntry
        {
            Item = new CatalogItem
            {
                ID = Guid.NewGuid().ToString(),
                Name = name,
                Path = path,
                TypeName = typeName,
                Size = definition?.Length ?? 0,
                SizeSpecified = true,
                CreationDate = now,
                CreationDateSpecified = true,
                ModifiedDate = now,
                ModifiedDateSpecified = true,
                CreatedBy = Environment.UserName,
                ModifiedBy = Environment.UserName
            },
            Definition = definition
        };
        SetProperties(entry, properties);
        _entries[path] = entry;
        return entry;
    }

    public void Remove(string path)
    {
        var entry = Get(path);
        if (entry.Item.Path == "/")
        {
            throw new FaultException("The root folder cannot be deleted.");
        }

        foreach (var child in Children(path, true).ToList())
        {
            _entries.TryRemove(child.Item.Path, out _);
        }

        _entries.TryRemove(entry.Item.Path, out _);
    }

    public static void SetProperties(CatalogEntry entry, Property[] properties)
    {
        foreach (var property in properties ?? Array.Empty<Property>())
        {
            entry.Properties[property.Name] = property.Value;
            if (string.Equals(property.Name, "Description", StringComparison.OrdinalIgnoreCase))
            {
                entry.Item.Description = property.Value;
            }
            else if (string.Equals(property.Name, "Hidden", StringComparison.OrdinalIgnoreCase))
            {
                entry.Item.Hidden = bool.TryParse(property.Value, out var hidden) && hidden;
                entry.Item.HiddenSpecified = true;
            }
        }
    }

    /// <summary>
    /// Resolves a data source reference of an item: absolute, or relative to the item's folder.
    /// </summary>
    public string ResolveReference(string itemPath, string reference)
    {
        if (string.IsNullOrEmpty(reference))
        {
            return null;
        }

        var folder = itemPath[..Math.Max(itemPath.LastIndexOf('/'), 0)];
        var path = reference.StartsWith('/') ? reference : folder + "/" + reference;
        return Find(path)?.Item.TypeName == "DataSource" ? Find(path).Item.Path : null;
    }

    private static string Normalize(string path) => path.Length > 1 ? path.TrimEnd('/') : path;
}

/// <summary>
/// reportservice2010.asmx over the catalog.
/// </summary>
public sealed class ReportingService : ReportingService2010Soap
{
    private static readonly XNamespace None = XNamespace.None;
    private readonly ReportCatalog _catalog;

    public ReportingService(ReportCatalog catalog)
    {
        _catalog = catalog;
    }

    public CatalogItem[] ListChildren(string ItemPath, bool Recursive)
    {
        if (_catalog.Get(ItemPath).Item.TypeName != "Folder")
        {
            throw new FaultException($"The item '{ItemPath}' is not a folder.");
        }

        return _catalog.Children(ItemPath, Recursive).Select(e => e.Item).ToArray();
    }

    public string GetItemType(string ItemPath) => _catalog.Find(ItemPath)?.Item.TypeName ?? "Unknown";

    public Property[] GetProperties(string ItemPath, Property[] Properties)
    {
        var entry = _catalog.Get(ItemPath);
        var item = entry.Item;
        var values = new Dictionary<string, string>(entry.Properties, StringComparer.OrdinalIgnoreCase)
        {
            ["Name"] = item.Name,
            ["Path"] = item.Path,
            ["VirtualPath"] = item.Path,
            ["Description"] = item.Description,
            ["Hidden"] = item.Hidden.ToString(CultureInfo.InvariantCulture),
            ["Size"] = item.Size.ToString(CultureInfo.InvariantCulture),
            ["CreationDate"] = item.CreationDate.ToString("o", CultureInfo.InvariantCulture),
            ["ModifiedDate"] = item.ModifiedDate.ToString("o", CultureInfo.InvariantCulture),
            ["CreatedBy"] = item.CreatedBy,
            ["ModifiedBy"] = item.ModifiedBy
        };
        return values
            .Where(v => v.Value != null && (Properties == null || Properties.Any(p => string.Equals(p.Name, v.Key, StringComparison.OrdinalIgnoreCase))))
            .Select(v => new Property { Name = v.Key, Value = v.Value })
            .ToArray();
    }

    public void SetProperties(string ItemPath, Property[] Properties) => ReportCatalog.SetProperties(_catalog.Get(ItemPath), Properties);

    public byte[] GetItemDefinition(string ItemPath) =>
        _catalog.Get(ItemPath).Definition ?? throw new FaultException($"The item '{ItemPath}' has no definition.");

    /// <summary>
    /// HistoryID, ForRendering, Values and Credentials are ignored, so no default or valid values
    /// are evaluated here, which the real service does when ForRendering is true; parameters come
    /// from SetItemParameters, or else straight from the definition's ReportParameter elements.
    /// </summary>
    public ItemParameter[] GetItemParameters(string ItemPath, string HistoryID, bool ForRendering, Microsoft.ReportingServices.ReportService2010.ParameterValue[] Values, DataSourceCredentials[] Credentials)
    {
        var entry = _catalog.Get(ItemPath);
        return entry.Parameters ?? Elements(entry.Definition, "ReportParameter")
            .Select(p => new ItemParameter
            {
                Name = (string)p.Attribute("Name"),
                ParameterTypeName = Value(p, "DataType"),
                Prompt = Value(p, "Prompt"),
                PromptUser = Value(p, "Hidden") != "true",
                PromptUserSpecified = true,
                MultiValue = Value(p, "MultiValue") == "true",
                MultiValueSpecified = true
            })
            .ToArray();
    }

    public void SetItemParameters(string ItemPath, ItemParameter[] Parameters) => _catalog.Get(ItemPath).Parameters = Parameters;

    public DataSource[] GetItemDataSources(string ItemPath)
    {
        var entry = _catalog.Get(ItemPath);
        if (entry.DataSources != null)
        {
            return entry.DataSources;
        }

        // A report names its data sources; a shared data set's query names one reference.
        var dataSources = Elements(entry.Definition, "DataSource").Where(d => d.Attribute("Name") != null)
            .Select(d => (name: (string)d.Attribute("Name"), reference: Value(d, "DataSourceReference"), connection: d.Element(d.Name.Namespace + "ConnectionProperties")))
            .Concat(Elements(entry.Definition, "Query").Where(q => Value(q, "DataSourceReference") != null)
                .Select(q => (name: "DataSetDataSource", reference: Value(q, "DataSourceReference"), connection: (XElement)null)));
        return dataSources.Select(d => new DataSource
        {
            Name = d.name,
            Item = d.connection != null
                ? new DataSourceDefinition { Extension = Value(d.connection, "DataProvider"), ConnectString = Value(d.connection, "ConnectString"), CredentialRetrieval = CredentialRetrievalEnum.Prompt }
                : _catalog.ResolveReference(entry.Item.Path, d.reference) is string path
                    ? new DataSourceReference { Reference = path }
                    : new InvalidDataSourceReference()
        }).ToArray();
    }

    public void SetItemDataSources(string ItemPath, DataSource[] DataSources) => _catalog.Get(ItemPath).DataSources = DataSources;

    public void SetDataSourceContents(string DataSource, DataSourceDefinition Definition) => _catalog.Get(DataSource).Contents = Definition;

    public Policy[] GetPolicies(string ItemPath, out bool InheritParent)
    {
        var entry = _catalog.Get(ItemPath);
        InheritParent = entry.Policies == null;
        for (var path = entry.Item.Path; ; path = path.LastIndexOf('/') > 0 ? path[..path.LastIndexOf('/')] : "/")
        {
            var policies = _catalog.Find(path)?.Policies;
            if (policies != null)
            {
                return policies;
            }
        }
    }

    public void SetPolicies(string ItemPath, Policy[] Policies) => _catalog.Get(ItemPath).Policies = Policies ?? Array.Empty<Policy>();

    public void DeleteItem(string ItemPath) => _catalog.Remove(ItemPath);

    public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties) =>
        _catalog.Add("Folder", Folder, Parent, false, null, Properties).Item;

    public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, byte[] Definition, Property[] Properties, out Warning[] Warnings)
    {
        var entry = _catalog.Add(ItemType, Name, Parent, Overwrite, Definition, Properties);
        Warnings = GetItemDataSources(entry.Item.Path)
            .Where(d => d.Item is InvalidDataSourceReference)
            .Select(d => new Warning
            {
                Code = "rsDataSourceReferenceNotPublished",
                Severity = "Warning",
                ObjectName = Name,
                ObjectType = ItemType,
                Message = $"The '{ItemType}' '{entry.Item.Path}' refers to the shared data source '{d.Name}', which is not published on the report server."
            })
            .ToArray();
        return entry.Item;
    }

    private static IEnumerable<XElement> Elements(byte[] definition, string localName)
    {
        if (definition == null || definition.Length == 0)
        {
            return Enumerable.Empty<XElement>();
        }

        try
        {
            return XDocument.Load(new MemoryStream(definition)).Descendants().Where(e => e.Name.LocalName == localName).ToList();
        }
        catch (System.Xml.XmlException)
        {
            return Enumerable.Empty<XElement>();
        }
    }

    private static string Value(XElement element, string localName) =>
        element.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;
}

/// <summary>
/// reportexecution2005.asmx over the catalog.
/// </summary>
public sealed class ReportExecutionService : ReportExecutionServiceSoap
{
    private readonly ReportCatalog _catalog;
    /// <summary>
    /// Executions are kept for the life of the process and never time out, unlike a real report
    /// server's execution sessions.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string path, Microsoft.ReportingServices.ReportExecution2005.ParameterValue[] parameters)> _executions = new();

    public ReportExecutionService(ReportCatalog catalog)
    {
        _catalog = catalog;
    }

    /// <summary>
    /// The request's history ID is ignored, and the ExecutionInfo returned carries only the
    /// execution ID and report path, without the parameter and data source details a real server
    /// fills in.
    /// </summary>
    public LoadReportResponse LoadReport(LoadReportRequest request)
    {
        var entry = _catalog.Get(request.Report);
        if (entry.Item.TypeName != "Report")
        {
            throw new FaultException($"The item '{request.Report}' is not a report.");
        }

        var id = Guid.NewGuid().ToString("N");
        _executions[id] = (entry.Item.Path, Array.Empty<Microsoft.ReportingServices.ReportExecution2005.ParameterValue>());
        return new LoadReportResponse
        {
            ExecutionHeader = new ExecutionHeader { ExecutionID = id },
            executionInfo = new ExecutionInfo { ExecutionID = id, ReportPath = entry.Item.Path }
        };
    }

    /// <summary>
    /// Parameter values are stored as sent and replace any earlier ones, with no check against the
    /// report's parameters, whereas the real service rejects unknown names and invalid values.
    /// </summary>
    public SetExecutionParametersResponse SetExecutionParameters(SetExecutionParametersRequest request)
    {
        var (path, _) = GetExecution(request.ExecutionHeader);
        _executions[request.ExecutionHeader.ExecutionID] = (path, request.Parameters ?? Array.Empty<Microsoft.ReportingServices.ReportExecution2005.ParameterValue>());
        return new SetExecutionParametersResponse { executionInfo = new ExecutionInfo { ExecutionID = request.ExecutionHeader.ExecutionID, ReportPath = path } };
    }

    /// <summary>
    /// Whatever the format, the result is UTF-8 text with one line for the path, one for the format
    /// and one name=value line for each parameter, always typed text/plain; for example, path /A/R,
    /// format PDF and p=1 give "/A/R\nPDF\np=1\n" with extension pdf, where a real server would
    /// return a PDF document.
    /// </summary>
    public RenderResponse Render(RenderRequest request)
    {
        var (path, parameters) = GetExecution(request.ExecutionHeader);
        var text = new StringBuilder().Append(path).Append('\n').Append(request.Format).Append('\n');
        foreach (var parameter in parameters)
        {
            text.Append(parameter.Name).Append('=').Append(parameter.Value).Append('\n');
        }

        return new RenderResponse
        {
            Result = Encoding.UTF8.GetBytes(text.ToString()),
            Extension = request.Format?.ToLowerInvariant(),
            MimeType = "text/plain",
            Warnings = Array.Empty<Microsoft.ReportingServices.ReportExecution2005.Warning>()
        };
    }

    private (string path, Microsoft.ReportingServices.ReportExecution2005.ParameterValue[] parameters) GetExecution(ExecutionHeader header) =>
        header?.ExecutionID != null && _executions.TryGetValue(header.ExecutionID, out var execution)
            ? execution
            : throw new FaultException("The report execution has expired or cannot be found.");
}

using Microsoft.ReportingServices.ReportService2010;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace VelviNex.ReportingServices.Models;

/// <summary>
/// Represents a report item.
/// </summary>
[DebuggerDisplay("{ToString(),nq}: {Path,nq}")]
public abstract class ReportItemBase : ReportObject<CatalogItem>
{
    /// <summary>
    /// The directory separator character.
    /// </summary>
    public const char PathSeparator = '/';

    /// <summary>
    /// The alternative directory separator character.
    /// </summary>
    public const char AltPathSeparator = '\\';

    /// <summary>
    /// The reserved characters used in report item paths.
    /// </summary>
    public const string ReservedCharacters = ";?:@&=+$,\\*<>|\"";

    /// <summary>
    /// The maximum length of report item paths.
    /// </summary>
    public const int MaximumPathLength = 260;

    /// <summary>
    /// The size at which report item definition must be shrunk before uploading.
    /// </summary>
    public const int LargeDefinitionSize = 3145728;

    /// <summary>
    /// Backing field for <see cref="Folder"/>.
    /// </summary>
    private FolderBase _folder;

    /// <summary>
    /// Backing field for <see cref="Definition"/>.
    /// </summary>
    private byte[] _definition;

    /// <summary>
    /// When <see langword="true"/>, the report item definition is being updated from the server or being shrunk before upload.
    /// </summary>
    private bool _isDefinitionUpdating;

    /// <summary>
    /// Backing field for <see cref="ArePermissionsInherited"/>.
    /// </summary>
    private bool _arePermissionsInherited;

    /// <summary>
    /// The observable collection of item permissions.
    /// </summary>
    private readonly ObservableCollection<Permission> _permissions;

    /// <summary>
    /// Backing field for <see cref="HasLoadedPermissions"/>.
    /// </summary>
    private bool _hasLoadedPermissions;

    /// <summary>
    /// Gets the render command to be used when rendering this item.
    /// </summary>
    public abstract string RenderCommand { get; }

    /// <summary>
    /// Gets a value indicating whether <see cref="Definition"/> contains a XML document.
    /// </summary>
    public abstract bool IsDefinitionXml { get; }

    /// <summary>
    /// Gets the parent folder of this item, or <see langword="null"/> if the parent has not been loaded.
    /// </summary>
    public FolderBase Folder
    {
        get => _folder;
        internal set
        {
            if (SetProperty(ref _folder, value))
            {
                RefreshPath();
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the report item.
    /// </summary>
    [SsrsProperty("Name", IsReadOnly = true)]
    public string Name
    {
        get => Item.Name;
        set
        {
            if (Item.Name == value)
            {
                return;
            }

            Item.Name = value;

            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(PathContainsReservedCharacters));

            RefreshPath();
        }
    }

    /// <summary>
    /// Gets the display name of this item. For most items, this is the value of <see cref="Name"/>; however,
    /// an item in the reporting services root folder will have a value of <c>Home</c> for this property.
    /// </summary>
    public string DisplayName
    {
        get
        {
            // Blank names and bare separators mark the root folder, which is shown as "Home".
            if (!string.IsNullOrEmpty(Name) &&
                !string.Equals(Name, PathSeparator.ToString(CultureInfo.InvariantCulture)) &&
                !string.Equals(Name, AltPathSeparator.ToString(CultureInfo.InvariantCulture)))
            {
                return Name;
            }

            return "Home";
        }
    }

    /// <summary>
    /// Gets the full path of the report item.
    /// </summary>
    [SsrsProperty("Path", IsReadOnly = true)]
    public string Path => Item.Path;

    /// <summary>
    /// Gets the path of the parent folder of the report item.
    /// </summary>
    public string ParentPath => GetParentPath(Path);

    /// <summary>
    /// Gets the virtual path of the item.
    /// </summary>
    [SsrsProperty("VirtualPath", IsReadOnly = true)]
    public string VirtualPath => Item.VirtualPath;

    /// <summary>
    /// Gets the virtual path of the parent folder of the report item.
    /// </summary>
    public string ParentVirtualPath => GetParentPath(VirtualPath);

    /// <summary>
    /// Gets the name of the principal that created the report item.
    /// </summary>
    [SsrsProperty("CreatedBy", IsReadOnly = true)]
    public string CreatedBy
    {
        get => Item.CreatedBy;
        internal set
        {
            if (Item.CreatedBy == value)
            {
                return;
            }

            Item.CreatedBy = value;
            OnPropertyChanged(nameof(CreatedBy));
        }
    }

    /// <summary>
    /// Gets the date and time at which the report item was created.
    /// </summary>
    [SsrsProperty("CreationDate", IsReadOnly = true)]
    public DateTime CreationDate
    {
        get => Item.CreationDate;
        internal set
        {
            if (Item.CreationDateSpecified && Item.CreationDate == value)
            {
                return;
            }

            Item.CreationDate = value;
            Item.CreationDateSpecified = true;
            OnPropertyChanged(nameof(CreationDate));
        }
    }

    /// <summary>
    /// Gets the name of the principal that last modified the report item.
    /// </summary>
    [SsrsProperty("ModifiedBy", IsReadOnly = true)]
    public string ModifiedBy
    {
        get => Item.ModifiedBy;
        internal set
        {
            if (Item.ModifiedBy == value)
            {
                return;
            }

            Item.ModifiedBy = value;
            OnPropertyChanged(nameof(ModifiedBy));
        }
    }

    /// <summary>
    /// Gets the date at which the report item was last modified.
    /// </summary>
    [SsrsProperty("ModifiedDate", IsReadOnly = true)]
    public DateTime ModifiedDate
    {
        get => Item.ModifiedDate;
        internal set
        {
            if (Item.ModifiedDateSpecified && Item.ModifiedDate == value)
            {
                return;
            }

            Item.ModifiedDate = value;
            Item.ModifiedDateSpecified = true;
            OnPropertyChanged(nameof(ModifiedDate));
        }
    }

    /// <summary>
    /// Gets or sets a description of this item.
    /// </summary>
    [SsrsProperty("Description")]
    public string Description
    {
        get => Item.Description;
        set
        {
            if (Item.Description == value)
            {
                return;
            }

            Item.Description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this report item is hidden from view.
    /// </summary>
    [SsrsProperty("Hidden")]
    public bool IsHidden
    {
        get => Item.Hidden;
        set
        {
            if (Item.HiddenSpecified && Item.Hidden == value)
            {
                return;
            }

            Item.Hidden = value;
            Item.HiddenSpecified = true;
            OnPropertyChanged(nameof(IsHidden));
            // The parent folder is told so it can react to a child becoming hidden or visible.
            Folder?.OnChildVisibilityChanged();
        }
    }

    /// <summary>
    /// Gets the definition size property.
    /// </summary>
    [SsrsProperty("Size", IsReadOnly = true)]
    public int Size
    {
        get => Item.Size;
        internal set
        {
            if (Item.SizeSpecified && Item.Size == value)
            {
                return;
            }

            Item.Size = value;
            Item.SizeSpecified = true;
            OnPropertyChanged(nameof(Size));
        }
    }

    /// <summary>
    /// Gets a value indicating whether the report item is rendered in the report manager using 
    /// the ReportViewer control or a ViewStateProvider.
    /// </summary>
    public virtual bool RenderInReportManager => false;
    /// <summary>
    /// Gets a value indicating whether the report item path contains reserved characters.
    /// </summary>
    public bool PathContainsReservedCharacters => Path.IndexOfAny(ReservedCharacters.ToCharArray()) >= 0;

    /// <summary>
    /// Gets or sets the report item definition.
    /// </summary>
    public byte[] Definition
    {
        get => _definition;
        set
        {
            // Changes made during UpdateDefinition or ShrinkDefinition skip OnDefinitionChanged,
            // so rewriting the XML does not reload data from it mid-update.
            if (SetProperty(ref _definition, value) && !_isDefinitionUpdating)
            {
                OnDefinitionChanged();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether permissions are inherited from a parent item.
    /// </summary>
    public bool ArePermissionsInherited
    {
        get => _arePermissionsInherited;
        set => SetProperty(ref _arePermissionsInherited, value);
    }

    /// <summary>
    /// Gets the collection of item permissions.
    /// </summary>
    public IList<Permission> Permissions => _permissions;

    /// <summary>
    /// Gets a value indicating whether <see cref="Permissions"/> has been loaded from the server.
    /// </summary>
    public bool HasLoadedPermissions
    {
        get => _hasLoadedPermissions;
        private set => SetProperty(ref _hasLoadedPermissions, value);
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="Definition"/> is large enough to require shrinking before uploading.
    /// </summary>
    public bool IsDefinitionLarge => Definition?.Length > LargeDefinitionSize;

    /// <summary>
    /// Loads a new instance of <see cref="ReportItemBase"/>.
    /// </summary>
    /// <param name="catalogItemType">The type of the report item.</param>
    protected ReportItemBase(CatalogItemType catalogItemType) : this(new CatalogItem
    {
        TypeName = catalogItemType.ToString()
    })
    {
        RefreshPath();
    }

    /// <summary>
    /// Loads an existing instance of <see cref="ReportItemBase"/> from the specified catalog item.
    /// </summary>
    /// <param name="baseItem">The catalog item.</param>
    protected ReportItemBase(CatalogItem baseItem) : base(baseItem)
    {
        _permissions = new ObservableCollection<Permission>();
        // New items start out inheriting permissions until SetPermissions says otherwise.
        _arePermissionsInherited = true;
    }

    /// <summary>
    /// Updates the <see cref="Path"/> property based on the current value of the <see cref="Folder"/> and
    /// <see cref="Name"/> properties.
    /// </summary>
    protected internal void RefreshPath()
    {
        string itemDirectory;
        if (string.IsNullOrEmpty(Name) ||
            string.Equals(Name, PathSeparator.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal) ||
            string.Equals(Name, AltPathSeparator.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            // A blank name or a bare separator denotes the root folder, whose path is "/".
            itemDirectory = PathSeparator.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            itemDirectory = PathSeparator.ToString(CultureInfo.InvariantCulture) + Name;
        }

        // Without a loaded Folder the parent comes from the current path, so renaming keeps the
        // item in the same parent, for example "/Sales/Q1" renamed to "Q2" becomes "/Sales/Q2".
        string baseDirectory = Folder?.Path ?? ParentPath;
        string fullPath;
        // A root parent ("/" or "\") or no parent gives "/" plus the name, avoiding a doubled
        // separator such as "//Q1".
        if (string.IsNullOrEmpty(baseDirectory) ||
            string.Equals(baseDirectory, PathSeparator.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal) ||
            string.Equals(baseDirectory, AltPathSeparator.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            fullPath = itemDirectory;
        }
        else
        {
            fullPath = baseDirectory + itemDirectory;
        }

        if (Item.Path == fullPath)
        {
            return;
        }

        Item.Path = fullPath;
        OnPathChanged();
    }

    /// <summary>
    /// Sets the full path of the report item.
    /// </summary>
    /// <param name="path">The full path of the report item.</param>
    public void SetPath(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            // Backslashes become forward slashes and one trailing slash is dropped, so "\Sales\"
            // becomes "/Sales"; "/" alone stays as is.
            path = path.Replace('\\', '/');

            // trim trailing directory separator, if present
            if (path.Length > 1 &&
                path[path.Length - 1] == PathSeparator)
            {
                path = path.Remove(path.Length - 1);
            }
        }

        // Setting Name calls RefreshPath, which may already set Item.Path, so the check below can
        // find the path unchanged and skip a second notification.
        Name = GetItemName(path);

        if (Item.Path == path)
        {
            return;
        }

        Item.Path = path;
        OnPathChanged();
    }

    /// <summary>
    /// Invoked when the report item path has been changed.
    /// </summary>
    protected virtual void OnPathChanged()
    {
        OnPropertyChanged(nameof(Path));
        OnPropertyChanged(nameof(ParentPath));
    }

    /// <summary>
    /// Gets a metadata value for the specified metadata name.
    /// </summary>
    /// <param name="propertyName">The name of the metadata property to retrieve.</param>
    /// <returns>The value of the specified property, or <see langword="null"/> if the item does not have a value for that property.</returns>
    protected string GetMetadataValue(string propertyName)
    {
        Microsoft.ReportingServices.ReportService2010.Property[] metadata = Item.ItemMetadata;
        if (metadata == null)
        {
            return null;
        }

        Microsoft.ReportingServices.ReportService2010.Property property = metadata.FirstOrDefault(im => im.Name == propertyName);
        return property?.Value;
    }

    /// <summary>
    /// Updates the value of a metadata property.
    /// </summary>
    /// <param name="propertyName">The name of the metadata property to set.</param>
    /// <param name="value">The metadata value.</param>
    /// <returns><see langword="true"/> if the property value was changed, otherwise <see langword="false"/>.</returns>
    protected bool SetMetadataValue(string propertyName, string value)
    {
        if (Item.ItemMetadata == null)
        {
            // A null metadata array is replaced by one holding just this property, and that always
            // counts as a change.
            Item.ItemMetadata = new Microsoft.ReportingServices.ReportService2010.Property[]
            {
                new Microsoft.ReportingServices.ReportService2010.Property
                {
                    Name = propertyName,
                    Value = value
                }
            };

            return true;
        }

        Microsoft.ReportingServices.ReportService2010.Property property = Array.Find(Item.ItemMetadata, im => im.Name == propertyName);
        if (property == null)
        {
            // Arrays cannot grow, so a new array is built with the property appended; existing
            // entries keep their order.
            Item.ItemMetadata = Item.ItemMetadata.Concat(new[] { new Microsoft.ReportingServices.ReportService2010.Property { Name = propertyName, Value = value } }).ToArray();
            return true;
        }

        if (property.Value == value)
        {
            return false;
        }

        property.Value = value;
        return true;
    }

    /// <summary>
    /// Loads the item permissions from the server.
    /// </summary>
    /// <param name="arePermissionsInherited">A value indicating whether permissions are inherited from a parent item.</param>
    /// <param name="permissions">The item permissions.</param>
    public void SetPermissions(bool arePermissionsInherited, IEnumerable<Permission> permissions)
    {
        if (permissions == null)
        {
            throw new ArgumentNullException(nameof(permissions));
        }

        _permissions.Clear();
        foreach (Permission permission in permissions)
        {
            _permissions.Add(permission);
        }

        ArePermissionsInherited = arePermissionsInherited;
        HasLoadedPermissions = true;
    }

    /// <summary>
    /// Gets the catalog item type from the specified name.
    /// </summary>
    /// <param name="catalogItemTypeName">The name of the catalog item type.</param>
    /// <returns>The corresponding value of the <see cref="CatalogItemType"/> enumeration, or
    /// <see cref="CatalogItemType.Unknown"/> if the name did not map to a valid item type.</returns>
    /// <exception cref="ArgumentException">
    /// - <paramref name="catalogItemTypeName"/> is <see langword="null"/> or empty.
    /// </exception>
    public static CatalogItemType GetCatalogItemType(string catalogItemTypeName)
    {
        if (string.IsNullOrEmpty(catalogItemTypeName))
        {
            throw new ArgumentException("catalog item type cannot be blank", nameof(catalogItemTypeName));
        }

        return Enum.TryParse(catalogItemTypeName, out CatalogItemType type) ? type : CatalogItemType.Unknown;
    }

    /// <summary>
    /// Gets the parent path of the specified child item.
    /// </summary>
    /// <param name="childItemPath">The path of the child item.</param>
    /// <returns>The parent path of the child item, or <see langword="null"/> if a path is not applicable.</returns>
    protected static string GetParentPath(string childItemPath)
    {
        if (string.IsNullOrEmpty(childItemPath))
        {
            return null;
        }

        bool isAbsolute = childItemPath[0] == PathSeparator || childItemPath[0] == AltPathSeparator;
        string[] parts = childItemPath.Split(PathSeparator, AltPathSeparator);

        // An absolute path with one segment lives in the root: "/Sales" gives "/", while "/"
        // itself splits to two empty parts and has no parent.
        if (isAbsolute && parts.Length == 2)
        {
            if (string.IsNullOrEmpty(parts[1]))
            {
                return null;
            }

            return PathSeparator.ToString(CultureInfo.InvariantCulture);
        }

        // Otherwise the last segment is dropped and the rest rejoined with '/', so "/Sales/Q1"
        // gives "/Sales" and a relative "Q1" gives an empty string.
        return string.Join(PathSeparator.ToString(CultureInfo.InvariantCulture), parts.Take(parts.Length - 1));
    }

    /// <summary>
    /// Gets the name of the specified item path.
    /// </summary>
    /// <param name="path">The path of the item.</param>
    /// <returns>The name of the item, or an empty value when <paramref name="path"/> is <see langword="null"/> or empty.</returns>
    protected static string GetItemName(string path)
    {
        // Backslash is accepted as a separator here too; a trailing separator yields an empty
        // name.
        return !string.IsNullOrEmpty(path) ? path.Split(PathSeparator, AltPathSeparator).Last() : string.Empty;
    }

    /// <summary>
    /// Creates an instance of <see cref="ReportItemBase"/> from known types supported by the report manager.
    /// </summary>
    /// <param name="catalogItemType">The report item type.</param>
    /// <returns>A report item of the appropriate type.</returns>
    /// <exception cref="ArgumentException">
    /// - <paramref name="catalogItemType"/> is not a supported item type.
    /// </exception>
    public static ReportItemBase Create(CatalogItemType catalogItemType)
    {
        switch (catalogItemType)
        {
            case CatalogItemType.Folder:
                return new Folder();
            case CatalogItemType.Report:
                return new Report();
            case CatalogItemType.Resource:
                return new Resource();
            case CatalogItemType.DataSource:
                return new DataSource();
            case CatalogItemType.DataSet:
                return new DataSet();
            case CatalogItemType.MobileReport:
                return new MobileReport();
            default:
                throw new ArgumentException($"Cannot create items of type '{catalogItemType}'.", nameof(catalogItemType));
        }
    }

    /// <summary>
    /// Creates an instance of <see cref="ReportItemBase"/> from known types supported by the report manager.
    /// </summary>
    /// <param name="catalogItem">The catalog item.</param>
    /// <returns>A report item of the appropriate type, or <see langword="null"/> when the
    /// report item is not of a supported type.</returns>
    /// <exception cref="ArgumentNullException">
    /// - <paramref name="catalogItem"/> is <see langword="null"/>.
    /// </exception>
    protected static ReportItemBase FromCatalogItem(CatalogItem catalogItem)
    {
        if (catalogItem == null)
        {
            throw new ArgumentNullException(nameof(catalogItem));
        }

        switch (GetCatalogItemType(catalogItem.TypeName))
        {
            case CatalogItemType.Folder:
                return new Folder(catalogItem);
            case CatalogItemType.Report:
                return new Report(catalogItem);
            case CatalogItemType.Resource:
                return new Resource(catalogItem);
            case CatalogItemType.DataSource:
                return new DataSource(catalogItem);
            case CatalogItemType.DataSet:
                return new DataSet(catalogItem);
            case CatalogItemType.MobileReport:
                return new MobileReport(catalogItem);
            // Unknown or unlisted type names return null rather than throwing, unlike Create.
            default:
                // unsupported item type
                return null;
        }
    }

    /// <summary>
    /// Invoked when <see cref="Definition"/> has been changed.
    /// </summary>
    /// <remarks>
    /// When this method is invoked, the <see cref="Definition"/> property is set and data from the definition
    /// can be read or updated.
    /// </remarks>
    protected virtual void OnDefinitionChanged()
    {
    }

    /// <summary>
    /// Gets the value of the specified definition setting.
    /// </summary>
    /// <typeparam name="T">The type of the value to return.</typeparam>
    /// <param name="node">An <see cref="XmlNode"/> containing all definition settings.</param>
    /// <param name="settingName">The name of the setting.</param>
    /// <param name="defaultValue">The default value of the setting.</param>
    /// <param name="namespaceManager">A <see cref="XmlNamespaceManager"/> used for <paramref name="settingName"/> lookups.</param>
    /// <returns>The value of the specified setting, or <paramref name="defaultValue"/> if it does not appear in the definition.</returns>
    /// <exception cref="ArgumentNullException">
    /// - <paramref name="node"/> is <see langword="null"/>.
    /// </exception>
    protected static T GetSetting<T>(XmlNode node, string settingName, T defaultValue = default(T), XmlNamespaceManager namespaceManager = null)
    {
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }

        XmlNode settingNode = node.SelectSingleNode(settingName, namespaceManager);
        if (settingNode == null)
        {
            return defaultValue;
        }

        // Enum values are parsed by name ignoring case; other types go through Convert with
        // invariant culture, so a value like "true" or "1.5" is read the same on any locale, and
        // unparsable text throws.
        if (typeof(T).IsEnum)
        {
            return (T)Enum.Parse(typeof(T), settingNode.InnerText, ignoreCase: true);
        }

        return (T)Convert.ChangeType(settingNode.InnerText, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Invoked before this item is uploaded to update the definition based on any changes
    /// through exposed properties.
    /// </summary>
    public void UpdateDefinition()
    {
        if (Definition == null)
        {
            throw new InvalidOperationException("Data set definition has not been loaded.");
        }

        // Reentrant calls return at once; the flag is cleared in finally so a failed update does
        // not block later ones.
        if (_isDefinitionUpdating)
        {
            return;
        }

        try
        {
            _isDefinitionUpdating = true;

            OnUpdateDefinition();
        }
        finally
        {
            _isDefinitionUpdating = false;
        }
    }

    /// <summary>
    /// Invoked when <see cref="UpdateDefinition"/> is called to update the <see cref="Definition"/> based
    /// on changes to exposed values of this item.
    /// </summary>
    protected virtual void OnUpdateDefinition()
    {
        if (IsDefinitionLarge)
        {
            ShrinkDefinition();
        }
    }

    /// <summary>
    /// Shrinks the size of the report item definition, removing unnecessary whitespace introduced by older versions
    /// of the SqlServer module that added newlines into the documents.
    /// </summary>
    /// <remarks>
    /// This method has no effect when the <see cref="Definition"/> is <see langword="null"/>.
    /// </remarks>
    public void ShrinkDefinition()
    {
        // Also runs inside UpdateDefinition, whose updating flag is restored afterwards; non-XML
        // definitions are left untouched.
        if (Definition == null || Definition.Length == 0 || !IsDefinitionXml)
        {
            return;
        }

        var wasDefinitionUpdating = _isDefinitionUpdating;
        try
        {
            _isDefinitionUpdating = true;

            XmlDocument definition;

            using (MemoryStream memoryStream = new MemoryStream(Definition))
            {
                definition = new XmlDocument();
                definition.Load(memoryStream);
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Saving without indentation drops the whitespace added by indented formatting,
                // and OmitDuplicates removes repeated namespace declarations.
                using (XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = false, NewLineOnAttributes = false, NamespaceHandling = NamespaceHandling.OmitDuplicates }))
                {
                    definition.Save(writer);
                    Definition = memoryStream.ToArray();
                }
            }
        }
        finally
        {
            _isDefinitionUpdating = wasDefinitionUpdating;
        }
    }
}

using Microsoft.ReportingServices.ReportService2010;

namespace VelviNex.ReportingServices.Models;

/// <summary>
/// Represents a resource.
/// </summary>
public class Resource : ReportItemBase
{
    /// <summary>
    /// Gets the render command to be used when rendering this item.
    /// </summary>
    public override string RenderCommand => "GetResourceContents";

    /// <summary>
    /// Gets a value indicating whether <see cref="ReportItemBase.Definition"/> contains a XML document.
    /// </summary>
    public override bool IsDefinitionXml => false;

    /// <summary>
    /// Gets or sets the MIME type of the report resource.
    /// </summary>
    [SsrsProperty("MIMEType")]
    public string MimeType
    {
        // The MIME type is kept in item metadata under "MIMEType", not in a field of its own; null
        // when the item has no such metadata.
        get => GetMetadataValue("MIMEType");
        set
        {
            // Change notification is raised only when the stored metadata value actually changed.
            if (SetMetadataValue("MIMEType", value))
            {
                OnPropertyChanged(nameof(MimeType));
            }
        }
    }

    /// <summary>
    /// Loads a new instance of <see cref="Resource"/>.
    /// </summary>
    public Resource()
        : base(CatalogItemType.Resource)
    {
    }

    /// <summary>
    /// Loads an existing instance of <see cref="Resource"/> from a <see cref="CatalogItem"/>.
    /// </summary>
    /// <param name="baseItem">The catalog item.</param>
    public Resource(CatalogItem baseItem)
        : base(baseItem)
    {
    }
}

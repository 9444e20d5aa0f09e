/*
 * Holds a report's parameters and data source references in observable collections, each with a
 * flag that says whether it has been loaded. When a new Definition is assigned,
 * OnDefinitionChanged parses the report XML and rebuilds the data source references from it.
 * Before upload, OnUpdateDefinition writes edited references back into a fresh parse of the same
 * XML, and re-serializes it only when something changed or the definition is large. The two
 * methods share the Definition bytes and the reference list, which is matched back to XML elements
 * by name, so the list should come from parsing the current definition.
 */
using Microsoft.ReportingServices.ReportService2010;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace VelviNex.ReportingServices.Models;

/// <summary>
/// Represents a report.
/// </summary>
public class Report : ReportItemBase
{
    /// <summary>
    /// The observable collection of parameters.
    /// </summary>
    private readonly ObservableCollection<Parameter> _parameters = new();

    /// <summary>
    /// The observable collection of data source references.
    /// </summary>
    private readonly ObservableCollection<DataSourceReference> _dataSourceReferences = new();

    /// <summary>
    /// Gets the render command to be used when rendering this item.
    /// </summary>
    public override string RenderCommand => "Render";

    /// <summary>
    /// Gets a value indicating whether <see cref="ReportItemBase.Definition"/> contains a XML document.
    /// </summary>
    public override bool IsDefinitionXml => true;

    /// <summary>
    /// Gets the collection of parameters for this report.
    /// </summary>
    public IList<Parameter> Parameters => _parameters;

    /// <summary>
    /// Backing field for <see cref="HasLoadedParameters"/>.
    /// </summary>
    private bool _hasLoadedParameters;

    /// <summary>
    /// Gets a value indicating whether the report parameters have been loaded from the server.
    /// </summary>
    public bool HasLoadedParameters
    {
        get => _hasLoadedParameters;
        // Only SetParameters changes this flag, so it means a full list was supplied, not that the
        // list is non-empty.
        private set => SetProperty(ref _hasLoadedParameters, value);
    }

    /// <summary>
    /// Gets the collection of data source references for this report.
    /// </summary>
    public IList<DataSourceReference> DataSourceReferences => _dataSourceReferences;

    /// <summary>
    /// Backing field for <see cref="HasLoadedDataSourceReferences"/>.
    /// </summary>
    private bool _hasLoadedDataSourceReferences;

    /// <summary>
    /// Gets a value indicating whether the data source references have been loaded from the server.
    /// </summary>
    public bool HasLoadedDataSourceReferences
    {
        get => _hasLoadedDataSourceReferences;
        private set => SetProperty(ref _hasLoadedDataSourceReferences, value);
    }

    /// <summary>
    /// Loads an instance of <see cref="Report"/>.
    /// </summary>
    public Report() : base(CatalogItemType.Report)
    {
    }

    /// <summary>
    /// Loads an existing instance of <see cref="Report"/> from a <see cref="CatalogItem"/>.
    /// </summary>
    /// <param name="baseItem">The catalog item.</param>
    public Report(CatalogItem baseItem) : base(baseItem)
    {
    }

    /// <summary>
    /// Provides values for the query parameters in use with this report.
    /// </summary>
    /// <param name="parameters">The query parameters in use.</param>
    public void SetParameters(IEnumerable<Parameter> parameters)
    {
        // The null check comes before Clear so that a bad call leaves the existing parameters in
        // place.
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // Replaces the list rather than merging into it; an empty sequence leaves the collection
        // empty but still marks it as loaded.
        _parameters.Clear();
        foreach (Parameter parameter in parameters)
        {
            _parameters.Add(parameter);
        }

        // The flag is set after the collection is filled, so listeners reacting to it see the
        // complete list.
        HasLoadedParameters = true;
    }

    /// <summary>
    /// Provides data source references for the report.
    /// </summary>
    /// <param name="dataSourceReferences">The data source references.</param>
    public void SetDataSourceReferences(IEnumerable<DataSourceReference> dataSourceReferences)
    {
        if (dataSourceReferences == null)
        {
            throw new ArgumentNullException(nameof(dataSourceReferences));
        }

        _dataSourceReferences.Clear();
        foreach (DataSourceReference dataSourceReference in dataSourceReferences)
        {
            _dataSourceReferences.Add(dataSourceReference);
        }
        // OnDefinitionChanged also reaches this point, so parsing a definition marks references as
        // loaded even when none were found.
        HasLoadedDataSourceReferences = true;
    }

    /// <summary>
    /// Updates the loaded information based on the report definition.
    /// </summary>
    protected override void OnDefinitionChanged()
    {
        // When Definition is null, or when no Report element exists below, the previous references
        // and their loaded flag are kept unchanged.
        base.OnDefinitionChanged();
        if (Definition == null)
        {
            return;
        }

        XmlDocument definition;
        using (MemoryStream memoryStream = new MemoryStream(Definition))
        {
            definition = new XmlDocument();
            // Malformed XML throws here, and the exception surfaces from the Definition setter.
            definition.Load(memoryStream);
        }

        // The Report element's own namespace URI is bound to prefix x, so the XPath queries below
        // work with whatever namespace the document declares.
        XmlNode reportNode = definition.GetElementsByTagName("Report").Cast<XmlNode>().FirstOrDefault();
        if (reportNode == null)
        {
            return;
        }

        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(definition.NameTable);
        namespaceManager.AddNamespace("x", reportNode.NamespaceURI);
        namespaceManager.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");

        XmlNode dataSourcesNode = definition.SelectSingleNode("/x:Report/x:DataSources", namespaceManager);
        if (dataSourcesNode != null)
        {
            List<DataSourceReference> dataSourceReferences = new List<DataSourceReference>();
            // In XPath, a missing Name attribute makes the comparison false, so unnamed and
            // empty-named elements are both skipped; that guarantees Attributes["Name"] below is
            // not null.
            foreach (XmlNode dataSourceNode in dataSourcesNode.SelectNodes("x:DataSource[@Name!='']", namespaceManager))
            {
                DataSourceReference dataSourceReference = new DataSourceReference
                {
                    Name = dataSourceNode.Attributes["Name"].Value
                };

                // The shared reference is checked first, so an element that has both
                // DataSourceReference and ConnectionProperties is treated as shared.
                string sharedDataSourceReference = GetSetting<string>(dataSourceNode, "x:DataSourceReference", default(string), namespaceManager);
                XmlNode connectionPropertiesNode = dataSourceNode.SelectSingleNode("x:ConnectionProperties", namespaceManager);

                if (sharedDataSourceReference != null)
                {
                    dataSourceReference.DataSourceType = DataSourceReferenceType.Shared;
                    dataSourceReference.SharedDataSourceName = sharedDataSourceReference;
                }
                else if (connectionPropertiesNode != null)
                {
                    dataSourceReference.DataSourceType = DataSourceReferenceType.Embedded;

                    // The value is matched case-insensitively, so "DataBase" becomes "DATABASE"
                    // and selects stored, non-Windows credentials; a missing element yields
                    // "Unknown", which falls to the no-credentials branch.
                    switch (GetSetting<string>(dataSourceNode, "rd:SecurityType", "Unknown", namespaceManager)?.ToUpperInvariant())
                    {
                        case "INTEGRATED":
                            dataSourceReference.EmbeddedDataSource.UseWindowsAuthentication = true;
                            break;

                        case "DATABASE":
                            dataSourceReference.EmbeddedDataSource.UseStoredCredentials = true;
                            dataSourceReference.EmbeddedDataSource.TreatAsWindowsLogOn = false;
                            break;

                        case "WINDOWS":
                            dataSourceReference.EmbeddedDataSource.UseStoredCredentials = true;
                            dataSourceReference.EmbeddedDataSource.TreatAsWindowsLogOn = true;
                            break;

                        default:
                            dataSourceReference.EmbeddedDataSource.UseNoCredentials = true;
                            break;
                    }

                    // DataProvider and ConnectString default to empty strings, but Prompt defaults
                    // to null because the null test below depends on it.
                    dataSourceReference.EmbeddedDataSource.Extension = GetSetting(connectionPropertiesNode, "x:DataProvider", string.Empty, namespaceManager);
                    dataSourceReference.EmbeddedDataSource.ConnectionString = GetSetting(connectionPropertiesNode, "x:ConnectString", string.Empty, namespaceManager);
                    dataSourceReference.EmbeddedDataSource.PromptText = GetSetting(connectionPropertiesNode, "x:Prompt", default(string), namespaceManager);
                    // Convert.ChangeType accepts "true" or "false" in any case and throws for
                    // other text; true adds Windows authentication on top of whatever the switch
                    // above set.
                    if (GetSetting(connectionPropertiesNode, "x:IntegratedSecurity", false, namespaceManager))
                    {
                        dataSourceReference.EmbeddedDataSource.UseWindowsAuthentication = true;
                    }
                    else if (dataSourceReference.EmbeddedDataSource.PromptText != null)
                    {
                        dataSourceReference.EmbeddedDataSource.PromptForCredentials = true;
                    }

                    // A connect string starting with '=' is an expression:
                    // "=Parameters!Conn.Value" gives true, while "Data Source=srv" gives false
                    // because its first character is 'D'.
                    dataSourceReference.EmbeddedDataSource.Definition.UseOriginalConnectString = true;
                    dataSourceReference.EmbeddedDataSource.Definition.OriginalConnectStringExpressionBased =
                        !string.IsNullOrEmpty(dataSourceReference.EmbeddedDataSource.ConnectionString) &&
                        dataSourceReference.EmbeddedDataSource.ConnectionString[0] == '=';
                }
                else
                {
                    // Elements with neither child are still added, so every named data source
                    // appears in the list.
                    dataSourceReference.DataSourceType = DataSourceReferenceType.Invalid;
                }

                dataSourceReferences.Add(dataSourceReference);
            }

            SetDataSourceReferences(dataSourceReferences);
        }
        else
        {
            // No DataSources element yields an empty list that is still marked as loaded.
            SetDataSourceReferences(Array.Empty<DataSourceReference>());
        }
    }

    /// <summary>
    /// Updates the report definition for any changes to data source references.
    /// </summary>
    protected override void OnUpdateDefinition()
    {
        XmlDocument definition;

        // UpdateDefinition runs this only after rejecting a null Definition, and with the updating
        // flag set, so the assignment at the end does not call OnDefinitionChanged and rebuild the
        // references.
        using (MemoryStream memoryStream = new MemoryStream(Definition))
        {
            definition = new XmlDocument();
            definition.Load(memoryStream);
        }

        XmlNode reportNode = definition.GetElementsByTagName("Report").Cast<XmlNode>().FirstOrDefault();
        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(definition.NameTable);
        namespaceManager.AddNamespace("x", reportNode.NamespaceURI);
        namespaceManager.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");

        bool isChanged = false;

        // Each reference must have a name that matches a DataSource element in the current
        // definition; the element list is queried again for every reference.
        foreach (DataSourceReference dataSourceReference in DataSourceReferences)
        {
            XmlNode dataSourceNode = definition.SelectNodes("x:Report/x:DataSources/x:DataSource", namespaceManager).Cast<XmlNode>().FirstOrDefault(node => node.Attributes?["Name"]?.Value == dataSourceReference.Name);
            XmlNode sharedDataSourceReferenceNode = dataSourceNode.SelectSingleNode("x:DataSourceReference", namespaceManager);
            XmlNode connectionPropertiesNode = dataSourceNode.SelectSingleNode("x:ConnectionProperties", namespaceManager);

            // A reference can't switch between shared and embedded: its kind must agree with
            // whether the element has a DataSourceReference child, otherwise this throws.
            if (dataSourceReference.IsSharedDataSource)
            {
                if (sharedDataSourceReferenceNode == null)
                {
                    throw new InvalidOperationException("Changing data source type is not supported.");
                }

                // Text is written only when it differs, so an untouched reference keeps isChanged
                // false and avoids a needless rewrite.
                if (sharedDataSourceReferenceNode.InnerText != dataSourceReference.SharedDataSourceName)
                {
                    sharedDataSourceReferenceNode.InnerText = dataSourceReference.SharedDataSourceName;
                    isChanged = true;
                }
            }
            else
            {
                if (sharedDataSourceReferenceNode != null)
                {
                    throw new InvalidOperationException("Changing data source type is not supported.");
                }

                XmlNode securityTypeNode = dataSourceNode.SelectSingleNode("rd:SecurityType", namespaceManager);
                XmlNode dataProviderNode = connectionPropertiesNode.SelectSingleNode("x:DataProvider", namespaceManager);
                XmlNode connectStringNode = connectionPropertiesNode.SelectSingleNode("x:ConnectString", namespaceManager);
                XmlNode promptNode = connectionPropertiesNode.SelectSingleNode("x:Prompt", namespaceManager);
                XmlNode integratedSecurityNode = connectionPropertiesNode.SelectSingleNode("x:IntegratedSecurity", namespaceManager);

                string newSecurityType;
                // Precedence is Windows authentication, then no credentials, then stored
                // credentials; for example stored credentials with TreatAsWindowsLogOn false
                // produce "DataBase", which OnDefinitionChanged reads back as the same case.
                if (dataSourceReference.EmbeddedDataSource.UseWindowsAuthentication)
                {
                    newSecurityType = "Integrated";
                }
                else if (dataSourceReference.EmbeddedDataSource.UseNoCredentials)
                {
                    newSecurityType = "None";
                }
                else if (dataSourceReference.EmbeddedDataSource.UseStoredCredentials)
                {
                    newSecurityType = dataSourceReference.EmbeddedDataSource.TreatAsWindowsLogOn ? "Windows" : "DataBase";
                }
                else
                {
                    newSecurityType = "None";
                }

                // Only elements already in the XML are updated; a setting with no element is never
                // created, so its edited value is not saved.
                if (securityTypeNode != null && securityTypeNode.InnerText != newSecurityType)
                {
                    securityTypeNode.InnerText = newSecurityType;
                    isChanged = true;
                }

                if (dataProviderNode != null && dataProviderNode.InnerText != dataSourceReference.EmbeddedDataSource.Extension)
                {
                    dataProviderNode.InnerText = dataSourceReference.EmbeddedDataSource.Extension;
                    isChanged = true;
                }

                if (connectStringNode != null && connectStringNode.InnerText != dataSourceReference.EmbeddedDataSource.ConnectionString)
                {
                    connectStringNode.InnerText = dataSourceReference.EmbeddedDataSource.ConnectionString;
                    isChanged = true;
                }

                if (promptNode != null && promptNode.InnerText != dataSourceReference.EmbeddedDataSource.PromptText)
                {
                    promptNode.InnerText = dataSourceReference.EmbeddedDataSource.PromptText;
                    isChanged = true;
                }

                if (integratedSecurityNode != null)
                {
                    // bool.ToString gives "True" or "False" while the XML usually holds lowercase,
                    // so the comparison ignores case and the value written is lowercased; "true"
                    // against True counts as no change.
                    if (!string.Equals(integratedSecurityNode.InnerText, dataSourceReference.EmbeddedDataSource.UseWindowsAuthentication.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        integratedSecurityNode.InnerText = dataSourceReference.EmbeddedDataSource.UseWindowsAuthentication.ToString().ToLowerInvariant();
                        isChanged = true;
                    }
                }
            }
        }

        // The base OnUpdateDefinition is not called here, so definitions over LargeDefinitionSize
        // (3145728 bytes) are also saved again, without indentation, to compact them even when
        // nothing changed.
        if (isChanged || IsDefinitionLarge)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = false, NewLineOnAttributes = false, NamespaceHandling = NamespaceHandling.OmitDuplicates }))
                {
                    definition.Save(writer);
                    Definition = memoryStream.ToArray();
                }
            }
        }
    }
}

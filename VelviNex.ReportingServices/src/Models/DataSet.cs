using System;
using Microsoft.ReportingServices.ReportService2010;
using System.IO;
using System.Xml;

namespace VelviNex.ReportingServices.Models
{
    /// <summary>
    /// Represents a data set that returns data used by reports.
    /// </summary>
    public class DataSet : ReportItemBase
    {
        /// <summary>
        /// This value is kept in step with the Query/DataSourceReference element of Definition. It
        /// is read in OnDefinitionChanged and written back in OnUpdateDefinition.
        /// </summary>
        private string _dataSourceReference;

        /// <inheritdoc/>
        public override string RenderCommand
        {
            get
            {
                return "GetSharedDatasetDefinition";
            }
        }

        /// <summary>
        /// Gets or sets the path to the shared data source used by this shared data set.
        /// </summary>
        public string DataSourceReference
        {
            get
            {
                return _dataSourceReference;
            }
            set
            {
                // OnPropertyChanged is raised only when SetProperty reports that the value
                // changed, so assigning the same value raises no event.
                if (SetProperty(ref _dataSourceReference, value, nameof(DataSourceReference)))
                {
                    OnPropertyChanged(nameof(DataSourceReference));
                }
            }
        }

        /// <inheritdoc/>
        public override bool IsDefinitionXml
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initializes a new <see cref="DataSet"/> instance.
        /// </summary>
        public DataSet() : base(CatalogItemType.DataSet) { }

        /// <summary>
        /// Initializes a new <see cref="DataSet"/> instance from a <see cref="CatalogItem"/>.
        /// </summary>
        /// <param name="baseItem">The base catalog item.</param>
        public DataSet(CatalogItem baseItem) : base(baseItem) { }

        /// <summary>
        /// Called when the item definition has changed. Should typically refresh properties from the definition.
        /// </summary>
        protected override void OnDefinitionChanged()
        {
            base.OnDefinitionChanged();

            // With no definition, DataSourceReference keeps its previous value.
            if (Definition == null)
            {
                return;
            }

            XmlDocument doc;
            using (MemoryStream stream = new MemoryStream(Definition))
            {
                doc = new XmlDocument();
                doc.Load(stream);
            }

            // Create a namespace manager, otherwise, selecting nodes may fail.
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // The XPath queries below only match elements in the prefixed namespace. Binding "x"
            // to the root element's namespace lets them match a namespaced definition.
            ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);

            // A definition without SharedDataSet/DataSet at the top is rejected with an exception
            // rather than leaving DataSourceReference unchanged.
            var definitionNode = doc.SelectSingleNode("/x:SharedDataSet/x:DataSet", ns);
            if (definitionNode == null)
            {
                throw new InvalidOperationException("Data set XML structure is invalid.");
            }

            // We'll only support one connection per data set for now.
            DataSourceReference = GetSetting(definitionNode, "x:Query/x:DataSourceReference", string.Empty, ns);
        }

        /// <summary>
        /// Called before the item definition is about to be updated. Should typically ensure that Definition is up-to-date.
        /// </summary>
        protected override void OnUpdateDefinition()
        {
            // This parses the current Definition bytes. A null Definition is not guarded here,
            // unlike in OnDefinitionChanged.
            XmlDocument doc;
            using (MemoryStream stream = new MemoryStream(Definition))
            {
                doc = new XmlDocument();
                doc.Load(stream);
            }

            bool changed = false;

            // Create a namespace manager, otherwise, selecting nodes may fail.
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);

            // Only an existing DataSourceReference element is updated. If the element is absent,
            // none is created, and the property value is not written into the definition.
            var connectionPropNode = doc.SelectSingleNode("/x:SharedDataSet/x:DataSet/x:Query/x:DataSourceReference", ns);
            if (connectionPropNode != null && connectionPropNode.InnerText != DataSourceReference)
            {
                connectionPropNode.InnerText = DataSourceReference;
                changed = true;
            }

            // Update the actual definition, but only if there were changes (to avoid unnecessary processing).
            if (changed || IsDefinitionLarge)
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = false;
                    settings.NewLineOnAttributes = false;
                    // Duplicate namespace declarations are dropped when the document is written
                    // back, so the output can differ in bytes from the input even when the content
                    // is equal.
                    settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;

                    using (var writer = XmlWriter.Create(memStream, settings))
                    {
                        doc.Save(writer);
                        Definition = memStream.ToArray();
                    }
                }
            }
        }
    }
}

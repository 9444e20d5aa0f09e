/*
 * Models one data source entry of a report as either a pointer to a shared data source or an
 * embedded definition, by swapping the object held in the wrapped item's Item field. The shared
 * and embedded flags and DataSourceType all read that one field's runtime type. Every type change
 * goes through OnReferenceTypeChanged, which keeps EmbeddedDataSource wrapping the current
 * embedded definition and re-announces all dependent properties.
 */
using System;
using Microsoft.ReportingServices.ReportService2010;
using ServiceDataSource = Microsoft.ReportingServices.ReportService2010.DataSource;
using ServiceDataSourceReference = Microsoft.ReportingServices.ReportService2010.DataSourceReference;

namespace VelviNex.ReportingServices.Models
{
    public class DataSourceReference : ReportObject<ServiceDataSource>
    {
        public string Name
        {
            get { return Item.Name; }
            set
            {
                if (Item.Name == value)
                {
                    return;
                }

                Item.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public DataSourceReferenceType DataSourceType 
        {
            get
            {
                if (IsSharedDataSource)
                {
                    return DataSourceReferenceType.Shared;
                }
                else if (IsEmbeddedDataSource)
                {
                    return DataSourceReferenceType.Embedded;
                }
                
                return DataSourceReferenceType.Invalid;
            }
            set 
            {
                // Order matters: once one flag replaces the field, the other flag's setter already
                // matches its target and returns early. Example: from Shared, choosing Embedded
                // first swaps in an invalid marker, then a new empty definition. Choosing Invalid
                // while the field is null leaves it null.
                IsSharedDataSource = value == DataSourceReferenceType.Shared;
                IsEmbeddedDataSource = value == DataSourceReferenceType.Embedded;
            }
        }
        
        public bool IsSharedDataSource
        {
            get { return Item.Item is ServiceDataSourceReference; }
            set
            {
                if (IsSharedDataSource == value)
                {
                    return;
                }
                
                if (value)
                {
                    // Each switch creates a fresh object, so the previous shared name or embedded
                    // settings are discarded; clearing a flag leaves a marker that
                    // IsValidDataSource rejects.
                    Item.Item = new ServiceDataSourceReference();
                }
                else
                {
                    Item.Item = new InvalidDataSourceReference();
                }

                OnReferenceTypeChanged();
            }
        }

        public string SharedDataSourceName
        {
            get { return (Item.Item as ServiceDataSourceReference)?.Reference; }
            set 
            {
                if (!(Item.Item is ServiceDataSourceReference dataRef))
                {
                    throw new InvalidOperationException("This property is only valid for references to shared data sources.");
                }

                dataRef.Reference = value;
                OnPropertyChanged(nameof(SharedDataSourceName));
            }
        }
        
        public bool IsEmbeddedDataSource
        {
            get { return Item.Item is DataSourceDefinition; }
            set
            {
                if (IsEmbeddedDataSource == value)
                {
                    return;
                }

                if (value)
                {
                    Item.Item = new DataSourceDefinition();
                }
                else
                {
                    Item.Item = new InvalidDataSourceReference();
                }

                OnReferenceTypeChanged();
            }
        }

        /// <summary>
        /// Assigned only in OnReferenceTypeChanged, so after construction it stays null, even when
        /// the item already holds a definition, until a type setter runs.
        /// </summary>
        public DataSource EmbeddedDataSource { get; private set; }

        public bool IsValidDataSource 
        {
            get { return Item.Item != null && !(Item.Item is InvalidDataSourceReference); }
        }   

        public DataSourceReference()
            : this(new ServiceDataSource())
        {

        }

        public DataSourceReference(ServiceDataSource baseItem)
            : base(baseItem)
        {

        }

        private void OnReferenceTypeChanged()
        {
            // The wrapper is rebuilt only when none exists or it wraps a different object than the
            // field. It shares the definition instead of copying it, so its edits write into this
            // item. The name is copied once at creation, and later Name changes are not passed on.
            if (EmbeddedDataSource == null || EmbeddedDataSource.Definition != Item.Item)
            {
                if (IsEmbeddedDataSource)
                {
                    EmbeddedDataSource = new DataSource((DataSourceDefinition)Item.Item);
                }
                else
                {
                    EmbeddedDataSource = null;
                }

                if (EmbeddedDataSource != null)
                {
                    EmbeddedDataSource.Name = Name;
                }
            }

            OnPropertyChanged(nameof(IsSharedDataSource));
            OnPropertyChanged(nameof(IsEmbeddedDataSource));
            OnPropertyChanged(nameof(IsValidDataSource));
            OnPropertyChanged(nameof(DataSourceType));
            OnPropertyChanged(nameof(SharedDataSourceName));
            OnPropertyChanged(nameof(EmbeddedDataSource));
        }
    }
}

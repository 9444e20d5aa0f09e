/*
 * Presents a report-server data source definition as editable, change-notifying properties. Each
 * setter writes into the wrapped DataSourceDefinition, sets IsDefinitionModified and raises a
 * change notification, and returns early when the value is unchanged. The four credential flags
 * are views of the one CredentialRetrieval field. Changing one of them re-announces all four and,
 * outside stored credentials, clears the user name, password and impersonation.
 * OnDefinitionChanged rebuilds the definition from the base item's raw XML bytes and does not
 * touch IsDefinitionModified.
 */
using Microsoft.ReportingServices.ReportService2010;
using System;
using System.IO;
using System.Xml;

namespace VelviNex.ReportingServices.Models
{
    public class DataSource : ReportItemBase
    {
        public override string RenderCommand
        {
            get { return "GetDataSourceContents"; }
        }

        public override bool IsDefinitionXml
        {
            get { return true; }
        }

        /// <summary>
        /// Hides the base class's Definition member; this class reaches the raw bytes as
        /// base.Definition, while this one is the parsed object every property reads and writes. It
        /// is never replaced after construction, and through the internal constructors it can be
        /// another model's object, so edits land there too.
        /// </summary>
        public DataSourceDefinition Definition { get; }

        private bool _isDefinitionModified;

        /// <summary>
        /// Set by every setter that changes the definition; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool IsDefinitionModified
        {
            get { return _isDefinitionModified; }
            set { SetProperty(ref _isDefinitionModified, value); }
        }

        public string Extension
        {
            get { return Definition.Extension; }
            set
            {
                if (Definition.Extension == value)
                {
                    return;
                }

                Definition.Extension = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public string ConnectionString
        {
            get { return Definition.ConnectString; }
            set 
            {
                if (Definition.ConnectString == value)
                {
                    return;
                }

                // Entering a connection string switches away from the original one, so
                // IsConnectionStringExpressionBased reads false from then on.
                Definition.UseOriginalConnectString = false;
                Definition.ConnectString = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public bool IsConnectionStringExpressionBased
        {
            get 
            {
                return Definition.UseOriginalConnectString && Definition.OriginalConnectStringExpressionBased;
            }
            set 
            {
                // Example: UseOriginalConnectString false with an expression-based original reads
                // as false, so asking for true goes on to re-enable the original string, while
                // asking for false stops here.
                if (IsConnectionStringExpressionBased == value)
                {
                    return;
                }

                // If the original string is expression based, turning this on or off means using or
                // leaving the original string; otherwise only the expression flag is changed.
                if (Definition.OriginalConnectStringExpressionBased)
                {
                    Definition.UseOriginalConnectString = value;
                }
                else
                {
                    Definition.OriginalConnectStringExpressionBased = value;
                }
                IsDefinitionModified = true;
                OnPropertyChanged();
            } 
        }

        public bool UseWindowsAuthentication
        {
            get { return Definition.CredentialRetrieval == CredentialRetrievalEnum.Integrated; }
            set
            {
                if (UseWindowsAuthentication == value)
                {
                    return;
                }

                // Turning this flag on selects Integrated; turning it off gets past the guard only
                // while Integrated is active, and then falls back to None.
                Definition.CredentialRetrieval = value
                    ? CredentialRetrievalEnum.Integrated
                    : CredentialRetrievalEnum.None;
                // Shared by all four credential setters; it also marks the definition modified,
                // which these setters do not do themselves.
                OnCredentialsTypeChanged();
            }
        }

        public bool PromptForCredentials
        {
            get { return Definition.CredentialRetrieval == CredentialRetrievalEnum.Prompt; }
            set
            {
                if (PromptForCredentials == value)
                {
                    return;
                }

                Definition.CredentialRetrieval = value
                    ? CredentialRetrievalEnum.Prompt
                    : CredentialRetrievalEnum.None;
                OnCredentialsTypeChanged();
            }
        }

        public bool UseStoredCredentials
        {
            get { return Definition.CredentialRetrieval == CredentialRetrievalEnum.Store; }
            set
            {
                if (UseStoredCredentials == value)
                {
                    return;
                }

                Definition.CredentialRetrieval = value
                    ? CredentialRetrievalEnum.Store
                    : CredentialRetrievalEnum.None;
                OnCredentialsTypeChanged();
            }
        }

        public bool UseNoCredentials
        {
            get { return Definition.CredentialRetrieval == CredentialRetrievalEnum.None; }
            set 
            {
                if (UseNoCredentials == value)
                {
                    return;
                }

                // Unlike the other three, clearing this flag falls back to Prompt, since falling
                // back to None would leave the flag set.
                Definition.CredentialRetrieval = value
                    ? CredentialRetrievalEnum.None
                    : CredentialRetrievalEnum.Prompt;
                OnCredentialsTypeChanged();
            }
        }

        public string UserName 
        {
            get { return Definition.UserName; }
            set
            {
                if (Definition.UserName == value)
                {
                    return;
                }

                Definition.UserName = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            // A null password reads as an empty string, even after OnCredentialsTypeChanged or
            // loading has set it to null.
            get { return Definition.Password ?? String.Empty; }
            set
            {
                // Compares the stored value, not the getter's result, so writing an empty string
                // over a null password counts as a change.
                if (Definition.Password == value)
                {
                    return;
                }

                Definition.Password = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public string PromptText
        {
            get { return Definition.Prompt; }
            set
            {
                if (Definition.Prompt == value)
                {
                    return;
                }

                Definition.Prompt = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public bool TreatAsWindowsLogOn
        {
            get { return Definition.WindowsCredentials; }
            set
            {
                if (Definition.WindowsCredentials == value)
                {
                    return;
                }

                Definition.WindowsCredentials = value;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public bool ImpersonateUser
        {
            get { return Definition.ImpersonateUser; }
            set
            {
                // A matching value that was never marked as specified is still written, so the
                // flag becomes specified and the definition counts as modified; IsEnabled follows
                // the same rule.
                if (Definition.ImpersonateUserSpecified && Definition.ImpersonateUser == value)
                {
                    return;
                }

                Definition.ImpersonateUser = value;
                Definition.ImpersonateUserSpecified = true;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get { return Definition.Enabled; }
            set
            {
                if (Definition.EnabledSpecified && Definition.Enabled == value)
                {
                    return;
                }

                Definition.Enabled = value;
                Definition.EnabledSpecified = true;
                IsDefinitionModified = true;
                OnPropertyChanged();
            }
        }

        public DataSource()
            : this(new DataSourceDefinition { Enabled = true, EnabledSpecified = true, UseOriginalConnectString = true })
        {
        }

        /// <summary>
        /// Wraps the given definition without copying it; DataSourceReference uses this to edit its
        /// embedded definition in place. Null throws ArgumentNullException.
        /// </summary>
        internal DataSource(DataSourceDefinition definition)
            : base(CatalogItemType.DataSource)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        /// <summary>
        /// Keeps the catalog metadata from baseItem with the same defaults as the parameterless
        /// constructor; OnDefinitionChanged overwrites them whenever it runs with non-null bytes.
        /// </summary>
        public DataSource(CatalogItem baseItem)
            : this(baseItem, new DataSourceDefinition { Enabled = true, EnabledSpecified = true, UseOriginalConnectString = true })
        {
        }

        internal DataSource(CatalogItem baseItem, DataSourceDefinition definition)
            : base(baseItem)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        /// <summary>
        /// One switch changes up to two flags, so all four are announced. Unless the mode is Store,
        /// the user name, password and impersonation are reset through their own setters. Each of
        /// those notifies only on a real change, and ImpersonateUser becomes specified if it was
        /// not.
        /// </summary>
        private void OnCredentialsTypeChanged()
        {
            IsDefinitionModified = true;

            OnPropertyChanged(nameof(UseWindowsAuthentication));
            OnPropertyChanged(nameof(PromptForCredentials));
            OnPropertyChanged(nameof(UseStoredCredentials));
            OnPropertyChanged(nameof(UseNoCredentials));

            if (!UseStoredCredentials)
            {
                UserName = null;
                Password = null;
                ImpersonateUser = false;
            }
        }

        /// <summary>
        /// Fields are written directly rather than through the properties, so no per-property
        /// notification is raised and IsDefinitionModified keeps its value. A root element other
        /// than the two handled shapes throws.
        /// </summary>
        protected override void OnDefinitionChanged()
        {
            // The base handler runs first; with null bytes the current definition is kept as it
            // is.
            base.OnDefinitionChanged();

            if (base.Definition == null)
            {
                return;
            }

            XmlDocument definitionDoc;
            using (MemoryStream sourceStream = new MemoryStream(base.Definition))
            {
                definitionDoc = new XmlDocument();
                definitionDoc.Load(sourceStream);
            }

            // Both XPath queries are absolute, so only the document's root element decides the
            // branch.
            XmlNode rptDataSource = definitionDoc.SelectSingleNode("/RptDataSource");
            XmlNode dataSourceDefinition = definitionDoc.SelectSingleNode("/DataSourceDefinition");
            if (rptDataSource != null)
            {
                // This shape carries only connection properties, so credentials are reset: user
                // name and password are cleared, and impersonation and Windows credentials are
                // off.
                Definition.ConnectString = GetSetting(rptDataSource, "ConnectionProperties/ConnectString", String.Empty);
                Definition.Enabled = true;
                Definition.EnabledSpecified = true;
                Definition.Extension = GetSetting(rptDataSource, "ConnectionProperties/Extension", String.Empty);
                Definition.ImpersonateUser = false;
                Definition.ImpersonateUserSpecified = true;
                Definition.OriginalConnectStringExpressionBased = false;
                Definition.Password = null;
                Definition.Prompt = GetSetting<string>(rptDataSource, "ConnectionProperties/Prompt", null);
                Definition.UseOriginalConnectString = true;
                Definition.UserName = null;
                Definition.WindowsCredentials = false;
                // This shape has no explicit credential setting, so the mode is inferred:
                // integrated security wins, then any prompt text, else None. Store is never chosen
                // here. Example: IntegratedSecurity false with a Prompt element gives Prompt.
                if (GetSetting(rptDataSource, "ConnectionProperties/IntegratedSecurity", false))
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.Integrated;
                }
                else if (Definition.Prompt != null)
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.Prompt;
                }
                else
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.None;
                }

                // Reads back the value just stored. Example: "=Parameters!Conn.Value" gives true,
                // while "Data Source=db1" and an empty string give false.
                Definition.OriginalConnectStringExpressionBased = !String.IsNullOrEmpty(ConnectionString) && ConnectionString[0] == '=';
            }
            else if (dataSourceDefinition != null)
            {
                // Each field falls back to a default when its element is absent; the password is
                // never read from the XML and is always left null.
                Definition.ConnectString = GetSetting<string>(dataSourceDefinition, "ConnectString", null);
                Definition.Enabled = GetSetting(dataSourceDefinition, "Enabled", true);
                Definition.EnabledSpecified = true;
                Definition.Extension = GetSetting<string>(dataSourceDefinition, "Extension", null);
                Definition.ImpersonateUser = GetSetting(dataSourceDefinition, "ImpersonateUser", false);
                Definition.ImpersonateUserSpecified = true;
                Definition.OriginalConnectStringExpressionBased = GetSetting(dataSourceDefinition, "OriginalConnectStringExpressionBased", false);
                Definition.Password = null;
                Definition.Prompt = GetSetting<string>(dataSourceDefinition, "Prompt", null);
                Definition.UseOriginalConnectString = GetSetting(dataSourceDefinition, "UseOriginalConnectString", false);
                Definition.UserName = GetSetting<string>(dataSourceDefinition, "UserName", null);
                Definition.WindowsCredentials = GetSetting(dataSourceDefinition, "WindowsCredentials", false);

                // The element name comes from nameof, so it is CredentialRetrieval. Matching is
                // exact and case-sensitive, so a value such as "store" throws below instead of
                // mapping to Store.
                string credentialRetrieval = GetSetting(dataSourceDefinition, nameof(DataSourceDefinition.CredentialRetrieval), "None");
                if (String.Equals(credentialRetrieval, "None"))
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.None;
                }
                else if (String.Equals(credentialRetrieval, "Prompt"))
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.Prompt;
                }
                else if (String.Equals(credentialRetrieval, "Store"))
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.Store;
                }
                else if (String.Equals(credentialRetrieval, "Integrated"))
                {
                    Definition.CredentialRetrieval = CredentialRetrievalEnum.Integrated;
                }
                else
                {
                    throw new InvalidOperationException("Unknown credential retrieval option:" + credentialRetrieval);
                }
            }
            else
            {
                throw new InvalidOperationException("Data source XML structure is invalid.");
            }
        }
    }
}

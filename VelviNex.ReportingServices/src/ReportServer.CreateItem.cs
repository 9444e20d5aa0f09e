using Microsoft.ReportingServices.ReportService2010;
using VelviNex.ReportingServices.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace VelviNex.ReportingServices
{
    public sealed partial class ReportServer
    {
        /// <summary>
        /// Creates the item on the server under its parent path. A folder that already exists is
        /// kept; any other item is uploaded with its definition, after its linked data source
        /// paths have been written into that definition. The server's warnings are returned.
        /// </summary>
        public async Task<ICollection<ItemWarning>> CreateReportItemAsync(ReportItemBase item, bool allowOverwrite = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item is Folder)
            {
                if (item.ParentPath != null && ReportItemBase.GetCatalogItemType((await this.ReportService.GetItemTypeAsync(null, item.Path).ConfigureAwait(false)).Type) != CatalogItemType.Folder)
                {
                    await this.ReportService.CreateFolderAsync(null, item.Name, item.ParentPath, GetServerProperties(item)).ConfigureAwait(false);
                }

                return Array.Empty<ItemWarning>();
            }

            if (item.IsDefinitionXml && item.Definition != null)
            {
                item.UpdateDefinition();
            }

            var response = await this.ReportService.CreateCatalogItemAsync(null, item.Item.TypeName, item.Name, item.ParentPath, allowOverwrite, item.Definition, GetServerProperties(item)).ConfigureAwait(false);
            if (item is Models.DataSource dataSource)
            {
                await this.ReportService.SetDataSourceContentsAsync(null, item.Path, dataSource.Definition).ConfigureAwait(false);
            }

            return response.Warnings.Select(w => new ItemWarning(w.Code, w.Message, w.Severity, w.ObjectName, w.ObjectType)).ToList();
        }

        /// <summary>
        /// The item's writable server properties, as invariant-culture strings.
        /// </summary>
        private static Property[] GetServerProperties(ReportItemBase item) =>
            (from clrProperty in item.GetType().GetProperties()
             from ssrsProperty in clrProperty.GetCustomAttributes(typeof(SsrsPropertyAttribute), false).Cast<SsrsPropertyAttribute>()
             where !ssrsProperty.IsReadOnly
             select new Property
             {
                 Name = ssrsProperty.PropertyName,
                 Value = (string)Convert.ChangeType(clrProperty.GetValue(item, null), typeof(string), CultureInfo.InvariantCulture)
             }).ToArray();
    }
}

/*
 * Represents a catalog folder and the tree built under it. GetFolder resolves a relative path, or
 * a full path under this folder, by walking child folders by name and optionally creating missing
 * ones. BuildHierarchy turns a flat catalog listing into a tree rooted at a given path by
 * attaching each item to the folder that matches its parent path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ReportingServices.ReportService2010;

namespace VelviNex.ReportingServices.Models
{
    public class Folder : FolderBase
    {
        public override string RenderCommand
        {
            get { return "GetChildren"; }
        }

        public override bool IsDefinitionXml
        {
            get { return false; }
        }

        public Folder()
            : base(CatalogItemType.Folder)
        {
        }

        public Folder(CatalogItem baseItem)
            : base(baseItem)
        {

        }

        public Folder GetFolder(string path, bool create = false)
        {
            if (String.IsNullOrEmpty(path) || path == ".")
            {
                return this;
            }

            // Any path starting with two dots is refused, including a folder name such as "..old".
            if (path.StartsWith(".."))
            {
                throw new InvalidOperationException("Cannot access parent path.");
            }

            if (path.StartsWith(".\\") || path.StartsWith("./"))
            {
                path = path.Substring(2);
            }

            // Matching is case-insensitive, so "/Reports/Sales" under Path "/reports" leaves
            // "/Sales"; a sibling such as "/ReportsOld" is not under this folder.
            if (path.StartsWith(Path, StringComparison.OrdinalIgnoreCase) && (path.Length == Path.Length || Path.EndsWith('/') || path[Path.Length] is '/' or '\\'))
            {
                path = path.Substring(Path.Length);
            }

            if (String.IsNullOrEmpty(path))
            {
                return this;
            }

            // A matching prefix has already been removed, so anything still starting with a
            // separator is an absolute path outside this folder.
            if (path[0] == '/' || path[0] == '\\')
            {
                throw new InvalidOperationException("Cannot resolve full path that resolves to a different parent folder.");
            }

            Folder current = this;
            // Empty segments are dropped, so "Sales//East/" walks Sales then East. Only Folder
            // children are searched, not mobile reports, and names match case-insensitively.
            string[] parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                Folder next = current.Children.OfType<Folder>().FirstOrDefault(f => String.Equals(f.Name, parts[i], StringComparison.OrdinalIgnoreCase));
                if (next == null)
                {
                    if (!create)
                    {
                        // Without create, the first missing segment ends the walk with null; with
                        // create, each missing segment becomes a new folder added to the current
                        // one.
                        return null;
                    }

                    next = new Folder { Name = parts[i] };
                    current.AddItem(next);
                }

                current = next;
            }

            return current;
        }

        /// <summary>
        /// Unrequested item types are skipped, but folders and mobile reports are always kept,
        /// since other items can hang under them.
        /// </summary>
        internal static Folder BuildHierarchy(string basePath, IEnumerable<CatalogItem> catalogItems, IEnumerable<CatalogItemType> includeItemTypes)
        {
            if (catalogItems == null)
            {
                throw new ArgumentNullException(nameof(catalogItems));
            }

            if (includeItemTypes == null)
            {
                throw new ArgumentNullException(nameof(includeItemTypes));
            }

            // The ordering is stable and puts all folder-like items first while keeping their
            // input order, so a parent folder must be listed before its subfolders. Items that
            // FromCatalogItem maps to null are dropped.
            var allItems =
                (from ci in catalogItems
                 let type = ReportItemBase.GetCatalogItemType(ci.TypeName)
                 let isFolder = type == CatalogItemType.Folder || type == CatalogItemType.MobileReport
                 where isFolder || includeItemTypes.Contains(type)
                 let priority = isFolder ? 0 : 1
                 orderby priority
                 select new
                 {
                     item = ReportItemBase.FromCatalogItem(ci),
                     pri = priority
                 })
                .Where(o => o.item != null)
                .Select(o => o.item);

            var rootFolder = new Folder();
            rootFolder.SetPath(basePath);
            foreach (var item in allItems)
            {
                // Each lookup searches the whole tree built so far, case-insensitively; the root
                // itself matches basePath.
                var parent = rootFolder.FindItem(item.ParentPath) as FolderBase;
                if (parent == null)
                {
                    throw new InvalidOperationException("Report folder structure is incomplete, folder '" + item.ParentPath + "' not found.");
                }

                parent.AddItem(item);
            }

            return rootFolder;
        }
    }
}

/*
 * Base for catalog items that hold children, keeping each item's parent link and the child lists
 * in step. AddItem moves an item: it refuses cycles, detaches the item from its old parent, then
 * attaches it here. Queries walk the tree recursively, and changes to the list or to a
 * descendant's visibility are re-announced up the parent chain.
 */
using System.Runtime.CompilerServices;
using Microsoft.ReportingServices.ReportService2010;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System;

namespace VelviNex.ReportingServices.Models
{
    public abstract class FolderBase : ReportItemBase
    {
        private readonly ObservableCollection<ReportItemBase> _children = new ObservableCollection<ReportItemBase>();
        public IReadOnlyCollection<ReportItemBase> Children
        {
            get { return _children; }
        }

        public IEnumerable<ReportItemBase> AllChildren
        {
            get
            {
                // Direct children come first, then each subfolder's descendants in turn. Example:
                // children A, a folder holding x, and b yield A, b, x.
                foreach (var child in Children)
                {
                    yield return child;
                }

                foreach (var child in Children.OfType<FolderBase>().SelectMany(f => f.AllChildren))
                {
                    yield return child;
                }
            }
        }

        public IEnumerable<ReportItemBase> AllItems 
        {
            get
            {
                yield return this;

                foreach (var child in AllChildren)
                {
                    yield return child;
                }
            }
        }

        public bool HasChildren
        {
            get { return Children.Count > 0; }
        }

        public bool HasVisibleChildren 
        {
            // Only non-Folder items that are not hidden count, at any depth; an empty or
            // all-hidden subtree gives false.
            get { return AllChildren.Any(c => !(c is Folder) && !c.IsHidden); }
        }

        protected FolderBase(CatalogItemType catalogItemType)
            : base(catalogItemType)
        {
            _children.CollectionChanged += OnChildrenCollectionChanged;
        }

        protected FolderBase(CatalogItem baseItem)
            : base(baseItem)
        {
            _children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public void AddItem(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item == this)
            {
                throw new ArgumentException("item cannot be added as its own parent", nameof(item));
            }

            // Already a child: nothing changes and no notification fires.
            if (item.Folder == this)
            {
                return;
            }

            // A folder placed under its own descendant would form a loop in the parent chain.
            if (item is FolderBase folderBase
                && folderBase.IsAncestorOf(this))
            {
                throw new InvalidOperationException("Cannot move a folder into one of its child folders.");
            }

            // Removing the item from the old parent's private list first keeps it in exactly one
            // list.
            if (item.Folder != null)
            {
                item.Folder._children.Remove(item);
                item.Folder = null;
            }

            _children.Add(item);
            item.Folder = this;
        }

        public ReportItemBase FindItem(string path)
        {
            // Includes this folder itself; returns null when nothing matches.
            return AllItems.FirstOrDefault(c => String.Equals(c.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsAncestorOf(ReportItemBase item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.Folder == null)
            {
                return false;
            }
            
            // Walks up one parent per call until it reaches this folder or the root.
            return item.Folder == this || this.IsAncestorOf(item.Folder);
        }

        protected override void OnPathChanged()
        {
            base.OnPathChanged();

            // Lets each direct child refresh its path after this folder's path changes.
            foreach (var child in Children)
            {
                child.RefreshPath();
            }
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasChildren));
            OnPropertyChanged(nameof(HasVisibleChildren));
        }

        /// <summary>
        /// Called on a parent when a child's visibility changes. It climbs to the root because
        /// every ancestor's HasVisibleChildren covers that child.
        /// </summary>
        protected internal void OnChildVisibilityChanged()
        {
            OnPropertyChanged(nameof(HasVisibleChildren));
            Folder?.OnChildVisibilityChanged();
        }
    }
}

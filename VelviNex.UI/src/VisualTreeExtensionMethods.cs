/*
 * Extension methods for searching WPF trees. GetVisual climbs the logical tree from any element to
 * the nearest Visual or Visual3D. The upward and downward searches start from that node, so
 * non-visual objects are accepted as long as some logical ancestor is visual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace VelviNex.UI
{
    public static class VisualTreeExtensionMethods
    {
        /// <summary>
        /// Returns the Visual or Visual3D that have an attached Visual.
        /// </summary>
        public static DependencyObject GetVisual(this DependencyObject child)
        {
            // The loop stops at the first visual node, or at null when the logical tree runs out.
            // A null input returns null.
            while (child != null
                && child is not Visual
                && child is not Visual3D)
            {
                child = LogicalTreeHelper.GetParent(child);
            }

            return child;
        }

        /// <summary>
        /// Returns the closest parent in the Visual tree that's of type <typeparamref name="T"/>.
        /// </summary>
        public static T? FindVisualParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            if (child == null) { throw new ArgumentNullException(nameof(child)); }

            // Null here means neither the object nor any logical ancestor is visual, so the search
            // has no starting point.
            if (GetVisual(child) is not { } current)
            {
                throw new InvalidOperationException($"The object '{child.GetType().Name}' is not a Visual or Visual3D, nor is it a child of one.");
            }

            do
            {
                // The starting visual is tested first, so an element that is already of type T
                // returns itself.
                if (current is T t)
                {
                    return t;
                }

                // GetParent returns null at the root, which ends the loop and leads to the null
                // result.
                current = VisualTreeHelper.GetParent(current);
            } while (current != null);

            return null;
        }

        /// <summary>
        /// Returns the visual children of type <typeparamref name="T"/> of an element.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            // The Cast cannot fail because every yielded element has already passed
            // IsInstanceOfType for T.
            return FindVisualChildren(parent, typeof(T))
                .Cast<T>();
        }


        /// <summary>
        /// Returns the visual children of type <paramref name="elementType"/> of an element.
        /// </summary>
        public static IEnumerable<DependencyObject> FindVisualChildren(this DependencyObject parent, Type elementType)
        {
            if (parent == null) { throw new ArgumentNullException(nameof(parent)); }
            if (elementType == null) { throw new ArgumentNullException(nameof(elementType)); }

            // The original object is kept for the exception message because parent is reassigned
            // on the next line.
            DependencyObject source = parent;
            parent = parent.GetVisual();

            if (parent == null)
            {
                throw new InvalidOperationException($"The object '{source.GetType().Name}' is not a Visual or Visual3D, nor is it a child of one.");
            }

            // Argument checks run eagerly, while the local iterator defers the traversal. Bad
            // arguments therefore throw at the call and not on first enumeration.
            return FindChildren();

            IEnumerable<DependencyObject> FindChildren()
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    // The search is depth-first and pre-order: a match is yielded before its own
                    // descendants. A match does not stop descent, so nested matches are all
                    // returned.
                    if (elementType.IsInstanceOfType(child))
                    {
                        yield return child;
                    }

                    // The recursive call passes an already visual child, so its GetVisual step
                    // returns that child unchanged.
                    foreach (var c in FindVisualChildren(child, elementType))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first visual child of type <typeparamref name="T"/> of an element.
        /// </summary>
        public static T? FindVisualChild<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            // Because the search is lazy, FirstOrDefault stops the traversal at the first match.
            // It returns null when nothing matches.
            return parent.FindVisualChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Returns the first visual child of type <paramref name="elementType"/> of an element.
        /// </summary>
        public static DependencyObject? FindVisualChild(this DependencyObject parent, Type elementType)
        {
            return parent.FindVisualChildren(elementType).FirstOrDefault();
        }

        public static bool IsVisualParentOf(this Visual element, Visual possibleChild)
        {
            if (element == null) { throw new ArgumentNullException(nameof(element)); }

            if (possibleChild == null) { throw new ArgumentNullException(nameof(possibleChild)); }

            do
            {
                // An element counts as its own visual parent, so passing the same visual twice
                // returns true.
                if (element == possibleChild)
                {
                    return true;
                }

                // The check walks upward from possibleChild toward the root. Reaching null means
                // element was never found among its ancestors.
                possibleChild = (Visual)VisualTreeHelper.GetParent(possibleChild);
            } while (possibleChild != null);

            return false;
        }
    }
}

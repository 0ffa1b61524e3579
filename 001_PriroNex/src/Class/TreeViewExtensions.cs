using System.Windows.Controls;

namespace PriroNex.Class
{
    /// <summary>
    /// Lookups between data items and SVTreeViewItem containers at any depth of a TreeView, not
    /// just among its root items.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Gets the TreeViewItem that indirectly contains the specified item.
        /// </summary>
        /// <param name="treeView">The TreeView.</param>
        /// <param name="item">The item.</param>
        /// <returns>Returns the TreeViewItem if found; otherwise, null.</returns>
        public static SVTreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            // The generator of the TreeView itself only knows root-level containers, so this finds
            // root items only. The direct cast throws if a container is not an SVTreeViewItem.
            SVTreeViewItem container = (SVTreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if (container != null)
            {
                return container;
            }
            return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        /// <summary>
        /// Gets the TreeViewItem that indirectly contains the specified item.
        /// </summary>
        /// <param name="parentItemContainerGenerator">The parent item container generator.</param>
        /// <param name="itemCollection">The item collection.</param>
        /// <param name="item">The item.</param>
        /// <returns>Returns the TreeViewItem if found; otherwise, null.</returns>
        private static SVTreeViewItem ContainerFromItem(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {
            // Depth-first search. The first match in item order wins.
            foreach (object nextItem in itemCollection)
            {
                SVTreeViewItem parentContainer = (SVTreeViewItem)parentItemContainerGenerator.ContainerFromItem(nextItem);
                // A missing container ends the whole search with null, so later siblings and their
                // subtrees are never looked at.
                if (parentContainer == null)
                {
                    return null;
                }
                // Children of this node are checked before descending into any of them.
                SVTreeViewItem container = (SVTreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    return container;
                }
                SVTreeViewItem foundContainer = ContainerFromItem(parentContainer.ItemContainerGenerator, parentContainer.Items, item);
                if (foundContainer != null)
                {
                    return foundContainer;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the item that is associated with the specified TreeViewItem container.
        /// </summary>
        /// <param name="treeView">The TreeView.</param>
        /// <param name="container">The container.</param>
        /// <returns>Returns the item if the item is found; otherwise, null.</returns>
        public static object ItemFromContainer(this TreeView treeView, SVTreeViewItem container)
        {
            // The generator returns DependencyProperty.UnsetValue when the container is not its
            // own. The "as" cast turns that, and any item that is not an SVTreeViewItem, into
            // null, which sends the search into the nested levels.
            SVTreeViewItem item = treeView.ItemContainerGenerator.ItemFromContainer(container) as SVTreeViewItem;
            if (item != null)
            {
                return item;
            }
            return ItemFromContainer(treeView.ItemContainerGenerator, treeView.Items, container);
        }

        /// <summary>
        /// Gets the item that is associated with the specified TreeViewItem container.
        /// </summary>
        /// <param name="parentItemContainerGenerator">The parent item container generator.</param>
        /// <param name="itemCollection">The item collection.</param>
        /// <param name="container">The container.</param>
        /// <returns>Returns the item if the item is found; otherwise, null.</returns>
        private static object ItemFromContainer(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, SVTreeViewItem container)
        {
            foreach (object nextItem in itemCollection)
            {
                SVTreeViewItem parentContainer = (SVTreeViewItem)parentItemContainerGenerator.ContainerFromItem(nextItem);
                if (parentContainer == null)
                {
                    return null;
                }
                // Only items that are themselves SVTreeViewItem count as a match here.
                SVTreeViewItem item = parentContainer.ItemContainerGenerator.ItemFromContainer(container) as SVTreeViewItem;
                if (item != null)
                {
                    return item;
                }
                SVTreeViewItem foundItem = ItemFromContainer(parentContainer.ItemContainerGenerator, parentContainer.Items, container) as SVTreeViewItem;
                if (foundItem != null)
                {
                    return foundItem;
                }
            }
            return null;
        }
    }
}

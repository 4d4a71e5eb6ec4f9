/*
 * Provides shared tree-view helpers for dictionary views. Nodes built by CreateHeader carry a
 * horizontal StackPanel: an icon first, then a TextBlock holding the name. GetFullPath and
 * NameExist read names back through that same layout, so a header of any other shape reads as
 * empty text. SelectTreeItem selects a node and expands its ancestor chain, and CreateAddItem
 * builds a plus-icon node.
 */
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Views.Dictionary
{
    public class ViewDictionaryBase : UserControl
    {
        public class ItemBase
        {
            public bool IsAdd { get; set; } = false;
        }
        /// <summary>
        /// Walks up through logical parents while they are TreeViewItems, prepending each header
        /// name. For example, node "B" under "A" gives "A / B". The walk stops at the first parent
        /// that is not a TreeViewItem, so the owning TreeView adds nothing.
        /// </summary>
        public string GetFullPath(TreeViewItem node)
        {
            if (node == null) {
                return string.Empty;
            }
            string path = GetHeaderText(node.Header);
            TreeViewItem? parent = GetParentItem(node);
            while (parent != null) {
                path = GetHeaderText(parent.Header) + " / " + path;
                parent = GetParentItem(parent);
            }
            return path;
            
        }
        private TreeViewItem? GetParentItem(TreeViewItem item)
        {
            if (item.Parent is TreeViewItem parent) {
                return parent;
            }
            return null;
        }
        private string GetHeaderText(object header)
        {
            if (header is System.Windows.Controls.StackPanel panel) {
                // Index 1 relies on CreateHeader adding the icon before the text.
                if (panel.Children[1] is TextBlock block) {
                    return block.Text;
                }
            }
            return string.Empty;
        }
        public object CreateHeader(string name, PackIconKind iconKind = PackIconKind.StoreOutline)
        {
            var panel = new StackPanel() { Orientation = Orientation.Horizontal };
            var icon = new PackIcon() { Kind = iconKind, Margin = new Thickness(0, 0, 10, 0) };
            var text = new TextBlock() { Text = name };
            panel.Children.Add(icon);
            panel.Children.Add(text);
            return panel;
        }
        /// <summary>
        /// Recurses one level per call: each call expands parentViewItem, then moves on to that
        /// item's parent, until the parent is no longer a TreeViewItem. This expands every ancestor
        /// up to the TreeView, and treeViewItem is set selected again on each step.
        /// </summary>
        public void SelectTreeItem(TreeViewItem treeViewItem, TreeViewItem? parentViewItem = null)
        {
            treeViewItem.IsSelected = true;
            treeViewItem.IsExpanded = true;
            if (parentViewItem != null) {
                parentViewItem.IsExpanded = true;
            }
            var parent = parentViewItem?.Parent ?? treeViewItem.Parent;
            if (parent is TreeViewItem parentItem) {
                SelectTreeItem(treeViewItem, parentItem);
            }
        }
        public TreeViewItem CreateAddItem()
        {
            var item = new TreeViewItem();
            // The header is a bare PackIcon, not a StackPanel, so GetHeaderText reads this item as
            // having no name.
            item.Header = new PackIcon() { Kind = PackIconKind.PlusThick, Margin = new Thickness(0) };
            item.Margin = new Thickness(16, 0, 0, 0);
            return item;
        }
        /// <summary>
        /// Checks only direct children for an exact, case-sensitive header match. A parent that is
        /// neither a TreeViewItem nor a TreeView gives false.
        /// </summary>
        public bool NameExist(DependencyObject parent, string name)
        {
            ItemCollection? items = null;
            if (parent is TreeViewItem item) {
                items = item.Items;
            }
            else if (parent is TreeView view) {
                items = view.Items;
            }
            if (items != null) {
                foreach (var child in items) {
                    if (child is TreeViewItem childItem) {
                        if (GetHeaderText(childItem.Header) == name) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}

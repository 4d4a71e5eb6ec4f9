/*
 * Shows plant categories, their types and each type's sorts as a three-level tree fetched through
 * _app.Net, and lets the user add or delete types and sorts. Every data change follows the same
 * path: show loading, call the network, on failure offer a retry through the network-error dialog,
 * and on success refetch the whole list and rebuild the tree with RenderTree, selecting the node
 * just added or the parent of the one removed. Each node's Tag holds an ItemCategory, ItemType or
 * ItemSort, and Tree_SelectedItemChanged dispatches on that Tag. Nodes with IsAdd set are
 * plus-icon placeholders that start an add. Header texts are read back from the node headers, so
 * they must keep the icon-then-TextBlock layout built in the render methods.
 */
using CalriTia.Domain.Plants;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Views;

public partial class ViewDictionaryPlants : UserControl, IDisposable, IView
{
    /// <summary>
    /// Shared application object used here for logging, dialogs, the loading indicator and all
    /// network calls.
    /// </summary>
    private readonly App _app = App.Instance;

    public ViewDictionaryPlants()
    {
        _app.Warn("ViewDictionaryPlants()");

        InitializeComponent();
        // The content grid stays hidden until a node is selected.
        GridContent.Visibility = Visibility.Collapsed;
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only logs; nothing is released here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        _app.Warn("~ViewDictionaryPlants()");
    }
    public bool BeforeMenuItemClick()
    {
        return true;
    }

    public IMenu GetMenu()
    {
        // A new menu instance is created on each call.
        return new MenuDictionary();
    }

    public void OnMenuItemClick(UiMenuItem menuItem)
    {
    }

    /// <summary>
    /// Initial load with nothing preselected.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await RefreshTree();
    }

    /// <summary>
    /// Fetches all categories and rebuilds the tree; the optional arguments pass through to
    /// RenderTree to choose the node selected after the rebuild. On failure, a true result from the
    /// network-error dialog repeats the call with the same arguments, so the user can retry any
    /// number of times; otherwise the current tree is left unchanged.
    /// </summary>
    private async Task RefreshTree(PlantCategory? category = null, PlantType? type = null, PlantSort? sort = null)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.GetPlants();
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await RefreshTree(category, type, sort);
                return;
            }

            return;
        }

        RenderTree(response.Data, category, type, sort);
    }

    /// <summary>
    /// A category-level placeholder (ItemCategory with IsAdd) asks for a new type name, and a
    /// type-level placeholder (ItemType with IsAdd) asks for a new sort name. An empty or cancelled
    /// input, or a name already used by a sibling, clears the selection instead of adding. Other
    /// nodes show the content grid through their Render method.
    /// </summary>
    private async void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (Tree.SelectedItem is TreeViewItem selectedTreeViewItem)
        {
            var tag = selectedTreeViewItem.Tag;

            if (tag is ItemCategory itemCategory)
            {
                if (itemCategory.IsAdd)
                {
                    var newName = _app.ShowDialogInput(Properties.Resources.view_plants_add_type_prompt);

                    if (!string.IsNullOrEmpty(newName))
                    {
                        // The placeholder's Parent is the category node, so the new name is
                        // compared with that category's existing type headers.
                        if (NameExist(((TreeViewItem)Tree.SelectedItem).Parent, newName))
                        {
                            _app.ShowDialogAlert(Properties.Resources.view_plants_name_type_exist);

                            ResetSelected();

                            return;
                        }

                       await AddTypeAsync(newName);
                    }
                    else
                    {
                        ResetSelected();
                    }
                }
                else
                {
                    RenderCategory(itemCategory);
                }
            }
            else if (tag is ItemType itemType)
            {
                if (itemType.IsAdd)
                {
                    var newName = _app.ShowDialogInput(Properties.Resources.view_plants_add_sort_prompt);

                    if (!string.IsNullOrEmpty(newName))
                    {
                        // Here the Parent is the type node, so the new sort name is compared with
                        // its sibling sorts.
                        if(NameExist(((TreeViewItem)Tree.SelectedItem).Parent, newName))
                        {
                            _app.ShowDialogAlert(Properties.Resources.view_plants_name_sort_exist);

                            ResetSelected();

                            return;
                        }

                        await AddSortAsync(itemType.Type, newName);
                    }
                    else
                    {
                        ResetSelected();
                    }                    
                }
                else
                {
                    RenderType(itemType);
                }
            }
            else if (tag is ItemSort itemSort)
            {
                RenderSort(itemSort);
            }
        }
        else
        {
            RenderUnselect();
        }

        // Runs after any awaited add has finished, so it reads whatever is selected at that point;
        // with no selection GetFullPath returns an empty string.
        tbHeader.Text = GetFullPath((TreeViewItem)Tree.SelectedItem);
    }

    /// <summary>
    /// Compares name with the header text of each child TreeViewItem using case-sensitive equality.
    /// Placeholders have an icon header that yields an empty string, which a non-empty name never
    /// matches. A parent that is not a TreeViewItem gives false.
    /// </summary>
    private bool NameExist(DependencyObject parent, string name)
    {
        if (parent is TreeViewItem parentTreeViewItem)
        {
            foreach (var item in parentTreeViewItem.Items)
            {
                if ((item is TreeViewItem treeViewItem) && GetHeaderText(treeViewItem.Header) == name)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void RenderUnselect()
    {
        GridContent.Visibility = Visibility.Collapsed;
    }

    private void RenderSort(ItemSort itemSort)
    {
        ButtonDelete.Visibility = Visibility.Visible;
        GridContent.Visibility = Visibility.Visible;
    }

    private void RenderType(ItemType itemType)
    {
        ButtonDelete.Visibility = Visibility.Visible;
        GridContent.Visibility = Visibility.Visible;
    }

    private void RenderCategory(ItemCategory itemCategory)
    {
        // The delete handler acts only on sorts and types, so the button is hidden for categories;
        // Hidden keeps its layout space, unlike Collapsed.
        ButtonDelete.Visibility = Visibility.Hidden;
        GridContent.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Prepends each ancestor's header text with " / ", climbing Parent links until a parent is not
    /// a TreeViewItem. Example: sort "Rose" under type "Shrub" under category "Garden" gives
    /// "Garden / Shrub / Rose".
    /// </summary>
    public string GetFullPath(TreeViewItem node)
    {
        if (node == null) return string.Empty;

        string path = GetHeaderText(node.Header);

        var parent = GetParentItem(node);

        while (parent != null)
        {
            path = GetHeaderText(parent.Header) + " / " + path;
            parent = GetParentItem(parent);
        }

        return path;
    }

    private static TreeViewItem? GetParentItem(TreeViewItem item)
    {
        if (item.Parent is TreeViewItem parent)
        {
            return parent;
        }
        return null;
    }

    /// <summary>
    /// Relies on the header layout built in the render methods: a StackPanel whose second child is
    /// the name TextBlock. Any other header, such as the plus icon of a placeholder, gives an empty
    /// string.
    /// </summary>
    private string GetHeaderText(object header)
    {
        if (header is StackPanel sp)
        {
            if (sp.Children[1] is TextBlock tb)
            {
                return tb.Text;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Deselects the current node so a placeholder that led to no add does not stay selected.
    /// </summary>
    private void ResetSelected()
    {
        if(Tree.SelectedItem is TreeViewItem item)
        {
            item.IsSelected = false;
        }
    }

    /// <summary>
    /// Same loading and retry pattern as RefreshTree; on success the tree is rebuilt with the
    /// returned type selected.
    /// </summary>
    private async Task AddTypeAsync(string newName)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.AddTypeAsync(newName);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await AddTypeAsync(newName);

                return;
            }

            return;
        }

        await RefreshTree(null, response.Data);
    }

    /// <summary>
    /// Like AddTypeAsync, but adds a sort under the given type and selects the returned sort after
    /// the rebuild.
    /// </summary>
    private async Task AddSortAsync(PlantType type, string sortName)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.AddSortAsync(type, sortName);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await AddSortAsync(type, sortName);

                return;
            }

            return;
        }

        await RefreshTree(null, null, response.Data);
    }

    /// <summary>
    /// Every refresh rebuilds all nodes from the fetched data, and the selection arguments are
    /// matched against the new nodes by Id rather than by reference.
    /// </summary>
    private void RenderTree(List<PlantCategory> data, PlantCategory? category = null, PlantType? type = null, PlantSort? sort = null)
    {
        Tree.Items.Clear();

        RenderCategories(data, category, type, sort);
    }

    private void RenderCategories(List<PlantCategory> data, PlantCategory? cat = null, PlantType? type = null, PlantSort? sort = null)
    {
        foreach (var category in data)
        {
            StackPanel headerStackPanel = new()
            {
                Orientation = Orientation.Horizontal
            };

            var packIconNoteEditOutline = new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = MaterialDesignThemes.Wpf.PackIconKind.NoteEditOutline,
                Margin = new Thickness(0, 0, 10, 0)
            };

            var textBlockHeader = new TextBlock
            {
                Text = category.Name
            };

            headerStackPanel.Children.Add(packIconNoteEditOutline);
            headerStackPanel.Children.Add(textBlockHeader);

            var treeViewItem = new TreeViewItem
            {
                Header = headerStackPanel,
                Margin = new Thickness(0, 0, 0, 0),
                Tag = new ItemCategory { Category = category }
            };

            // The node is attached to Tree before its children are rendered, so SelectTreeItem can
            // climb from any descendant through attached Parent links.
            Tree.Items.Add(treeViewItem);

            RenderTypes(treeViewItem, category.PlantTypes, type, sort);

            if(cat is not null && cat.Id == category.Id)
            {
                SelectTreeItem(treeViewItem);
            }
        }
    }

    private void RenderTypes(TreeViewItem categoryView, List<PlantType> plantTypes, PlantType? plantType, PlantSort? plantSort)
    {
        // The category is copied into each type's Tag so that deleting a type can reselect its
        // category.
        var itemCategory = (ItemCategory)categoryView.Tag;

        foreach (var type in plantTypes)
        {
            StackPanel headerStackPanel = new()
            {
                Orientation = Orientation.Horizontal
            };

            var packIconNoteEditOutline = new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = MaterialDesignThemes.Wpf.PackIconKind.NoteEditOutline,
                Margin = new Thickness(0, 0, 10, 0)
            };

            var textBlockHeader = new TextBlock
            {
                Text = type.Name
            };

            headerStackPanel.Children.Add(packIconNoteEditOutline);
            headerStackPanel.Children.Add(textBlockHeader);

            var treeViewItem = new TreeViewItem
            {
                Header = headerStackPanel,
                Margin = new Thickness(0, 0, 0, 0),
                Tag = new ItemType { Type = type, Category = itemCategory.Category }
            };

            // Attached before its sorts are rendered, for the same Parent-chain reason as the
            // category node.
            categoryView.Items.Add(treeViewItem);

            RenderSorts(treeViewItem, type.PlantSorts, plantSort);

            if (plantType is not null && plantType.Id == type.Id)
            {
                SelectTreeItem(treeViewItem);
            }
        }

        // Trailing placeholder at type level; it is tagged ItemCategory with IsAdd, which is why
        // selecting it prompts for a new type in this category.
        var itemAdd = new TreeViewItem
        {
            Header = new MaterialDesignThemes.Wpf.PackIcon { Kind = MaterialDesignThemes.Wpf.PackIconKind.PlusBoxOutline, Margin = new Thickness(0) },
            Margin = new Thickness(6, 0, 0, 0),
            Tag = new ItemCategory { Category = itemCategory.Category, IsAdd = true }
        };
        categoryView.Items.Add(itemAdd);
    }

    private void RenderSorts(TreeViewItem treeViewItem, List<PlantSort> plantSorts, PlantSort? plantSort)
    {
        var itemType = (ItemType)treeViewItem.Tag;

        foreach (var sort in plantSorts)
        {
            StackPanel headerStackPanel = new()
            {
                Orientation = Orientation.Horizontal
            };

            var packIconLeafOutline = new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = MaterialDesignThemes.Wpf.PackIconKind.LeafOutline,
                Margin = new Thickness(0, 0, 10, 0)
            };

            var textBlockHeader = new TextBlock
            {
                Text = sort.Name
            };

            headerStackPanel.Children.Add(packIconLeafOutline);
            headerStackPanel.Children.Add(textBlockHeader);

            var sortItem = new TreeViewItem
            {
                Header = headerStackPanel,
                Margin = new Thickness(16, 0, 0, 0),
                Tag = new ItemSort { Sort = sort, Type = itemType.Type }
            };

            treeViewItem.Items.Add(sortItem);

            if (plantSort is not null && sort.Id == plantSort.Id)
            {
                SelectTreeItem(sortItem);
            }
        }

        // Placeholder after the sorts, tagged ItemType with IsAdd so selecting it prompts for a
        // new sort under this type; its Category is left unset.
        var itemAdd = new TreeViewItem
        {
            Header = new MaterialDesignThemes.Wpf.PackIcon { Kind = MaterialDesignThemes.Wpf.PackIconKind.PlusBoxOutline, Margin = new Thickness(2) },
            Margin = new Thickness(16, 0, 0, 0),
            Tag = new ItemType { IsAdd = true, Type = itemType.Type }
        };
        treeViewItem.Items.Add(itemAdd);
    }

    /// <summary>
    /// Selects and expands the node, then recurses with each ancestor as parentViewItem to expand
    /// it, stopping when the next Parent is not a TreeViewItem. Example for a sort: the first call
    /// finds the type, the second expands it and finds the category, the third expands the category
    /// and stops at the TreeView. Each call sets IsSelected and IsExpanded on the same node again.
    /// </summary>
    private void SelectTreeItem(TreeViewItem treeViewItem, TreeViewItem? parentViewItem = null)
    {
        treeViewItem.IsSelected = true;
        treeViewItem.IsExpanded = true;

        if(parentViewItem is not null)
        {
            parentViewItem.IsExpanded = true;
        }

        var parent = (parentViewItem?.Parent ?? treeViewItem.Parent) as TreeViewItem;

        if (parent is not null)
        {
            SelectTreeItem(treeViewItem, parent);
        }
    }

    /// <summary>
    /// IsAdd marks the plus-icon placeholder nodes that start an add instead of standing for an
    /// existing item.
    /// </summary>
    internal class ItemBase
    {
        public bool IsAdd { get; set; } = false;
    }

    private class ItemCategory : ItemBase
    {
        public required PlantCategory Category { get; init; }
    }

    private class ItemType : ItemBase
    {
        /// <summary>
        /// Set on real type nodes so a delete can reselect the category; left null on sort-level
        /// placeholders.
        /// </summary>
        public PlantCategory? Category { get; init; }
        public required PlantType Type { get; init; }
    }

    private class ItemSort : ItemBase
    {
        public required PlantType Type { get; init; }
        public required PlantSort Sort { get; init; }
    }

    /// <summary>
    /// Null for placeholders, other tags or no selection; ButtonDelete_OnClick uses these two
    /// properties to choose what to delete.
    /// </summary>
    private ItemSort? SelectedSort => Tree.SelectedItem is TreeViewItem item && item.Tag is ItemSort itemSort && !itemSort.IsAdd ? itemSort : null;

    private ItemType? SelectedType => Tree.SelectedItem is TreeViewItem item && item.Tag is ItemType itemType && !itemType.IsAdd  ? itemType : null;

    /// <summary>
    /// Sorts are checked before types; with a category selected neither property matches and the
    /// click does nothing.
    /// </summary>
    private async void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
    {
        if(SelectedSort is not null)
        {
            var confirm = _app.ShowDialogConfirm(Properties.Resources.view_remove_prompt);

            if (confirm)
            {
                await DeleteSortAsync(SelectedSort);
            }
        }
        else if(SelectedType is not null)
        {
            // Uses the sort list from the last fetch: a type with any sorts gets an alert and no
            // request is sent.
            if (SelectedType.Type.PlantSorts.Any())
            {
                _app.ShowDialogAlert(Properties.Resources.view_remove_category_not_empty);
            }
            else
            {
                var confirm = _app.ShowDialogConfirm(Properties.Resources.view_remove_prompt);

                if (confirm)
                {
                    await DeleteTypeAsync(SelectedType);
                }
            }
        }
    }

    /// <summary>
    /// Same retry pattern; on success the tree is rebuilt with the parent type selected, since the
    /// sort node no longer exists.
    /// </summary>
    private async Task DeleteSortAsync(ItemSort selectedSort)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.DeleteSortAsync(selectedSort.Sort);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await DeleteSortAsync(selectedSort);

                return;
            }

            return;
        }

        await RefreshTree(null, selectedSort.Type, null);
    }

    /// <summary>
    /// On success the parent category is selected, taken from the ItemType.Category set in
    /// RenderTypes.
    /// </summary>
    private async Task DeleteTypeAsync(ItemType selectedType)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.DeleteTypeAsync(selectedType.Type);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await DeleteTypeAsync(selectedType);

                return;
            }

            return;
        }

        await RefreshTree(selectedType.Category, null, null);
    }
}

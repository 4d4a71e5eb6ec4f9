/*
 * Shows device categories and their devices as a tree loaded from the network, with a details
 * panel for the selected node. On load, RefreshTree fetches the category list and RenderCategories
 * rebuilds the TreeViewItems recursively. Each node's Tag holds a small wrapper (ItemCategory,
 * ItemDevice or ItemDeviceAdd), and Tree_SelectedItemChanged switches on that wrapper to show a
 * category's rows, show a device's status, or prompt for a new name. Add, delete, QR and refresh
 * calls follow one pattern: turn the loading indicator on, await the network, offer a retry that
 * re-invokes the same method on failure, and on success refresh the tree, passing the item to
 * reselect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalriTia.Domain;
using CalriTia.Presentation.Ui;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Logika interakcji dla klasy ViewDictionaryDevices.xaml
    /// </summary>
    public partial class ViewDictionaryDevices : UserControl, IDisposable, IView
    {
        /// <summary>
        /// Shared application object that supplies the network client, the dialogs and the main
        /// view's loading indicator.
        /// </summary>
        private readonly App _app = App.Instance;
        /// <summary>
        /// List currently bound to Grid; UpdateRows replaces it whole rather than editing it.
        /// </summary>
        private List<ViewRow> _rows;

        public ViewDictionaryDevices()
        {
            _app.Warn("ViewDictionaryDevices()");
            InitializeComponent();

            // The details panel stays hidden until a node is selected.
            GridContent.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the wrapper only when the selected node is a device node; for a category node,
        /// an add node or no selection it returns null.
        /// </summary>
        private ItemDevice SelectedDevice
        {
            get
            {
                if (Tree.SelectedItem is not TreeViewItem item)
                {
                    return null;
                }

                return item.Tag as ItemDevice;
            }
        }

        /// <summary>
        /// Returns the wrapper only when the selected node is a category node; device and add nodes
        /// carry other Tag types, so they yield null.
        /// </summary>
        private ItemCategory SelectedCategory
        {
            get
            {
                if (Tree.SelectedItem is not TreeViewItem item)
                {
                    return null;
                }

                return item.Tag as ItemCategory;
            }
        }

        /// <summary>
        /// Only logs; the control holds nothing that needs releasing here.
        /// </summary>
        public void Dispose()
        {
            _app.Warn("~ViewDictionaryDevices()");
        }

        /// <summary>
        /// No menu actions are handled by this view.
        /// </summary>
        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        public IMenu GetMenu()
        {
            return new Menu.MenuDictionary();
        }

        /// <summary>
        /// Returns true for any click, so menu actions are never blocked by this view.
        /// </summary>
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        /// <summary>
        /// Fetches the full category list and rebuilds the tree; device and category, when given,
        /// name the node to select after the rebuild. Loading is switched off before the success
        /// check, so the indicator clears on both outcomes. On failure, if the error dialog returns
        /// true, the method calls itself with the same arguments; otherwise the old tree stays as
        /// it was.
        /// </summary>
        private async void RefreshTree(Device device = null, DeviceCategory category = null)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.GetDeviceList();
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    RefreshTree(device, category);
                }

                return;
            }

            RenderTree(resp.Data, device, category);
        }

        private void RenderTree(List<DeviceCategory> data, Device device = null, DeviceCategory category = null)
        {
            // Without clearing, the new nodes would be appended after the previous ones.
            Tree.Items.Clear();

            // A null parent tells RenderCategories to add nodes at the tree's root.
            RenderCategories(null, data, device, category);
        }

        /// <summary>
        /// Depth-first build: each category node gets its subcategory nodes first, then its device
        /// nodes, then a trailing add node. Selection targets are matched by Id, not by reference,
        /// so an object from another response (for example the result of AddDevice) can select its
        /// freshly built node.
        /// </summary>
        private void RenderCategories(TreeViewItem treeViewItem, List<DeviceCategory> deviceCategories, Device selectDevice = null, DeviceCategory selectCategory = null)
        {
            // The list must not be null; the ! operator only suppresses the nullable warning, and
            // a null list would throw in foreach.
            foreach (var cat in deviceCategories!)
            {
                var catNameLayout = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };
                var catNameIcon = new MaterialDesignThemes.Wpf.PackIcon
                {
                    Kind = MaterialDesignThemes.Wpf.PackIconKind.IconGroup,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                var catNameText = new TextBlock
                {
                    Text = cat.Name
                };
                catNameLayout.Children.Add(catNameIcon);
                catNameLayout.Children.Add(catNameText);
                var catTreeViewItem = new TreeViewItem
                {
                    Header = catNameLayout,
                    Margin = new Thickness(0, 0, 0, 0),
                    Tag = new ItemCategory
                    {
                        Category = cat
                    }
                };

                if (treeViewItem == null)
                {
                    Tree.Items.Add(catTreeViewItem);
                }
                else
                {
                    treeViewItem.Items.Add(catTreeViewItem);
                }

                // The node is selected only after it has been attached to its parent, so
                // SelectTreeItem can walk the Parent chain to expand its ancestors.
                if (selectCategory != null && cat.Id == selectCategory.Id)
                {
                    SelectTreeItem(catTreeViewItem);
                }

                // Recursing here, before the device loop, places subcategories above the
                // category's own devices.
                RenderCategories(catTreeViewItem, cat.DeviceCategories, selectDevice, selectCategory);

                foreach (var device in cat.Devices!)
                {
                    var devNameLayout = new StackPanel
                    {
                        Orientation = Orientation.Horizontal
                    };
                    var devNameIcon = new MaterialDesignThemes.Wpf.PackIcon
                    {
                        Kind = MaterialDesignThemes.Wpf.PackIconKind.Cellphone,
                        Margin = new Thickness(0, 0, 10, 0)
                    };
                    var devNameText = new TextBlock
                    {
                        Text = device.Name
                    };
                    devNameLayout.Children.Add(devNameIcon);
                    devNameLayout.Children.Add(devNameText);
                    var devTreeViewItem = new TreeViewItem
                    {
                        Header = devNameLayout,
                        Margin = new Thickness(16, 0, 0, 0),
                        Tag = new ItemDevice
                        {
                            Category = cat,
                            Device = device
                        }
                    };
                    catTreeViewItem.Items.Add(devTreeViewItem);

                    if (selectDevice != null && device.Id == selectDevice.Id)
                    {
                        SelectTreeItem(devTreeViewItem);
                    }
                }

                // The add node's Tag is an ItemDeviceAdd, so selecting it opens a name prompt
                // instead of showing details.
                var addTreeViewItem = new TreeViewItem
                {
                    Header = new MaterialDesignThemes.Wpf.PackIcon
                    {
                        Kind = MaterialDesignThemes.Wpf.PackIconKind.PlusCircle,
                        Margin = new Thickness(2)
                    },
                    Margin = new Thickness(16, 0, 0, 0),
                    Tag = new ItemDeviceAdd
                    {
                        Category = cat
                    }
                };
                catTreeViewItem.Items.Add(addTreeViewItem);
            }
        }

        /// <summary>
        /// Selects and expands the node, then climbs one level per call and expands each ancestor
        /// TreeViewItem. The first call checks treeViewItem.Parent; later calls check
        /// parentViewItem.Parent. It stops when the parent is not a TreeViewItem, as for root
        /// nodes, whose parent is the TreeView. Example: a device under sub-category S under root R
        /// gives calls (dev), (dev, S) which expands S, and (dev, R) which expands R; R's parent is
        /// the TreeView, so it stops.
        /// </summary>
        private void SelectTreeItem(TreeViewItem treeViewItem, TreeViewItem parentViewItem = null)
        {
            treeViewItem.IsSelected = true;
            treeViewItem.IsExpanded = true;
            if (parentViewItem != null)
            {
                parentViewItem.IsExpanded = true;
            }

            if ((parentViewItem?.Parent ?? treeViewItem.Parent) is TreeViewItem parentItem)
            {
                SelectTreeItem(treeViewItem, parentItem);
            }
        }

        /// <summary>
        /// Deselecting changes Tree.SelectedItem, which re-enters Tree_SelectedItemChanged with no
        /// selection, and that path hides the details panel.
        /// </summary>
        private void ResetSelected()
        {
            if (Tree.SelectedItem is TreeViewItem item)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// A null argument hides the panel. Otherwise the method shows the category name and the
        /// rows grid, and hides the device status and the QR controls.
        /// </summary>
        private void RenderCategory(ItemCategory itemCategory)
        {
            if (itemCategory == null)
            {
                GridContent.Visibility = Visibility.Hidden;
            }
            else
            {
                TextName.Text = itemCategory.Category.Name;
                ViewDeviceStatus.Visibility = Visibility.Hidden;

                ImageQr.Visibility = Visibility.Hidden;
                ButtonQr.Visibility = Visibility.Hidden;
                GridContent.Visibility = Visibility.Visible;

                Grid.Visibility = Visibility.Visible;
                // The category with Id 1 never gets a delete button; every other category does.
                ButtonDelete.Visibility = itemCategory.Category.Id != 1
                    ? Visibility.Visible
                    : Visibility.Hidden;

                UpdateRows(itemCategory);
            }
        }

        private void UpdateRows(ItemCategory itemCategory, DataGridSortingEventArgs sorting = null)
        {
            // Rows cover the category and all its descendants, not only its direct devices.
            _rows = GetViewRows(itemCategory.Category, sorting);
            Grid.ItemsSource = _rows;
        }

        /// <summary>
        /// Does nothing when a device or no node is selected; in the device view the grid is hidden
        /// anyway.
        /// </summary>
        private void SortGrid(DataGridSortingEventArgs args)
        {
            if (SelectedCategory == null)
            {
                return;
            }

            UpdateRows(SelectedCategory, args);
        }

        /// <summary>
        /// Flattens a category and its descendants depth-first into rows. The Group label is set
        /// only on each category's first row, so the name appears once per block, and a category
        /// with no devices contributes no row at all. Example: A with devices x and y and
        /// subcategory B with z gives (A,x), ("",y), (B,z).
        /// </summary>
        private List<ViewRow> GetViewRows(DeviceCategory deviceCategory, DataGridSortingEventArgs sorting = null)
        {
            var list = new List<ViewRow>();

            var devices = deviceCategory.Devices;
            // Sorting applies only when the clicked header text equals the name column's resource
            // string; any other column keeps the server's order. OrderBy gives ascending order on
            // every click, because the args' SortDirection is not read.
            if (sorting != null && sorting.Column.Header as string == Properties.Resources.column_devices_name)
            {
                devices = devices
                    .OrderBy(d => d.Name)
                    .ToList();
            }

            for (var i = 0; i < devices.Count; i++)
            {
                var dev = devices[i];
                list.Add(new ViewRow
                {
                    Group = i == 0 ? deviceCategory.Name : string.Empty,
                    Name = dev.Name,
                    Description = "-"
                });
            }

            foreach (var subCat in deviceCategory.DeviceCategories)
            {
                // The same sorting args are passed down, so each subcategory's devices are ordered
                // within their own block rather than across the whole list.
                list.AddRange(GetViewRows(subCat, sorting));
            }

            return list;
        }

        /// <summary>
        /// A null argument hides the panel; the selection handler also uses that call as its
        /// fallback. Otherwise the method shows "Category / Device", the enrollment status and the
        /// QR button, and hides the rows grid.
        /// </summary>
        private void RenderDevice(ItemDevice itemDevice)
        {
            if (itemDevice == null)
            {
                GridContent.Visibility = Visibility.Hidden;
            }
            else
            {
                TextName.Text =
                    itemDevice.Category.Name + " / " + itemDevice.Device.Name;

                ViewDeviceStatus.Visibility = Visibility.Visible;
                // A null EnrollDt means not enrolled; otherwise the date is appended, formatted
                // with Utils.DateTimeFormat.
                TextStatus.Text = itemDevice.Device.EnrollDt != null
                    ? Properties.Resources.view_devices_device_status_enrolled + " " +
                      itemDevice.Device.EnrollDt.Value.ToString(Utils.DateTimeFormat)
                    : Properties.Resources.view_devices_device_status_not_enrolled;

                // Hiding the image on each device selection keeps a previous device's QR code from
                // staying on screen.
                ImageQr.Visibility = Visibility.Hidden;
                ButtonQr.Visibility = Visibility.Visible;
                GridContent.Visibility = Visibility.Visible;

                Grid.Visibility = Visibility.Hidden;
                ButtonDelete.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first fetch runs when the control is loaded, not in the constructor.
            RefreshTree();
        }

        /// <summary>
        /// Dispatches on the selected node's Tag type. No selection, or a Tag that matches no case,
        /// falls through to RenderDevice(null), which hides the panel.
        /// </summary>
        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Tree.SelectedItem is TreeViewItem item)
            {
                var tag = item.Tag;
                switch (tag)
                {
                    case ItemCategory category:
                        RenderCategory(category);
                        return;
                    case ItemDevice device:
                        RenderDevice(device);
                        return;
                    case ItemDeviceAdd add:
                    {
                        // An add node under the category with Id 1 creates a subcategory; under
                        // any other category it creates a device.
                        if (add.Category.Id == 1)
                        {
                            // The pattern accepts only a non-null, non-empty string, so a
                            // cancelled or empty input adds nothing; whitespace-only text still
                            // passes.
                            if (_app.ShowDialogInput(Properties.Resources.view_devices_add_category_prompt, "", 40)
                                is { } name and not "")
                            {
                                AddCategory(add.Category, name);
                            }
                        }
                        else
                        {
                            if (_app.ShowDialogInput(Properties.Resources.view_devices_add_terminal_prompt, "", 40)
                                is { } name and not "")
                            {
                                AddDevice(add.Category, name);
                            }
                        }

                        // Clearing the selection lets the same add node raise a change event when
                        // it is clicked again.
                        ResetSelected();
                        return;
                    }
                }
            }

            RenderDevice(null);
        }

        private void ButtonQr_OnClick(object sender, RoutedEventArgs e)
        {
            // Without a selected device node the click is ignored.
            if (SelectedDevice is not { } itemDevice)
            {
                return;
            }

            GenerateQr(itemDevice);
        }

        /// <summary>
        /// Same retry pattern as RefreshTree; only a successful response reaches RenderQr.
        /// </summary>
        private async void GenerateQr(ItemDevice itemDevice)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.GetDeviceQr(itemDevice.Device);
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    GenerateQr(itemDevice);
                }

                return;
            }

            RenderQr(itemDevice, resp.Data);
        }

        private void RenderQr(ItemDevice itemDevice, DeviceQr deviceQr)
        {
            // Builds a two-field JSON object (accessKey and endpointUrl); the doubled braces in
            // the interpolated string produce literal braces.
            var payloadData = $"{{\"accessKey\": \"{deviceQr.AccessKey}\",\"endpointUrl\": \"{deviceQr.EndpointUrl}\"}}";
            // Error-correction level Q is passed to the QR encoder.
            var qrCodeData = new QRCoder.QRCodeGenerator().CreateQrCode(payloadData, QRCoder.QRCodeGenerator.ECCLevel.Q);
            var qrCodeCtrl = new QRCoder.Xaml.XamlQRCode(qrCodeData);
            // In QRCoder, the argument sets the pixels drawn per QR module.
            var qrCodeGraphic = qrCodeCtrl.GetGraphic(20);

            ImageQr.Source = qrCodeGraphic;
            // The image stays visible until another device is selected, because RenderDevice hides
            // it.
            ImageQr.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// On success, the tree is refreshed and the returned device is selected by Id.
        /// </summary>
        private async void AddDevice(DeviceCategory category, string deviceName)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.AddDevice(category, deviceName);
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    AddDevice(category, deviceName);
                }

                return;
            }

            RefreshTree(resp.Data);
        }

        /// <summary>
        /// On success, the tree is refreshed with the deleted device's category selected.
        /// </summary>
        private async void DeleteDevice(ItemDevice itemDevice)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.DeleteDevice(itemDevice.Device);
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    DeleteDevice(itemDevice);
                }

                return;
            }

            RefreshTree(null, itemDevice.Category);
        }

        /// <summary>
        /// On success, the tree is refreshed with nothing selected.
        /// </summary>
        private async void DeleteCategory(DeviceCategory deviceCategory)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.DeleteDeviceCategory(deviceCategory);
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    DeleteCategory(deviceCategory);
                }

                return;
            }

            RefreshTree(null);
        }

        /// <summary>
        /// On success, the returned category is selected after the refresh.
        /// </summary>
        private async void AddCategory(DeviceCategory deviceCategory, string categoryName)
        {
            _app.MainView.SetLoading(true);
            var resp = await _app.Net.AddCategory(deviceCategory, categoryName);
            _app.MainView.SetLoading(false);
            if (!resp.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(resp))
                {
                    AddCategory(deviceCategory, categoryName);
                }

                return;
            }

            RefreshTree(null, resp.Data);
        }

        /// <summary>
        /// A node's Tag has only one type, so at most one branch runs. A device is deleted after
        /// confirmation. A category is deleted only when its own Devices list is empty; otherwise
        /// an alert is shown.
        /// </summary>
        private void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                var confirmed = _app.ShowDialogConfirm(Properties.Resources.view_devices_remove_terminal_prompt);
                if (confirmed)
                {
                    // SelectedDevice is read again after the modal dialog closes.
                    DeleteDevice(SelectedDevice);
                }
            }

            if (SelectedCategory != null)
            {
                if (SelectedCategory.Category.Devices.Count == 0)
                {
                    var confirmed = _app.ShowDialogConfirm(Properties.Resources.view_devices_remove_terminal_prompt);
                    if (confirmed)
                    {
                        DeleteCategory(SelectedCategory.Category);
                    }
                }
                else
                {
                    _app.ShowDialogAlert(Properties.Resources.view_devices_remove_category_not_empty);
                }
            }
        }

        /// <summary>
        /// Marking the event handled stops DataGrid's built-in sort from reordering the rows that
        /// SortGrid has just rebuilt.
        /// </summary>
        private void Grid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            SortGrid(e);

            e.Handled = true;
        }

        /// <summary>
        /// One grid row per device, produced by GetViewRows.
        /// </summary>
        private class ViewRow
        {
            public string Group { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Separate wrapper types let the selection handler tell node kinds apart by type, even
        /// though ItemDeviceAdd and ItemCategory both hold only a category.
        /// </summary>
        private class ItemDeviceAdd
        {
            public DeviceCategory Category { get; init; }
        }

        private class ItemCategory
        {
            public DeviceCategory Category { get; init; }
        }

        /// <summary>
        /// Keeps the owning category so the title can show it and so the tree can reselect it after
        /// the device is deleted.
        /// </summary>
        private class ItemDevice
        {
            public DeviceCategory Category { get; init; }
            public Device Device { get; init; }
        }
    }
}

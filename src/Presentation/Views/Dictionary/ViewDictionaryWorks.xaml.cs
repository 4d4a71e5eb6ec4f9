using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using CalriTia.Domain.Works;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Views.Dictionary;

public partial class ViewDictionaryWorks : ViewDictionaryBase, IDisposable, IView
{
    private readonly App _app = App.Instance;

    public ViewDictionaryWorks()
    {
        _app.Warn("ViewDictionaryWorks()");

        InitializeComponent();
        // The detail pane stays hidden until a row is selected.
        GridContent.Visibility = Visibility.Collapsed;
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only logs; this view holds no resources of its own to release.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        _app.Warn("~ViewDictionaryWorks()");
    }

    public bool BeforeMenuItemClick()
    {
        return true;
    }

    public IMenu GetMenu()
    {
        return new MenuDictionary();
    }

    public void OnMenuItemClick(UiMenuItem menuItem)
    {
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Units come first, so the unit box can show the unit of a work selected by the tree.
        await GetUnitsAsync();
        await RefreshTree();
    }

    private async Task GetUnitsAsync()
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.GetUnits();
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await GetUnitsAsync();
            }

            return;
        }

        ComboUnits.ItemsSource = response.Data;
    }

    /// <summary>
    /// The optional arguments name what to select after the rebuild, matched by Id.
    /// </summary>
    private async Task RefreshTree(WorkType? type = null, Work? work = null)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.GetWorks();
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await RefreshTree(type, work);
            }

            return;
        }

        RenderTree(response.Data, type, work);
    }

    private async void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        tbHeader.Text = GetFullPath((TreeViewItem)Tree.SelectedItem);

        if (Tree.SelectedItem is not TreeViewItem selectedItem)
        {
            GridContent.Visibility = Visibility.Collapsed;
        }
        else if (selectedItem.Tag is ItemWork { IsAdd: true } itemAdd)
        {
            var newName = _app.ShowDialogInput(Properties.Resources.view_works_add_work_prompt);

            if (string.IsNullOrEmpty(newName))
            {
                ResetSelected();
            }
            // The "+" row's parent is the type, so the name is checked against its works.
            else if (NameExist(selectedItem.Parent, newName))
            {
                _app.ShowDialogAlert(Properties.Resources.view_works_name_exist);
                ResetSelected();
            }
            else
            {
                await AddWorkAsync(itemAdd.Type, newName);
            }
        }
        else
        {
            RenderSelected(selectedItem.Tag as ItemWork);
        }
    }

    /// <summary>
    /// Categories and types show only their path; a work shows its details, Save and Delete.
    /// </summary>
    private void RenderSelected(ItemWork? itemWork)
    {
        GridContent.Visibility = Visibility.Visible;
        ButtonDelete.Visibility = itemWork is null ? Visibility.Collapsed : Visibility.Visible;
        ContentWork.Visibility = ButtonDelete.Visibility;

        if (itemWork is not null)
        {
            TextWorkType.Text = itemWork.Type.Name;
            ComboUnits.SelectedValue = itemWork.Work.UnitId;
            CheckCountFines.IsChecked = itemWork.Work.CountFines;
            CheckIsBarcodeScan.IsChecked = itemWork.Work.IsBarcodeScan;
        }
    }

    /// <summary>
    /// Deselecting a "+" row lets a second click on it raise SelectedItemChanged again.
    /// </summary>
    private void ResetSelected()
    {
        if (Tree.SelectedItem is TreeViewItem item)
        {
            item.IsSelected = false;
        }
    }

    private void RenderTree(List<WorkCategory> data, WorkType? type, Work? work)
    {
        // Every row is recreated, so the selection survives only through the arguments.
        Tree.Items.Clear();

        foreach (var category in data)
        {
            var categoryItem = new TreeViewItem { Header = CreateHeader(category.Name, PackIconKind.ClipboardList) };
            Tree.Items.Add(categoryItem);

            foreach (var workType in category.WorkTypes)
            {
                var typeItem = new TreeViewItem { Header = CreateHeader(workType.Name, PackIconKind.NoteEditOutline) };
                // Each row is added to its parent before SelectTreeItem walks up through Parent.
                categoryItem.Items.Add(typeItem);

                RenderWorks(typeItem, workType, work);

                if (type?.Id == workType.Id)
                {
                    SelectTreeItem(typeItem);
                }
            }
        }
    }

    private void RenderWorks(TreeViewItem typeItem, WorkType type, Work? work)
    {
        foreach (var item in type.Works)
        {
            var workItem = new TreeViewItem
            {
                Header = CreateHeader(item.Name, PackIconKind.FormTextbox),
                Margin = new Thickness(16, 0, 0, 0),
                Tag = new ItemWork { Type = type, Work = item }
            };
            typeItem.Items.Add(workItem);

            if (work?.Id == item.Id)
            {
                SelectTreeItem(workItem);
            }
        }

        // The "+" row carries its type, which AddWorkAsync needs as the parent.
        var addItem = CreateAddItem();
        addItem.Tag = new ItemWork { Type = type, IsAdd = true };
        typeItem.Items.Add(addItem);
    }

    private async Task AddWorkAsync(WorkType type, string workName)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.AddWorkAsync(type, workName);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await AddWorkAsync(type, workName);
            }

            return;
        }

        // The server returns the created work, so the refresh selects it.
        await RefreshTree(null, response.Data);
    }

    private class ItemWork : ItemBase
    {
        public required WorkType Type { get; init; }
        public Work Work { get; init; } = null!;
    }

    /// <summary>
    /// Skips the "+" rows, so Save and Delete never act on them.
    /// </summary>
    private ItemWork? SelectedWork => Tree.SelectedItem is TreeViewItem { Tag: ItemWork { IsAdd: false } itemWork } ? itemWork : null;

    private async void ButtonSave_OnClick(object sender, RoutedEventArgs e)
    {
        if (SelectedWork is { } selectedWork)
        {
            // The unit box has no empty choice, so a work keeps its unit when none is selected.
            if (ComboUnits.SelectedValue is int unitId)
            {
                selectedWork.Work.UnitId = unitId;
            }
            selectedWork.Work.CountFines = CheckCountFines.IsChecked == true;
            selectedWork.Work.IsBarcodeScan = CheckIsBarcodeScan.IsChecked == true;

            await UpdateWorkAsync(selectedWork);
        }
    }

    private async Task UpdateWorkAsync(ItemWork selectedWork)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.UpdateWorkAsync(selectedWork.Work);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await UpdateWorkAsync(selectedWork);
            }

            return;
        }

        // The tree is reloaded to show the server's copy, with the work selected again.
        await RefreshTree(null, selectedWork.Work);
    }

    private async void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
    {
        if (SelectedWork is { } selectedWork && _app.ShowDialogConfirm(Properties.Resources.view_remove_prompt))
        {
            await DeleteWorkAsync(selectedWork);
        }
    }

    private async Task DeleteWorkAsync(ItemWork selectedWork)
    {
        _app.MainView.SetLoading(true);
        var response = await _app.Net.DeleteWorkAsync(selectedWork.Work);
        _app.MainView.SetLoading(false);

        if (!response.IsSuccessful)
        {
            if (_app.ShowDialogNetworkError(response))
            {
                await DeleteWorkAsync(selectedWork);
            }

            return;
        }

        // After deleting a work, its type is selected again.
        await RefreshTree(selectedWork.Type);
    }
}

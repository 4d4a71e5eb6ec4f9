/*
 * Shows a three-level tree of fields, their parts and each part's rows, and lets the user add or
 * delete nodes at any level. On load the view model first fetches plants, then RefreshTree pulls
 * the field list and rebuilds every node from scratch, ending each level with an extra add node
 * whose tag has IsAdd set. Selecting a node dispatches on its tag. An add node prompts for a name,
 * checks it with NameExist, adds it through the view model and rebuilds the tree with the new item
 * selected. Any other node shows the detail panel. Deletion refuses a field or part that still has
 * children and rebuilds the tree after a successful delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CalriTia.Domain.Fields;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using CalriTia.ViewModels.Dictionary;
using MaterialDesignThemes.Wpf;
using static CalriTia.ViewModels.Dictionary.DictionaryFieldsViewModel;

namespace CalriTia.Presentation.Views.Dictionary
{
    public partial class ViewDictionaryFields : ViewDictionaryBase, IDisposable, IView
    {
        /// <summary>
        /// Created once in the constructor and used as the DataContext, so the bindings and every
        /// handler here share the same instance.
        /// </summary>
        private readonly DictionaryFieldsViewModel _viewModel;

        public ViewDictionaryFields()
        {
            _viewModel = new DictionaryFieldsViewModel();
            _viewModel.Log("ViewDictionaryFields()");
            InitializeComponent();
            DataContext = _viewModel;
            // The detail panel stays hidden until a real node is selected, since nothing is
            // selected when the view opens.
            GridContent.Visibility = Visibility.Hidden;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only writes a log entry through the view model; no other cleanup is done here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _viewModel.Log("~ViewDictionaryFields()");
        }

        /// <summary>
        /// Each call returns a new MenuDictionary instance.
        /// </summary>
        public IMenu GetMenu()
        {
            return new MenuDictionary();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        /// <summary>
        /// Always returns true, so this view never blocks a menu click.
        /// </summary>
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        /// <summary>
        /// Plants are awaited before the tree is built, so the view model holds them before any
        /// node can be selected.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.GetPlantsAsync();
            await RefreshTree();
        }

        private async void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            tbHeader.Text = GetFullPath((TreeViewItem)Tree.SelectedItem);
            if (Tree.SelectedItem is TreeViewItem selectedItem)
            {
                object? itemTag = selectedItem.Tag;
                switch (itemTag)
                {
                    #region FieldItem.

                    // Add nodes carry an ItemField with IsAdd set and no Field, so this guarded
                    // case must come before the plain ItemField case.
                    case ItemField itemField when itemField.IsAdd:
                        string? newCategoryName = _viewModel.ShowDialogInput(Properties.Resources.view_fields_add_field_prompt, 40);
                        if (!string.IsNullOrEmpty(newCategoryName))
                        {
                            // Field names are checked against the whole Tree, while part and row
                            // names are checked only against the add node's parent, which is the
                            // owning field or part node.
                            if (NameExist(Tree, newCategoryName))
                            {
                                _viewModel.ShowDialogAlert(Properties.Resources.view_field_name_exist);
                                // Deselecting the add node lets the user pick the same add node
                                // again later, after a duplicate name or a cancelled prompt.
                                ResetSelected();
                                return;
                            }
                            Field? newCategory = await _viewModel.AddFieldAsync(newCategoryName);
                            // The tree is rebuilt and the new field is selected by Id. That
                            // selection raises this handler again, which then takes the plain
                            // ItemField branch and renders it.
                            await RefreshTree(newCategory);
                        }
                        else
                        {
                            ResetSelected();
                        }

                        break;
                    case ItemField itemField:
                        RenderField(itemField);
                        break;

                    #endregion

                    #region FieldPartItem

                    case ItemPart itemPart when itemPart.IsAdd:
                        string? newPartName = _viewModel.ShowDialogInput(Properties.Resources.view_fields_add_field_part_prompt, 40);
                        if (!string.IsNullOrEmpty(newPartName))
                        {
                            // The add-part node sits directly under its field node, so Parent is
                            // that field's TreeViewItem.
                            if (NameExist(((TreeViewItem)Tree.SelectedItem).Parent, newPartName))
                            {
                                _viewModel.ShowDialogAlert(Properties.Resources.view_field_part_name_exist);
                                ResetSelected();
                                return;
                            }
                            FieldPart? fieldPart = await _viewModel.AddPartAsync(itemPart.Field, newPartName);
                            // Passing only the part makes RenderParts select the new part node
                            // after the rebuild.
                            await RefreshTree(null, fieldPart);
                        }
                        else
                        {
                            ResetSelected();
                        }
                        break;
                    case ItemPart itemPart:
                        RenderPart(itemPart);
                        break;

                    #endregion

                    #region FieldRowItem

                    case ItemRow itemRow when itemRow.IsAdd:
                        string? newRowName = _viewModel.ShowDialogInput(Properties.Resources.view_fields_add_field_row_prompt, 40);
                        if (!string.IsNullOrEmpty(newRowName))
                        {
                            if (NameExist(((TreeViewItem)Tree.SelectedItem).Parent, newRowName))
                            {
                                _viewModel.ShowDialogAlert(Properties.Resources.view_field_row_name_exist);
                                ResetSelected();
                                return;
                            }
                            FieldRow? fieldRow = await _viewModel.AddRowAsync(itemRow.Part, newRowName);
                            // Passing only the row makes RenderRows select the new row node after
                            // the rebuild.
                            await RefreshTree(null, null, fieldRow);
                        }
                        else
                        {
                            ResetSelected();
                        }
                        break;
                    case ItemRow itemRow:
                        RenderRow(itemRow);
                        break;

                        #endregion
                }
            }
            else
            {
                // Reached when the selection is cleared, for example by ResetSelected, which hides
                // the detail panel.
                RenderUnselect();
            }
        }

        private void ResetSelected()
        {
            if (Tree.SelectedItem is TreeViewItem selectedItem)
            {
                selectedItem.IsSelected = false;
            }
        }

        /// <summary>
        /// The delete button is only made visible by the Render methods, so it is reachable only
        /// after a field, part or row has been selected.
        /// </summary>
        private async void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(Tree.SelectedItem is TreeViewItem selectedItem))
            {
                return;
            }

            // Add nodes have nothing to delete, and nodes without an ItemBase tag are ignored.
            if (!(selectedItem.Tag is ItemBase itemBase) || itemBase.IsAdd)
            {
                return;
            }

            if (!_viewModel.ShowDialogConfirm(Properties.Resources.view_remove_prompt))
            {
                return;
            }

            switch ((Tree.SelectedItem as TreeViewItem)?.Tag)
            {
                #region FieldItem.

                // The property pattern matches only when Field is non-null, so an ItemField
                // without a Field falls through and nothing happens.
                case ItemField { Field: { } field }:
                    // A field that still has parts cannot be deleted; its parts must be removed
                    // first.
                    if (field.FieldParts.Any())
                    {
                        _viewModel.ShowDialogAlert(Properties.Resources.view_remove_field_not_empty);
                        return;
                    }
                    if (!await _viewModel.DeleteFieldAsync(field))
                    {
                        return;
                    }
                    // After deleting a field, no node is selected, so the selection is cleared.
                    await RefreshTree();
                    break;

                #endregion

                #region FieldPartItem

                case ItemPart { Part: { } part } itemPart:
                    if (part.FieldRows.Any())
                    {
                        _viewModel.ShowDialogAlert(Properties.Resources.view_remove_field_row_not_empty);
                        return;
                    }
                    if (!await _viewModel.DeletePartAsync(part))
                    {
                        return;
                    }
                    // The part's owning field, held in the tag, is reselected so the user stays in
                    // the same branch.
                    await RefreshTree(itemPart.Field);

                    break;

                #endregion

                #region FieldRowItem

                // Rows have no children, so they are deleted without a child check, and the parent
                // part is reselected. If DeleteRowAsync returns false, the tree is left untouched.
                case ItemRow { Row: { } row, Part: { } part }:
                    if (await _viewModel.DeleteRowAsync(row))
                    {
                        await RefreshTree(null, part, null);
                    }
                    break;

                    #endregion
            }
        }

        /// <summary>
        /// Reloads the fields from the view model and rebuilds the tree. The optional field, part
        /// or row is matched by Id to choose which node to select. If the view model returns null,
        /// the current tree stays as it is.
        /// </summary>
        private async Task RefreshTree(Field? field = null, FieldPart? part = null, FieldRow? row = null)
        {
            List<Field>? categories = await _viewModel.GetFieldsAsync();
            if (categories != null)
            {
                RenderTree(categories, field, part, row);
            }
        }

        private void RenderTree(List<Field> data, Field? field = null, FieldPart? part = null, FieldRow? row = null)
        {
            // All old nodes and their tags are discarded. The new nodes get fresh tags from the
            // reloaded data, so selection survives only through the Id arguments.
            Tree.Items.Clear();
            RenderCategories(data, field, part, row);
        }

        /// <summary>
        /// For example, two fields with one part each and no rows produce two field nodes. Each
        /// field node holds a part node and an add-part node, each part node holds only an add-row
        /// node, and a final add-field node closes the top level.
        /// </summary>
        private void RenderCategories(List<Field> data, Field? field = null, FieldPart? part = null, FieldRow? row = null)
        {
            foreach (Field category in data)
            {
                TreeViewItem categoryItem;
                categoryItem = new TreeViewItem
                    {
                        Header = CreateHeader(category.Name, PackIconKind.BoxMultiple),
                        Margin = new Thickness(0, 0, 0, 0),
                        Tag = new ItemField { Field = category }
                    };
                Tree.Items.Add(categoryItem);

                RenderParts(categoryItem, category.FieldParts, part, row);
                // The match is by Id rather than by reference, because the object returned by
                // AddFieldAsync is not the instance in the reloaded list. A null field gives a
                // null Id, so no field node is selected.
                if (field?.Id == category.Id)
                {
                    SelectTreeItem(categoryItem);
                }
            }

            {
                // The add-field node is always the last top-level item.
                TreeViewItem addButton = CreateAddItem();
                addButton.Tag = new ItemField { IsAdd = true };
                Tree.Items.Add(addButton);
            }
        }

        /// <summary>
        /// Only runs for nodes tagged ItemField. Each part tag also carries its Field, so the
        /// add-part prompt and delete-part reselect know the owner.
        /// </summary>
        private void RenderParts(TreeViewItem treeViewItem, List<FieldPart> parts, FieldPart? part, FieldRow? row)
        {
            if (treeViewItem.Tag is ItemField fieldItem)
            {
                foreach (FieldPart subCategory in parts)
                {
                    TreeViewItem subCategoryItem;
                    subCategoryItem = new TreeViewItem
                        {
                            Header = CreateHeader(subCategory.Name, PackIconKind.BoxMultiple),
                            Margin = new Thickness(0, 0, 0, 0),
                            Tag = new ItemPart { Part = subCategory, Field = fieldItem.Field }
                        };
                    treeViewItem.Items.Add(subCategoryItem);

                    // Rows are added before the selection check, so a selected part node already
                    // holds its children.
                    RenderRows(subCategoryItem, subCategory.FieldRows, row);
                    if (part?.Id == subCategory.Id)
                    {
                        SelectTreeItem(subCategoryItem);
                    }
                }

                {
                    TreeViewItem addButton = CreateAddItem();
                    addButton.Tag = new ItemPart { Field = fieldItem.Field, IsAdd = true };
                    treeViewItem.Items.Add(addButton);
                }
            }
        }

        /// <summary>
        /// Row nodes are indented by a 16-unit left margin. Their tag carries the owning Part,
        /// which RenderRow passes by Id and which the delete handler uses to reselect the parent.
        /// </summary>
        private void RenderRows(TreeViewItem treeViewItem, List<FieldRow> rows, FieldRow? row)
        {
            if (treeViewItem.Tag is ItemPart fieldPartItem)
            {
                foreach (FieldRow fieldRow in rows)
                {
                    TreeViewItem rowItem;
                    rowItem = new TreeViewItem
                        {
                            Header = CreateHeader(fieldRow.Name, PackIconKind.FormTextbox),
                            Margin = new Thickness(16, 0, 0, 0),
                            Tag = new ItemRow { Part = fieldPartItem.Part, Row = fieldRow }
                        };
                    treeViewItem.Items.Add(rowItem);
                    if (row?.Id == fieldRow.Id)
                    {
                        SelectTreeItem(rowItem);
                    }
                }

                {
                    TreeViewItem addButton = CreateAddItem();
                    // The add-row tag needs the Part so AddRowAsync knows where the new row
                    // belongs.
                    addButton.Tag = new ItemRow { Part = fieldPartItem.Part, IsAdd = true };
                    treeViewItem.Items.Add(addButton);
                }
            }
        }

        private void RenderUnselect()
        {
            GridContent.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only row nodes show the ContentRow editor. The view model is told which row is selected,
        /// along with its part's Id.
        /// </summary>
        private void RenderRow(ItemRow itemRow)
        {
            ButtonDelete.Visibility = Visibility.Visible;
            ContentRow.Visibility = Visibility.Visible;

            GridContent.Visibility = Visibility.Visible;

            _viewModel.SelectRow(itemRow.Row, itemRow.Part.Id);
        }

        /// <summary>
        /// Part and field nodes show the delete button but hide the row editor; the item argument
        /// is not read.
        /// </summary>
        private void RenderPart(ItemPart itemPart)
        {
            ButtonDelete.Visibility = Visibility.Visible;
            ContentRow.Visibility = Visibility.Hidden;

            GridContent.Visibility = Visibility.Visible;
        }

        private void RenderField(ItemField itemField)
        {
            ButtonDelete.Visibility = Visibility.Visible;
            ContentRow.Visibility = Visibility.Hidden;

            GridContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Setting Handled to true rejects the typed text, so RuleCountPlantsInRow returning true
        /// blocks that input.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = _viewModel.RuleCountPlantsInRow(e.Text);
        }
    }
}

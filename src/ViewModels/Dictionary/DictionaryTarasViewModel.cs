/*
 * Drives an editor for a tree of tara categories, subcategories and taras that is loaded from and
 * saved through `_app.Net`. Selecting a tree node in `SelectedItemChanged` resets the form. A
 * placeholder node starts the creation of a new tara. Any other tara fills the prefix, weight and
 * unit fields, and for levels above 1 it also fills an include list of lower-level taras with
 * counts. Field edits pass through the `Rule*` checks in the generated change hooks, and rejected
 * input is reverted. Every accepted edit reruns `CheckChanges`, which compares the form with
 * `TaraSource` and shows or hides the save button. `taraSelect`, `selectedIncludedTara` and the
 * `isProccess` flag are shared by the include-list methods and keep each included tara chosen in
 * at most one row.
 */
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Domain.Taras;
using CalriTia.ViewModels.Dictionary.TaraModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace CalriTia.ViewModels.Dictionary
{
    public partial class DictionaryTarasViewModel : ObservableObject
    {
        [ObservableProperty]
        private Visibility taraInnerVisibility;
        [ObservableProperty]
        private Visibility visibilityDelete;
        [ObservableProperty]
        private Visibility visibilityTara;
        [ObservableProperty]
        private string selectedPath;
        [ObservableProperty]
        private string ownWeight;
        [ObservableProperty]
        private string taraPrefix;
        [ObservableProperty]
        private CollectionView unitTypes;
        [ObservableProperty]
        private Unit unitType;
        /// <summary>
        /// Changing this flag also raises a change notification for `VisibilitySave`, so the bound
        /// save button follows it. `CheckChanges` is the only place that sets it to true.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(VisibilitySave))]
        private bool isChangeData;
        public Visibility VisibilitySave => IsChangeData ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Root level of the tree. Each category's index is stored as the first tree id, which
        /// `GetParentTara` relies on, so the order must match the order in which the items were
        /// loaded.
        /// </summary>
        public ObservableCollection<TaraCategoryModel> TaraCategories { get; set; } = new ObservableCollection<TaraCategoryModel>();
        /// <summary>
        /// Rows of the include editor. Rows with `IsAdd` set are placeholders that turn into real
        /// rows through `AddInner`, and `GetInnerList` filters them out of every check and of
        /// saving.
        /// </summary>
        public ObservableCollection<InnerListModel> InnerList { get; set; } = new ObservableCollection<InnerListModel>();

        private readonly App _app = App.Instance;
        private TaraModel currentTara;
        public TaraModel CurrentTara
        {
            get => currentTara;
            // The backing field is assigned before the form properties, because their change hooks
            // call `CheckChanges`, which reads `CurrentTara`. Assigning null leaves the fields as
            // they are.
            private set
            {
                currentTara = value;
                if (currentTara?.TaraSource != null)
                {
                    TaraPrefix = currentTara.TaraSource.Prefix.ToString();
                    // The unit is reset to kilograms before the weight is written, because
                    // `TaraSource.Weight` holds kilograms. If the order were reversed,
                    // `OnUnitTypeChanged` would rescale the freshly loaded weight.
                    UnitType = units[0];
                    OwnWeight = currentTara.TaraSource.Weight.ToString();
                }
            }
        }

        /// <summary>
        /// Re-entrancy guard. While rows get new selection lists, their `SelectedTara`
        /// notifications must not start another refresh or a `CheckChanges` pass.
        /// </summary>
        private bool isProccess;
        /// <summary>
        /// Taras that may be included in the current tara, taken from one level below it.
        /// `UpdateTaraForSelect` sets this list.
        /// </summary>
        private List<IdNameModel> taraSelect = new List<IdNameModel>();
        /// <summary>
        /// Maps each include row's `Guid` to the tara id chosen in that row. `GetListForSelect`
        /// uses it to hide taras that are already taken.
        /// </summary>
        private Dictionary<Guid, int> selectedIncludedTara = new Dictionary<Guid, int>();
        /// <summary>
        /// Id 1 is kilograms and id 2 is grams. `GetWeight`, `CheckChanges`, `RuleOwnWeight` and
        /// `OnUnitTypeChanged` all branch on these ids, and a weight given in grams is divided by
        /// 1000 before it is stored.
        /// </summary>
        private IList<Unit> units = new List<Unit>
        {
            new Unit() { Id = 1, Name = Properties.Resources.view_taras_unit_kg },
            new Unit() { Id = 2, Name = Properties.Resources.view_taras_unit_g }
        };

        public DictionaryTarasViewModel()
        {
            VisibilityDelete = Visibility.Hidden;
            VisibilityTara = Visibility.Hidden;
            TaraInnerVisibility = Visibility.Hidden;
            // `UnitTypes` wraps the same `units` list, so the `UnitType` chosen from it is the
            // same instance as `units[0]` or `units[1]`.
            UnitTypes = new CollectionView(units);
            UnitType = units[0];
        }

        /// <summary>
        /// Validates a prefix the user is typing. Null or empty input is accepted so the field can
        /// be cleared, while a missing prefix is refused later by `CheckForSave`.
        /// </summary>
        public bool RulePrefix(string value)
        {
            if (!string.IsNullOrEmpty(value) && !Utils.IsTextAllowed(value))
            {
                return false;
            }
            // A leading zero is allowed only when it is the whole value: "0" passes and "07"
            // fails.
            if (value?.Length > 1 && value[0] == '0')
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the weight as it is typed, keystroke by keystroke. It returns true for null or
        /// empty input, so the field can be cleared.
        /// </summary>
        public bool RuleOwnWeight(string value)
        {
            if (value?.Length > 0)
            {
                char separator = Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                // A trailing separator is allowed in kilograms only when it is the first
                // separator, so that "12." can be typed on the way to "12.5". In grams it is
                // always refused. "1.2." goes on to the parse below and fails there.
                if (value.Length > 1 && value.Last() == separator)
                {
                    if (UnitType?.Id == 2)
                    {
                        return false;
                    }
                    if (!value.Substring(0, value.Length - 1).Contains(separator))
                    {
                        return true;
                    }
                }
                else
                {
                    // Rejects a leading zero that is not followed by the separator. "05" fails,
                    // while "0" and "0.5" pass.
                    if (value?.Length > 1 && value[0] == '0' && value[1] != separator)
                    {
                        return false;
                    }
                    // Grams must be whole numbers of at most six characters, so "250" passes and
                    // "2.5" or "1234567" fail.
                    if (UnitType?.Id == 2 && (value.Length > 6 || value.Contains(separator)))
                    {
                        return false;
                    }
                    if (UnitType?.Id == 1)
                    {
                        // Kilograms allow at most three digits before the separator and three
                        // after it. "123.456" passes, while "1234" and "1.2345" fail.
                        if (value.Contains(separator) && (value.Split(separator)[0].Length > 3 || value.Split(separator)[1].Length > 3))
                        {
                            return false;
                        }
                        if (!value.Contains(separator) && value.Length > 3)
                        {
                            return false;
                        }
                    }
                }
                // The string must also parse as a double in the current culture. This catches
                // letters and a lone separator.
                if (double.TryParse(value, out _))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the whole tree from the server and then selects and expands the current tara
        /// again. The method is `async void`, so callers go on before the data has arrived. After a
        /// network error, the dialog's result decides whether the method calls itself again.
        /// </summary>
        internal async void LoadCategory()
        {
            _app.MainView.SetLoading(true);
            TaraCategories.Clear();
            ResponseData<List<TaraCategory>> responseData = await _app.Net.GetTaraCategory();
            _app.MainView.SetLoading(false);
            if (!responseData.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(responseData))
                {
                    LoadCategory();
                }
            }
            else
            {
                for (int i = 0; i < responseData.Data.Count; i++)
                {
                    // The tree id of each category is its list index as text, and its tree path is
                    // the category name, with an empty string used when the name is null.
                    TaraCategories.Add(new TaraCategoryModel(responseData.Data[i], new TreePathId { TreeId = $"{i}", TreePath = responseData.Data[i].Name ?? "" }));
                }
                if (CurrentTara != null)
                {
                    bool found = false;
                    TaraSubCategoryModel selectedSubCategory = null;
                    foreach (TaraCategoryModel category in TaraCategories)
                    {
                        foreach (TaraSubCategoryModel subItem in category.TaraSubCategories)
                        {
                            TaraModel taraModel = subItem?.Taras?.FirstOrDefault(x => x.Id == CurrentTara.Id);
                            if (taraModel != null)
                            {
                                taraModel.IsSelected = true;
                                found = true;
                                selectedSubCategory = subItem;
                                break;
                            }
                        }
                        // The `break` above leaves only the subcategory loop, so `found` is
                        // checked here to expand the category and the subcategory and then stop
                        // the outer loop too.
                        if (found)
                        {
                            category.IsExpanded = found;
                            selectedSubCategory.IsExpanded = found;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a tara on the server after the user confirms. A failed call can be retried from
        /// the error dialog by calling the command method again.
        /// </summary>
        [RelayCommand]
        private async Task Delete(object selectedItem)
        {
            TaraModel tara = selectedItem as TaraModel;
            if (tara != null && _app.ShowDialogConfirm(Properties.Resources.view_remove_prompt))
            {
                _app.MainView.SetLoading(true);
                ResponseData<object> responseData = await _app.Net.TaraDelete(tara);
                _app.MainView.SetLoading(false);
                if (!responseData.IsSuccessful)
                {
                    if (_app.ShowDialogNetworkError(responseData))
                    {
                        Delete(tara);
                    }
                }
                else
                {
                    // On success, only the first subcategory that holds the tara loses it, and the
                    // method returns right away.
                    foreach (TaraCategoryModel category in TaraCategories)
                    {
                        foreach (TaraSubCategoryModel subItem in category.TaraSubCategories)
                        {
                            TaraModel taraModel = subItem.Taras.FirstOrDefault(x => x.Id == tara.Id);
                            if (taraModel != null)
                            {
                                subItem.Taras.Remove(taraModel);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the edited prefix, weight and include rows, and keeps the loading indicator up
        /// until the `finally` block runs, whatever the path.
        /// </summary>
        [RelayCommand]
        private async Task Save(object obj)
        {
            _app.MainView.SetLoading(true);
            try
            {
                if (CheckForSave() && _app.ShowDialogConfirm(Properties.Resources.view_save_tara_prompt))
                {
                    // The form values are sent in a copy of TaraSource and reach TaraSource only
                    // after a successful save. The include list is rebuilt from the visible rows,
                    // and the placeholder "add" row is skipped.
                    Tara tara = new Tara { Id = CurrentTara.TaraSource.Id, Name = CurrentTara.TaraSource.Name, TaraTypeId = CurrentTara.TaraSource.TaraTypeId, Prefix = Utils.ToInt(TaraPrefix), Weight = GetWeight() };
                    foreach (InnerListModel item in GetInnerList())
                    {
                        tara.TaraIncludes.Add(new TaraInclude
                        {
                            Id = item.Id,
                            Count = Utils.ToInt(item.Count),
                            TaraId = tara.Id,
                            TaraIncludedId = item.SelectedTara.Id
                        });
                    }
                    // A retry from the error dialog calls `Save` again from the start, so the form
                    // is checked again and the user is asked to confirm again.
                    ResponseData<Tara> responseData = await _app.Net.TaraSave(tara);
                    if (!responseData.IsSuccessful)
                    {
                        if (_app.ShowDialogNetworkError(responseData))
                        {
                            await Save(obj);
                        }
                    }
                    else
                    {
                        // The source model is updated only after the server accepts the save, so
                        // `CheckChanges` compares against the saved values.
                        CurrentTara.TaraSource.Prefix = tara.Prefix;
                        CurrentTara.TaraSource.Weight = tara.Weight;
                        CurrentTara.TaraSource.TaraIncludes = tara.TaraIncludes;
                        // Reloading the tree brings in the new state from the server.
                        // `LoadCategory` then selects the current tara again.
                        LoadCategory();
                        CheckChanges();
                    }
                }
            }
            finally
            {
                _app.MainView.SetLoading(false);
            }
        }

        /// <summary>
        /// Returns a copied list of the real rows. This lets callers count the rows and search them
        /// without meeting the placeholder.
        /// </summary>
        private IEnumerable<InnerListModel> GetInnerList()
        {
            return InnerList.Where(x => !x.IsAdd).ToList();
        }

        /// <summary>
        /// Removes an include row after the user confirms. The row stops raising events here and
        /// frees its chosen tara.
        /// </summary>
        [RelayCommand]
        private void DeleteInner(object obj)
        {
            InnerListModel row = obj as InnerListModel;
            if (row != null && _app.ShowDialogConfirm(Properties.Resources.view_delete_inner_tara_prompt))
            {
                row.PropertyChanged -= InnerRow_PropertyChanged;
                if (selectedIncludedTara.ContainsKey(row.Guid))
                {
                    selectedIncludedTara.Remove(row.Guid);
                }
                InnerList.Remove(row);
                // The other rows get new lists only when the removed row had a tara chosen,
                // because only then can that tara become selectable again.
                if (row.SelectedTara != null)
                {
                    UpdateListsForSelect();
                }
                CheckChanges();
            }
        }

        /// <summary>
        /// Turns the clicked placeholder row into a real row and puts a new placeholder at the top.
        /// </summary>
        [RelayCommand]
        private void AddInner(object obj)
        {
            InnerListModel row = obj as InnerListModel;
            // A row is added only while there are more candidate taras than real rows. With 3
            // candidates and 3 rows, nothing happens.
            if (row != null && taraSelect?.Count > GetInnerList().Count())
            {
                List<IdNameModel> listForSelect = GetListForSelect();
                row.IsAdd = false;
                // The new row is offered only the candidates that no other row has chosen yet, and
                // it starts with nothing chosen.
                row.UpdateTaraForSelect(listForSelect, null);
                row.PropertyChanged += InnerRow_PropertyChanged;
                InnerList.Insert(0, new InnerListModel
                {
                    IsAdd = true
                });
                CheckChanges();
            }
        }

        /// <summary>
        /// Converts the displayed weight to kilograms for saving. For example, "250" in grams gives
        /// 0.25.
        /// </summary>
        private double GetWeight()
        {
            if (UnitType?.Id == 2)
            {
                return Utils.ToDouble(OwnWeight) / 1000.0;
            }
            return Utils.ToDouble(OwnWeight);
        }

        /// <summary>
        /// Refuses to save when the weight or the prefix is empty, or when a real include row has
        /// no tara or a count that converts to 0. In each of these cases it shows an alert.
        /// </summary>
        private bool CheckForSave()
        {
            if (string.IsNullOrEmpty(OwnWeight) || string.IsNullOrEmpty(TaraPrefix) || InnerList.Any(x => !x.IsAdd && (Utils.ToInt(x.Count) == 0 || x.SelectedTara == null)))
            {
                _app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called when the tree selection changes. All editing state is cleared first, so nothing
        /// from the previous tara is carried over.
        /// </summary>
        internal void SelectedItemChanged(object selectedItem)
        {
            SelectedPath = ((TaraBaseModel)selectedItem).TreePathId.TreePath;
            VisibilityTara = Visibility.Hidden;
            VisibilityDelete = Visibility.Hidden;
            TaraInnerVisibility = Visibility.Hidden;
            CurrentTara = null;
            IsChangeData = false;
            selectedIncludedTara.Clear();
            InnerList.Clear();
            TaraModel taraModel = selectedItem as TaraModel;
            if (taraModel != null)
            {
                if (taraModel.IsAdd)
                {
                    // The selected node is the "add" placeholder, so a name is asked for. An empty
                    // result or a cancel only clears the selection of the placeholder.
                    string name = _app.ShowDialogInput(Properties.Resources.view_taras_add_tara_prompt, "", 20);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Names must be unique among the taras of subcategories that share the
                        // placeholder's `ParentId`. The check compares the exact text of `Title`.
                        if (NameExist(name, taraModel.ParentId))
                        {
                            _app.ShowDialogAlert(Properties.Resources.view_taras_name_exist);
                            taraModel.IsSelected = false;
                            return;
                        }
                        // This call is not awaited, so the method returns while the tara is being
                        // created. The new tara is selected once the server answers.
                        AddNewTaraAsync(taraModel, name);
                        return;
                    }
                    taraModel.IsSelected = false;
                    return;
                }
                VisibilityTara = Visibility.Visible;
                VisibilityDelete = Visibility.Visible;
                CurrentTara = taraModel;
                // Only taras above level 1 can include other taras, so only they show the include
                // section and load its lists.
                TaraInnerVisibility = ((CurrentTara.Level > 1) ? Visibility.Visible : Visibility.Hidden);
                if (CurrentTara.Level > 1)
                {
                    UpdateTaraForSelect();
                    InitIncludeList();
                }
                CheckChanges();
            }
        }

        private bool NameExist(string name, int parentId)
        {
            foreach (TaraCategoryModel category in TaraCategories)
            {
                foreach (TaraSubCategoryModel subItem in category.TaraSubCategories)
                {
                    if (subItem.ParentId == parentId && subItem?.Taras?.Any(x => x.Title == name) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the include editor from the saved includes, with the placeholder row first.
        /// `taraSelect` must already be set, which `SelectedItemChanged` does by calling
        /// `UpdateTaraForSelect` first.
        /// </summary>
        private void InitIncludeList()
        {
            InnerList.Clear();
            InnerList.Add(new InnerListModel
            {
                IsAdd = true
            });
            foreach (TaraInclude taraInclude in CurrentTara.TaraSource.TaraIncludes)
            {
                InnerListModel innerListModel = new InnerListModel(taraInclude);
                // An include whose tara is not among the candidates is shown with nothing chosen
                // and is left out of `selectedIncludedTara`.
                IdNameModel idNameModel = taraSelect.FirstOrDefault(x => x.Id == taraInclude.TaraIncludedId);
                innerListModel.UpdateTaraForSelect(taraSelect, idNameModel);
                innerListModel.PropertyChanged += InnerRow_PropertyChanged;
                InnerList.Add(innerListModel);
                if (idNameModel != null)
                {
                    UpdateSelectIncludedTara(innerListModel);
                }
            }
            // Each row starts with the full candidate list, and this call then narrows every row
            // to its own choice plus the taras that no row has taken.
            UpdateListsForSelect();
        }

        /// <summary>
        /// A level 2 tara may include level 1 taras, and a level 3 tara may include level 2 taras.
        /// At any other level, `taraSelect` keeps its previous contents.
        /// </summary>
        private void UpdateTaraForSelect()
        {
            if (CurrentTara?.Level > 1)
            {
                switch (CurrentTara.Level)
                {
                    case 2:
                        taraSelect = GetTaraByLevel(1);
                        break;
                    case 3:
                        taraSelect = GetTaraByLevel(2);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles edits in include rows. When a choice is new or changed, the lists of all rows
        /// are refreshed, and any change of tara or count reruns `CheckChanges`.
        /// </summary>
        private void InnerRow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The refresh itself replaces the lists and selections of the rows, which raises this
            // event again. The guard makes those nested events do nothing.
            if (isProccess)
            {
                return;
            }
            if (e.PropertyName == "SelectedTara")
            {
                InnerListModel innerListModel = sender as InnerListModel;
                if (innerListModel != null && innerListModel.SelectedTara != null && UpdateSelectIncludedTara(innerListModel))
                {
                    isProccess = true;
                    UpdateListsForSelect();
                    isProccess = false;
                }
            }
            if (e.PropertyName == "SelectedTara" || e.PropertyName == "Count")
            {
                CheckChanges();
            }
        }

        /// <summary>
        /// Gives every real row a sorted list of the taras that are still free, plus its own
        /// choice. With candidates A, B and C, where row 1 has A and row 2 has B, row 1 offers A
        /// and C and row 2 offers B and C.
        /// </summary>
        private void UpdateListsForSelect()
        {
            isProccess = true;
            foreach (InnerListModel item in GetInnerList())
            {
                List<IdNameModel> list = GetListForSelect();
                IdNameModel selectedTara = item.SelectedTara;
                if (selectedTara != null)
                {
                    list.Add(selectedTara);
                }
                list = (from x in list
                        orderby x.Name
                        select x).ToList();
                item.UpdateTaraForSelect(list, selectedTara);
            }
            isProccess = false;
        }

        /// <summary>
        /// Records the tara chosen in a row. It returns true when the row had no entry yet or when
        /// its tara id changed, which tells the caller to refresh the other rows.
        /// </summary>
        private bool UpdateSelectIncludedTara(InnerListModel row)
        {
            if (row.SelectedTara == null)
            {
                return false;
            }
            if (!selectedIncludedTara.ContainsKey(row.Guid))
            {
                selectedIncludedTara.Add(row.Guid, row.SelectedTara.Id);
                return true;
            }
            bool changed = selectedIncludedTara[row.Guid] != row.SelectedTara.Id;
            selectedIncludedTara[row.Guid] = row.SelectedTara.Id;
            return changed;
        }

        /// <summary>
        /// Returns the candidates whose ids no row has taken. It returns null while `taraSelect` is
        /// null.
        /// </summary>
        private List<IdNameModel> GetListForSelect()
        {
            List<int> selectedIds = selectedIncludedTara.Select(x => x.Value).ToList();
            if (taraSelect == null)
            {
                return null;
            }
            return taraSelect.Where(x => !selectedIds.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Returns the non-placeholder taras of the given level from the first subcategory that
        /// holds any tara of that level. Taras of that level in later subcategories are not
        /// included. If no subcategory matches, it returns an empty list.
        /// </summary>
        private List<IdNameModel> GetTaraByLevel(int level)
        {
            foreach (TaraCategoryModel category in TaraCategories)
            {
                foreach (TaraSubCategoryModel subItem in category.TaraSubCategories)
                {
                    if (subItem?.Taras?.Any(x => x.Level == level) == true)
                    {
                        return (from x in subItem.Taras.Where(x => x.Level == level && !x.IsAdd)
                                select new IdNameModel
                                {
                                    Id = x.Id,
                                    Name = x.Title
                                }).ToList();
                    }
                }
            }
            return new List<IdNameModel>();
        }

        /// <summary>
        /// Creates a tara on the server, placed under the placeholder's `ParentId`, and then
        /// inserts it into the matching subcategory of the tree and selects it. A retry from the
        /// error dialog starts the whole call again.
        /// </summary>
        private async Task AddNewTaraAsync(TaraModel tara, string name)
        {
            _app.MainView.SetLoading(true);
            ResponseData<Tara> responseData = await _app.Net.TaraAdd(new Tara()
            {
                Name = name,
                TaraTypeId = tara.ParentId,
            });
            _app.MainView.SetLoading(false);
            if (!responseData.IsSuccessful)
            {
                if (_app.ShowDialogNetworkError(responseData))
                {
                    AddNewTaraAsync(tara, name);
                }
            }
            else
            {
                GetParentTara(tara)?.AddTara(responseData.Data, isSelect: true);
            }
        }

        /// <summary>
        /// Finds the subcategory of a tree node from its tree ids, where the first id is the
        /// category index and the second is the subcategory index. It returns null when there are
        /// fewer than two ids or either index is out of range.
        /// </summary>
        private TaraSubCategoryModel GetParentTara(TaraModel tara)
        {
            List<int> treeIds = tara.TreePathId.GetTreeIds();
            if (treeIds.Count > 0 && TaraCategories.Count > treeIds[0])
            {
                TaraCategoryModel taraCategoryModel = TaraCategories[treeIds[0]];
                if (taraCategoryModel != null && treeIds.Count > 1 && taraCategoryModel.TaraSubCategories.Count > treeIds[1])
                {
                    return taraCategoryModel.TaraSubCategories[treeIds[1]];
                }
            }
            return null;
        }

        /// <summary>
        /// Sets `IsChangeData` by comparing the form with `TaraSource`. It checks the prefix first,
        /// then the weight converted to kilograms, and for taras above level 1 it also checks the
        /// include rows.
        /// </summary>
        private void CheckChanges()
        {
            bool changed = false;
            if (CurrentTara?.TaraSource != null)
            {
                if (CurrentTara.TaraSource.Prefix != Utils.ToInt(TaraPrefix))
                {
                    changed = true;
                }
                else if (OwnWeight?.Length > 0)
                {
                    // The weight is compared as an exact double. For example, "500" in grams
                    // becomes 0.5 and matches a stored 0.5.
                    double weight = ((UnitType?.Id == 2) ? (Utils.ToDouble(OwnWeight) / 1000.0) : Utils.ToDouble(OwnWeight));
                    if (CurrentTara.TaraSource.Weight != weight)
                    {
                        changed = true;
                    }
                }
                // Include rows count as changed when their number differs from the saved includes,
                // when any row is new (`Id` 0), or when a saved include has no row with the same
                // `Id` or its count or tara differs.
                if (CurrentTara.Level > 1 && !changed && CurrentTara.TaraSource.TaraIncludes != null)
                {
                    IEnumerable<InnerListModel> innerList = GetInnerList();
                    if (CurrentTara.TaraSource.TaraIncludes.Count != innerList.Count())
                    {
                        changed = true;
                    }
                    else if (innerList.Any(x => x.Id == 0))
                    {
                        changed = true;
                    }
                    else
                    {
                        foreach (TaraInclude item in CurrentTara.TaraSource.TaraIncludes)
                        {
                            InnerListModel innerListModel = innerList.FirstOrDefault(x => x.Id == item.Id);
                            if (innerListModel != null)
                            {
                                if (Utils.ToInt(innerListModel.Count) == item.Count && innerListModel.SelectedTara?.Id == item.TaraIncludedId)
                                {
                                    continue;
                                }
                                changed = true;
                            }
                            else
                            {
                                changed = true;
                            }
                        }
                    }
                }
            }
            // The result also feeds `VisibilitySave`, so the save button appears only while the
            // form differs from the saved tara.
            IsChangeData = changed;
        }

        partial void OnOwnWeightChanged(string oldValue, string newValue)
        {
            if (!RuleOwnWeight(newValue))
            {
                // Rejected input is replaced by the previous text. That assignment runs this hook
                // again with the old value, which then passes and reruns `CheckChanges`.
                OwnWeight = oldValue;
            }
            else
            {
                CheckChanges();
            }
        }

        partial void OnTaraPrefixChanged(string oldValue, string newValue)
        {
            if (!RulePrefix(newValue))
            {
                // As with the weight, an invalid prefix is replaced by the previous value, and no
                // change check runs for the rejected text.
                TaraPrefix = oldValue;
            }
            else
            {
                CheckChanges();
            }
        }

        /// <summary>
        /// The displayed number is converted to the new unit so the weight stays the same, in whole
        /// grams: 1.5 kg becomes "1500" g. A value of zero or below is left as it is.
        /// </summary>
        partial void OnUnitTypeChanged(Unit value)
        {
            if (OwnWeight?.Length > 0)
            {
                double weight = Utils.ToDouble(OwnWeight);
                if (weight > 0.0)
                {
                    // Changing to grams rounds to a whole number, so 0.2504 kg gives "250".
                    // Changing to kilograms divides by 1000, so "250" g gives "0.25". The new text
                    // then passes through `OnOwnWeightChanged` and its validation.
                    OwnWeight = ((value.Id == 2) ? Math.Round(weight * 1000.0).ToString() : (weight / 1000.0).ToString());
                }
            }
        }
    }
}

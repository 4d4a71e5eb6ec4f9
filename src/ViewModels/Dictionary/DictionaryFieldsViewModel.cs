/*
 * View model for a dictionary screen of fields, their parts and the rows inside parts, plus an
 * editor for one selected row's plant count and plant sort. Each server call goes through _app.Net
 * between loading on and off, and on failure shows the network error dialog, repeating the same
 * call whenever the user chooses to retry. GetPlantsAsync must run before SelectRow, because a
 * row's type is found by searching the loaded PlantTypes for its sort. SelectRow fills the
 * editable properties from the row, and every later edit runs CheckChanges, which compares them
 * with CurrentRow to show or hide the save button. SaveRow validates, asks for confirmation, sends
 * a copy and only then writes the values into CurrentRow.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using CalriTia.Domain.Fields;
using CalriTia.Domain.Plants;
using CalriTia.Presentation.Views.Dictionary;

namespace CalriTia.ViewModels.Dictionary {
    public class DictionaryFieldsViewModel : ViewModelBase {
        private readonly App _app = App.Instance;
        /// <summary>
        /// Matches any run of non-digit characters, so "15" and "" do not match while "1.5" or "-3"
        /// do; a match means the count text is rejected.
        /// </summary>
        private readonly Regex _nonDigitRegex = new("[^0-9]+");
        /// <summary>
        /// Starts as null despite the null-forgiving initializer and is only filled by UpdateTypes,
        /// so readers of PlantTypes and PlantSorts must handle null.
        /// </summary>
        private CollectionView _plantTypes = null!;
        private CollectionView _plantSorts = null!;
        private PlantType? _selectedType;
        private PlantSort? _selectedSort;

        public DictionaryFieldsViewModel() {
            SaveRowCommand = new RelayCommand(SaveRow);
        }


        #region Properties

        public RelayCommand SaveRowCommand { get; private set; }

        public List<Field>? FieldsSource { get; private set; }
        private string? countPlantsInRow;
        private bool isChangeData;

        public bool IsChangeData {
            get => isChangeData;
            private set {
                isChangeData = value;
                OnPropertyChanged(nameof(IsVisibleSave));
            }
        }

        public Visibility IsVisibleSave => IsChangeData ? Visibility.Visible : Visibility.Hidden;

        public string? CountPlantsInRow {
            get => countPlantsInRow;
            set {
                // Text containing a non-digit is ignored and the stored value stays as it was;
                // null and digit-only strings are stored and then compared with the row.
                if (countPlantsInRow != value && !RuleCountPlantsInRow(value)) {
                    countPlantsInRow = value;
                    OnPropertyChanged(nameof(CountPlantsInRow));
                    CheckChanges();
                }
            }
        }

        public CollectionView? PlantTypes {
            get => _plantTypes;
            set {
                if (_plantTypes == value)
                    return;
                _plantTypes = value!;
                // A new type list makes the old sort list meaningless, so it is dropped along with
                // it.
                PlantSorts = null;
                OnPropertyChanged(nameof(PlantTypes));
            }
        }
        public CollectionView? PlantSorts {
            get => _plantSorts;
            set {
                if (_plantSorts == value)
                    return;
                _plantSorts = value!;
                OnPropertyChanged(nameof(PlantSorts));
            }
        }
        public PlantType? SelectedType {
            get => _selectedType;
            set {
                if (_selectedType == value)
                    return;
                _selectedType = value;
                // Sorts are rebuilt and SelectedSort cleared before SelectedType is announced, so
                // a sort from the previous type never stays selected.
                UpdateSorts(_selectedType);
                OnPropertyChanged(nameof(SelectedType));
            }
        }
        /// <summary>
        /// Выбранная Строка
        /// </summary>
        public FieldRow CurrentRow { get; private set; } = null!;
        /// <summary>
        /// Выбранный Id Grasp'a
        /// </summary>
        public int CurrentPartId { get; private set; }

        public PlantSort? SelectedSort {
            get => _selectedSort;
            set {
                if (_selectedSort == value)
                    return;
                // Null is allowed here; the resets from UpdateSorts and SelectRow also pass
                // through this setter and rerun CheckChanges.
                _selectedSort = value!;
                OnPropertyChanged(nameof(SelectedSort));
                CheckChanges();
            }
        }

        #endregion

        //==========================================================

        #region Запросы к БД

        public async Task<List<Field>?> GetFieldsAsync() {
            // Cleared before the request, so after a failure that the user does not retry,
            // FieldsSource is null rather than the old list.
            FieldsSource = null;
            _app.MainView.SetLoading(true);
            var result = await _app.Net.GetFields();
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                // On retry the result of the repeated call is returned to the caller.
                if (_app.ShowDialogNetworkError(result, true)) return await GetFieldsAsync();
                return null;
            }
            FieldsSource = result.Data;
            return result.Data;
        }

        internal async Task<Field?> AddFieldAsync(string name) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.AddFieldAsync(name);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                // The retried add's result is what this call reports to its caller.
                if (_app.ShowDialogNetworkError(result, true)) return await AddFieldAsync(name);
                return null;
            }
            return result.Data;
        }

        internal async Task<bool> DeleteFieldAsync(Field field) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.DeleteFieldAsync(field.Id);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                // Each retry opens a new dialog after another failure, so the recursion ends only
                // on success or when the user declines.
                if (_app.ShowDialogNetworkError(result, true)) return await DeleteFieldAsync(field);
                return false;
            }
            return true;
        }

        internal async Task<FieldPart?> AddPartAsync(Field field, string name) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.AddPartAsync(field, name);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                if (_app.ShowDialogNetworkError(result, true)) return await AddPartAsync(field, name);
                return null;
            }
            return result.Data;
        }

        internal async Task<bool> DeletePartAsync(FieldPart part) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.DeletePartAsync(part.Id);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                if (_app.ShowDialogNetworkError(result, true)) return await DeletePartAsync(part);
                return false;
            }
            return true;
        }

        internal async Task<FieldRow?> AddRowAsync(FieldPart part, string name) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.AddRowAsync(part, name);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                if (_app.ShowDialogNetworkError(result, true)) return await AddRowAsync(part, name);
                return null;
            }
            return result.Data;
        }

        internal async Task<bool> DeleteRowAsync(FieldRow row) {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.DeleteRowAsync(row.Id);
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                if (_app.ShowDialogNetworkError(result, true)) return await DeleteRowAsync(row);
                return false;
            }
            return true;
        }

        public async Task<bool> GetPlantsAsync() {
            _app.MainView.SetLoading(true);
            var result = await _app.Net.GetPlants();
            _app.MainView.SetLoading(false);
            if (!result.IsSuccessful) {
                if (_app.ShowDialogNetworkError(result, true)) return await GetPlantsAsync();
                return false;
            }
            // Success is assumed to carry data; the categories are flattened into the type list.
            UpdateTypes(result.Data!);
            return true;
        }

        public async void SaveRow(object obj) {
            // Loading starts before validation so that the finally block also turns it off after
            // the early returns for invalid input or a declined confirmation.
            _app.MainView.SetLoading(true);
            var retried = false;
            try {
                if (!CheckForSave()) return;
                if (!_app.ShowDialogConfirm(Properties.Resources.view_save_row_prompt)) return;
                // The new values go to the server in a copy and reach the row only after a
                // successful save, so after a failed save the row still holds the saved values.
                var row = new FieldRow { Id = CurrentRow.Id, Name = CurrentRow.Name, Count = Utils.ToInt(CountPlantsInRow), PlantSortId = SelectedSort!.Id };
                var result = await _app.Net.SaveRow(row, CurrentPartId);
                if (!result.IsSuccessful) {
                    // The retry runs fire-and-forget inside async void and clears the loading state
                    // itself when it ends, so the finally below leaves it on.
                    if (_app.ShowDialogNetworkError(result, true)) {
                        retried = true;
                        SaveRow(obj);
                    }
                    return;
                }
                // With the saved values copied into CurrentRow, CheckChanges compares the editor
                // against what was just stored.
                CurrentRow.Count = row.Count;
                CurrentRow.PlantSortId = row.PlantSortId;
                CheckChanges();
            } finally {
                if (!retried) _app.MainView.SetLoading(false);
            }
        }

        #endregion

        //==========================================================

        private void UpdateTypes(List<PlantCategory> data) {
            // Types from all categories go into one list, kept in category order and then in each
            // category's own order.
            IList<PlantType> types = new List<PlantType>();
            foreach (var category in data) {
                foreach (var type in category.PlantTypes) {
                    types.Add(type);
                }
            }
            PlantTypes = new CollectionView(types);
        }

        private void UpdateSorts(PlantType? selectedType) {
            SelectedSort = null;
            PlantSorts = null;
            // A null type, a type with a null sort list or one with no sorts leaves PlantSorts
            // null.
            if (!(selectedType?.PlantSorts?.Count > 0)) return;
            IList<PlantSort> sorts = new List<PlantSort>();
            foreach (var sort in selectedType!.PlantSorts!) {
                sorts.Add(sort);
            }
            PlantSorts = new CollectionView(sorts);
            SelectedSort = null;
        }

        private bool CheckForSave() {
            // A missing sort or a count that converts to zero or less stops the save with an
            // alert, before any confirmation or network call.
            if (SelectedSort is null || Utils.ToInt(CountPlantsInRow) <= 0) {
                _app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Thin pass-throughs that let the view reach the application's logging and dialogs through
        /// this view model.
        /// </summary>
        internal void Log(string text) => _app.Warn(text);    
        internal string? ShowDialogInput(string message, int maxLength) => _app.ShowDialogInput(message, maxLength: maxLength);
        internal bool ShowDialogConfirm(string msg) => _app.ShowDialogConfirm(msg);
        internal bool ShowDialogAlert(string msg) => _app.ShowDialogAlert(msg);

        /// <summary>
        /// Выбор строки, обновление CurrentRow, SelectedSort, SelectedType
        /// </summary>
        internal void SelectRow(FieldRow? row, int partId) {
            // Null is accepted, and CurrentRow then holds null, which CheckChanges checks for; the
            // resets below run against the new row.
            CurrentRow = row!;
            CurrentPartId = partId;
            CountPlantsInRow = null;
            SelectedSort = null;
            // Clearing the type also clears the sort list through UpdateSorts.
            SelectedType = null;
            if (row is null) return;
            if (row.PlantSortId is null) return;
            var type = GetPlantTypeBySort(row.PlantSortId.Value);
            if (type is not null) {
                // The type must be set before the sort, because setting the type rebuilds the sort
                // list and clears SelectedSort.
                SelectedType = type;
                SelectedSort = type.PlantSorts!.FirstOrDefault(x => x.Id == row.PlantSortId);
            }
            CountPlantsInRow = row.Count.ToString();
        }

        /// <summary>
        /// Находим тип по сорту
        /// </summary>
        private PlantType? GetPlantTypeBySort(int plantSortId) {
            // Returns the first type whose sort list holds the id, or null when no types are
            // loaded or none match; each type's PlantSorts is assumed non-null here.
            var types = PlantTypes?.Cast<PlantType>().ToList();
            if (types?.Count > 0) {
                foreach (var type in types!) {
                    if (type.PlantSorts!.Any(x => x.Id == plantSortId)) {
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Сравниваем данные: Строки с выборанными данными. IsChanged
        /// </summary>
        private void CheckChanges() {
            var changed = false;
            if (CurrentRow != null) {
                // Example: the row has count 10 and sort 5 of type 2; entering 12 flags a change
                // at once, while keeping 10 and picking sort 7 of type 2 matches the type but
                // fails 5 == 7, so it is flagged too.
                if (Utils.ToInt(countPlantsInRow) != CurrentRow.Count) changed = true;  // Сравниваем кол-во
                else {
                    // A row without a sort is looked up with id 0; when no type matches and no sort
                    // is picked, only the count decides whether the row changed.
                    var type = GetPlantTypeBySort(CurrentRow.PlantSortId ?? 0);
                    if (type != null || SelectedSort != null) 
                        if (!(type?.Id == SelectedType?.Id && CurrentRow.PlantSortId == SelectedSort?.Id)) changed = true;
                }
            }
            IsChangeData = changed;
        }

        /// <summary>
        /// List item that carries the field it shows.
        /// </summary>
        public class ItemField : ViewDictionaryBase.ItemBase {
            public Field Field { get; init; } = null!;
        }

        /// <summary>
        /// List item for a part, keeping its owning field next to it.
        /// </summary>
        public class ItemPart : ViewDictionaryBase.ItemBase {
            public Field Field { get; init; } = null!;
            public FieldPart Part { get; init; } = null!;
        }

        /// <summary>
        /// List item for a row, keeping its owning part next to it.
        /// </summary>
        public class ItemRow : ViewDictionaryBase.ItemBase {
            public FieldPart Part { get; init; } = null!;
            public FieldRow Row { get; init; } = null!;
        }

        /// <summary>
        /// True means the text is invalid because it contains a non-digit; null and "" return false
        /// and so are accepted by the CountPlantsInRow setter.
        /// </summary>
        internal bool RuleCountPlantsInRow(string? text) {
            if (text is null) return false;
            return _nonDigitRegex.IsMatch(text);
        }

    }
}

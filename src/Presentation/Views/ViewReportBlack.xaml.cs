/*
 * Shows a worker report under one of three filters, lets the user tick rows, and applies bulk
 * actions to the ticked workers. LoadData picks a GET endpoint from SelectedFilter (and the year
 * for filter 1). ViewData turns the JSON "data" array into ViewRow items on a background task and
 * binds them to MyGrid. RefreshButtons enables the bulk action buttons once a row with a positive
 * WorkerId is ticked. Each bulk action fetches every ticked worker from /hr/getworker, changes one
 * field in its dictionary and posts it back to /hr/editworker, one worker at a time, stopping at
 * the first failure; viewRows is the state all these steps share.
 */
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using static CalriTia.App;
using CalriTia.Properties;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Selection = System.Windows.Controls.Primitives.Selector;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;

namespace CalriTia.Presentation.Views
{
    public partial class ViewReportBlack : UserControl, IDisposable, IView
    {
        /// <summary>
        /// Application instance used here for configuration, network requests, dialogs, logging and
        /// navigation.
        /// </summary>
        private readonly App app = Instance;
        /// <summary>
        /// Together with _lastHeaderClicked, remembers the previous sort so that clicking the same
        /// header again flips Ascending to Descending.
        /// </summary>
        private ListSortDirection _lastDirection;
        private GridViewColumnHeader? _lastHeaderClicked;
        /// <summary>
        /// Index copied from ComboFilter: 0 requests workers with a card warning, 1 the yearly
        /// report for SelectedYear, 2 workers in the black list.
        /// </summary>
        private int SelectedFilter;
        /// <summary>
        /// Rows from the last load; set to null at the start of each load, which RefreshButtons
        /// counts as zero ticked rows.
        /// </summary>
        private List<ViewRow>? viewRows;

        /// <summary>
        /// Year stored in the Tag of the selected ComboYear item; falls back to the current year
        /// when no item with an int Tag is selected.
        /// </summary>
        private int SelectedYear
        {
            get
            {
                if (ComboYear.SelectedItem is ComboBoxItem item && item.Tag is int year)
                    return year;

                return DateTime.Now.Year;
            }
        }
        #region IView

        /// <summary>
        /// Fills ComboYear with the current year (labelled with a resource string instead of the
        /// number) and the year before, and selects the current one.
        /// </summary>
        public ViewReportBlack()
        {
            app.Warn("ViewReportBlack()");
            InitializeComponent();
            
            // Setting the index may raise ComboFilter_SelectionChanged, which copies it into
            // SelectedFilter and sets ComboYear's enabled state.
            ComboFilter.SelectedIndex = 0;

            // The grid stays hidden until a load produces rows.
            MyGrid.Visibility = Visibility.Collapsed;
            // y runs from the current year down to the previous year, so exactly two items are
            // added.
            for (var y = DateTime.Now.Year; y >= DateTime.Now.Year - 1; y--)
            {
                ComboYear.Items.Add(new ComboBoxItem
                {
                    Content = y == DateTime.Now.Year ? Properties.Resources.report_black_current_year_title : y.ToString(),
                    Tag = y
                });
            }

            // Selecting the first item makes SelectedYear return the current year until the user
            // changes it.
            ComboYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Only logs; the view holds nothing that needs releasing here.
        /// </summary>
        public void Dispose()
        {
            app.Warn("~ViewReportBlack()");
        }

        public IMenu GetMenu()
        {
            return new MenuReports();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Requests the report for the current filter and shows the grid only when at least one row
        /// was built; otherwise the not-found text stays visible.
        /// </summary>
        private async Task LoadData()
        {
            // Cleared before RefreshButtons so the bulk action buttons are disabled while a load
            // is running.
            viewRows = null;

            RefreshButtons();

            TextNotFound.Visibility = Visibility.Collapsed;
            MyGrid.Visibility = Visibility.Collapsed;

            app.MainView.SetLoading(true);

            NetworkRequest? request = null;
            // Filter 0 and 2 use the same workers endpoint with different flags; filter 1 uses the
            // report endpoint with the selected year.
            if (SelectedFilter == 0)
            {
                request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkers")
                    .AddParameter("is_card_warning", "1");
            }
            else if (SelectedFilter == 1)
            {
                request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/workerreportblack")
                    .AddParameter("year", SelectedYear.ToString());
            }
            else if (SelectedFilter == 2)
            {
                request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkers")
                    .AddParameter("in_black_list", "1");
            }

            var result = await app.Net.Request(request!);

            app.MainView.SetLoading(false);

            // Defaults to the not-found text so a failed request leaves that message rather than
            // an empty grid.
            MyGrid.Visibility = Visibility.Collapsed;
            TextNotFound.Visibility = Visibility.Visible;

            if (result.Success)
            {
                app.MainView.SetLoading(true);
                await ViewData(result.Json);

                app.MainView.SetLoading(false);
                // The null-conditional makes a null list count as no results.
                if (viewRows?.Count > 0)
                {
                    MyGrid.Visibility = Visibility.Visible;
                    TextNotFound.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MyGrid.Visibility = Visibility.Collapsed;
                    TextNotFound.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // If the user chooses to retry in the error dialog, the whole load starts again
                // from the top.
                if (app.ShowDialogNetworkError(result))
                    LoadData();
            }
        }

        /// <summary>
        /// Builds viewRows from json["data"] on a background task, then binds them to MyGrid after
        /// the await. Returns true in every path.
        /// </summary>
        private async Task<bool> ViewData(JObject json)
        {
            var result = await Task.Factory.StartNew(() =>
            {
                var array = Utils.GetArray(json, "data");

                int count = array?.Count ?? 0;

                // A new list is assigned even when "data" is empty or missing, so the grid is
                // rebound to an empty list.
                viewRows = new List<ViewRow>();
                if (count <= 0)
                    return true;

                foreach (var e in array!)
                {
                    var workerId = Utils.GetInt(e, "id")!;
                    var lastname = Utils.GetString(e, "lastname")!;
                    var firstname = Utils.GetString(e, "name")!;
                    var parentname = Utils.GetString(e, "parentname")!;
                    var cardCode = Utils.GetString(e, "code")!;
                    var workDays = Utils.GetInt(e, "work_days");
                    var city = Utils.GetString(e, "addr_settlement")!;

                    var isInBlackList = Utils.GetBool(e, "in_black_list");
                    var isSms = Utils.GetBool(e, "is_sms");
                    var isCardWarning = Utils.GetBool(e, "is_card_warning");

                    // Only workers with work_days zero or below become rows; for example work_days
                    // 3 is skipped while 0 is kept.
                    if (workDays <= 0)
                    {
                        var row = new ViewRow
                        {
                            WorkerId = workerId,
                            WorkerFio = $"{lastname} {firstname} {parentname}",
                            WorkerCard = cardCode,
                            WorkerSettlement = city,
                            Statuses = string.Empty
                        };

                        // Statuses becomes a space-separated run of marker symbols: black list,
                        // SMS off, card warning, and, only in the yearly report, zero work days. A
                        // black-listed worker with SMS off gets the first two.
                        if (isInBlackList)
                            row.Statuses += "⚑ ";

                        if (!isSms)
                            row.Statuses += "🔇 ";

                        if (isCardWarning)
                            row.Statuses += "♠ ";

                        if (SelectedFilter == 1 && workDays == 0)
                            row.Statuses += "🚷 ";

                        viewRows.Add(row);
                    }
                }

                return true;
            });

            // Assigned after the await, so the grid is updated back on the calling context rather
            // than inside the background task.
            MyGrid.ItemsSource = viewRows;
            return result;
        }

        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void Grid_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // The sort key comes from the header TextBlock's Tag, else the column's
            // DisplayMemberBinding path, else the header text; clicks on the padding header are
            // ignored.
            if (e.OriginalSource is not GridViewColumnHeader headerClicked || headerClicked.Role == GridViewColumnHeaderRole.Padding)
                return;

            // The same header clicked while ascending turns descending; every other click,
            // including one on a new header, sorts ascending.
            var direction = headerClicked.Equals(_lastHeaderClicked) && _lastDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;

            var sortBy = (headerClicked.Content as TextBlock)?.Tag.ToString()
                             ?? (headerClicked.Column.DisplayMemberBinding as Binding)?.Path.Path
                             ?? headerClicked.Column.Header as string;

            app.Logger.Info($"sortBy: \"{sortBy}\"");

            Utils.Sort(MyGrid, sortBy, direction, new MySort(sortBy, direction == ListSortDirection.Ascending));

            // The clicked column shows an up or down arrow template, and the previously sorted
            // column loses its arrow below.
            headerClicked.Column.HeaderTemplate = direction == ListSortDirection.Ascending
                ? Resources["HeaderTemplateArrowUp"] as DataTemplate
                : Resources["HeaderTemplateArrowDown"] as DataTemplate;

            if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
            {
                _lastHeaderClicked.Column.HeaderTemplate = null;
            }

            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Rows without a positive WorkerId do not open a person card.
            if (MyGrid.SelectedItem is ViewRow item)
            {
                if (item.WorkerId > 0)
                    app.MainView.GoViewPersonCard(this, item.WorkerId);
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void CheckWorker_Checked(object sender, RoutedEventArgs e)
        {
            // The check box Tag carries the worker id; only positive ids trigger a button refresh.
            if (sender is CheckBox cb && cb.Tag is int workerId)
            {
                if (workerId > 0)
                    OnWorkerChecked(workerId, true);
            }
        }

        private void CheckWorker_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.Tag is int workerId)
            {
                if (workerId > 0)
                    OnWorkerChecked(workerId, false);
            }
        }

        private void OnWorkerChecked(int workerId, bool isChecked)
        {
            RefreshButtons();
        }

        /// <summary>
        /// Counts ticked rows with a positive WorkerId on a background task; the four bulk buttons
        /// are enabled together when the count is above zero, so one ticked row enables all four.
        /// </summary>
        private async void RefreshButtons()
        {
            int count = viewRows == null ? 0 : await Task.Factory.StartNew(() =>
                {
                    return viewRows.Count(o => o.IsChecked && o.WorkerId > 0);
                });

            ButtonSms.IsEnabled = ButtonUnsubscribe.IsEnabled = ButtonAnnul.IsEnabled = ButtonBlack.IsEnabled = count > 0;
        }

        private void ButtonAnnul_Click(object sender, RoutedEventArgs e)
        {
            if (app.ShowDialogConfirm("Ви дійсно бажаєте анулювати картки для обраних працівників?"))
            {
                BeginAnnul();
            }
        }

        private void ButtonUnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            if (app.ShowDialogConfirm("Ви дійсно бажаєте відписати від розсилки обраних працівників?"))
            {
                BeginUnsubscribe();
            }
        }

        /// <summary>
        /// Unsubscribes the ticked workers one by one and stops at the first failed result. The
        /// success alert needs the last processed request to have succeeded; a retry from the error
        /// dialog processes the whole selection again, including workers already done.
        /// </summary>
        private async void BeginUnsubscribe()
        {
            app.MainView.SetLoading(true);

            // Where is lazy, so the filtering actually runs during the foreach below, not inside
            // the background task.
            var rows = await Task.Factory.StartNew(() =>
            {
                return viewRows!.Where(o => o.IsChecked && o.WorkerId > 0);
            });

            NetworkResult? result = null;
            foreach (var row in rows)
            {
                result = await UnsubscribeWorker(row);
                if (!result.Success)
                    break;
            }

            app.MainView.SetLoading(false);

            if (result?.Success == true)
            {
                app.ShowDialogAlert("Успішно виконано!");
            }
            else
            {
                if (app.ShowDialogNetworkError(result))
                    BeginUnsubscribe();
            }
        }

        /// <summary>
        /// Same flow as BeginUnsubscribe, but annuls the cards of the ticked workers.
        /// </summary>
        private async void BeginAnnul()
        {
            app.MainView.SetLoading(true);

            var rows = await Task.Factory.StartNew(() =>
            {
                return viewRows!.Where(o => o.IsChecked && o.WorkerId > 0);
            });

            NetworkResult? result = null;
            foreach (var row in rows)
            {
                result = await AnnulWorker(row);
                if (!result.Success)
                    break;
            }

            app.MainView.SetLoading(false);

            if (result?.Success == true)
            {
                app.ShowDialogAlert("Успішно виконано!");
            }
            else
            {
                if (app.ShowDialogNetworkError(result))
                    BeginAnnul();
            }
        }

        /// <summary>
        /// Reads the full worker record, sets is_sms to false both through IsSms and directly in
        /// the dictionary, and posts the whole dictionary, so every other field goes back as
        /// fetched. A failed GET result is returned unchanged.
        /// </summary>
        private async Task<NetworkResult> UnsubscribeWorker(ViewRow row)
        {
            NetworkRequest? rq = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker")
              .AddParameter("worker_id", row.WorkerId.ToString());

            var result = await app.Net.Request(rq);
            if (result.Success)
            {
                var newWorker = new Domain.Worker(Utils.GetObject(result.Json, "data")!) { IsSms = false };

                var editedWorkerDict = newWorker.Dict;
                editedWorkerDict["is_sms"] = false;

                string json = JsonConvert.SerializeObject(editedWorkerDict);

                var rq2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", json);
                return await app.Net.Request(rq2);
            }

            return result;
        }

        /// <summary>
        /// Clears the worker's card by posting the fetched record with "card" set to null; a failed
        /// GET result is returned unchanged.
        /// </summary>
        private async Task<NetworkResult> AnnulWorker(ViewRow row)
        {
            NetworkRequest? rq = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker")
              .AddParameter("worker_id", row.WorkerId.ToString());

            var result = await app.Net.Request(rq);
            if (result.Success)
            {
                var newWorker = new Domain.Worker(Utils.GetObject(result.Json, "data")!);

                var editedWorkerDict = newWorker.Dict;
                editedWorkerDict["card"] = null;

                string json = JsonConvert.SerializeObject(editedWorkerDict);

                var rq2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", json);
                return await app.Net.Request(rq2);
            }

            return result;
        }

        private async void ButtonSms_Click(object sender, RoutedEventArgs e)
        {
            // ToList runs the query inside the background task, so the ids are collected before
            // the mailing view opens.
            var selectedIds = await Task.Factory.StartNew(() =>
            {
                return viewRows!.Where(o => o.IsChecked && o.WorkerId > 0).Select(o => o.WorkerId).ToList();
            });

            app.MainView.GoViewMailingNew(selectedIds);
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox)
                return;

            // An indeterminate header state (null IsChecked) counts as unchecked in the loop
            // below.
            app.Logger.Error($"{checkBox.IsChecked}");
            foreach (var row in viewRows!.Where(row => row.WorkerId > 0))
            {
                // The IsChecked setter raises PropertyChanged for each row, so bound check boxes
                // follow the header.
                row.IsChecked = checkBox.IsChecked == true;
            }

            RefreshButtons();
        }

        /// <summary>
        /// Changing the filter does not reload the data; ButtonSearch_Click does.
        /// </summary>
        private void ComboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedFilter = ComboFilter.SelectedIndex;

            OnFilterChanged();
        }

        private void OnFilterChanged()
        {
            // The year only matters for filter 1, and on filter 2 the black-list button removes
            // workers instead of adding them.
            ComboYear.IsEnabled = SelectedFilter == 1;

            ButtonBlack.Content = SelectedFilter == 2 ? "З чорного списку" : "В чорний список";
        }

        /// <summary>
        /// Same pattern as BeginAnnul written as a loop: each pass processes all ticked rows,
        /// leaves after the success alert, and repeats while the error dialog returns true.
        /// </summary>
        private async Task BeginBlack()
        {
            IEnumerable<ViewRow> rows;
            NetworkResult result;
            do
            {
                app.MainView.SetLoading(true);

                rows = await Task.Factory.StartNew(() =>
                {
                    return viewRows!.Where(o => o.IsChecked && o.WorkerId > 0);
                });

                // Reset each pass so a result from an earlier pass is not reused.
                result = null!;
                foreach (var row in rows)
                {
                    result = await BlackWorker(row);
                    if (!result.Success)
                        break;
                }

                app.MainView.SetLoading(false);

                if (result?.Success == true)
                {
                    app.ShowDialogAlert("Успішно виконано!");
                    break;
                }
            } while (app.ShowDialogNetworkError(result));
        }

        private async Task<NetworkResult> BlackWorker(ViewRow row)
        {
            NetworkRequest? rq = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker")
              .AddParameter("worker_id", row.WorkerId.ToString());

            var result = await app.Net.Request(rq);
            if (!result.Success)
                return result;

            var newWorker = new Domain.Worker(Utils.GetObject(result.Json, "data")!);

            var editedWorkerDict = newWorker.Dict;
            // True adds to the black list on filters 0 and 1; on filter 2 it is false, so the same
            // button removes workers from it.
            editedWorkerDict["in_black_list"] = SelectedFilter != 2;

            string json = JsonConvert.SerializeObject(editedWorkerDict);

            var rq2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", json);
            return await app.Net.Request(rq2);
        }

        private async void ButtonBlack_Click(object sender, RoutedEventArgs e)
        {
            // The question matches the button label set in OnFilterChanged.
            string question = SelectedFilter == 2
             ? "Ви дійсно бажаєте видалити обраних працівників з чорного списку?"
             : "Ви дійсно бажаєте додати обраних працівників в чорний список?";

            if (app.ShowDialogConfirm(question))
            {
                await BeginBlack();
            }
        }

        /// <summary>
        /// One grid row. Only IsChecked raises change notifications, so changes to the other
        /// properties after binding are not announced to the grid.
        /// </summary>
        public class ViewRow : INotifyPropertyChanged
        {
            private bool _isChecked;
            public int WorkerId { get; set; }
            public string? WorkerFio { get; set; }
            public string? WorkerCard { get; set; }
            public string? WorkerSettlement { get; set; }
            public string? Statuses { get; set; }
            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Gives a short id, name and checked text for logs and debugging.
            /// </summary>
            public override string ToString()
            {
                return $"[{WorkerId}] {WorkerFio} {IsChecked}";
            }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Comparer passed to Utils.Sort. Rows with WorkerId 0 go first, null values go after
        /// non-null ones, and strings, ints and floats compare by value in the chosen direction.
        /// Any other pair of types falls back to WorkerCard parsed as int, always ascending.
        /// </summary>
        private class MySort : IComparer
        {
            public MySort(string sortBy, bool asc)
            {
                SortBy = sortBy;
                Asc = asc;
            }

            private string SortBy { get; }
            private bool Asc { get; }

            public int Compare(object? x, object? y)
            {
                // Anything that is not a ViewRow compares as equal.
                if (x is not ViewRow a || y is not ViewRow b)
                    return 0;

                // Rows with WorkerId 0 are placed before the others whatever the direction.
                if (a.WorkerId == 0)
                    return -1;

                if (b.WorkerId == 0)
                    return 1;

                var propValueX = Utils.GetPropValue(a, SortBy);
                var propValueY = Utils.GetPropValue(b, SortBy);

                if (propValueX == null && propValueY == null)
                    return 0;

                // Nulls go after non-null values in both directions, because Asc is not applied
                // here.
                if (propValueX != null && propValueY == null)
                    return -1;

                if (propValueX == null && propValueY != null)
                    return 1;

                if (propValueX is string propValueXString)
                {
                    if (propValueY is string propValueYString)
                    {
                        // Descending swaps the operands: "A" against "B" then returns a positive
                        // value, so "B" comes first.
                        if (!Asc)
                            return propValueYString.CompareTo(propValueXString);

                        return propValueXString.CompareTo(propValueYString);
                    }
                }

                if (propValueX is int propValueXInt)
                {
                    if (propValueY is int propValueYInt)
                    {
                        if (!Asc)
                            return propValueYInt.CompareTo(propValueXInt);

                        return propValueXInt.CompareTo(propValueYInt);
                    }
                }

                if (propValueX is float propValueXFloat)
                {
                    if (propValueY is float propValueYFloat)
                    {
                        if (!Asc)
                            return propValueYFloat.CompareTo(propValueXFloat);

                        return propValueXFloat.CompareTo(propValueYFloat);
                    }
                }

                // Reached for property types not handled above, such as bool; card numbers compare
                // as numbers, so "12" sorts after "9".
                return Utils.ToInt(a.WorkerCard).CompareTo(Utils.ToInt(b.WorkerCard));
            }
        }
    }
}

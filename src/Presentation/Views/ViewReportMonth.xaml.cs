/*
 * Shows a monthly per-worker report in a grid. The user picks a year (current or previous) and a
 * month, and LoadData fetches the rows from the server. ViewData then rebuilds one grid column per
 * day of that month and turns the JSON into ViewRow items, which header clicks sort through
 * MySort. Checked rows in _viewRows (IsChecked with a positive WorkerId) enable the SMS,
 * unsubscribe, annul and blacklist buttons. Each bulk action fetches a worker record, changes one
 * field and posts it back, one worker at a time, repeating the batch while the network error
 * dialog returns true.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CalriTia.Presentation.Views;

/// <summary>
/// Логика взаимодействия для ViewReportMonth.xaml
/// </summary>
public partial class ViewReportMonth : UserControl, IDisposable, Ui.IView
{
    /// <summary>
    /// Shared application object used here for configuration, network requests, logging, dialogs
    /// and the main view's loading indicator and navigation.
    /// </summary>
    private readonly App app = App.Instance;
    /// <summary>
    /// Kept between header clicks so a second click on the same header flips the direction and the
    /// earlier header's arrow can be cleared.
    /// </summary>
    private ListSortDirection _lastDirection;
    private GridViewColumnHeader _lastHeaderClicked;
    /// <summary>
    /// Rows bound to the grid; null before the first load and while a load runs, which
    /// RefreshButtons treats as zero checked workers.
    /// </summary>
    private List<ViewRow> _viewRows;

    public ViewReportMonth()
    {
        app.Warn("ViewReportMonth()");

        InitializeComponent();

        // The grid stays hidden until a search returns rows.
        MyGrid.Visibility = Visibility.Collapsed;

        // Adds exactly two years, current first; Tag holds the numeric year that SelectedYear
        // reads, while the current year shows a resource title instead of the number.
        for (int year = DateTime.Now.Year; year >= DateTime.Now.Year - 1; year--)
        {
            ComboYear.Items.Add(new ComboBoxItem
            {
                Content = year == DateTime.Now.Year ? Properties.Resources.report_month_current_year_title : year.ToString(),
                Tag = year
            });
        }

        ComboYear.SelectedIndex = 0;

        string[] months =
        {
            Properties.Resources.month_january,
            Properties.Resources.month_february,
            Properties.Resources.month_march,
            Properties.Resources.month_april,
            Properties.Resources.month_may,
            Properties.Resources.month_june,
            Properties.Resources.month_july,
            Properties.Resources.month_august,
            Properties.Resources.month_september,
            Properties.Resources.month_october,
            Properties.Resources.month_november,
            Properties.Resources.month_december
        };
        // Tag holds the 1-based month number and item i shows months[i - 1], e.g. Tag 3 shows the
        // March title.
        for (var i = 1; i <= 12; i++)
            ComboMonth.Items.Add(new ComboBoxItem { Content = months[i - 1], Tag = i });

        // SelectedIndex is zero-based, so in May (Month 5) index 4 is selected.
        ComboMonth.SelectedIndex = DateTime.Now.Month - 1;
    }

    /// <summary>
    /// Set from the filter combo's index and read inside the background task in ViewData to skip
    /// rows.
    /// </summary>
    private EFilterType SelectedFilter { get; set; }

    /// <summary>
    /// Falls back to the current year when nothing is selected or the Tag is not an int;
    /// SelectedMonth does the same for the month.
    /// </summary>
    private int SelectedYear => ComboYear.SelectedItem is ComboBoxItem item && item.Tag is int year ? year : DateTime.Now.Year;

    private int SelectedMonth => ComboMonth.SelectedItem is ComboBoxItem item && item.Tag is int month ? month : DateTime.Now.Month;

    /// <summary>
    /// First day of the selected month; gives the day-column count and the date passed to the CSV
    /// export.
    /// </summary>
    private DateTime SelectedDate => new(SelectedYear, SelectedMonth, 1);

    public void Dispose()
    {
        app.Warn("~ViewReportMonth()");
    }

    public Ui.IMenu GetMenu()
    {
        return new Menu.MenuReports();
    }

    public void OnMenuItemClick(Ui.UiMenuItem menuItem)
    {
    }

    /// <summary>
    /// Always lets the menu click go ahead.
    /// </summary>
    public bool BeforeMenuItemClick()
    {
        return true;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Clears the rows, disables the row-action buttons and hides both the grid and the not-found
    /// text, then requests the report for the selected year and month. On success the rows are
    /// built in ViewData, and the grid or the not-found text is shown depending on whether any row
    /// passed the filter. On failure, a true answer from the error dialog starts the whole load
    /// again.
    /// </summary>
    private async void LoadData()
    {
        _viewRows = null;
        RefreshButtons();

        TextNotFound.Visibility = Visibility.Collapsed;
        MyGrid.Visibility = Visibility.Collapsed;

        app.MainView.SetLoading(true);

        Data.Net.NetworkRequest request = Data.Net.NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/workerreport");

        request.AddParameter("year", SelectedYear.ToString());
        request.AddParameter("month", SelectedMonth.ToString());

        Data.Net.NetworkResult result = await app.Net.Request(request);

        app.MainView.SetLoading(false);

        // Until a result is processed the not-found text is shown and export is off, so a failed
        // request leaves this state.
        MyGrid.Visibility = Visibility.Collapsed;
        TextNotFound.Visibility = Visibility.Visible;

        ButtonExport.IsEnabled = false;

        if (result.Success)
        {
            app.MainView.SetLoading(true);

            await ViewData(result.Json);

            app.MainView.SetLoading(false);

            // ?.Count > 0 is false for null, so a null list and an empty list both show the
            // not-found text.
            if (_viewRows?.Count > 0)
            {
                MyGrid.Visibility = Visibility.Visible;
                TextNotFound.Visibility = Visibility.Collapsed;
            }
            else
            {
                MyGrid.Visibility = Visibility.Collapsed;
                TextNotFound.Visibility = Visibility.Visible;
            }

            ButtonExport.IsEnabled = _viewRows?.Count > 0;
        }
        else if (app.ShowDialogNetworkError(result))
        {
            LoadData();
        }
    }

    private async Task<bool> ViewData(Newtonsoft.Json.Linq.JObject json)
    {
        DateTime selectedDate = SelectedDate;
        var daysInMonth = DateTime.DaysInMonth(selectedDate.Year, selectedDate.Month);

        // Removes the day columns of the previous load, meaning every column whose header
        // Utils.ToInt turns into a positive number such as "01"; columns whose headers do not
        // convert that way are kept.
        while (MyGridView.Columns.Count(o => Utils.ToInt(o.Header.ToString()) > 0) > 0)
        {
            GridViewColumn column = MyGridView.Columns.FirstOrDefault(o => Utils.ToInt(o.Header.ToString()) > 0);
            if (column == null)
                break;

            MyGridView.Columns.Remove(column);
        }

        // One column per day of the selected month, e.g. 29 columns for February 2024; header i
        // shows two digits and binds to Day[i - 1], so the zero-based array lines up with day
        // numbers.
        for (var i = 1; i <= daysInMonth; i++)
        {
            var columnDay = new GridViewColumn
            {
                Header = i.ToString("00"),
                DisplayMemberBinding = new Binding($"Day[{i - 1}]"),
                Width = 50.0
            };

            MyGridView.Columns.Add(columnDay);
        }

        // Parsing and filtering run on a worker thread; _viewRows is reassigned there and only
        // bound to the grid after the await returns to the UI thread.
        var isViewData = await Task.Factory.StartNew(() =>
        {
            Newtonsoft.Json.Linq.JArray data = Utils.GetArray(json, "data");

            var count = data?.Count ?? 0;

            _viewRows = new List<ViewRow>();

            if (count > 0)
            {
                foreach (Newtonsoft.Json.Linq.JToken item in data)
                {
                    Int32 workerId = Utils.GetInt(item, "id");
                    String workerLastname = Utils.GetString(item, "lastname");
                    String workerName = Utils.GetString(item, "name");
                    String workerParentname = Utils.GetString(item, "parentname");
                    String workerCode = Utils.GetString(item, "code");
                    String workerAddrSettlement = Utils.GetString(item, "addr_settlement");
                    Int32 shtrafField = Utils.GetInt(item, "shtraf_field");
                    Int32 shtrafProduction = Utils.GetInt(item, "shtraf_production");
                    Int32 missedDays = Utils.GetInt(item, "missed_days");
                    Single totalPick = Utils.GetFloat(item, "total_pick");
                    Single avgPick = Utils.GetFloat(item, "avg_pick");

                    // WITH_PENALTY keeps only workers with a field or production penalty,
                    // WITH_EXCEPT_DAYS only those with missed days, and NONE keeps everyone.
                    if (SelectedFilter == EFilterType.WITH_PENALTY && shtrafField == 0 && shtrafProduction == 0)
                        continue;

                    if (SelectedFilter == EFilterType.WITH_EXCEPT_DAYS && missedDays == 0)
                        continue;

                    // One slot per day of the month; days without a pick entry stay null and show
                    // as empty cells.
                    var days = new float?[daysInMonth];

                    var pickList = Utils.GetArray(item, "pick_list");
                    if (pickList?.Count > 0)
                    {
                        foreach (Newtonsoft.Json.Linq.JToken pickItem in pickList)
                        {
                            var pickDate = Utils.GetDate(pickItem, "date");
                            var pickCount = Utils.GetInt(pickItem, "count");

                            if (pickDate.HasValue)
                            {
                                // The day of the date picks the slot, e.g. the 5th writes days[4].
                                // The count is scaled by 0.1, so 37 becomes 3.7, and a zero count
                                // is stored as null so it shows blank. A later entry for the same
                                // day overwrites an earlier one.
                                days[pickDate.Value.Day - 1] = pickCount != 0 ? pickCount * 0.1f : null;
                            }
                        }
                    }

                    // data
                    var viewRow = new ViewRow
                    {
                        WorkerId = workerId,
                        WorkerFio = $"{workerLastname} {workerName} {workerParentname}",
                        WorkerCard = workerCode,
                        WorkerSettlement = workerAddrSettlement,
                        ShtrafField = shtrafField,
                        ShtrafProduction = shtrafProduction,
                        MissedDays = missedDays,
                        TotalPick = totalPick,
                        AvgPick = avgPick,
                        TotalPick10 = totalPick * 0.1f,
                        AvgPick10 = avgPick * 0.1f,
                        Day = days,
                        CheckVisibility = Visibility.Visible
                    };

                    _viewRows.Add(viewRow);
                }
            }

            // SPP
            var sppFooter = new float?[daysInMonth];

            // Counts per day how many rows have a value; a day stays null until the first row with
            // a value, e.g. three workers with picks on day 2 give sppFooter[1] = 3.
            foreach (ViewRow row in _viewRows)
            {
                for (var i = 0; i < row.Day.Length; i++)
                {
                    var hasValue = row.Day[i] != null ? 1 : 0;

                    if (sppFooter[i] != null)
                        sppFooter[i] += hasValue;
                    else if (hasValue > 0)
                        sppFooter[i] = hasValue;
                }
            }

            return true;
        });

        // Binding the list replaces the whole item set; after that, only the CheckVisibility and
        // IsChecked values of a row update its cells.
        MyGrid.ItemsSource = _viewRows;

        // Runs after the day columns are added so their bindings also get the one-decimal format.
        UpdateStringFormat();

        return isViewData;
    }

    private void UpdateStringFormat()
    {
        // Indexes 0 through 10 are the fixed columns. From index 9 on, that is "Итого/10",
        // "Ср.выпол./10" and every day column, values are shown with one decimal place. A binding
        // already used cannot be changed, so one already in "N1" is left as it is.
        if (MyGridView.Columns.Count <= 9)
            return;

        for (int i = 9; i < MyGridView.Columns.Count; i++)
            if (MyGridView.Columns[i]?.DisplayMemberBinding != null && MyGridView.Columns[i].DisplayMemberBinding.StringFormat != "N1")
                MyGridView.Columns[i].DisplayMemberBinding.StringFormat = "N1";
    }

    private void Grid_ColumnHeaderClick(object sender, RoutedEventArgs e)
    {
        // Ignores clicks that did not come from a header, and the padding header that fills the
        // space right of the last column.
        if (e.OriginalSource is not GridViewColumnHeader gridViewColumnHeader || gridViewColumnHeader.Role == GridViewColumnHeaderRole.Padding)
            return;

        // A new header starts ascending and repeated clicks on the same header alternate:
        // ascending, descending, ascending.
        ListSortDirection direction = gridViewColumnHeader != _lastHeaderClicked
            ? ListSortDirection.Ascending
            : _lastDirection != ListSortDirection.Ascending
                ? ListSortDirection.Ascending
                : ListSortDirection.Descending;

        // Sorts by the column's binding path, e.g. "Day[4]" for day 05 or a property name for
        // fixed columns; columns without DisplayMemberBinding fall back to their header text when
        // it is a string.
        var sortBy = (gridViewColumnHeader.Column.DisplayMemberBinding as Binding)?.Path.Path ?? gridViewColumnHeader.Column.Header as string;

        app.Logger.Info($"sortBy: \"{sortBy}\"");

        // MySort gets the same path and direction so it can read each row's value itself.
        Utils.Sort(MyGrid, sortBy, direction, new MySort(sortBy, direction == ListSortDirection.Ascending));

        // Arrow templates come from the control's resources; the previous header loses its arrow
        // so only the sorted column shows one.
        gridViewColumnHeader.Column.HeaderTemplate =
            direction == ListSortDirection.Ascending
                ? Resources["HeaderTemplateArrowUp"] as DataTemplate
                : Resources["HeaderTemplateArrowDown"] as DataTemplate;

        if (_lastHeaderClicked != null && _lastHeaderClicked != gridViewColumnHeader)
            _lastHeaderClicked.Column.HeaderTemplate = null;

        _lastHeaderClicked = gridViewColumnHeader;
        _lastDirection = direction;
    }

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Opens the person card only for rows with a positive worker id.
        if (MyGrid.SelectedItem is ViewRow { WorkerId: > 0 } row)
        {
            app.MainView.GoViewPersonCard(this, row.WorkerId);
        }
    }

    private void ButtonSearch_Click(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void Text_KeyUp(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Enter in the text field runs the same search as the search button.
            case Key.Enter or Key.Return:
                LoadData();
                break;
        }
    }

    private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Typed text is rejected when Utils.IsTextAllowed refuses it.
        e.Handled = !Utils.IsTextAllowed(e.Text);
    }

    private void Text_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        // Pasting is allowed only for string data that passes the same check; any other data
        // format is cancelled.
        if (e.DataObject.GetDataPresent(typeof(String)))
        {
            var text = (String)e.DataObject.GetData(typeof(String));
            if (!Utils.IsTextAllowed(text))
                e.CancelCommand();
        }
        else
        {
            e.CancelCommand();
        }
    }

    private void ButtonExport_Click(object sender, RoutedEventArgs e)
    {
        // Suggests rating.csv as the file name; a null result means the dialog was cancelled.
        var fileName = Utils.GetSaveFileDialog(Properties.Resources.report_month_export_csv_file_filter, "rating.csv");
        if (fileName == null)
            return;

        // Writes the current rows with the selected month's first day; a false result shows an
        // alert naming the file.
        if (!Utils.ExportCsv(SelectedDate, _viewRows, fileName))
            app.ShowDialogAlert(string.Format(Properties.Resources.report_month_file_save_error, fileName));
    }

    private void ComboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Casts the index directly, so the combo's item order must match EFilterType: 0 NONE, 1
        // WITH_PENALTY, 2 WITH_EXCEPT_DAYS. The filter applies on the next load, not to the rows
        // already shown.
        SelectedFilter = (EFilterType)ComboFilter.SelectedIndex;
    }

    private void CheckWorker_Checked(object sender, RoutedEventArgs e)
    {
        // The checkbox Tag carries the worker id; ids of zero or less are ignored.
        if (sender is CheckBox checkBox && checkBox.Tag is int workerId && workerId > 0)
        {
            OnWorkerChecked(workerId, true);
        }
    }

    private void CheckWorker_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox && checkBox.Tag is int workerId && workerId > 0)
        {
            OnWorkerChecked(workerId, false);
        }
    }

    private void OnWorkerChecked(Int32 workerId, bool isChecked)
    {
        // Button state is recounted from the IsChecked flags of all rows.
        RefreshButtons();
    }

    private async void RefreshButtons()
    {
        // Counts checked rows with a positive worker id on a worker thread; with _viewRows null
        // the count is zero.
        var checkedWorkersCount = _viewRows == null ? 0 : await Task.Factory.StartNew(() =>
        {
            return _viewRows.Count(o => o.IsChecked && o.WorkerId > 0);
        });

        // All four row-action buttons are enabled together once at least one worker is checked.
        ButtonSms.IsEnabled = ButtonUnsubscribe.IsEnabled = ButtonAnnul.IsEnabled = ButtonBlack.IsEnabled = checkedWorkersCount > 0;
    }

    private void ButtonAnnul_Click(object sender, RoutedEventArgs e)
    {
        // Asks for confirmation before starting the annul batch.
        if (app.ShowDialogConfirm(Properties.Resources.report_month_annul_confirm_title))
        {
            BeginAnnul();
        }
    }

    private void ButtonUnsubscribe_Click(object sender, RoutedEventArgs e)
    {
        if (app.ShowDialogConfirm(Properties.Resources.report_month_unsubscribe_confirm_title))
        {
            BeginUnsubscribe();
        }
    }

    /// <summary>
    /// Sends the change for each checked worker in turn and stops at the first failed request.
    /// Success of the last request shows a success alert and ends the loop. Otherwise the error
    /// dialog decides whether to run the whole batch again, including workers already changed.
    /// </summary>
    private async Task BeginUnsubscribe()
    {
        Data.Net.NetworkResult networkResult;

        do
        {
            app.MainView.SetLoading(true);

            // Where is deferred, so the filter actually runs when the foreach enumerates it, on
            // the UI thread, reading the IsChecked values at that moment.
            IEnumerable<ViewRow> checkedWorkers = await Task.Factory.StartNew(() =>
            {
                return _viewRows.Where(o => o.IsChecked && o.WorkerId > 0);
            });

            // Reset on each pass so it reflects only this attempt; with no checked workers it
            // stays null and no success alert is shown.
            networkResult = null;

            foreach (ViewRow viewRow in checkedWorkers)
            {
                networkResult = await UnsubscribeWorker(viewRow);

                if (!networkResult.Success)
                    break;
            }

            app.MainView.SetLoading(false);

            // Because the loop breaks on the first failure, a successful last request means every
            // worker in this pass succeeded.
            if (networkResult is { Success: true })
            {
                app.ShowDialogAlert(Properties.Resources.report_month_success_title);
                break;
            }
        } while (app.ShowDialogNetworkError(networkResult));
    }

    /// <summary>
    /// Same retry loop as BeginUnsubscribe, sending AnnulWorker for each checked worker.
    /// </summary>
    private async Task BeginAnnul()
    {
        Data.Net.NetworkResult networkResult;

        do
        {
            app.MainView.SetLoading(true);

            IEnumerable<ViewRow> checkedWorkers = await Task.Factory.StartNew(() =>
            {
                return _viewRows.Where(o => o.IsChecked && o.WorkerId > 0);
            });

            networkResult = null;

            foreach (ViewRow viewRow in checkedWorkers)
            {
                networkResult = await AnnulWorker(viewRow);

                if (!networkResult.Success)
                    break;
            }

            app.MainView.SetLoading(false);

            if (networkResult is { Success: true })
            {
                app.ShowDialogAlert(Properties.Resources.report_month_success_title);
                break;
            }
        } while (app.ShowDialogNetworkError(networkResult));
    }

    /// <summary>
    /// Two requests per worker: fetch the full record by id, then post it back changed. A failed
    /// fetch is returned as it is and nothing is posted.
    /// </summary>
    private async Task<Data.Net.NetworkResult> UnsubscribeWorker(ViewRow row)
    {
        Data.Net.NetworkRequest request = Data.Net.NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
        request.AddParameter("worker_id", row.WorkerId.ToString());

        Data.Net.NetworkResult networkResult = await app.Net.Request(request);
        if (!networkResult.Success)
            return networkResult;

        var worker = new Domain.Worker(Utils.GetObject(networkResult.Json, "data")) { IsSms = false };

        Dictionary<string, object> dict = worker.Dict;
        // is_sms is also set in the dictionary, so the posted JSON carries false for it however
        // Dict maps IsSms.
        dict["is_sms"] = false;

        String jsonNew = Newtonsoft.Json.JsonConvert.SerializeObject(dict);

        Data.Net.NetworkRequest request2 = Data.Net.NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", jsonNew);

        return await app.Net.Request(request2);
    }

    /// <summary>
    /// Same fetch-and-post pattern as UnsubscribeWorker; annulling posts the record with card set
    /// to null.
    /// </summary>
    private async Task<Data.Net.NetworkResult> AnnulWorker(ViewRow row)
    {
        Data.Net.NetworkRequest request = Data.Net.NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
        request.AddParameter("worker_id", row.WorkerId.ToString());

        Data.Net.NetworkResult networkResult = await app.Net.Request(request);
        if (!networkResult.Success)
            return networkResult;

        var worker = new Domain.Worker(Utils.GetObject(networkResult.Json, "data"));

        Dictionary<string, object> dict = worker.Dict;
        dict["card"] = null;

        String jsonNew = Newtonsoft.Json.JsonConvert.SerializeObject(dict);

        Data.Net.NetworkRequest request2 = Data.Net.NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", jsonNew);

        return await app.Net.Request(request2);
    }

    private async void ButtonSms_Click(object sender, RoutedEventArgs e)
    {
        // Collects the ids of checked rows with a positive id and opens a new mailing view for
        // them.
        var workerIds = await Task.Factory.StartNew(() => _viewRows.Where(o => o.IsChecked && o.WorkerId > 0)
                                                           .Select(o => o.WorkerId).ToList());

        app.MainView.GoViewMailingNew(workerIds);
    }

    private void CheckAll_Click(object sender, RoutedEventArgs e)
    {
        // Every row with a positive id takes the header checkbox state, and an indeterminate
        // (null) state counts as unchecked; IsChecked notifications make the row checkboxes
        // follow.
        if (sender is not CheckBox cb) return;

        app.Logger.Error($"{cb.IsChecked}");

        if (_viewRows != null)
            foreach (ViewRow row in _viewRows.Where(row => row.WorkerId > 0))
                row.IsChecked = cb.IsChecked == true;

        RefreshButtons();
    }

    /// <summary>
    /// Same retry loop as BeginUnsubscribe, sending BlackWorker for each checked worker.
    /// </summary>
    private async Task BeginBlack()
    {
        Data.Net.NetworkResult networkResult;

        do
        {
            app.MainView.SetLoading(true);

            IEnumerable<ViewRow> checkedWorkers = await Task.Factory.StartNew(() =>
            {
                return _viewRows.Where(o => o.IsChecked && o.WorkerId > 0);
            });

            networkResult = null;

            foreach (ViewRow viewRow in checkedWorkers)
            {
                networkResult = await BlackWorker(viewRow);

                if (!networkResult.Success)
                    break;
            }

            app.MainView.SetLoading(false);

            if (networkResult is { Success: true })
            {
                app.ShowDialogAlert(Properties.Resources.report_month_success_title);
                break;
            }
        } while (app.ShowDialogNetworkError(networkResult));
    }

    /// <summary>
    /// Fetches the worker record and posts it back with in_black_list set to true.
    /// </summary>
    private async Task<Data.Net.NetworkResult> BlackWorker(ViewRow row)
    {
        Data.Net.NetworkRequest request = Data.Net.NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
        request.AddParameter("worker_id", row.WorkerId.ToString());

        Data.Net.NetworkResult networkResult = await app.Net.Request(request);
        if (!networkResult.Success)
            return networkResult;

        var worker = new Domain.Worker(Utils.GetObject(networkResult.Json, "data"));

        Dictionary<string, object> dict = worker.Dict;
        dict["in_black_list"] = true;

        String jsonNew = Newtonsoft.Json.JsonConvert.SerializeObject(dict);

        Data.Net.NetworkRequest request2 = Data.Net.NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", jsonNew);

        return await app.Net.Request(request2);
    }

    private async void ButtonBlack_Click(object sender, RoutedEventArgs e)
    {
        // Asks for confirmation, then runs the blacklist batch to completion.
        if (app.ShowDialogConfirm(Properties.Resources.report_month_blacklist_confirm_title))
        {
            await BeginBlack();
        }
    }

    /// <summary>
    /// One grid row per worker. Only CheckVisibility and IsChecked raise PropertyChanged, so only
    /// they refresh bound cells when changed later; the other values are set once in ViewData.
    /// </summary>
    public class ViewRow : INotifyPropertyChanged
    {
        private Visibility _checkVisibility;
        private bool _isChecked;
        public int WorkerId { get; set; }

        public string WorkerFio { get; set; }

        public string WorkerCard { get; set; }

        public string WorkerSettlement { get; set; }

        public int ShtrafField { get; set; }

        public int ShtrafProduction { get; set; }

        public int? MissedDays { get; set; }

        /// <summary>    Выполнение </summary>
        public float? TotalPick { get; set; }

        /// <summary>    Ср.выпол. </summary>
        public float? AvgPick { get; set; }

        /// <summary>    Итого/10 </summary>
        public float? TotalPick10 { get; set; }

        /// <summary>    Ср.выпол./10 </summary>
        public float? AvgPick10 { get; set; }

        /// <summary>
        /// Index 0 is day 1 and the length equals the number of days in the report month; day
        /// columns bind to it by index.
        /// </summary>
        public float?[] Day { get; set; }

        public Visibility CheckVisibility
        {
            get => _checkVisibility;
            set
            {
                _checkVisibility = value;
                OnPropertyChanged("CheckVisibility");
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
    /// Orders rows for the grid by the property path of the clicked column, applying the chosen
    /// direction to string, int and float values.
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

        public int Compare(object x, object y)
        {
            if (x is not ViewRow itemRowX ||
                y is not ViewRow itemRowY)
                return 0;

            // A row with WorkerId 0 is placed before the other row in either direction.
            if (itemRowX.WorkerId == 0)
                return -1;
            if (itemRowY.WorkerId == 0)
                return 1;

            var valueX = Utils.GetPropValue(itemRowX, SortBy);
            var valueY = Utils.GetPropValue(itemRowY, SortBy);

            // Null values go after non-null ones in both directions.
            if (valueX == null && valueY == null)
                return 0;
            if (valueX != null && valueY == null)
                return -1;
            if (valueX == null && valueY != null)
                return 1;

            if (valueX is string stringX && valueY is string stringY)
                return Asc ? stringX.CompareTo(stringY) : stringY.CompareTo(stringX);

            if (valueX is int intX && valueY is int intY)
                return Asc ? intX.CompareTo(intY) : intY.CompareTo(intX);

            if (valueX is float floatX && valueY is float floatY)
                return Asc ? floatX.CompareTo(floatY) : floatY.CompareTo(floatX);

            // Values of any other type, or of two different types, fall back to comparing the card
            // numbers through Utils.ToInt, ascending whatever the direction.
            return Utils.ToInt(itemRowX.WorkerCard).CompareTo(Utils.ToInt(itemRowY.WorkerCard));
        }
    }

    /// <summary>
    /// Values match the filter combo's item indexes, which ComboFilter_SelectionChanged casts
    /// directly.
    /// </summary>
    private enum EFilterType
    {
        NONE,
        WITH_PENALTY,
        WITH_EXCEPT_DAYS
    }
}

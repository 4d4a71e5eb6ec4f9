/*
 * Shows a yearly table of worker rows fetched from the server and lets the user mark rows and
 * apply bulk edits to the marked workers. The search button calls LoadData, which requests the
 * report for the year chosen in the combo, parses it on a background task in ViewData into the
 * shared viewRows list and binds that list to MyGrid. The row checkboxes and CheckAll change
 * IsChecked on rows, and RefreshButtons then recounts the marked rows to enable or disable the
 * four action buttons. Each bulk action fetches every marked worker in turn, changes one field of
 * its dictionary and posts the whole dictionary back, stopping at the first failed request.
 * Hyperlinks in rows open detail dialogs through LoadShtrafProd and LoadWorkDays, and header
 * clicks sort the grid through MySort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using NLog;

namespace CalriTia.Presentation.Views
{
    public partial class ViewReportSeason: UserControl, IDisposable, IView
    {
        /// <summary>
        /// Application instance used here for logging, configuration, network requests, dialogs,
        /// the loading indicator and navigation.
        /// </summary>
        private readonly App app = App.Instance;
        /// <summary>
        /// The grid stays hidden until a load produces at least one row.
        /// </summary>
        public ViewReportSeason()
        {
            app.Warn($"ViewReportSeason()");
            InitializeComponent();
            MyGrid.Visibility = Visibility.Hidden;

            // Adds exactly two years, newest first: in 2024 the loop adds 2024 (shown with the
            // current-year title) and 2023, then stops because 2022 is below 2023. Tag keeps the
            // int year that SelectedYear reads back.
            int year = DateTime.Now.Year;
            while (year >= (DateTime.Now.Year - 1))
            {
                ComboYear.Items.Add(new ComboBoxItem
                {
                    Content = (year == DateTime.Now.Year) ? Properties.Resources.report_season_current_year_title : year.ToString(),
                    Tag = year
                });
                year -= 1;
            }
            // Index 0 is the current year, so it is the default for the first search.
            ComboYear.SelectedIndex = 0;
        }



        /// <summary>
        /// Sort state kept between header clicks: the direction last applied and the header it was
        /// applied to. Grid_ColumnHeaderClick uses them to flip direction on repeated clicks and to
        /// remove the arrow from the previous header.
        /// </summary>
        private ListSortDirection _lastDirection;
        private GridViewColumnHeader _lastHeaderClicked;



        /// <summary>
        /// Year sent with every report and detail request; falls back to the current year when
        /// nothing is selected or the item's Tag is not an int.
        /// </summary>
        private int SelectedYear
        {
            get
            {
                if (ComboYear.SelectedItem is ComboBoxItem item && item.Tag is int year) return year;
                return DateTime.Now.Year;
            }
        }



        /// <summary>
        /// Only logs; nothing is released here.
        /// </summary>
        public void Dispose()
        {
            app.Warn($"~ViewReportSeason()");
        }

        public IMenu GetMenu()
        {
            return new MenuReports();
        }
        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        public bool BeforeMenuItemClick()
        {
            return true;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Null until a load has parsed a response, and reset to null at the start of each load.
        /// RefreshButtons, the bulk actions, CheckAll and the hyperlink handlers all read this
        /// list.
        /// </summary>
        private List<ViewRow> viewRows = null;
        /// <summary>
        /// Runs one full report load: reset, request, parse, then choose between the grid and the
        /// not-found text.
        /// </summary>
        private async Task LoadData()
        {
            // Clearing the rows before the request makes RefreshButtons count zero, so the action
            // buttons are disabled while the load runs.
            viewRows = null;
            RefreshButtons();
            TextNotFound.Visibility = Visibility.Hidden;
            MyGrid.Visibility = Visibility.Hidden;

            app.MainView.SetLoading(true);
            NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/workerreportblack");
            req.AddParameter("year", SelectedYear.ToString());
            NetworkResult result = await app.Net.Request(req);
            app.MainView.SetLoading(false);

            // Starts from the not-found state; the grid is shown only when parsing produced at
            // least one row.
            MyGrid.Visibility = Visibility.Hidden;
            TextNotFound.Visibility = Visibility.Visible;
            if (result.Success)
            {
                app.MainView.SetLoading(true);
                await ViewData(result.Json);
                app.MainView.SetLoading(false);

                // The lifted comparison is false both for a null list and for an empty one, so
                // either case keeps the not-found text.
                if (viewRows?.Count > 0)
                {
                    MyGrid.Visibility = Visibility.Visible;
                    TextNotFound.Visibility = Visibility.Hidden;
                }
                else
                {
                    MyGrid.Visibility = Visibility.Hidden;
                    TextNotFound.Visibility = Visibility.Visible;
                }
            }
            else if (app.ShowDialogNetworkError(result))
            {
                // When the error dialog returns true, the whole load starts over, including the
                // reset of rows and buttons.
                LoadData();
            }
        }

        /// <summary>
        /// Builds a fresh viewRows list from the response on a thread-pool task, then binds it to
        /// the grid. The result is always true.
        /// </summary>
        private async Task<bool> ViewData(JObject json)
        {
            bool isDone = await Task.Factory.StartNew(() =>
            {
                // A missing or empty "data" array leaves viewRows as an empty list, not null.
                JArray arr = Utils.GetArray(json, "data");
                int arrLength = arr?.Count ?? 0;
                viewRows = new List<ViewRow>();
                if (arrLength > 0)
                {
                    foreach (JToken item in arr)
                    {
                        int id = Utils.GetInt(item, "id");
                        string lastname = Utils.GetString(item, "lastname");
                        string name = Utils.GetString(item, "name");
                        string parentname = Utils.GetString(item, "parentname");
                        string code = Utils.GetString(item, "code");
                        string inn = Utils.GetString(item, "inn");
                        string phone = Utils.GetString(item, "phone");
                        string settlement = Utils.GetString(item, "addr_settlement");
                        int shtrafField = Utils.GetInt(item, "shtraf_field");
                        int shtrafProd = Utils.GetInt(item, "shtraf_production");
                        int workDays = Utils.GetInt(item, "work_days");
                        float totalPick = Utils.GetFloat(item, "total_pick");
                        float avgPick = Utils.GetFloat(item, "avg_pick");
                        bool isBlack = Utils.GetBool(item, "in_black_list");
                        bool isSms = Utils.GetBool(item, "is_sms");
                        bool isWarning = Utils.GetBool(item, "is_card_warning");
                        // The full name joins three parts with single spaces. ShtrafUnion shows
                        // both fine counts, e.g. 2 and 5 give "2/5". The "10" values are one
                        // tenth: a total of 250 gives 25.
                        ViewRow vr = new ViewRow
                        {
                            WorkerId = id,
                            WorkerFio = $"{lastname} {name} {parentname}",
                            WorkerInn = inn,
                            WorkerPhone = phone,
                            WorkerCard = code,
                            WorkerSettlement = settlement,
                            ShtrafField = shtrafField,
                            ShtrafProduction = shtrafProd,
                            ShtrafUnion = $"{shtrafField}/{shtrafProd}",
                            WorkDays = workDays,
                            TotalPick = totalPick,
                            AvgPick = avgPick,
                            TotalPick10 = totalPick * 0.1f,
                            AvgPick10 = avgPick * 0.1f,
                            Statuses = string.Empty,
                        };
                        // Status symbols are appended in a fixed order, each followed by a space;
                        // a blacklisted worker with SMS off and zero work days gets "⚑ 🔇 🚷 ".
                        if (isBlack) vr.Statuses += "⚑ ";
                        if (!isSms) vr.Statuses += "🔇 ";
                        if (isWarning) vr.Statuses += "♠ ";
                        if (workDays == 0) vr.Statuses += "🚷 ";
                        viewRows.Add(vr);
                    }
                }
                return true;
            });
            // Set after the await, so the grid is touched on the caller's context and not inside
            // the background task.
            MyGrid.ItemsSource = viewRows;
            return isDone;
        }


        /// <summary>
        /// Sorts by the clicked column. The first click on a header sorts ascending, a second click
        /// on the same header sorts descending, and a third sorts ascending again.
        /// </summary>
        private void Grid_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is GridViewColumnHeader header)) return;
            // The padding header is the filler area to the right of the last column, so it has no
            // column to sort by.
            if (header.Role == GridViewColumnHeaderRole.Padding) return;
            ListSortDirection direction = (header != _lastHeaderClicked) ? ListSortDirection.Ascending : ((_lastDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending);
            string sortBy;
            // The sort key is a ViewRow property name. It comes from the Tag of a TextBlock
            // header, which must therefore be set, and otherwise from the column's binding path or
            // its string header.
            if (header.Content is TextBlock headerText) sortBy = headerText.Tag.ToString();
            else sortBy = ((header.Column.DisplayMemberBinding as Binding)?.Path.Path) ?? (header.Column.Header as string);
            app.Logger.Info($"sortBy: \"{sortBy}\"");
            Utils.Sort(MyGrid, sortBy, direction, new MySort(sortBy, (direction == ListSortDirection.Ascending)));
            // Only one header shows an arrow at a time: the clicked header gets the up or down
            // template and the previous header's template is cleared.
            header.Column.HeaderTemplate = direction == ListSortDirection.Ascending ? Resources["HeaderTemplateArrowUp"] as DataTemplate : Resources["HeaderTemplateArrowDown"] as DataTemplate;
            if (_lastHeaderClicked != null && _lastHeaderClicked != header) _lastHeaderClicked.Column.HeaderTemplate = null;
            _lastHeaderClicked = header;
            _lastDirection = direction;
        }

        /// <summary>
        /// Opens the person card for the selected row; rows without a positive worker id are
        /// ignored.
        /// </summary>
        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MyGrid.SelectedItem is ViewRow item && item.WorkerId > 0)
            {
                app.MainView.GoViewPersonCard(this, item.WorkerId);
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }



        /// <summary>
        /// The checkbox Tag carries the worker id; a missing, non-int or non-positive id is
        /// ignored.
        /// </summary>
        private void CheckWorker_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.Tag is int workerId && workerId > 0)
            {
                OnWorkerChecked(workerId, true);
            }
        }
        private void CheckWorker_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.Tag is int workerId && workerId > 0)
            {
                OnWorkerChecked(workerId, false);
            }
        }
        /// <summary>
        /// Both arguments are ignored; every check change only triggers a recount of marked rows.
        /// </summary>
        private void OnWorkerChecked(int workerId, bool isChecked)
        {
            RefreshButtons();
        }


        /// <summary>
        /// Counts rows that are marked and have a positive id, on a background task. All four
        /// action buttons share this one enabled state, so any marked row enables all of them.
        /// </summary>
        private async void RefreshButtons()
        {
            int checkedCnt = viewRows == null ? 0 : await Task.Factory.StartNew(() =>
            {
                return viewRows.Count(o => o.IsChecked && o.WorkerId > 0);
            });
            ButtonBlack.IsEnabled = ButtonAnnul.IsEnabled = ButtonUnsubscribe.IsEnabled = ButtonSms.IsEnabled = checkedCnt > 0;
        }

        /// <summary>
        /// Clears the card of every marked worker after the user confirms.
        /// </summary>
        private void ButtonAnnul_Click(object sender, RoutedEventArgs e)
        {
            if (app.ShowDialogConfirm(Properties.Resources.report_season_annul_confirm_title))
            {
                BeginAnnul();
            }
        }
        /// <summary>
        /// Turns off SMS for every marked worker after the user confirms.
        /// </summary>
        private void ButtonUnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            if (app.ShowDialogConfirm(Properties.Resources.report_season_unsubscribe_confirm_title))
            {
                BeginUnsubscribe();
            }
        }
        /// <summary>
        /// Updates the marked workers one after another. Where is deferred, so the rows are
        /// actually filtered while the foreach runs.
        /// </summary>
        private async void BeginUnsubscribe()
        {
            app.MainView.SetLoading(true);
            IEnumerable<ViewRow> list = await Task.Factory.StartNew(() => viewRows.Where(o => o.IsChecked && o.WorkerId > 0));
            NetworkResult result = null;
            foreach (ViewRow item in list)
            {
                result = await UnsubscribeWorker(item);
                // Stops at the first failure; workers already posted stay changed, and a retry
                // runs again over all marked rows, including those.
                if (!result.Success) break;
            }
            app.MainView.SetLoading(false);
            // The success alert depends only on the last request, which is the last worker when
            // nothing failed.
            if (result != null && result.Success)
            {
                app.ShowDialogAlert(Properties.Resources.report_season_success_title);
            }
            else if (app.ShowDialogNetworkError(result))
            {
                BeginUnsubscribe();
            }
        }
        /// <summary>
        /// Same sequence as BeginUnsubscribe, but calling AnnulWorker for each marked row.
        /// </summary>
        private async void BeginAnnul()
        {
            app.MainView.SetLoading(true);
            IEnumerable<ViewRow> list = await Task.Factory.StartNew(() => viewRows.Where(o => o.IsChecked && o.WorkerId > 0));
            NetworkResult result = null;
            foreach (ViewRow item in list)
            {
                result = await AnnulWorker(item);
                if (!result.Success) break;
            }
            app.MainView.SetLoading(false);
            if (result != null && result.Success)
            {
                app.ShowDialogAlert(Properties.Resources.report_season_success_title);
            }
            else if (app.ShowDialogNetworkError(result))
            {
                BeginAnnul();
            }
        }
        /// <summary>
        /// Read-modify-write: fetches the full worker record, turns SMS off both on the Worker
        /// object and in its dictionary, and posts the whole dictionary as JSON. A failed fetch is
        /// returned without posting.
        /// </summary>
        private async Task<NetworkResult> UnsubscribeWorker(ViewRow row)
        {
            NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
            req.AddParameter("worker_id", row.WorkerId.ToString());
            NetworkResult result = await app.Net.Request(req);
            if (!result.Success) return result;

            Worker worker = new Worker(Utils.GetObject(result.Json, "data"))
            {
                IsSms = false
            };
            Dictionary<string, object> dict = worker.Dict;
            dict["is_sms"] = false;
            string data = JsonConvert.SerializeObject(dict);
            NetworkRequest req2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", data);
            return await app.Net.Request(req2);
        }
        /// <summary>
        /// Same read-modify-write as UnsubscribeWorker, but sets "card" to null, which is
        /// serialized as a JSON null.
        /// </summary>
        private async Task<NetworkResult> AnnulWorker(ViewRow row)
        {
            NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
            req.AddParameter("worker_id", row.WorkerId.ToString());
            NetworkResult result = await app.Net.Request(req);
            if (!result.Success) return result;

            Worker worker = new Worker(Utils.GetObject(result.Json, "data"));
            Dictionary<string, object> dict = worker.Dict;
            dict["card"] = null;
            string data = JsonConvert.SerializeObject(dict);
            NetworkRequest req2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", data);
            return await app.Net.Request(req2);
        }
        /// <summary>
        /// Sends no request itself; it passes the ids of the marked rows with a positive id to the
        /// mailing view.
        /// </summary>
        private async void ButtonSms_Click(object sender, RoutedEventArgs e)
        {
            List<int> ids = await Task.Factory.StartNew(() => viewRows.Where(o => o.IsChecked && o.WorkerId > 0).Select(o => o.WorkerId).ToList());
            app.MainView.GoViewMailingNew(ids);
        }





        /// <summary>
        /// Marks or unmarks every row with a positive id. An indeterminate (null) checkbox state
        /// counts as unchecked because of the == true test.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox checkbox)) return;
            app.Logger.Error($"{checkbox.IsChecked}");
            foreach (ViewRow row in viewRows.Where(row => row.WorkerId > 0))
            {
                // IsChecked raises PropertyChanged, so the row checkboxes in the grid update
                // without rebinding.
                row.IsChecked = checkbox.IsChecked == true;
            }
            RefreshButtons();
        }



        /// <summary>
        /// The hyperlink Tag holds the worker id, and its text form is parsed back to an int. An id
        /// of 0, an unknown row or a row with no production fines does nothing.
        /// </summary>
        private void HyperlinkShtrafProd_Click(object sender, RoutedEventArgs e)
        {
            int workerId = Utils.ToInt(((Hyperlink)sender).Tag.ToString());
            ViewRow viewRow = viewRows.FirstOrDefault(o => o.WorkerId == workerId);
            if (workerId == 0 || viewRow == null || viewRow.ShtrafProduction == 0) return;
            LoadShtrafProd(viewRow);
        }
        /// <summary>
        /// Same lookup as the fines link; a row with zero work days does nothing.
        /// </summary>
        private void HyperlinkWorkDays_Click(object sender, RoutedEventArgs e)
        {
            int workerId = Utils.ToInt(((Hyperlink)sender).Tag.ToString());
            ViewRow viewRow = viewRows.FirstOrDefault(o => o.WorkerId == workerId);
            if (workerId == 0 || viewRow == null || viewRow.WorkDays == 0) return;
            LoadWorkDays(viewRow);
        }

        /// <summary>
        /// Fetches the worker's production fines for the selected year. Success always leaves the
        /// loop, and an empty list shows no dialog. After a failure the loop repeats only while the
        /// error dialog returns true.
        /// </summary>
        private async Task LoadShtrafProd(ViewRow row)
        {
            NetworkResult res;
            do
            {
                app.MainView.SetLoading(true);
                NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/geterrorprod");
                req.AddParameter("year", SelectedYear.ToString());
                req.AddParameter("worker_id", row.WorkerId.ToString());
                res = await app.Net.Request(req);
                app.MainView.SetLoading(false);
                if (res.Success)
                {
                    app.MainView.SetLoading(true);
                    NetworkResult current = res;
                    JArray shtrafList = await Task.Factory.StartNew(() => Utils.GetArray(current.Json, "data"));
                    app.MainView.SetLoading(false);
                    if ((shtrafList?.Count ?? 0) <= 0) break;
                    ShowShtrafProd(row, shtrafList);
                    break;
                }
            } while (app.ShowDialogNetworkError(res));
        }
        /// <summary>
        /// Fetches the worker's work dates for the selected year and shows them grouped by month.
        /// It uses the same retry loop as LoadShtrafProd.
        /// </summary>
        private async Task LoadWorkDays(ViewRow row)
        {
            NetworkResult res;
            do
            {
                app.MainView.SetLoading(true);
                NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getdayswork");
                req.AddParameter("year", SelectedYear.ToString());
                req.AddParameter("worker_id", row.WorkerId.ToString());
                res = await app.Net.Request(req);
                app.MainView.SetLoading(false);
                if (res.Success)
                {
                    app.MainView.SetLoading(true);
                    NetworkResult current = res;
                    List<DateTime> dateList = await Task.Factory.StartNew(() =>
                    {
                        JArray arr = Utils.GetArray(current.Json, "data");
                        if (arr == null || arr.Count == 0) return new List<DateTime>();
                        // Entries that Utils.ToDate cannot turn into a date are dropped; if none
                        // remain, no dialog is shown.
                        return arr.Where(item => Utils.ToDate(item.ToString()) != null).Select(item => Utils.ToDate(item.ToString()).Value).ToList();
                    });
                    app.MainView.SetLoading(false);
                    if (dateList.Count <= 0) break;
                    Tuple<int[], DateTime[][]> workDaysByMonth = await Task.Factory.StartNew(() =>
                    {
                        // Months keep their order of first appearance. Dates 3 Jun, 5 Jun and 2
                        // Jul give months [6, 7] and day lists [[3 Jun, 5 Jun], [2 Jul]]. Grouping
                        // uses the month number only.
                        int[] months = dateList.GroupBy(p => p.Month).Select(g => g.First().Month).ToArray();
                        DateTime[][] monthDays = new DateTime[months.Length][];
                        for (int i = 0; i < months.Length; ++i)
                        {
                            monthDays[i] = dateList.Where(o => o.Month == months[i]).ToArray();
                        }
                        return new Tuple<int[], DateTime[][]>(months, monthDays);
                    });
                    ShowWorkDays(row, workDaysByMonth.Item1, workDaysByMonth.Item2);
                    break;
                }
            } while (app.ShowDialogNetworkError(res));
        }


        /// <summary>
        /// Shows a one-column table headed by the worker's name, with one row per entry formatted
        /// as "date - fine".
        /// </summary>
        private void ShowShtrafProd(ViewRow row, JArray shtrafList)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(row.WorkerFio);
            sb.AppendLine();
            foreach (JToken item in shtrafList)
            {
                string month = Utils.GetString(item, "date");
                string prod = Utils.GetString(item, "shtraf");
                sb.AppendLine($"{month} - {prod}");
            }
            string[] header = new[] { row.WorkerFio };
            string[][] body = new string[shtrafList.Count][];
            for (int i = 0; i < shtrafList.Count; i++)
            {
                JToken item = shtrafList[i];
                string month = Utils.GetString(item, "date");
                string prod = Utils.GetString(item, "shtraf");
                body[i] = new[] { $"{month} - {prod}" };
            }
            app.ShowDialogGrid(header, body);
        }

        /// <summary>
        /// Shows one column per month and as many rows as the longest month has days. Shorter
        /// columns are padded with empty cells: for [[3 Jun, 5 Jun], [2 Jul]] there are 2 rows, and
        /// the July cell of row 2 is empty.
        /// </summary>
        private void ShowWorkDays(ViewRow row, int[] months, DateTime[][] dates)
        {
            int columns = months.Length;
            // Max is safe here because LoadWorkDays returns before calling this when no dates were
            // parsed, so every month has at least one date.
            int rows = dates.Max(o => o.Length);
            string[] monthNames = new[]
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
                Properties.Resources.month_december,
            };
            string[] header = new string[columns];
            for (int x = 0; x < months.Length; x++)
            {
                // DateTime months run from 1 to 12, so subtracting 1 always gives a valid index
                // into the twelve names.
                header[x] = monthNames[months[x] - 1];
            }
            string[][] body = new string[rows][];
            for (int y = 0; y < rows; y++)
            {
                body[y] = new string[columns];
                for (int x = 0; x < columns; x++)
                {
                    body[y][x] = y < dates[x].Length ? dates[x][y].ToString(Utils.DateFormat) : string.Empty;
                }
            }
            app.ShowDialogGrid(header, body);
        }


        /// <summary>
        /// One grid row. Only IsChecked raises change notifications; all other values are set once
        /// when ViewData builds the row.
        /// </summary>
        public class ViewRow: INotifyPropertyChanged
        {
            public int WorkerId { set; get; }
            public string WorkerSettlement { set; get; }
            public string WorkerFio { set; get; }
            public string WorkerInn { set; get; }
            public string WorkerPhone { set; get; }
            public string WorkerCard { set; get; }
            public int ShtrafField { set; get; }
            public int ShtrafProduction { set; get; }
            public string ShtrafUnion { set; get; }
            public int WorkDays { set; get; }
            public float TotalPick { set; get; }
            public float AvgPick { set; get; }
            public float TotalPick10 { set; get; }
            public float AvgPick10 { set; get; }
            public string Statuses { set; get; }


            private bool _isChecked = false;
            public bool IsChecked
            {
                set { _isChecked = value; OnPropertyChanged("IsChecked"); }
                get { return _isChecked; }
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
        /// Compares rows by the property named in SortBy. Rows with WorkerId 0 always come first
        /// whatever the direction, and null values come after non-null ones. Strings, ints and
        /// floats are compared in the requested direction. Any other pair of values falls back to
        /// comparing card numbers as ints, ascending only.
        /// </summary>
        private class MySort: IComparer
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
                if (!(x is ViewRow worker_x) || !(y is ViewRow worker_y)) return 0;
                if (worker_x.WorkerId == 0) return -1;
                if (worker_y.WorkerId == 0) return 1;
                object val_x = Utils.GetPropValue(worker_x, SortBy);
                object val_y = Utils.GetPropValue(worker_y, SortBy);
                if (val_x == null && val_y == null) return 0;
                if (val_x != null && val_y == null) return -1;
                if (val_x == null && val_y != null) return 1;
                if (val_x is string s1 && val_y is string s2) return Asc ? s1.CompareTo(s2) : s2.CompareTo(s1);
                if (val_x is int i1 && val_y is int i2) return Asc ? i1.CompareTo(i2) : i2.CompareTo(i1);
                if (val_x is float f1 && val_y is float f2) return Asc ? f1.CompareTo(f2) : f2.CompareTo(f1);
                return Utils.ToInt(worker_x.WorkerCard).CompareTo(Utils.ToInt(worker_y.WorkerCard));
            }
        }




        /// <summary>
        /// Blacklists every marked worker in turn. A full success shows the alert and leaves the
        /// loop. Otherwise the error dialog decides whether to rerun the whole batch, and the
        /// marked rows are queried again on each pass.
        /// </summary>
        private async Task BeginBlack()
        {
            NetworkResult result;
            do
            {
                app.MainView.SetLoading(true);
                IEnumerable<ViewRow> list = await Task.Factory.StartNew(() => viewRows.Where(o => o.IsChecked && o.WorkerId > 0));
                result = null;
                foreach (ViewRow item in list)
                {
                    result = await BlackWorker(item);
                    if (!result.Success) break;
                }
                app.MainView.SetLoading(false);
                if (result != null && result.Success)
                {
                    app.ShowDialogAlert(Properties.Resources.report_season_success_title);
                    break;
                }
            } while (app.ShowDialogNetworkError(result));
        }
        /// <summary>
        /// Same read-modify-write as the other bulk edits: fetches the worker, sets "in_black_list"
        /// to true in the dictionary and posts it to the edit endpoint.
        /// </summary>
        private async Task<NetworkResult> BlackWorker(ViewRow row)
        {
            NetworkRequest req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworker");
            req.AddParameter("worker_id", row.WorkerId.ToString());
            NetworkResult result = await app.Net.Request(req);
            if (!result.Success) return result;

            Worker worker = new Worker(Utils.GetObject(result.Json, "data"));
            Dictionary<string, object> dict = worker.Dict;
            dict["in_black_list"] = true;
            string data = JsonConvert.SerializeObject(dict);
            NetworkRequest req2 = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/editworker", data);
            return await app.Net.Request(req2);
        }
        /// <summary>
        /// The blacklist batch runs only after the user confirms.
        /// </summary>
        private async void ButtonBlack_Click(object sender, RoutedEventArgs e)
        {
            if (app.ShowDialogConfirm(Properties.Resources.report_season_blacklist_confirm_title))
            {
                await BeginBlack();
            }
        }
    }
}

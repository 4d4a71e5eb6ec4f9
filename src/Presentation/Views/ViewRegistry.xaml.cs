/*
 * Searches workers by the optional inn and fio text filters, then fetches the registry list for
 * the year chosen in ComboYear, and shows one grid row per worker with a mark and a printed or
 * delayed title for each month that has a registry entry. LoadData runs both network requests in
 * order and hands their JSON to ViewData. ViewData builds the rows on a worker task and stores
 * them in the shared viewRows field, which is then bound to the grid back on the UI thread. A
 * totals row is put at the top, and double-clicking any other row opens that worker's person card.
 */
using CalriTia.Data.Net;
using CalriTia.Properties;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ViewRegistry.xaml
    /// </summary>
    public partial class ViewRegistry : UserControl, IDisposable, IView
    {
        /// <summary>
        /// Shared application object, used for settings, network requests, dialogs and the main
        /// view's loading indicator and navigation.
        /// </summary>
        private readonly App app = App.Instance;

        public ViewRegistry()
        {
            app.Warn($"ViewRegistry()");
            InitializeComponent();
            // The grid stays hidden until a load succeeds; loading starts only from the search
            // button or Enter in a text box.
            Grid.Visibility = Visibility.Collapsed;
            // The loop runs while year is below the current year plus one, so the combo gets
            // exactly two items: the previous year and the current year.
            int yearFirst = DateTime.Now.Year - 1;
            for(int year = yearFirst; year < DateTime.Now.Year + 1; year++){
                ComboYear.Items.Add(new ComboBoxItem {
                    Content = year,
                    Tag = year
                });
            }
            // Index 0 is the previous year, so that year is searched until the user picks another.
            ComboYear.SelectedIndex = 0;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds a new MenuRegistry on every call, so no menu state is kept between calls.
        /// </summary>
        public IMenu GetMenu()
        {
            return new MenuRegistry();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        public bool BeforeMenuItemClick()
        {
            return true;
        }

        /// <summary>
        /// Reads the year from the selected item's Tag and falls back to the current calendar year
        /// if nothing is selected or the Tag is not an int.
        /// </summary>
        private int GetCurrentYear()
        {
            if (ComboYear.SelectedItem is ComboBoxItem item && item.Tag is int year)
            {
                return year;
            }
            else
            {
                return DateTime.Now.Year;
            }
        }

        //
        // Events
        //

        private class DataRow
        {
            public int WorkerId { get; set; }
            public string WorkerFio { get; set; }
            public DateTime Dt { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Grid row: M1 to M12 flag months that have a registry entry, and MS1 to MS12 hold that
        /// month's title text; the totals row fills only the MS fields.
        /// </summary>
        private class ViewRow
        {
            public int WorkerId { get; set; }
            public string WorkerFio { get; set; }
            public bool M1 { get; set; }
            public bool M2 { get; set; }
            public bool M3 { get; set; }
            public bool M4 { get; set; }
            public bool M5 { get; set; }
            public bool M6 { get; set; }
            public bool M7 { get; set; }
            public bool M8 { get; set; }
            public bool M9 { get; set; }
            public bool M10 { get; set; }
            public bool M11 { get; set; }
            public bool M12 { get; set; }
            public string MS1 { get; set; }
            public string MS2 { get; set; }
            public string MS3 { get; set; }
            public string MS4 { get; set; }
            public string MS5 { get; set; }
            public string MS6 { get; set; }
            public string MS7 { get; set; }
            public string MS8 { get; set; }
            public string MS9 { get; set; }
            public string MS10 { get; set; }
            public string MS11 { get; set; }
            public string MS12 { get; set; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// async void with no return, so callers do not wait for it and the retry below starts a
        /// fresh run.
        /// </summary>
        private async void LoadData()
        {
            TextNotFound.Visibility = Visibility.Collapsed;
            Grid.Visibility = Visibility.Collapsed;
            app.MainView.SetLoading(true);

            JObject jsonWorkers = null;
            NetworkRequest req = NetworkRequest.BuildGet($"{app.Conf.NetworkUrl}/hr/getworkers");
            // Empty filter boxes add no parameter, so the worker search is then unfiltered.
            if (TextInn.Text.Length > 0)
            {
                req.AddParameter("inn", TextInn.Text);
            }
            if (TextFio.Text.Length > 0)
            {
                req.AddParameter("fio", TextFio.Text);
            }
            NetworkResult result = await app.Net.Request(req);

            // The registry request is sent only if the worker request succeeded; otherwise result
            // still holds the worker failure and is passed on to the error dialog.
            if (result.Success)
            {
                jsonWorkers = result.Json;
                req = NetworkRequest.BuildGet($"{app.Conf.NetworkUrl}/hr/registrylist");
                req.AddParameter("year", GetCurrentYear().ToString());
                result = await app.Net.Request(req);
            }

            // The "not found" text is the default state and is hidden again only after ViewData
            // has finished.
            app.MainView.SetLoading(false);
            Grid.Visibility = Visibility.Collapsed;
            TextNotFound.Visibility = Visibility.Visible;
            if (result.Success)
            {
                app.MainView.SetLoading(true);
                await ViewData(jsonWorkers, result.Json);
                app.MainView.SetLoading(false);
                TextNotFound.Visibility = Visibility.Collapsed;
                Grid.Visibility = Visibility.Visible;
            }
            else if (app.ShowDialogNetworkError(result))
            {
                // The dialog's true return starts the whole load again, both requests included,
                // with the current filter and year values.
                LoadData();
            }
        }

        /// <summary>
        /// The returned bool is always true; callers only need the await to know the rows are bound
        /// to the grid.
        /// </summary>
        private async Task<bool> ViewData(JObject jsonWorkers, JObject jsonRegistry)
        {
            // Rows are built on a background task to keep the UI responsive; only the ItemsSource
            // assignment after the await touches the control.
            var result = await Task.Factory.StartNew<bool>(() =>
            {
                JArray arrayWorkers = Utils.GetArray(jsonWorkers, "data");
                JArray arrayRegistry = Utils.GetArray(jsonRegistry, "data");
                int workerCount = arrayWorkers == null ? 0 : arrayWorkers.Count;
                int registryCount = arrayRegistry == null ? 0 : arrayRegistry.Count;
                // The field is replaced, not cleared, so the list the grid was bound to before is
                // left as it was.
                viewRows = new();
                if (workerCount > 0)
                {
                    foreach (JToken tw in arrayWorkers)
                    {
                        int workerId = Utils.GetInt(tw, "id");
                        string lastname = Utils.GetString(tw, "lastname");
                        string name = Utils.GetString(tw, "name");
                        string parentname = Utils.GetString(tw, "parentname");
                        ViewRow row = new()
                        {
                            WorkerId = workerId,
                            WorkerFio = $"{lastname} {name} {parentname}"
                        };
                        viewRows.Add(row);
                    }
                }
                // Sorting by the joined "lastname name parentname" string happens before the
                // totals row is inserted, so that row does not move.
                viewRows = viewRows.OrderBy(o => o.WorkerFio).ToList();

                // Index 0 to 11 stands for January to December; each registry entry that matches a
                // row adds one to the printed or the delayed count.
                int[] total_printed = new int[12];
                int[] total_delayed = new int[12];

                if (registryCount > 0)
                {
                    for (int ri = 0; ri < registryCount; ri++)
                    {
                        JToken tr = arrayRegistry[ri];
                        int worker_id = Utils.GetInt(tr, "worker_id");
                        DateTime? dt = Utils.GetDate(tr, "dt");
                        string fileName = Utils.GetString(tr, "filename");
                        // Entries with no date are skipped entirely and count toward neither
                        // total.
                        if (dt.HasValue)
                        {
                            // Every row with this worker id is updated, and entries whose worker
                            // is not in the filtered worker list change nothing.
                            for (int tid = 0; tid < viewRows.Count; tid++) // tid - tree id (row)
                            {
                                if (viewRows[tid].WorkerId == worker_id)
                                {
                                    int month = dt.Value.Month;
                                    // A file name that contains "_delayed" marks the month as
                                    // delayed; any other name counts as printed.
                                    bool delayed = fileName.Contains("_delayed");
                                    string title = delayed ? CalriTia.Properties.Resources.registry_state_delayed : CalriTia.Properties.Resources.registry_state_printed;
                                    if (delayed)
                                    {
                                        // month comes from DateTime.Month, which lies in 1 to 12,
                                        // so month - 1 always falls inside the 12-element arrays.
                                        total_delayed[month - 1]++;
                                    }
                                    else
                                    {
                                        total_printed[month - 1]++;
                                    }
                                    // If one worker has several entries in the same month, every
                                    // entry is counted in the totals, but the last one processed
                                    // sets the title.
                                    if (month == 1)
                                    {
                                        viewRows[tid].M1 = true;
                                        viewRows[tid].MS1 = title;
                                    }
                                    else if (month == 2)
                                    {
                                        viewRows[tid].M2 = true;
                                        viewRows[tid].MS2 = title;
                                    }
                                    else if (month == 3)
                                    {
                                        viewRows[tid].M3 = true;
                                        viewRows[tid].MS3 = title;
                                    }
                                    else if (month == 4)
                                    {
                                        viewRows[tid].M4 = true;
                                        viewRows[tid].MS4 = title;
                                    }
                                    else if (month == 5)
                                    {
                                        viewRows[tid].M5 = true;
                                        viewRows[tid].MS5 = title;
                                    }
                                    else if (month == 6)
                                    {
                                        viewRows[tid].M6 = true;
                                        viewRows[tid].MS6 = title;
                                    }
                                    else if (month == 7)
                                    {
                                        viewRows[tid].M7 = true;
                                        viewRows[tid].MS7 = title;
                                    }
                                    else if (month == 8)
                                    {
                                        viewRows[tid].M8 = true;
                                        viewRows[tid].MS8 = title;
                                    }
                                    else if (month == 9)
                                    {
                                        viewRows[tid].M9 = true;
                                        viewRows[tid].MS9 = title;
                                    }
                                    else if (month == 10)
                                    {
                                        viewRows[tid].M10 = true;
                                        viewRows[tid].MS10 = title;
                                    }
                                    else if (month == 11)
                                    {
                                        viewRows[tid].M11 = true;
                                        viewRows[tid].MS11 = title;
                                    }
                                    else if (month == 12)
                                    {
                                        viewRows[tid].M12 = true;
                                        viewRows[tid].MS12 = title;
                                    }
                                }
                            }
                        }
                    }
                }

                // The totals row shows "printed/delayed" per month; for example, 5 printed and 2
                // delayed entries in March give MS3 "5/2". WorkerId 0 keeps the double-click
                // handler from opening a card for it.
                viewRows.Insert(0, new()
                {
                    WorkerId = 0,
                    WorkerFio = $" {CalriTia.Properties.Resources.registry_total_title}",
                    MS1 = $"{total_printed[0]}/{total_delayed[0]}",
                    MS2 = $"{total_printed[1]}/{total_delayed[1]}",
                    MS3 = $"{total_printed[2]}/{total_delayed[2]}",
                    MS4 = $"{total_printed[3]}/{total_delayed[3]}",
                    MS5 = $"{total_printed[4]}/{total_delayed[4]}",
                    MS6 = $"{total_printed[5]}/{total_delayed[5]}",
                    MS7 = $"{total_printed[6]}/{total_delayed[6]}",
                    MS8 = $"{total_printed[7]}/{total_delayed[7]}",
                    MS9 = $"{total_printed[8]}/{total_delayed[8]}",
                    MS10 = $"{total_printed[9]}/{total_delayed[9]}",
                    MS11 = $"{total_printed[10]}/{total_delayed[10]}",
                    MS12 = $"{total_printed[11]}/{total_delayed[11]}",
                });

                return true;
            });

            // Runs on the UI thread after the await, binding the list that the background task
            // built.
            Grid.ItemsSource = viewRows;
            return result;
        }

        /// <summary>
        /// Written by the background task in ViewData and read by the grid binding and
        /// Grid_MouseDoubleClick.
        /// </summary>
        List<ViewRow> viewRows;

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click whose original source is a TextBlock with no BindingGroup is ignored.
            if (e.OriginalSource is TextBlock tb && tb.BindingGroup == null)
            {
                return;
            }
            // Worker ids must be positive, so the totals row with id 0 never navigates.
            if (Grid.SelectedItem is ViewRow row && row.WorkerId > 0)
            {
                app.MainView.GoViewPersonCard(this, row.WorkerId);
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Enter in either filter text box starts the same search as the button.
        /// </summary>
        private void Text_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Typed text that Utils.IsTextAllowed rejects is marked handled, so it never reaches the
        /// text box.
        /// </summary>
        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Utils.IsTextAllowed(e.Text);
        }

        /// <summary>
        /// A paste is cancelled if it holds no string data, or if its string fails the same check
        /// used for typed input.
        /// </summary>
        private void Text_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(System.String));
                if (!Utils.IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}

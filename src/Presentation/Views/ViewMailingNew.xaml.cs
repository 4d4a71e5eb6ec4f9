/*
 * Lets the user compose a new text mailing and pick its recipients from workers grouped by
 * settlement. When the control loads, LoadData fetches settlements and then workers over the
 * network, and ViewData turns them into SettlementItems and WorkerItems on a background task
 * before binding the settlement grid. Checkbox handlers on settlement rows set the Checked flag of
 * matching ViewWorker entries, and RefreshSettlements and RefreshCheckTotals then rewrite the
 * per-settlement counts and the header total. Opening a settlement swaps in a second grid of that
 * settlement's workers, and going back writes that list into WorkerItems. Saving validates the
 * form and sends the name, text and distinct phones of the selected workers to the mailing service
 * on app.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CalriTia.Data.Net;
using CalriTia.Data.Sms;
using CalriTia.Domain;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using Newtonsoft.Json.Linq;

namespace CalriTia.Presentation.Views
{
    public partial class ViewMailingNew : UserControl, IDisposable, IView
    {
        /// <summary>
        /// Worker ids to pre-tick once the workers have loaded; null means nothing is pre-ticked
        /// and no refresh runs after loading.
        /// </summary>
        private readonly List<int> WorkerIdList;
        /// <summary>
        /// Sort state for grid: the header clicked last and its direction, so a second click on the
        /// same header reverses the order.
        /// </summary>
        private ListSortDirection _lastDirection;
        private GridViewColumnHeader _lastHeaderClicked;
        /// <summary>
        /// Index chosen in ComboAct: 0 applies no filter, 1 keeps only actual workers, 2 keeps only
        /// workers with an empty Card when recipients are collected.
        /// </summary>
        private int CurrentFilterActual;
        /// <summary>
        /// True while RefreshSettlements runs; the OnItemCheckSettl, OnItemCheckSettlAct and
        /// OnItemCheckSettlNoAct handlers return at once while it is set.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// Set by any text change and read by BeforeMenuItemClick to ask before leaving the view.
        /// </summary>
        private bool invalidated;
        /// <summary>
        /// Settlement rows bound to grid; each row's Index is its position at insertion, which
        /// CurrentSettlement uses to look it up.
        /// </summary>
        private ObservableCollection<ViewSettlement> SettlementItems;
        /// <summary>
        /// Every loaded worker; the Checked flag on these entries is the recipient selection.
        /// </summary>
        private List<ViewWorker> WorkerItems;
        /// <summary>
        /// Workers of the open settlement, bound to gridw; null when no settlement is open.
        /// </summary>
        private ObservableCollection<ViewWorker> WorkerItemsCurrent;
        private readonly App app = App.Instance;
        /// <summary>
        /// -1 while the settlement list is shown, otherwise the Index of the opened settlement.
        /// </summary>
        private int CurrentSettlementIndex = -1;

        /// <summary>
        /// Starts on the settlement tab with the worker tab collapsed; data is loaded later from
        /// UserControl_Loaded.
        /// </summary>
        public ViewMailingNew(List<int> workerIdList = null)
        {
            if (workerIdList == null)
                app.Warn("ViewMailingNew()");
            else
                app.Warn($"ViewMailingNew({workerIdList.Count} workers)");
            WorkerIdList = workerIdList;
            InitializeComponent();
            TabSettlements.Visibility = Visibility.Visible;
            TabWorkers.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Null while no settlement is open, which several handlers test to ignore list-wide
        /// actions during the worker view.
        /// </summary>
        private ViewSettlement CurrentSettlement
        {
            get
            {
                if (CurrentSettlementIndex != -1)
                    return SettlementItems[CurrentSettlementIndex];
                return null;
            }
        }

        public void Dispose()
        {
            app.Warn("~ViewMailingNew()");
        }

        public IMenu GetMenu()
        {
            return new MenuMailing();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        /// <summary>
        /// Returns true to let the menu action go ahead: always when no text has changed, otherwise
        /// only if the user confirms leaving.
        /// </summary>
        public bool BeforeMenuItemClick()
        {
            return !invalidated || app.ShowDialogConfirm(Properties.Resources.mailing_new_leave_warning);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Requests settlements first and workers only if that succeeded, so a failure at either
        /// step reaches the same error branch. On failure the user may retry, which restarts both
        /// requests from scratch.
        /// </summary>
        private async void LoadData()
        {
            NetworkRequest request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getsettlements", -1);
            JObject jsonSettlements = null;
            app.MainView.SetLoading(true);
            NetworkResult result = await app.Net.Request(request);
            if (result.Success)
            {
                jsonSettlements = result.Json;
                request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkers", -1);
                result = await app.Net.Request(request);
            }
            // The spinner is turned off before the result check so it never stays on when the
            // error dialog appears.
            app.MainView.SetLoading(false);
            if (result.Success)
            {
                app.MainView.SetLoading(true);
                await ViewData(jsonSettlements, result.Json);
                app.MainView.SetLoading(false);
                // With pre-ticked workers, every settlement title and the header total must be
                // rebuilt so the preset selection shows at once.
                if (WorkerIdList != null)
                {
                    RefreshSettlements(SettlementItems.ToList());
                    RefreshCheckTotals();
                }
            }
            else if (app.ShowDialogNetworkError(result))
            {
                LoadData();
            }
        }

        /// <summary>
        /// Checks in order name, text, recipients and focuses the first failing field;
        /// whitespace-only text counts as empty. Recipients are the distinct non-null phones left
        /// after the ComboAct filter.
        /// </summary>
        private bool Validate()
        {
            if (TextName.Text.Trim().Length == 0)
            {
                app.ShowDialogAlert(Properties.Resources.mailing_new_validation_warning_name);
                TextName.Focus();
                return false;
            }
            if (TextContent.Text.Trim().Length == 0)
            {
                app.ShowDialogAlert(Properties.Resources.mailing_new_validation_warning_text);
                TextContent.Focus();
                return false;
            }
            if (GetSelectedPhoneList().Count == 0)
            {
                app.ShowDialogAlert(Properties.Resources.mailing_new_validation_warning_recipients);
                grid.Focus();
                return false;
            }
            return true;
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
                return;
            SaveData(0, 0);
        }

        /// <summary>
        /// Sends the mailing with no send date. On a network error the user may retry, and the
        /// retry passes back the mailing and attachment ids reported by the failed result instead
        /// of zeros.
        /// </summary>
        private async void SaveData(int mailingId = 0, int attachmentId = 0)
        {
            DateTime? sendDate = null;
            string name = TextName.Text;
            string content = TextContent.Text;
            List<string> phones = GetSelectedPhoneList();
            app.MainView.SetLoading(true);
            ResultSave result = await app.Vodafone.CreateMailingAsync(name, content, phones, sendDate, mailingId, attachmentId);
            app.MainView.SetLoading(false);
            if (result.Success)
            {
                string title = Properties.Resources.mailing_new_saved_title;
                app.MainView.ShowSnackBar(title, null, null);
                // After a successful save the view switches to the mailing search view.
                app.MainView.GoViewMailingSearch(true);
            }
            else if (app.ShowDialogNetworkError(result))
            {
                SaveData(result.MailingId, result.AttachmentId);
            }
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            invalidated = true;
        }

        private void grid_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Clicks on the padding header or outside a header are ignored.
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Role == GridViewColumnHeaderRole.Padding)
                return;

            // A new header starts ascending; repeated clicks on the same header toggle between
            // ascending and descending.
            ListSortDirection direction;
            if (header != _lastHeaderClicked)
                direction = ListSortDirection.Ascending;
            else if (_lastDirection == ListSortDirection.Ascending)
                direction = ListSortDirection.Descending;
            else
                direction = ListSortDirection.Ascending;

            // The sort key is the column's binding path, or the header text when the column has no
            // binding.
            string sortBy = (header.Column.DisplayMemberBinding as Binding)?.Path.Path ?? header.Column.Header as string;
            // WorkerCountTitle holds display text such as "12 (... 3)", so the sort uses the
            // integer WorkerCount instead; sorting the text would put "10" before "9".
            Utils.Sort(grid, sortBy.Equals("WorkerCountTitle") ? "WorkerCount" : sortBy, direction, null);

            if (direction == ListSortDirection.Ascending)
                header.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
            else
                header.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

            // Only the current header shows an arrow, so the previously clicked header loses its
            // template.
            if (_lastHeaderClicked != null && _lastHeaderClicked != header)
                _lastHeaderClicked.Column.HeaderTemplate = null;

            _lastHeaderClicked = header;
            _lastDirection = direction;
        }

        /// <summary>
        /// Resets a row's title to the bare worker count, dropping any assigned-count suffix.
        /// </summary>
        private void UpdateViewRow(ref ViewSettlement row)
        {
            row.WorkerCountTitle = $"{row.WorkerCount}";
        }

        /// <summary>
        /// Parses both payloads on a background task, then binds grid on the calling thread after
        /// the await. Settlements without addr_settlement are skipped, so Index stays equal to the
        /// row's position in SettlementItems.
        /// </summary>
        private async Task<bool> ViewData(JObject jsonSettlements, JObject jsonWorkers)
        {
            await Task.Factory.StartNew(() =>
            {
                SettlementItems = new ObservableCollection<ViewSettlement>();
                WorkerItems = new List<ViewWorker>();
                JArray settlements = Utils.GetArray(jsonSettlements, "data");
                JArray workers;
                for (int i = 0; i < settlements.Count; i++)
                {
                    JToken item = settlements[i];
                    string settlement = Utils.GetString(item, "addr_settlement");
                    if (settlement != null)
                    {
                        int workerCount = Utils.GetInt(item, "worker_count");
                        JArray routes = Utils.GetArray(item, "route_list");
                        var routeList = new List<string>();
                        string routeListTitle = string.Empty;
                        // Builds both the route list and a comma-joined title, e.g. routes
                        // ["7","9"] give RouteListTitle "7,9"; a missing route_list leaves both
                        // empty.
                        for (int r = 0; r < routes?.Count; r++)
                        {
                            routeListTitle += routes[r]?.ToString();
                            if (r + 1 < routes.Count)
                                routeListTitle += ",";
                            routeList.Add(routes[r].ToString());
                        }
                        SettlementItems.Add(new ViewSettlement
                        {
                            Index = SettlementItems.Count,
                            Settlement = settlement,
                            SettlementLowerTrim = settlement.ToLower().Trim(),
                            WorkerCount = workerCount,
                            RouteList = routeList,
                            RouteListTitle = routeListTitle,
                            WorkerCountTitle = $"{workerCount}"
                        });
                    }
                }

                // Workers are only read when jsonWorkers is not null.
                workers = Utils.GetArray(jsonWorkers, "data");
                if (jsonWorkers != null)
                {
                    for (int i = 0; i < workers.Count; i++)
                    {
                        var worker = new Worker(workers[i]);
                        // A worker is linked to a settlement by case-insensitive, trimmed name;
                        // with no match Settlement stays null and no settlement check reaches that
                        // worker.
                        ViewSettlement settlement = SettlementItems.Where(o => o.SettlementLowerTrim.Equals(worker.Settlement.ToLower().Trim())).FirstOrDefault();
                        var viewWorker = new ViewWorker
                        {
                            ItemWorker = worker,
                            Fio = worker.Fio,
                            Card = worker.Card,
                            Settlement = settlement,
                            Checked = false,
                            Statuses = string.Empty
                        };
                        // Statuses gets one symbol plus a space per flag: black list, SMS off,
                        // card warning; a worker with SMS off and a card warning gets "🔇 ♠ ".
                        bool inBlackList = worker.InBlackList;
                        bool isSms = worker.IsSms;
                        bool isCardWarning = worker.IsCardWarning;
                        if (inBlackList)
                            viewWorker.Statuses += "⚑ ";
                        if (!isSms)
                            viewWorker.Statuses += "🔇 ";
                        if (isCardWarning)
                            viewWorker.Statuses += "♠ ";
                        // Pre-ticks workers whose id is in WorkerIdList.
                        if (WorkerIdList != null && WorkerIdList.Contains(worker.Id))
                        {
                            app.Logger.Warn($"found worker #{worker.Id}");
                            viewWorker.Checked = true;
                        }
                        WorkerItems.Add(viewWorker);
                    }
                }

                foreach (ViewSettlement item in SettlementItems)
                {
                    // Counts the actual workers linked to each settlement; equality is by
                    // settlement name.
                    item.WorkerCountWithCard = WorkerItems.Count(w => w.ItemWorker.IsActual && item.Equals(w.Settlement));
                }
                return true;
            });
            // Sorting is applied through grid after binding, starting by settlement name
            // ascending.
            grid.ItemsSource = SettlementItems;
            Utils.Sort(grid, "Settlement", ListSortDirection.Ascending, null);
            return true;
        }

        /// <summary>
        /// Shows the number of selected workers in the header after the ComboAct filter; with zero
        /// the header is the bare title.
        /// </summary>
        private void RefreshCheckTotals()
        {
            int count = GetSelectedWorkers().Count();
            TextHead.Text = Properties.Resources.mailing_new_title + (count > 0 ? $" ({Properties.Resources.mailing_new_recipients_title}: {count})" : "");
        }

        /// <summary>
        /// Empty before the workers have loaded. Otherwise returns ticked workers narrowed by
        /// CurrentFilterActual.
        /// </summary>
        private List<Worker> GetSelectedWorkers()
        {
            if (WorkerItems == null)
                return new List<Worker>();
            IEnumerable<Worker> workers = WorkerItems.Where(o => o.Checked).Select(o => o.ItemWorker);
            // 1 keeps actual workers, 2 keeps workers with a null or empty Card, any other value
            // keeps all ticked workers.
            if (CurrentFilterActual == 1)
                workers = workers.Where(w => w.IsActual);
            else if (CurrentFilterActual == 2)
                workers = workers.Where(w => string.IsNullOrEmpty(w.Card));
            return workers.ToList();
        }

        private List<string> GetSelectedPhoneList()
        {
            // Workers without a phone are dropped and shared phones count once, so two ticked
            // workers with the same phone give one recipient.
            return GetSelectedWorkers().Where(w => w.Phone != null).Select(o => o.Phone).Distinct().ToList();
        }

        private void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null)
                return;
            // Column weights for the settlement grid: eight entries that sum to 100.
            Utils.SetGridWidth(listView, new object[] { 16, 16, 16, 16, 9, 9, 9, 9 });
        }

        private void gridw_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null)
                return;
            // Column weights for the worker grid: four entries that sum to 100.
            Utils.SetGridWidth(listView, new object[] { 34, 22, 22, 22 });
        }

        private void ButtonView_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is ViewSettlement settlement)
                OpenSettlement(settlement);
        }

        /// <summary>
        /// Returns to the settlement list; clearing CurrentSettlementIndex re-enables the list-wide
        /// handlers guarded by CurrentSettlement.
        /// </summary>
        private void CloseSettlement()
        {
            TabSettlements.Visibility = Visibility.Visible;
            TabWorkers.Visibility = Visibility.Collapsed;
            ButtonSave.IsEnabled = true;
            // Saving is re-enabled here, since it is disabled while a settlement is open.
            CurrentSettlementIndex = -1;
        }

        /// <summary>
        /// Switches to the worker tab and disables saving, then fills WorkerItemsCurrent on a
        /// background task with the settlement's workers ordered by Fio.
        /// </summary>
        private async void OpenSettlement(ViewSettlement settlement)
        {
            app.MainView.SetLoading(true);
            ButtonSave.IsEnabled = false;
            TabSettlements.Visibility = Visibility.Collapsed;
            TabWorkers.Visibility = Visibility.Visible;
            // Index must match the row's position in SettlementItems for CurrentSettlement to
            // return this settlement.
            CurrentSettlementIndex = settlement.Index;
            TextCurrentSettlement.Text = Properties.Resources.mailing_new_shown_count_title + ": " + SettlementItems[CurrentSettlementIndex].Settlement;
            await Task.Factory.StartNew(() =>
            {
                WorkerItemsCurrent = new ObservableCollection<ViewWorker>();
                foreach (ViewWorker worker in WorkerItems.Where(o => CurrentSettlement.Equals(o.Settlement)).OrderBy(o => o.Fio).ToList())
                    WorkerItemsCurrent.Add(worker);
            });
            gridw.ItemsSource = WorkerItemsCurrent;
            app.MainView.SetLoading(false);
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // Entries are matched by worker Id through ViewWorker.Equals, and each WorkerItems
            // slot takes the entry from the open view.
            for (int i = 0; i < WorkerItemsCurrent.Count; i++)
            {
                for (int j = 0; j < WorkerItems.Count; j++)
                {
                    if (WorkerItemsCurrent[i].Equals(WorkerItems[j]))
                        WorkerItems[j] = WorkerItemsCurrent[i];
                }
            }
            // Must run before CloseSettlement, which resets CurrentSettlementIndex and makes
            // CurrentSettlement null.
            RefreshSettlements(new List<ViewSettlement> { CurrentSettlement });
            WorkerItemsCurrent = null;
            CloseSettlement();
            RefreshCheckTotals();
        }

        /// <summary>
        /// Rewrites WorkerCountTitle of each listed settlement found in SettlementItems by name.
        /// With WorkerCount 12 and 3 ticked workers the title becomes "12 (&lt;assigned&gt; 3)";
        /// with none ticked it is just "12".
        /// </summary>
        private void RefreshSettlements(List<ViewSettlement> list)
        {
            // The flag stays set across the title updates so checkbox handlers ignore changes
            // raised during the refresh.
            isRefreshing = true;
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < SettlementItems.Count; j++)
                {
                    if (list[i].Equals(SettlementItems[j]))
                    {
                        ViewSettlement settlement = SettlementItems[j];
                        int checkedCount = WorkerItems.Count(o => o.Checked && settlement.Equals(o.Settlement));
                        settlement.WorkerCountTitle = $"{settlement.WorkerCount}" + (checkedCount > 0 ? $" ({Properties.Resources.mailing_new_assigned_for_title} {checkedCount})" : "");
                    }
                }
            }
            isRefreshing = false;
        }

        private void grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (grid.SelectedItem is ViewSettlement settlement)
                OpenSettlement(settlement);
        }

        /// <summary>
        /// Ticks or clears every worker linked to the settlement, then refreshes its title and the
        /// header total.
        /// </summary>
        private void OnItemCheckSettl(ViewSettlement settlement, bool isChecked)
        {
            if (isRefreshing)
                return;
            for (int i = 0; i < WorkerItems.Count; i++)
            {
                if (settlement.Equals(WorkerItems[i].Settlement))
                    WorkerItems[i].Checked = isChecked;
            }
            RefreshSettlements(new List<ViewSettlement> { settlement });
            RefreshCheckTotals();
        }

        /// <summary>
        /// Same as OnItemCheckSettl but touches only the settlement's actual workers.
        /// </summary>
        private void OnItemCheckSettlAct(ViewSettlement settlement, bool isChecked)
        {
            if (isRefreshing)
                return;
            for (int i = 0; i < WorkerItems.Count; i++)
            {
                if (settlement.Equals(WorkerItems[i].Settlement) && WorkerItems[i].ItemWorker.IsActual)
                    WorkerItems[i].Checked = isChecked;
            }
            RefreshSettlements(new List<ViewSettlement> { settlement });
            RefreshCheckTotals();
        }

        /// <summary>
        /// Same as OnItemCheckSettl but touches only the settlement's workers that are not actual.
        /// </summary>
        private void OnItemCheckSettlNoAct(ViewSettlement settlement, bool isChecked)
        {
            if (isRefreshing)
                return;
            for (int i = 0; i < WorkerItems.Count; i++)
            {
                if (settlement.Equals(WorkerItems[i].Settlement) && !WorkerItems[i].ItemWorker.IsActual)
                    WorkerItems[i].Checked = isChecked;
            }
            RefreshSettlements(new List<ViewSettlement> { settlement });
            RefreshCheckTotals();
        }

        /// <summary>
        /// Ignored while a settlement is open. Ticks or clears the actual workers of every
        /// settlement sharing at least one route with the clicked one, e.g. routes ["A","B"] also
        /// reach a settlement with ["B","C"]; an empty route list reaches none.
        /// </summary>
        private void OnItemCheckRoute(ViewSettlement settlement, bool isChecked)
        {
            if (CurrentSettlement != null)
                return;
            // These are the settlements whose titles must be refreshed afterwards; the clicked
            // settlement is among them when its route list is not empty.
            List<ViewSettlement> settlements = SettlementItems.Where(o => o.ContainsRoutes(settlement.RouteList)).ToList();
            for (int i = 0; i < WorkerItems.Count; i++)
            {
                // A worker without a settlement has a null Settlement here and is skipped.
                if (WorkerItems[i].Settlement?.ContainsRoutes(settlement.RouteList) == true && WorkerItems[i].ItemWorker.IsActual)
                    WorkerItems[i].Checked = isChecked;
            }
            RefreshSettlements(settlements);
            RefreshCheckTotals();
        }

        /// <summary>
        /// Each checkbox pair forwards the row's ViewSettlement and the new state to the matching
        /// OnItemCheck handler.
        /// </summary>
        private void CheckCheckSettl_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettl(settlement, true);
        }

        private void CheckCheckSettl_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettl(settlement, false);
        }

        private void CheckCheckSettlAct_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettlAct(settlement, true);
        }

        private void CheckCheckSettlAct_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettlAct(settlement, false);
        }

        private void CheckCheckSettlNoAct_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettlNoAct(settlement, true);
        }

        private void CheckCheckSettlNoAct_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckSettlNoAct(settlement, false);
        }

        private void CheckCheckRoute_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckRoute(settlement, true);
        }

        private void CheckCheckRoute_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ViewSettlement settlement)
                OnItemCheckRoute(settlement, false);
        }

        /// <summary>
        /// The header total is refreshed first because CheckByActual returns early while a
        /// settlement is open or before workers load.
        /// </summary>
        private void ComboAct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentFilterActual = ComboAct.SelectedIndex;
            RefreshCheckTotals();
            // 0 clears every tick, 1 ticks only actual workers, 2 ticks only workers that are not
            // actual; each replaces the whole selection.
            int index = ComboAct.SelectedIndex;
            if (index == 0)
                CheckByActual(null);
            if (index == 1)
            {
                CheckByActual(true);
                return;
            }
            if (index == 2)
                CheckByActual(false);
        }

        /// <summary>
        /// Ignored while a settlement is open or before workers load. Null clears every worker;
        /// true or false sets Checked to whether IsActual equals that value. Every settlement title
        /// is rebuilt afterwards.
        /// </summary>
        private void CheckByActual(bool? actual)
        {
            if (CurrentSettlement != null)
                return;
            if (WorkerItems == null)
                return;
            for (int i = 0; i < WorkerItems.Count; i++)
            {
                if (!actual.HasValue)
                {
                    WorkerItems[i].Checked = false;
                }
                else
                {
                    bool isActual = WorkerItems[i].ItemWorker.IsActual;
                    if (actual.Value)
                        WorkerItems[i].Checked = isActual;
                    if (!actual.Value)
                        WorkerItems[i].Checked = !isActual;
                }
            }
            List<ViewSettlement> settlements = SettlementItems.ToList();
            RefreshSettlements(settlements);
            RefreshCheckTotals();
        }

        /// <summary>
        /// Settlement grid row; it raises change notifications for its title and two check flags so
        /// bound controls update when code sets them.
        /// </summary>
        public class ViewSettlement : INotifyPropertyChanged
        {
            private bool _checkedSettlement;
            private bool _checkedRoute;
            private string _workerCountTitle;

            /// <summary>
            /// Position in SettlementItems at creation; CurrentSettlement looks the row up by it.
            /// </summary>
            public int Index { get; set; }
            public string Settlement { get; set; }
            public string SettlementLowerTrim { get; set; }
            public int WorkerCount { get; set; }
            public int WorkerCountWithCard { get; set; }
            public List<string> RouteList { get; set; }
            public string RouteListTitle { get; set; }

            public string WorkerCountTitle
            {
                get { return _workerCountTitle; }
                set
                {
                    _workerCountTitle = value;
                    OnPropertyChanged("WorkerCountTitle");
                }
            }

            public bool CheckedSettlement
            {
                get { return _checkedSettlement; }
                set
                {
                    _checkedSettlement = value;
                    OnPropertyChanged("CheckedSettlement");
                }
            }

            public bool CheckedRoute
            {
                get { return _checkedRoute; }
                set
                {
                    _checkedRoute = value;
                    OnPropertyChanged("CheckedRoute");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// True when any route passed in equals, case-sensitively, any of this settlement's
            /// routes; an empty list on either side gives false.
            /// </summary>
            public bool ContainsRoutes(List<string> routeList)
            {
                foreach (string route in routeList)
                {
                    foreach (string own in RouteList)
                    {
                        if (own.Equals(route))
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Two rows are equal when their Settlement names match exactly, and the hash uses the
            /// same name, so name comparisons in this view also work between separate instances.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is ViewSettlement other && Settlement == other.Settlement;
            }

            public override int GetHashCode()
            {
                return -1665949702 + EqualityComparer<string>.Default.GetHashCode(Settlement);
            }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Worker grid row wrapping a Worker; Checked marks it as a recipient and Settlement is its
        /// linked row or null.
        /// </summary>
        public class ViewWorker
        {
            public Worker ItemWorker { get; set; }
            public string Fio { get; set; }
            public string Card { get; set; }
            public bool Checked { get; set; }
            public ViewSettlement Settlement { get; set; }
            public string Statuses { get; set; }

            /// <summary>
            /// Equality and hash use the wrapped worker's Id, which ButtonBack_Click relies on to
            /// match entries.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is ViewWorker other && ItemWorker.Id == other.ItemWorker.Id;
            }

            public override int GetHashCode()
            {
                return 1578208085 + EqualityComparer<int>.Default.GetHashCode(ItemWorker.Id);
            }

            /// <summary>
            /// Gives the settlement name, Fio and Checked state joined by spaces; a worker without
            /// a settlement starts with an empty name.
            /// </summary>
            public override string ToString()
            {
                return $"{Settlement?.Settlement} {Fio} {Checked}";
            }
        }
    }
}

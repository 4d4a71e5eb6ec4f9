/*
 * Lists SMS mailings that match a name filter and a date range, fetched through app.Vodafone and
 * shown newest first in a grid; a double-click on a row opens the single mailing view. The date
 * pickers are restored from app.Conf and saved back on every change. Every load goes through
 * ButtonSearch_Click, which disables the search button until the load ends. A five-second
 * DispatcherTimer, started on Loaded, repeats the search only while that button is enabled, so two
 * requests do not run at once. Dispose stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using CalriTia.Presentation.Ui;
using CalriTia.Data.Sms;
using CalriTia.Presentation.Menu;
using System.Collections.ObjectModel;
using System.Data;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ViewMailingSearch.xaml
    /// </summary>
    public partial class ViewMailingSearch : UserControl, IView, IDisposable
    {
        private readonly App app = App.Instance;
        /// <summary>
        /// Set by the caller; when true, Loaded searches again even if data was already loaded.
        /// </summary>
        private readonly bool performRefresh;

        private List<ViewRow> bindingItems;
        /// <summary>
        /// Set after the first successful fetch; with performRefresh false, a later Loaded skips
        /// the first search.
        /// </summary>
        private bool dataLoaded;
        private DispatcherTimer timer;

        public ViewMailingSearch(bool performRefresh)
        {
            app.Warn("ViewMailingSearch()");
            InitializeComponent();
            // The grid and the total stay hidden until the first result arrives.
            Grid.Visibility = Visibility.Collapsed;
            TextTotal.Visibility = TextNotFound.Visibility = Visibility.Hidden;
            this.performRefresh = performRefresh;

            // The remembered range is restored. Without one the default is the whole current month,
            // for example 1 March to 31 March: the first day, plus one month, minus one day.
            DtFrom.SelectedDate = app.Conf.LastMailingDtFrom ?? new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DtTo.SelectedDate = app.Conf.LastMailingDtTo ?? new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
        }

        public void Dispose()
        {
            app.Warn("~ViewMailingSearch()");
            // The timer exists only once Loaded has run.
            timer?.Stop();
        }

        public IMenu GetMenu()
        {
            return new MenuMailing();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
        }

        public bool BeforeMenuItemClick()
        {
            return true;
        }

        private async void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            // A disabled button blocks a second click and also makes Timer_Tick skip its refresh
            // until LoadData completes.
            ButtonSearch.IsEnabled = false;
            await LoadData();
            ButtonSearch.IsEnabled = true;
        }

        protected void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast gives null when no row is selected, so a double-click on empty space
            // does nothing.
            var item = Grid.SelectedItem as ViewRow;
            if (item != null)
            {
                app.MainView.GoViewMailingView(item.Id, item.Name);
            }
        }

        private async Task LoadData()
        {
            // Without a main view there is no loading indicator to drive, so the search is
            // skipped.
            if (app.MainView == null)
            {
                return;
            }
            app.Debug("Refresh mailing list");
            // The previous results are hidden while the request is in flight.
            TextTotal.Visibility = Grid.Visibility = Visibility.Hidden;
            TextNotFound.Visibility = Visibility.Collapsed;

            app.MainView.SetLoading(true);
            ResultLetterList result = await app.Vodafone.GetMailingListAsync(TextName.Text, DtFrom.SelectedDate, DtTo.SelectedDate);
            app.MainView.SetLoading(false);
            // The view is reset to the "not found" state; FillData shows the grid and the total
            // only when rows exist.
            Grid.Visibility = Visibility.Collapsed;
            TextNotFound.Visibility = Visibility.Visible;
            if (result.Success)
            {
                dataLoaded = true;
                FillData(result.Mailings);
            }
            else if (app.ShowDialogNetworkError(result))
            {
                // When ShowDialogNetworkError returns true, the load runs again recursively, and
                // the search button stays disabled until that inner attempt ends.
                await LoadData();
            }
        }

        private void FillData(List<Mailing> items)
        {
            int count = items.Count;
            // Detaching the source first makes the grid drop its old rows before the new list is
            // assigned.
            Grid.ItemsSource = null;
            if (count > 0)
            {
                TextNotFound.Visibility = Visibility.Collapsed;
                // For example, three mailings give the localized total title followed by ": 3".
                TextTotal.Text = $"{Properties.Resources.registry_total_title}: {count}";
                TextTotal.Visibility = Grid.Visibility = Visibility.Visible;
                ObservableCollection<ViewRow> rows = new ObservableCollection<ViewRow>();
                foreach (Mailing mail in items)
                {
                    ViewRow row = new ViewRow()
                    {
                        Id = mail.Id,
                        Name = mail.Name,
                        DateStart = mail.DateStart,
                        DateStartString = mail.DateStart.ToString(Utils.DateTimeFormat),
                        Status = mail.State,
                        PhoneCount = mail.ReceiversCount,
                        Sended = mail.DeliveredCount,
                        Description = mail.Content,
                    };
                    rows.Add(row);
                }
                // Rows are sorted by start date, newest first; the grid gets a plain List built
                // from the ObservableCollection, not the collection itself.
                bindingItems = rows.OrderByDescending(o => o.DateStart).ToList();
                Grid.ItemsSource = bindingItems;
            }
            else
            {
                // An empty list rather than null keeps bindingItems usable, while the grid stays
                // collapsed and the "not found" text stays visible.
                bindingItems = new List<ViewRow>();
                Grid.ItemsSource = bindingItems;
            }
        }

        /// <summary>
        /// Each date change is written to the config file right away. This also fires when the
        /// constructor sets the remembered range or the default month.
        /// </summary>
        private void Dt_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker picker = sender as DatePicker;
            if (picker == null) return;
            // The sender is compared with each picker so the value goes to the matching config
            // field; SaveToFile runs after either one.
            if (picker == DtFrom)
            {
                app.Conf.LastMailingDtFrom = picker.SelectedDate;
            }
            else if (picker == DtTo)
            {
                app.Conf.LastMailingDtTo = picker.SelectedDate;
            }
            app.Conf.SaveToFile();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new timer is created and started every time the control is loaded; it refreshes
            // the list every 5 seconds until Dispose stops it.
            timer = new DispatcherTimer();
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Start();

            // The search runs on the first load, or on every load when performRefresh is true;
            // null event args are passed because the handler does not read them.
            if (!dataLoaded || performRefresh)
            {
                ButtonSearch_Click(sender, null);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // A disabled button means a load is still running, so this tick is dropped instead of
            // starting a second request.
            if (ButtonSearch.IsEnabled)
            {
                ButtonSearch_Click(sender, null);
            }
        }

        /// <summary>
        /// Row model for the grid; DateStart is used for the sort in FillData, and DateStartString
        /// holds the same date as Utils.DateTimeFormat text.
        /// </summary>
        private class ViewRow
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public DateTime DateStart{ get; set; }
            public string DateStartString { get; set; }
            public int PhoneCount { get; set; }
            public string Status { get; set; }
            public int Sended { get; set; }
            public string Description { get; set; }
        }
    }
}

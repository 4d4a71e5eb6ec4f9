/*
 * Lists settlements with their worker counts and route lists in a grid, and lets the user edit a
 * settlement's routes. On load, LoadData fetches the settlements, and ViewData parses and sorts
 * the rows on a worker thread before binding them. A double-click opens an input dialog; SaveRoute
 * splits its text on commas, posts it, then reloads the list. When a request fails,
 * ShowDialogNetworkError returning true reloads the list.
 */
using CalriTia.Data.Net;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using CalriTia.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalriTia.Presentation.Views
{
    public partial class ViewRoutes : System.Windows.Controls.UserControl, IDisposable, IView
    {
        private readonly App app = App.Instance;
        /// <summary>
        /// One grid row; Route holds the settlement's routes joined by ", ".
        /// </summary>
        private class ViewRow
        {
            public string Settlement { get; set; }
            public int Count { get; set; }
            public string Route { get; set; }
        }
        /// <summary>
        /// Constructor. Note that data may not have been initialized yet.
        /// </summary>
        public ViewRoutes()
        {
            app.Warn("ViewRoutes()");
            InitializeComponent();
        }
        public void Dispose()
        {
            app.Warn("~ViewRoutes()");
        }
        /// <inheritdoc/>
        public IMenu GetMenu()
        {
            return new MenuRoutes();
        }
        /// <inheritdoc/>
        public void OnMenuItemClick(UiMenuItem menuItem)
        {

        }
        /// <inheritdoc/>
        public bool BeforeMenuItemClick()
        {
            return true;
        }
        /// <summary>
        /// View UI loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        private async void LoadData()
        {
            // Both the grid and the not-found text stay hidden while the request runs.
            TextNotFound.Visibility = Visibility.Collapsed;
            Grid.Visibility = Visibility.Collapsed;
            var request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getsettlements", -1);
            app.MainView.SetLoading(true);
            var answer = await app.Net.Request(request);
            app.MainView.SetLoading(false);
            // The not-found text is shown before parsing, so a failed request leaves it visible;
            // ViewData later sets the final visibility from the row count.
            Grid.Visibility = Visibility.Collapsed;
            TextNotFound.Visibility = Visibility.Visible;
            if (answer.Success == true) {
                await ViewData(answer.Json);
            }
            else if (app.ShowDialogNetworkError(answer)) {
                // Each accepted retry starts the whole load again, with no limit on attempts.
                LoadData();
            }
        }
        private async Task ViewData(JObject? json)
        {
            app.MainView.SetLoading(true);
            // Only the JSON is read on the thread pool. Grid and text properties are set after the
            // await, which resumes on the UI thread.
            var list = await Task.Run(delegate ()
            {
                var list = new List<ViewRow>();
                var array = Utils.GetArray(json, "data");
                for (int i = 0; i < array?.Count; i++) {
                    var token = array[i];
                    var settlement = Utils.GetString(token, "addr_settlement");
                    // A null or empty "addr_settlement" skips the entry entirely.
                    if (settlement?.Length > 0) {
                        var count = Utils.GetInt(token, "worker_count");
                        var routes = Utils.GetArray(token, "route_list");
                        var route = "";
                        // Joins routes with ", ", e.g. ["12","7"] becomes "12, 7"; ParseRouteList
                        // splits that same text back on commas. A missing "route_list" gives "".
                        for (int j=0; j<routes?.Count; j++) {
                            route += routes[j].ToString();
                            if (j + 1 < routes.Count) {
                                route += ", ";
                            }
                        }
                        list.Add(new ViewRow() { Settlement = settlement, Count = count, Route = route });
                    }
                }
                // Rows are ordered by settlement name using the default string comparer.
                return list.OrderBy(x => x.Settlement).ToList();
            });
            app.MainView.SetLoading(false);
            TextNotFound.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            Grid.Visibility = list.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            Grid.ItemsSource = list;
        }
        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A TextBlock source with no BindingGroup ends the handler; any other source goes on
            // to the selected-row check.
            if (e.OriginalSource is TextBlock block) {
                if (block.BindingGroup == null) {
                    return;
                }
            }
            if (Grid.SelectedItem is ViewRow row) {
                // The dialog is prefilled with the row's current route text; a null result skips
                // saving.
                var data = app.ShowDialogInput(string.Format(CalriTia.Properties.Resources.routes_add_title, row.Settlement), row.Route, 0);
                if (data != null) {
                    SaveRoute(row.Settlement, data);
                }
            }
        }
        /// <summary>
        /// Splits on commas, trims each part and drops empty parts. For example, " 12, ,7 " gives
        /// ["12", "7"].
        /// </summary>
        private List<string> ParseRouteList(string value)
        {
            var result = new List<string>();
            try {
                var items = value.Split(",");
                foreach (var item in items) {
                    if (item.Trim().Length > 0) {
                        result.Add(item.Trim());
                    }
                }
            }
            catch (Exception) {
            }
            return result;
            
        }
        /// <summary>
        /// Quotes and escapes each route and joins with commas, e.g. ["3","5"] gives "\"3\",\"5\"";
        /// an empty list gives an empty string, so the array is [].
        /// </summary>
        private string RouteListToJson(List<string> list)
        {
            var result = string.Empty;
            for (int i=0; i<list.Count; i++) {
                result += JsonConvert.ToString(list[i]);
                if (i + 1 < list.Count) {
                    result += ",";
                }
            }
            return result;
        }

        private async void SaveRoute(string settlement, string value)
        {
            // For example, settlement "X" with input "3, 5" posts { "settlement_name": "X",
            // "route_list": ["3","5"] }.
            var list = ParseRouteList(value);
            // The body is built by string concatenation; settlement and route text are quoted and
            // escaped by JsonConvert.ToString.
            var data = "{ " +
                "\"settlement_name\": " + JsonConvert.ToString(settlement) + ", " +
                "\"route_list\": [" + RouteListToJson(list) + "]" +
                " }";
            var request = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/saveroutes/", data, -1);
            app.MainView.SetLoading(true);
            var answer = await app.Net.Request(request);
            app.MainView.SetLoading(false);
            // Both success and an accepted retry reload the list rather than resending the post. A
            // declined retry leaves the grid as it was.
            if (answer.Success == true) {
                LoadData();
            }
            else if (app.ShowDialogNetworkError(answer)) {
                LoadData();
            }
        }

    }
}

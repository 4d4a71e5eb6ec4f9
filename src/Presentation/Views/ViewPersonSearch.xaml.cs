/*
 * Searches workers on the server by INN, name, passport, card, pay type and a filter, then shows
 * the matches in a grid and can export them. LoadData builds a GET request from the input fields
 * and then fetches the list of person files. It hands both JSON replies to FillData, which builds
 * Worker objects on a background task and sorts the display rows by name. The full Worker list is
 * kept in rows for the export buttons, while DataRows holds only what the grid shows. The two can
 * differ when the completeness filter is chosen. Each export button changes the pay type combo,
 * and for CSV the card checkbox, before reloading, then restores them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Presentation.Ui;
using Newtonsoft.Json.Linq;

namespace CalriTia.Presentation.Views;

public partial class ViewPersonSearch : IView
{
    /// <summary>
    /// One grid row built from a Worker in FillData; the Str fields hold the text shown in place of
    /// the matching booleans.
    /// </summary>
    public class ViewRow
    {

        public int Id { get; set; }

        public string? Fio { get; set; }

        public string? Address { get; set; }

        public string? Phone { get; set; }

        public string? Inn { get; set; }

        public string? InnTitle { get; set; }

        public string? Card { get; set; }

        public string? Checked { get; set; }

        public bool IsFull { get; set; }

        public string? IsFullStr { get; set; }

        public bool IsPayCard { get; set; }

        public string? IsPayCardStr { get; set; }

        public string? Statuses { get; set; }

        public string? IsCheckedStr { get; set; }
    }


    private readonly App app = App.Instance;

    /// <summary>
    /// Every Worker that passed the card check in the last load, including those hidden by the
    /// completeness filter; the exports read from here.
    /// </summary>
    private List<Worker>? rows;

    public ViewPersonSearch()
    {
        app.Warn("ViewPersonSearch()");
        InitializeComponent();
        // The grid stays hidden until a search returns rows.
        SetDataVisible(false);

        // Index 0 on both combos means LoadData sends no pay-type parameter and no filter
        // parameter.
        ComboPayType.SelectedIndex = 0;
        ComboFilter.SelectedIndex = 0;


        // In read-only mode the pay type, the filter and all three export buttons are hidden.
        if (app.ReadOnly)
        {
            TextPayTitle.Visibility = ComboPayType.Visibility = TextFilterTitle.Visibility =
                ComboFilter.Visibility = ButtonExportAll.Visibility = ButtonExportCard.Visibility =
                    ButtonExportCsv.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Mirrors the ComboFilter index: 1 and 2 add server parameters in LoadData, 3 hides incomplete
    /// workers in FillData, and 0 adds nothing.
    /// </summary>
    private int CurrentFilter { get; set; }

    private ObservableCollection<ViewRow>? DataRows { get; set; }

    public void Dispose()
    {
    }

    public IMenu GetMenu() => new CalriTia.Presentation.Menu.MenuPersons();

    public void OnMenuItemClick(UiMenuItem menuItem)
    {
    }

    public bool BeforeMenuItemClick() => true;

    private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Typed input is blocked whenever Utils.IsTextAllowed rejects it.
        e.Handled = !Utils.IsTextAllowed(e.Text);
    }

    private void Text_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        // A paste without string data is cancelled, as is a string that Utils.IsTextAllowed
        // rejects.
        if (e.DataObject.GetDataPresent(typeof(System.String)))
        {
            string? text = (string)e.DataObject.GetData(typeof(System.String));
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

    private async void ButtonExportAll_Click(object sender, RoutedEventArgs e)
    {
        // Менять тип оплаты
        int pay = ComboPayType.SelectedIndex;
        // Index 0 sends no pay_by_card parameter, so the export covers both pay types; the user's
        // choice is restored whatever the load's result.
        ComboPayType.SelectedIndex = 0;

        bool loaded = await LoadData();

        ComboPayType.SelectedIndex = pay;

        if (!loaded)
        {
            return;
        }

        string? filePath = Utils.GetSaveFileDialog(CalriTia.Properties.Resources.view_person_search_export_excel_file_filter,
            CalriTia.Properties.Resources.view_person_search_export_excel_filename);

        // A cancelled dialog returns null and nothing is written; rows includes workers that the
        // completeness filter keeps out of the grid.
        if (filePath != null && !Utils.ExportExcel(rows!, filePath))
        {
            app.ShowDialogAlert(String.Format(CalriTia.Properties.Resources.view_person_search_export_file_error, filePath));
        }
    }

    private async void ButtonSearch_Click(object sender, RoutedEventArgs e)
    {
        await LoadData();
    }

    private async Task<bool> LoadData()
    {
        bool ret = false;
        SetDataVisible(false);

        NetworkRequest request = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkers", -1);

        // Each field is sent only when non-empty; only the card text is trimmed, the others are
        // sent as typed.
        if (TextInn.Text.Length > 0)
        {
            request.AddParameter("inn", TextInn.Text);
        }

        if (TextFio.Text.Length > 0)
        {
            request.AddParameter("fio", TextFio.Text);
        }

        if (TextPassport.Text.Length > 0)
        {
            request.AddParameter("pass", TextPassport.Text);
        }

        if (TextCard.Text.Trim().Length > 0)
        {
            request.AddParameter("card", TextCard.Text.Trim());
        }

        if (ComboPayType.SelectedIndex > 0)
        {
            // Index 1 sends pay_by_card=true, and index 2 sends false.
            request.AddParameter("pay_by_card", ComboPayType.SelectedIndex == 1 ? "true" : "false");
        }

        // Filters 1 and 2 are applied by the server; filter 3 is applied locally in FillData.
        if (CurrentFilter == 1)
        {
            request.AddParameter("in_black_list", "1");
        }

        if (CurrentFilter == 2)
        {
            request.AddParameter("is_checked", "1");
        }


        app.MainView.SetLoading(true);

        NetworkResult res = await app.Net.Request(request);

        NetworkResult? resFile = null;

        // The file list is fetched only after the worker request succeeds, so resFile stays null
        // when the first request fails.
        if (res.Success)
        {
            // Получим список файлов для персонала
            NetworkRequest filesRequest = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/file/getfiles", -1)
                .AddParameter("type", "person");

            resFile = await app.Net.Request(filesRequest);
        }

        app.MainView.SetLoading(false);

        SetDataVisible(false);

        // resFile! is reached only when res.Success is true, because && short-circuits; the error
        // dialog gets whichever reply failed.
        if (res.Success && resFile!.Success)
        {
            await FillData(res.Json!, resFile.Json!);
            ret = true;
        }
        else if (app.ShowDialogNetworkError(!res.Success ? res : resFile!))
        {
            // When the dialog returns true, the whole load, with both requests, runs again and its
            // result is returned; otherwise ret stays false.
            ret = await LoadData();
        }

        return ret;
    }

    private async Task FillData(JObject json, JObject jsonFiles)
    {
        app.MainView.SetLoading(true);

        // Read on the UI thread before Task.Run, because WPF controls can't be touched from the
        // background task.
        bool checkWithCard = CheckWithCard.IsChecked == true;

        var dat = await Task.Run(() =>
        {
            JArray? dataList = Utils.GetArray(json, "data");
            
            // File names are matched later by prefix; a missing data array gives an empty list, so
            // no worker then has passport files.
            List<string> files = Utils.GetArray(jsonFiles, "data")?.Select(o => Utils.GetString(o, "filE_NAME")).ToList() 
                                 ?? new List<string>();
            
            List<Worker> rows = new List<Worker>(dataList?.Count ?? 0);
            List<ViewRow> vrows = new List<ViewRow>();

            if (dataList != null)
            {
                foreach (JToken token in dataList)
                {
                    Worker r = new Worker(token);

                    // With the checkbox on, workers without a card are dropped from both the
                    // export list and the grid.
                    if (checkWithCard && string.IsNullOrEmpty(r.Card))
                    {
                        continue;
                    }

                    // Counts file names that begin with worker_<Id>_passport; for example, worker
                    // 15 with worker_15_passport_1 and worker_15_passport_2 gets 2.
                    int passCount = files.Count(o => o.StartsWith($"worker_{r.Id}_passport"));

                    // A worker is complete only with last name, name, parent name, a phone without
                    // underscores, a settlement, a birthday and at least two passport files.
                    r.IsFull = !string.IsNullOrEmpty(r.Lastname) && !string.IsNullOrEmpty(r.Name) &&
                               !string.IsNullOrEmpty(r.Parentname) && !string.IsNullOrEmpty(r.Phone) &&
                               !r.Phone.Contains("_") && !string.IsNullOrEmpty(r.Settlement) &&
                               r.Birthday.HasValue && passCount >= 2;

                    rows.Add(r);

                    // Under filter 3 an incomplete worker stays in rows for export but is left out
                    // of the grid.
                    if (CurrentFilter == 3 && !r.IsFull)
                    {
                        continue;
                    }

                    ViewRow vr = new ViewRow
                    {
                        Id = r.Id,
                        Fio = r.Fio,
                        Address = r.Address,
                        Phone = r.Phone,
                        Inn = r.Inn,
                        InnTitle = r.InnTitle,
                        Card = r.Card,
                        Checked = r.IsChecked ? "✓ " : null,
                        IsFull = r.IsFull,
                        IsFullStr = r.IsFull ? CalriTia.Properties.Resources.text_yes : String.Empty,
                        IsPayCard = r.IsPayByCard,
                        IsPayCardStr = r.IsPayByCard ? CalriTia.Properties.Resources.text_yes : String.Empty,
                        IsCheckedStr = r.IsChecked ? CalriTia.Properties.Resources.text_yes : String.Empty,
                        Statuses = ""
                    };

                    // The marks add up: a worker who is both checked and blacklisted shows "✓ ⚑ ".
                    if (r.IsChecked)
                    {
                        vr.Statuses += "✓ ";
                    }

                    if (r.InBlackList)
                    {
                        vr.Statuses += "⚑ ";
                    }

                    vrows.Add(vr);
                }
            }

            // Grid rows are sorted by Fio, while rows keeps the server's order.
            return new Tuple<List<Worker>, ObservableCollection<ViewRow>>(
                rows,
                new ObservableCollection<ViewRow>(vrows.OrderBy(o => o.Fio).ToList())
            );
        });

        this.rows = dat.Item1;
        DataRows = dat.Item2;

        // Runs on the UI thread again after the await.
        MyGrid.ItemsSource = DataRows;
        SetDataVisible(DataRows.Count > 0);

        app.MainView.SetLoading(false);
    }

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click on a TextBlock with no BindingGroup is ignored; other double-clicks open
        // the card for the selected row's Id.
        if (e.OriginalSource is TextBlock { BindingGroup: null })
        {
            return;
        }

        if (MyGrid.SelectedItem is ViewRow row)
        {
            app.MainView.GoViewPersonCard(this, row.Id);
        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Text_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Enter in a search field starts the same load as the Search button.
            LoadData();
        }
    }

    private async void ButtonExportCard_Click(object sender, RoutedEventArgs e)
    {
        // Менять тип оплаты
        int pay = ComboPayType.SelectedIndex;
        // Index 1 loads only pay-by-card workers, and the export then keeps only those with a
        // card.
        ComboPayType.SelectedIndex = 1;

        bool loaded = await LoadData();

        ComboPayType.SelectedIndex = pay;

        if (!loaded)
        {
            return;
        }

        // The default name carries the current date in dd_MM_yyyy form.
        string fileName = $"APEX_Data_{DateTime.Now:dd_MM_yyyy}";

        string? filePath = Utils.GetSaveFileDialog(CalriTia.Properties.Resources.view_person_search_export_excel_file_filter,
            fileName + ".xls");

        if (filePath == null)
        {
            return;
        }

        if (!Utils.ExportExcel(rows!.Where(r => !String.IsNullOrEmpty(r.Card)).ToList(), filePath))
        {
            app.ShowDialogAlert(String.Format(CalriTia.Properties.Resources.view_person_search_export_file_error, filePath));
        }
    }


    private async void ButtonExportCsv_Click(object sender, RoutedEventArgs e)
    {
        int pay = ComboPayType.SelectedIndex;
        bool withCard = CheckWithCard.IsChecked == true;


        // The CSV load covers both pay types but only workers with a card; both controls are
        // restored afterwards.
        ComboPayType.SelectedIndex = 0;
        CheckWithCard.IsChecked = true;

        bool loaded = await LoadData();

        ComboPayType.SelectedIndex = pay;
        CheckWithCard.IsChecked = withCard;

        if (!loaded)
        {
            return;
        }

        string? filePath = Utils.GetSaveFileDialog(CalriTia.Properties.Resources.view_person_search_export_csv_file_filter,
            "personal.csv");

        if (filePath == null)
        {
            return;
        }

        // Blacklisted workers are left out of the CSV.
        if (!Utils.ExportCsv(rows!.Where(r => !r.InBlackList).ToList(), filePath))
        {
            app.ShowDialogAlert(String.Format(CalriTia.Properties.Resources.view_person_search_export_file_error, filePath));
        }
    }

    private void ComboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The value is only stored; the filter takes effect on the next load.
        CurrentFilter = ComboFilter.SelectedIndex;
    }

    /// <summary>
    /// The grid and the not-found text are shown alternately, never together.
    /// </summary>
    private void SetDataVisible(bool isVisible)
    {
        MyGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        TextNotFound.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
    }
}

/*
 * Hosts the main window: it shows one content view at a time in Root, builds a side menu of radio
 * buttons from that view's IMenu, and passes menu clicks back to the menu and the view. Every
 * navigation goes through the CurrentView setter, which removes and disposes the old view, adds
 * the new one and rebuilds or refreshes the menu. Header and menu clicks first ask the current
 * view through IsAllowGoToMenu, so the view can cancel leaving. Print fills an RTF template (type
 * 1, WPF printing) or a template of positioned text (type 2, System.Drawing) and writes the filled
 * result to a temp file. Its path comes back in a TemplatePrintResult, and the loading overlay
 * stays up while this runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Presentation.Views.Dictionary;
using MaterialDesignThemes.Wpf;
using static CalriTia.Presentation.Views.ViewPersonTemplates;

namespace CalriTia.Presentation.Windows;

/// <summary>
/// Interaction logic for WindowMain.xaml
/// </summary>
public partial class WindowMain : Window, IDisposable, IWaitableWindow
{
    /// <summary>
    /// Result of Print: whether it succeeded, the template name and type, the values it was filled
    /// with, and the temp file holding the filled output. OutFilePath stays empty when the template
    /// fails to load or the file can't be written.
    /// </summary>
    public struct TemplatePrintResult
    {
        public bool Success;
        public string Name;
        /// <summary>
        /// 1 selects the RTF path (Print1), 2 the drawn-text path (Print2); any other value prints
        /// nothing.
        /// </summary>
        public int Type;
        public string OutFilePath;
        public Dictionary<string, string> Values;
        /// <summary>
        /// True when no printer was used and only the output file was produced.
        /// </summary>
        public bool Delayed;
    }
    
    /// <summary>
    /// Set by GoViewPersonCard when an id is passed; a call without an id leaves the previous value
    /// in place.
    /// </summary>
    public int? LastWorkerId;
    private readonly App app = App.Instance;

    public WindowMain()
    {
        app.Warn($"WindowMain()");
            
        InitializeComponent();

        WindowState = WindowState.Maximized;

        tbVer.Text = $"ver: {app.Version}";
            
        MenuClear();

        TextGroupName.Text = app.Net.CurrentCompany.Name;

        // In read-only mode these header buttons are collapsed, so their sections can't be opened
        // from the header.
        if (app.ReadOnly)
        {
            ButtonMain.Visibility = Visibility.Collapsed;
            ButtonRating.Visibility = Visibility.Collapsed;
            ButtonSms.Visibility = Visibility.Collapsed;
            ButtonRegistry.Visibility = Visibility.Collapsed;
            ButtonRoutes.Visibility = Visibility.Collapsed;
            ButtonTemplates.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Backing field for CurrentView; write it only through the property so the old view is
    /// disposed and the menu follows.
    /// </summary>
    UserControl? view;
    private UserControl? CurrentView
    {
        get => view;
        // Order matters: the old view leaves the visual tree and is disposed before the field is
        // replaced. A new view that isn't an IView doesn't call SetMenu, so the previous menu's
        // buttons stay as they were.
        set
        {
            Root.Children.Clear();

            (view as IDisposable)?.Dispose();

            view = value;

            if (view != null)
            {
                Root.Children.Add(view);
                if (view is IView menuView)
                    SetMenu(menuView.GetMenu());
            }

            // Every change of view closes the drawer toggle and recomputes whether the Back button
            // shows.
            MenuToggleButton.IsChecked = false;
            RefreshMenuButtons();
        }
    }

    public IMenu? CurrentMenu { get; private set; }
    /// <summary>
    /// Clearing CurrentView disposes the displayed view if it is IDisposable; cached views that
    /// aren't displayed are left alone. A second call finds CurrentView already null and only
    /// clears an empty Root.
    /// </summary>
    public void Dispose()
    {
        CurrentView = null;
        app.Warn("~WindowMain()");
    }

    /// <summary>
    /// Reports only the wait overlay; a shadow alone from SetShadowed counts as not loading.
    /// </summary>
    public bool IsLoading() => ViewWait.Visibility == Visibility.Visible;

    public void SetLoading(bool value)
    {
        ViewShadow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        ViewWait.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public bool IsShadowed()
    {
        // Shadowed is the shadow without the wait overlay, as SetShadowed leaves it; SetLoading
        // shows both.
        return ViewShadow.Visibility == Visibility.Visible && ViewWait.Visibility == Visibility.Collapsed;
    }

    /// <summary>
    /// Dims the window without the spinner; because it always collapses the wait overlay, calling
    /// it also ends a loading state.
    /// </summary>
    public void SetShadowed(bool value)
    {
        ViewShadow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        ViewWait.Visibility = Visibility.Collapsed;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        Dispose();
    }

    /// <summary>
    /// The device dictionary is the first screen after the window loads.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        GoViewDictionary();
    }

    public void GoViewDictionaryFields()
    {
        CurrentView = new ViewDictionaryFields();
    }

    public void GoViewDictionaryTaras()
    {
        CurrentView = new ViewDictionaryTaras();
    }

    /// <summary>
    /// Setting null first runs the old view's disposal before the new view's constructor runs. A
    /// direct assignment would construct the new view first, since the argument is evaluated before
    /// the setter. The Fields and Taras methods above assign directly.
    /// </summary>
    public void GoViewDictionaryWorks()
    {
        CurrentView = null;
        CurrentView = new ViewDictionaryWorks();
    }

    public void GoViewDictionaryPlants()
    {
        CurrentView = null;
        CurrentView = new ViewDictionaryPlants();
    }

    public void GoViewDictionary()
    {
        CurrentView = null;
        CurrentView = new ViewDictionaryDevices();
    }

    /// <summary>
    /// Created on first use and shown again afterwards, so whatever this instance holds persists
    /// between visits.
    /// </summary>
    private ViewPersonSearch? viewPersonSearch;
    public void GoViewPersonSearch()
    {
        CurrentView = null;//to refresh menu properly
        viewPersonSearch ??= new ViewPersonSearch();
        CurrentView = viewPersonSearch;
    }
        
    public void GoViewPersonTemplates()
    {
        CurrentView = null;
        CurrentView = new ViewPersonTemplates();
    }
        
    public void GoViewPersonDocs()
    {
        CurrentView = null;
        CurrentView = new ViewPersonDocs();
    }

    /// <summary>
    /// parent is the view the Back button returns to; RefreshMenuButtons shows Back only when it is
    /// non-null.
    /// </summary>
    public void GoViewPersonCard(UserControl? parent, int? id = null)
    {

        if (id != null)
            LastWorkerId = id.Value;

        CurrentView = null;//to refresh menu properly
        CurrentView = new ViewPersonCard(parent, id);
    }

    public void GoViewMailingNew()
    {
        CurrentView = null;
        CurrentView = new ViewMailingNew();
    }

    public void GoViewMailingNew(List<int> workerIdList)
    {
        CurrentView = null;
        CurrentView = new ViewMailingNew(workerIdList);
    }

    public void GoViewMailingView(long mailingId, string mailingName)
    {
        CurrentView = null;
        CurrentView = new ViewMailingView(mailingId, mailingName);
    }

    private ViewMailingSearch? viewMailingSearch;
    /// <summary>
    /// performRefresh only reaches the constructor, so it matters on the first call alone; later
    /// calls reuse the cached instance and ignore it.
    /// </summary>
    public void GoViewMailingSearch(bool performRefresh = false)
    {
        CurrentView = null;
        viewMailingSearch ??= new ViewMailingSearch(performRefresh);
        CurrentView = viewMailingSearch;
    }

    public void GoViewRoutes()
    {
        CurrentView = null;
        CurrentView = new ViewRoutes();
    }


    ViewRegistry? viewRegistry;
    public void GoViewRegistry()
    {
        CurrentView = null;
        viewRegistry ??= new ViewRegistry();
        CurrentView = viewRegistry;
    }
        
    public void GoViewMailingReports()
    {
        CurrentView = null;
        CurrentView = new ViewMailingReports();
    }
        
    public void GoViewConfigNet()
    {
        CurrentView = null;
        CurrentView = new ViewConfigNet();
    }
        
    public void GoViewConfigScanner()
    {
        CurrentView = null;
        CurrentView = new ViewConfigScanner();
    }

    public void GoViewConfigMailing()
    {
        CurrentView = null;
        CurrentView = new ViewConfigMailing();
    }

    ViewReportMonth? viewReportMonth;
    public void GoViewReportMonth()
    {
        CurrentView = null;
        viewReportMonth ??= new ViewReportMonth();
        CurrentView = viewReportMonth;
    }

    ViewReportSeason? viewReportSeason;
    public void GoViewReportSeason()
    {
        CurrentView = null;
        viewReportSeason ??= new ViewReportSeason();
        CurrentView = viewReportSeason;
    }

    ViewReportBlack? viewReportBlack;
    public void GoViewReportBlack()
    {
        CurrentView = null;
        viewReportBlack ??= new ViewReportBlack();
        CurrentView = viewReportBlack;
    }

    private void Button_Dictionary_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewDictionary();
        MenuToggleButton.IsChecked = false;
    }

    private void Button_Main_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewPersonSearch();
        MenuToggleButton.IsChecked = false;
    }

    private void Button_Persons_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewPersonSearch();
        MenuToggleButton.IsChecked = false;
    }

    private void MenuClear()
    {
        PanelMenu.Children.Clear();
        PanelMenu.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// Parses the name case-insensitively into a MaterialDesign icon kind. An unknown or null name
    /// throws inside Enum.Parse, and the catch returns Grid instead.
    /// </summary>
    public PackIconKind FindPackIcon(string name)
    {
        try
        {
            return (PackIconKind)Enum.Parse(typeof(PackIconKind), name, true);
        }
        catch
        {
            return PackIconKind.Grid;
        }
    }
    /// <summary>
    /// The Tag stored here is the item's index in MenuItems, taken from the number of buttons
    /// already in the panel. This holds because SetMenu clears the panel and then adds items in
    /// list order, and it only calls this method when CurrentMenu is set. Example: the third item
    /// gets Tag 2.
    /// </summary>
    private void MenuAddItem(UiMenuItem item)
    {
        int id = CurrentMenu == null ? 0 : PanelMenu.Children.Count;

        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        if (item.Icon != null)
        {
            panel.Children.Add(new PackIcon { Kind = item.Icon.Value, Margin = new Thickness(0, 0, 8, 0) });
        }
            
        panel.Children.Add(new TextBlock { Text = item.Title });

        // The foreground is converted from a hex string for each button; FindResource throws if
        // the style resource isn't found.
        var rb = new RadioButton
        {
            Tag = id,
            Content = panel,
            Foreground = (System.Windows.Media.Brush?)new System.Windows.Media.BrushConverter().ConvertFromString("#303030"),
            Margin = new Thickness(8, 16, 8, 16),
            FontSize = 16,
            Style = (Style)FindResource("MaterialDesignTabRadioButton"),
            IsChecked = item.IsChecked
        };
        rb.Click += Menu_Item_Click;
        PanelMenu.Children.Add(rb);
        PanelMenu.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The menu is partial when the new menu has the same runtime type as the previous one. Its
    /// buttons are then kept and only refreshed by UpdateMenu, which indexes MenuItems by each
    /// button's Tag. For that, the new menu needs at least as many items as there are buttons.
    /// </summary>
    private void SetMenu(IMenu? menu)
    {
        bool partial = menu != null && CurrentMenu != null && CurrentMenu.GetType().Equals(menu.GetType());
        app.Info($"MainWindow->SetMenu({menu})");

        CurrentMenu = menu;
            
        if (!partial)
        {
            MenuClear();
            if (CurrentMenu != null)
            {
                foreach(var item in CurrentMenu.MenuItems)
                {
                    MenuAddItem(item);
                }
            }
        }

        if (CurrentMenu != null)
        {
            // OnAttach gets the view now displayed. UpdateMenu runs after it, so any titles,
            // icons, checks or visibility the menu sets on its items while attaching are shown.
            CurrentMenu.OnAttach(CurrentView as IView);
                
            UpdateMenu();
        }
    }

    /// <summary>
    /// Rebuilds each button's icon and title from its item and copies IsChecked and IsVisible.
    /// Buttons without an int Tag or StackPanel content are skipped. Its callers reach it only with
    /// CurrentMenu set.
    /// </summary>
    private void UpdateMenu()
    {
        foreach (var child in PanelMenu.Children)
        {
            if (child is RadioButton rb)
            {
                if (rb.Tag is int id)
                {
                    if (rb.Content is StackPanel panel)
                    {
                        var item = CurrentMenu!.MenuItems[id];

                                    
                        panel.Children.Clear();
                        if (item.Icon != null)
                        {
                            panel.Children.Add(new PackIcon { Kind = item.Icon.Value, Margin = new Thickness(0, 0, 8, 0) });
                        }
                        panel.Children.Add(new TextBlock { Text = item.Title });

                        rb.IsChecked = item.IsChecked;
                        rb.Visibility = item.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refuses only when the current view is an IView whose BeforeMenuItemClick returns false; no
    /// view, or a view that isn't an IView, always allows.
    /// </summary>
    private bool IsAllowGoToMenu()
    {
        if (CurrentView is IView v && !v.BeforeMenuItemClick())
            return false;

        return true;
    }

    /// <summary>
    /// WPF has already toggled the radio button when this runs. If the view refuses, UpdateMenu
    /// puts the checked states back to what the items say. Otherwise the menu handles the item
    /// first, and the view is asked only when the menu returns false.
    /// </summary>
    private void Menu_Item_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton rb) return;
        if (rb.Tag is not int id) return;
        if (CurrentMenu == null) return;
        var item = CurrentMenu.MenuItems[id];


        if (!IsAllowGoToMenu())
        {
            UpdateMenu();
            return;
        }

            
            
        if (!CurrentMenu.OnMenuItemClick(item))//let parent run base command
        {
            if (CurrentView is IView v)
                v.OnMenuItemClick(item);
        }
    }

    private void Button_Config_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewConfigNet();
        MenuToggleButton.IsChecked = false;
    }

    /// <summary>
    /// Can be cancelled by the current view; the auth screen is opened only after sign-out
    /// completes.
    /// </summary>
    private async void Button_Logout_Click(object sender, RoutedEventArgs e)
    {
        if (!IsAllowGoToMenu()) return;

        await app.Msal.SignOut();
        app.GoAuth();
    }

    /// <summary>
    /// Close raises Closing, whose handler disposes the window's current view.
    /// </summary>
    private void Button_Exit_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            Close();
    }

    /// <summary>
    /// Nothing is shown when the snackbar has no queue. Turning off duplicate discarding lets
    /// repeated identical messages each appear. If only one of actionContent or actionHandler is
    /// given, the action overload is still used with the other as null.
    /// </summary>
    public void ShowSnackBar(object content, object? actionContent = null, Action? actionHandler = null)
    {
        if (Snackbar.MessageQueue == null) return;
        Snackbar.MessageQueue.DiscardDuplicates = false;

        if (actionContent == null && actionHandler == null)
            Snackbar.MessageQueue.Enqueue(content);
        else
            Snackbar.MessageQueue.Enqueue(content, actionContent, actionHandler);
    }

    private void Button_Mailing_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewMailingSearch();
        MenuToggleButton.IsChecked = false;
    }

    /// <summary>
    /// The loading overlay stays up for the whole call. A template type other than 1 or 2 returns
    /// the default result: Success false and no output file.
    /// </summary>
    public async Task<TemplatePrintResult> Print(string printerName, string templateName, int templateType, string filePath,
        Dictionary<string, string> values, bool delayed)
    {
        SetLoading(true);
        var res = new TemplatePrintResult
            { Success = false, Name = templateName, Type = templateType, Values = values, OutFilePath = string.Empty };
            
        try
        {
            if (templateType == 1)
                res = await Print1(printerName, templateName, filePath, values, delayed);

            if (templateType == 2)
                res = await Print2(printerName, templateName, filePath, values, delayed);
        }
        catch (Exception)
        {
            // A print that throws returns the unsuccessful default, and loading is still hidden.
        }

        SetLoading(false);
        return res;
    }

    private static string RtfEncode(string input)
    {
        var result = new System.Text.StringBuilder(input.Length * 4);
        foreach (char ch in input)
        {
            if (ch > 127)
                result.Append(@"\u" + (short)ch + "?");
            else
                result.Append(ch);
        }
        return result.ToString();
    }

    /// <summary>
    /// Loads the RTF template into an off-screen RichTextBox and saves it back out as RTF. Its
    /// bytes are decoded as ISO-8859-1, which maps each byte to one char, so re-encoding after the
    /// replacements gives the same bytes back. The filled RTF is loaded again for printing and
    /// saving.
    /// </summary>
    private Task<TemplatePrintResult> Print1(string printerName, string templateName, string filePath, Dictionary<string, string> values, bool delayed)
    {
        var res = new TemplatePrintResult
            { Success = false, Name = templateName, Type = 1, Values = values, OutFilePath = string.Empty, Delayed = delayed};

        var rt = new RichTextBox();
            
        if (!Utils.LoadRtf(rt, filePath))
            return Task.FromResult(res);

        var latin1 = System.Text.Encoding.GetEncoding("ISO-8859-1");

        var range = new System.Windows.Documents.TextRange(rt.Document.ContentStart, rt.Document.ContentEnd);
        string rtfText;
        using (var stream = new MemoryStream())
        {
            range.Save(stream, System.Windows.DataFormats.Rtf);
                
            rtfText = latin1.GetString(stream.ToArray());
        }
            
        foreach (string key in values.Keys.ToList())
        {
            // For key "name" the pattern is \{\{NAME\}\}, which is how the saved RTF escapes the
            // template text {{NAME}}. Keys are upper-cased, so placeholders must be upper case in
            // the template and written as one unbroken run of text to match.
            string pattern = $"\\{{\\{{" + key.ToUpper() + "\\}\\}";
            string replace = values.ContainsKey(key) ? values[key] : string.Empty;
            // A null value is replaced by an empty string before encoding.
            rtfText = rtfText.Replace(pattern, RtfEncode(replace ?? string.Empty));
        }
        
        var filledStream = new MemoryStream(latin1.GetBytes(rtfText));

        // SelectAll followed by Selection.Load replaces the whole document with the filled RTF.
        rt.SelectAll();
        // Insert the RTF stream content into the selection or document.
        rt.Selection.Load(filledStream, System.Windows.DataFormats.Rtf);

        rt.Document.PagePadding = new Thickness(100);
        // Page width and column width are set equal, so the paginator lays the text out in a
        // single column.
        rt.Document.PageWidth = 827;
        rt.Document.ColumnWidth = 827;
            
        var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)rt.Document).DocumentPaginator;

        // The printer is looked up by full name. When it isn't found, the failure is logged and
        // Success stays false, but the output file below is still written.
        if (!delayed)
        {
            PrintQueue? printQueue = GetPrintQueueByPrinterName(printerName);
            if (printQueue == null)
            {
                app.Error($"FAILED TO FIND PRINTER QUEUE \"{printerName}\"");

                res.Success = false;
            }
            else
            {
                var printDialog = new PrintDialog {PrintQueue = printQueue};
                    
                try
                {
                    printDialog.PrintDocument(paginator, templateName);
                    res.Success = true;
                }
                catch (Exception)
                {
                    res.Success = false;
                }
            }
        }
        else
        {
            // A delayed print only fills the document, and succeeds as in Print2.
            res.Success = true;
        }
            
            
        // The filled document is saved whether or not printing succeeded, under a new GUID file
        // name in the temp folder. If saving fails, the error is logged and OutFilePath stays
        // empty.
        try
        {
            var tmpOut = Path.GetTempPath() + Guid.NewGuid() + ".rtf";
            var tr = new System.Windows.Documents.TextRange(rt.Document.ContentStart, rt.Document.ContentEnd);
            var fs = new FileStream(tmpOut, FileMode.Create);

            tr.Save(fs, System.Windows.DataFormats.Rtf);
            fs.Close();
            res.OutFilePath = tmpOut;
        }
        catch (Exception ex)
        {
            app.Error($"Print1({templateName},{filePath}):{ex.Message}");
        }
            
        return Task.FromResult(res);
    }

    /// <summary>
    /// Searches local and connected queues and returns the first whose FullName matches ignoring
    /// case, or null when none match.
    /// </summary>
    private PrintQueue? GetPrintQueueByPrinterName(string printerName)
    {
        var ps = new PrintServer();
        var printQueues = ps.GetPrintQueues(new[]
            { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

        foreach (var pq in printQueues)
        {
            if (pq.FullName.Equals(printerName, StringComparison.InvariantCultureIgnoreCase))
                return pq;
        }
        return null;
    }

    /// <summary>
    /// When LoadTemplate2 returns null, the method returns at once with Success false and no file.
    /// printed starts true, so a delayed call counts as a success without printing.
    /// </summary>
    private async Task<TemplatePrintResult> Print2(string printerName, string templateName, string filePath, Dictionary<string, string> values, bool delayed)
    {
        var res = new TemplatePrintResult
            { Success = false, Name = templateName, Type = 2, Values = values, OutFilePath = string.Empty, Delayed = delayed};

        var template = Utils.LoadTemplate2(filePath);
        if (template == null) return res;

        var printed = true;
        if (!delayed)
        {
            var printDocument = new System.Drawing.Printing.PrintDocument();
            printDocument.PrinterSettings.PrinterName = printerName;
            printDocument.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            printDocument.OriginAtMargins = true;

            printDocument.DefaultPageSettings.Landscape = template.Landscape;
            
            // The handler captures the template and values; OnPrintPage draws the whole output on
            // one page.
            printDocument.PrintPage += (object? sender, System.Drawing.Printing.PrintPageEventArgs e) => { OnPrintPage(templateName, template, values, e); };

            // Print runs on a thread-pool thread, so OnPrintPage also runs there. A print exception
            // marks the result unsuccessful.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    printDocument.Print();
                }
                catch (Exception)
                {
                    printed = false;
                }
            });

        }
        
        try
        {
            // Each row's Value is set on the template's own row objects, with an empty string for
            // a missing key, and the rows are saved as JSON together with the landscape flag. An
            // exception here is ignored: OutFilePath stays empty while Success still reflects the
            // printing.
            var rows = new List<Template2Row>();
            foreach (var row in template.List)
            {
                row.Value = values.ContainsKey(row.Name) ? values[row.Name] : string.Empty;
                rows.Add(row);
            }
                
            var tmpOut = Path.GetTempPath() + Guid.NewGuid() + ".json";
            var json = Utils.Template2ToJson(template.Landscape, rows);
                
            File.WriteAllText(tmpOut, json);
            res.OutFilePath = tmpOut;
        }
        catch
        {
        }

        res.Success = printed;
        return res;
    }

    /// <summary>
    /// Works in millimetres. For the template whose name matches the literal below (case ignored),
    /// it first draws rulers: ticks every 10 mm down the left edge and along the top, for i from 1
    /// to 99 (10 to 990 mm). The top labels start at 20. Each active row is then drawn in Arial at
    /// its size and position.
    /// </summary>
    private void OnPrintPage(string templateName, Template2 template, Dictionary<string, string> values,
        System.Drawing.Printing.PrintPageEventArgs e)
    {
        var g = e.Graphics;
        g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            
            
        if(templateName.Equals("ТЕСТ ЗМІЩЕННЯ", StringComparison.InvariantCultureIgnoreCase))
        {
                
            for (int i = 1; i < 100; i++) {
                int x = 0;
                int y = i * 10;
                using var pen = new System.Drawing.Pen(System.Drawing.Brushes.Black, 1f);
                    
                g.DrawLine(pen, x, y, x + 10, y);
                using var format = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
                using var rulerFont = new System.Drawing.Font("Arial", 10);
                g.DrawString($"{i * 10}", rulerFont, System.Drawing.Brushes.Black, new System.Drawing.RectangleF(5, y -5, 15, 10), format);
                    
                x = i * 10;
                y = 0;
                g.DrawLine(pen, x, y, x, y + 10);
                if(i > 1)
                    g.DrawString($"{i * 10}", rulerFont, System.Drawing.Brushes.Black, new System.Drawing.RectangleF(x - 5, y, 15, 10), format);
                    
            }
        }
            
        foreach (var row in template.List)
        {
            if (row.Active)
            {
                using var font = new System.Drawing.Font("Arial", row.Size);
                using var solidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                string text = values.ContainsKey(row.Name) ? values[row.Name] : string.Empty;
                // The rotation is about the page origin, so X and Y are taken in rotated
                // coordinates; ResetTransform keeps one row's angle from carrying over to the
                // next.
                g.RotateTransform(row.Angle);
                g.DrawString(text, font, solidBrush, row.X, row.Y);
                g.ResetTransform ();
            }
        }

        // Only one page is ever printed.
        e.HasMorePages = false;
    }

    private void Button_Routes_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewRoutes();
        MenuToggleButton.IsChecked = false;
    }

    /// <summary>
    /// Here the drawer closes before the check; the result is the same, since the other handlers
    /// close it either way.
    /// </summary>
    private void ButtonRating_Click(object sender, RoutedEventArgs e)
    {
        MenuToggleButton.IsChecked = false;
        if (IsAllowGoToMenu())
            GoViewReportMonth();
    }

    private void ButtonRegistry_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewRegistry();
        MenuToggleButton.IsChecked = false;
    }

    private void ButtonTemplates_Click(object sender, RoutedEventArgs e)
    {
        if (IsAllowGoToMenu())
            GoViewPersonTemplates();
        MenuToggleButton.IsChecked = false;
    }

    /// <summary>
    /// Acts only on a person card that has a parent view. It returns to a view of the parent's
    /// type: cached types come back as the same instance, the others as new ones. A parent of any
    /// other type does nothing.
    /// </summary>
    private void MenuButtonBack_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentView is not ViewPersonCard card || card.ParentView == null)
            return;

        var parent = card.ParentView; 
            
        // Passing false matters only if no cached mailing search exists yet.
        if (parent is ViewMailingSearch)
            GoViewMailingSearch(false);
            
        if (parent is ViewMailingReports)
            GoViewMailingReports();
            
        if (parent is ViewPersonSearch)
            GoViewPersonSearch();
            
        if (parent is ViewPersonTemplates)
            GoViewPersonTemplates();
            
        if (parent is ViewRegistry)
            GoViewRegistry();
            
        if (parent is ViewReportBlack)
            GoViewReportBlack();
            
        if (parent is ViewReportMonth)
            GoViewReportMonth();
            
        if (parent is ViewReportSeason)
            GoViewReportSeason();
            
        if (parent is ViewRoutes)
            GoViewRoutes();
            
    }

    /// <summary>
    /// Hidden rather than Collapsed, so the button's space stays reserved and the header layout
    /// doesn't shift.
    /// </summary>
    private void RefreshMenuButtons()
    {
        MenuButtonBack.Visibility = CurrentView is ViewPersonCard { ParentView: not null } ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Releasing a mouse button over the group name opens the user popup, with StaysOpen set
    /// beforehand.
    /// </summary>
    private void TextGroupName_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        PopupBoxUser.StaysOpen = true;
        PopupBoxUser.IsPopupOpen = true;
    }
}

/*
 * Lists, previews, edits and uploads contract templates kept on the server under the "contractTmp"
 * file type, each request built with NetworkRequest and sent through the app's network service.
 * Loading fills the left grid with DataRow entries parsed from file names, and selecting one
 * downloads that file to a temporary path and shows it either as RTF or as an editable list of
 * Template2Row print positions. _currentTemplate is the row shown on the right and is cleared by
 * HideTemplate before every reload or new selection. Uploads, deletes and JSON saves all finish by
 * reloading the list, and network failures offer a retry that re-runs the same method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalriTia.Presentation.Dialogs;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Menu;
using CalriTia.Data.Net;
using Newtonsoft.Json.Linq;

namespace CalriTia.Presentation.Views
{
    public partial class ViewPersonTemplates : UserControl, IDisposable, IView
    {
        /// <summary>
        /// One server file, with its name split into a numeric template type and a display name.
        /// </summary>
        public class DataRow
        {
            /// <summary>
            /// Server file name including the type prefix; used as the key for get, delete and
            /// reselection.
            /// </summary>
            public string FullName;   // [template0_GPD_2023-10-20_1201.rtf]
            /// <summary>
            /// FullName without its "template&lt;type&gt;_" prefix, or all of FullName when there
            /// is no such prefix.
            /// </summary>
            public string Name;       // [GPD_2023-10-20_1201.rtf] or short name (for template name dialog)
            public DateTime? DateCreated;
            /// <summary>
            /// Stays 0 when the name has no prefix; ShowTemplate treats 1 as RTF, and LoadTemplate
            /// sends any other value to the JSON loader.
            /// </summary>
            public int TemplateType;
            /// <summary>
            /// Local path of the downloaded copy, filled in by ShowTemplate after a successful
            /// download.
            /// </summary>
            public string TempFilePath;

            public DataRow(string name, string filePath) // local file
            {
                FullName = name;
                Name = FullName; // For widget
                DateCreated = null;
                TempFilePath = filePath;

                // Example: "template2_Contract.json" gives ix = 9, so Substring(8, 1) = "2"
                // becomes the type and Name becomes "Contract.json"; the first "_" ends the type,
                // so later underscores stay in Name.
                string tm = "template";
                if (FullName.StartsWith(tm))
                {
                    int ix = FullName.IndexOf("_");
                    if (ix != -1)
                    {
                        TemplateType = Utils.ToInt(FullName.Substring(tm.Length, ix - tm.Length));
                        Name = FullName.Substring(ix + 1);
                    }
                }
            }

            public DataRow(JToken item) // from server json
            {
                // The key "filE_NAME" is read exactly as written here.
                FullName = Utils.GetString(item, "filE_NAME");
                Name = FullName;
                DateCreated = Utils.GetDate(item, "date_create");

                // Same prefix parsing as the local-file constructor, so both sources produce
                // matching TemplateType and Name values.
                string tm = "template";
                if (FullName.StartsWith(tm))
                {
                    int ix = FullName.IndexOf("_");
                    if (ix != -1)
                    {
                        TemplateType = Utils.ToInt(FullName.Substring(tm.Length, ix - tm.Length));
                        Name = FullName.Substring(ix + 1);
                    }
                }
            }

            /// <summary>
            /// The grid's text for this row is the short Name, not the prefixed FullName.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// One field placed on a printed page: position, font size and rotation for a named value
        /// such as "fio" or "inn".
        /// </summary>
        public class Template2Row
        {
            public Template2Row(string name, bool active, int x, int y, int size, int angle)
            {
                Name = name;
                Active = active;
                X = x;
                Y = y;
                Size = size;
                Angle = angle;
                Value = null;
            }

            public string Name { get; set; }  // num dt1 dt2 inn fio passportNum passportFrom passportDate address phone
            public bool Active { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Size { get; set; }
            public int Angle { get; set; }
            public string Value { get; set; } // null for template, !=null for print, date or text

            /// <summary>
            /// Display forms used by the parameter grid columns.
            /// </summary>
            public string NameString { get { return Utils.TemplateRowNameToString(Name); } }
            public string ActiveString { get { return Utils.ToStringView(Active); } }
            /// <summary>
            /// Example: X = 120, Y = 40 displays as "120,40".
            /// </summary>
            public string XY { get { return $"{X},{Y}"; } }
        }

        /// <summary>
        /// A whole type-2 template: page orientation plus the ordered fields to print.
        /// </summary>
        public class Template2
        {
            public bool Landscape;
            public List<Template2Row> List;
        }

        private readonly App _app = App.Instance;
        private DataRow _currentTemplate;
        /// <summary>
        /// Rows from the last successful list load; null while a load is running or after it fails,
        /// which makes IsTemplateExist report no match.
        /// </summary>
        private List<DataRow> _items = null;

        public ViewPersonTemplates()
        {
            _app.Warn("ViewPersonTemplates()");
            InitializeComponent();
            // Both the list and the "not found" text stay hidden until LoadData has a result.
            Grid.Visibility = Visibility.Hidden;
            TextNotFound.Visibility = Visibility.Hidden;
            ButtonNew.IsEnabled = true;
            ButtonSave2.Visibility = ButtonDelete.Visibility = Visibility.Visible;
        }

        public void Dispose()
        {
            _app.Warn("~ViewPersonTemplates()");
        }

        public IMenu GetMenu()
        {
            return new MenuTemplates();
        }

        public void OnMenuItemClick(UiMenuItem menuItem) { }

        public bool BeforeMenuItemClick() { return true; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Clears the current state, fetches the file list and fills the grid; selectFullName, when
        /// given, reopens that template after the reload. A failed request shows the network error
        /// dialog, and a true answer calls LoadData again with no selection.
        /// </summary>
        private async void LoadData(string selectFullName = null)
        {
            _items = null;
            HideTemplate();
            Grid.Visibility = Visibility.Hidden;
            TextNotFound.Visibility = Visibility.Hidden;
            var request = NetworkRequest.BuildGet(_app.Conf.NetworkUrl + "/file/getfiles");
            request.AddParameter("type", "contractTmp");
            _app.MainView.SetLoading(true);
            NetworkResult result = await _app.Net.Request(request);
            _app.MainView.SetLoading(false);
            // The "not found" text is shown by default here; FillData hides it only when the
            // server returned at least one file.
            Grid.Visibility = Visibility.Hidden;
            TextNotFound.Visibility = Visibility.Visible;
            if (result.Success)
            {
                FillData(result.Json, selectFullName);
            }
            else if (_app.ShowDialogNetworkError(result))
            {
                LoadData();
            }
        }

        /// <summary>
        /// Rebuilds the grid from the "data" array of the response, sorted by short Name. A missing
        /// array leaves the grid empty and _items null; an empty array leaves _items empty with the
        /// "not found" text visible.
        /// </summary>
        private void FillData(JObject data, string selectFullName = null)
        {
            Grid.Items.Clear();
            JArray arr = Utils.GetArray(data, "data");
            if (arr?.Count > 0)
            {
                TextNotFound.Visibility = Visibility.Hidden;
                Grid.Visibility = Visibility.Visible;
            }
            if (arr != null)
            {
                _items = new List<DataRow>();
                foreach (JToken item in arr)
                {
                    var row = new DataRow(item);
                    _items.Add(row);
                }
                foreach (var row in _items.OrderBy(o => o.Name).ToList())
                {
                    Grid.Items.Add(row);

                    // Reopens the row that was being edited before a save-triggered reload; the
                    // grid selection itself is not changed.
                    if (selectFullName != null && selectFullName.Equals(row.FullName))
                    {
                        DataRow selectedRow = FindRowByName(selectFullName);
                        if (selectedRow != null) ShowTemplate(selectedRow);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a new file and name, then uploads it. When a row with the same short name
        /// exists and the user confirms, the old server file is deleted first; declining still
        /// uploads without deleting.
        /// </summary>
        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            var value = _app.ShowDialogTemplateNew();
            if (value != null)
            {
                DataRow rowExist = IsTemplateExist(value.ShortName);
                if (rowExist != null && _app.ShowDialogConfirm(string.Format(Properties.Resources.person_templates_template_exist_warning_confirm, value.ShortName)))
                {
                    UploadTemplate(value, rowExist);
                    return;
                }
                UploadTemplate(value);
            }
        }

        /// <summary>
        /// With rowExist the old file is deleted before the new one is saved; result stays null
        /// when no delete was sent, which lets the save run.
        /// </summary>
        private async void UploadTemplate(DialogTemplateNew.ResultValue value, DataRow rowExist = null)
        {
            _app.MainView.SetLoading(true);
            NetworkResult result = null;
            if (rowExist != null)
            {
                var request = NetworkRequest.BuildPost(_app.Conf.NetworkUrl + "/file/delete");
                request.AddParameter("type", "contractTmp");
                request.AddParameter("name", rowExist.FullName);
                result = await _app.Net.Request(request);
            }
            // A delete that ends with NetworkStatus.Error0 is treated like success, so the save
            // still goes ahead.
            if (result == null || result.Success || result.Status == NetworkStatus.Error0)
            {
                var request = NetworkRequest.BuildPostFile(_app.Conf.NetworkUrl + "/file/save", value.FilePath, value.FullName);
                request.AddParameter("type", "contractTmp");
                result = await _app.Net.Request(request);
            }
            _app.MainView.SetLoading(false);
            if (result.Success)
            {
                LoadData();
            }
            else if (_app.ShowDialogNetworkError(result))
            {
                // The retry passes only value, so the delete step is not repeated.
                UploadTemplate(value);
            }
        }

        /// <summary>
        /// Resets the panel, sets up the buttons for the row's type, then downloads the server file
        /// to a temp path and renders it. Any download, save or parse failure hides the panel again
        /// with an alert.
        /// </summary>
        private async void ShowTemplate(DataRow row)
        {
            HideTemplate();
            _currentTemplate = row;
            ButtonTest.IsEnabled = true;
            ButtonDelete.IsEnabled = true;
            // Names wrapped in square brackets cannot be deleted from this view.
            if (row.Name.StartsWith("[") && row.Name.EndsWith("]")) ButtonDelete.IsEnabled = false;
            // Saving a local copy is offered only for RTF templates, matching the RTF filter in
            // ButtonSave_Click.
            if (row.TemplateType == 1) ButtonSave.IsEnabled = true;
            TextTemplateName.Visibility = ViewTemplate.Visibility = Visibility.Visible;
            ViewTemplate1.Visibility = row.TemplateType == 1 ? Visibility.Visible : Visibility.Hidden;
            ViewTemplate2.Visibility = row.TemplateType == 2 ? Visibility.Visible : Visibility.Hidden;
            TextTemplateName.Text = "Шаблон: " + row.Name;

            NetworkResult result = null;
            var request = NetworkRequest.BuildGet(_app.Conf.NetworkUrl + "/file/get");
            request.AddParameter("type", "contractTmp");
            request.AddParameter("name", row.FullName);
            _app.MainView.SetLoading(true);
            result = await _app.Net.Request(request);
            _app.MainView.SetLoading(false);
            if (result.Success)
            {
                if (Utils.SaveResponseToFile(result, out string filePath))
                {
                    _currentTemplate.TempFilePath = filePath;
                    if (!LoadTemplate())
                    {
                        HideTemplate();
                        _app.ShowDialogAlert(Properties.Resources.person_templates_file_warning);
                    }
                }
                else
                {
                    HideTemplate();
                    _app.ShowDialogAlert(Properties.Resources.person_templates_file_save_warning);
                }
            }
            else
            {
                HideTemplate();
                if (_app.ShowDialogNetworkError(result))
                {
                    ShowTemplate(row);
                }
            }
        }

        /// <summary>
        /// Type 1 is loaded as RTF into RichTextBox; every other type is read as a type-2 JSON
        /// template into Grid2. Returns false when either loader fails.
        /// </summary>
        private bool LoadTemplate()
        {
            if (_currentTemplate.TemplateType == 1)
            {
                if (!Utils.LoadRtf(RichTextBox, _currentTemplate.TempFilePath)) return false;
            }
            else if (!LoadTemplate2(_currentTemplate.TempFilePath))
                return false;
            return true;
        }

        /// <summary>
        /// Clears _currentTemplate, so handlers that check it for null do nothing until another row
        /// is shown.
        /// </summary>
        private void HideTemplate()
        {
            _currentTemplate = null;
            ButtonTest.IsEnabled = ButtonSave.IsEnabled = ButtonDelete.IsEnabled = false;
            TextTemplateName.Visibility = Visibility.Hidden;
            ViewTemplate.Visibility = ViewTemplate1.Visibility = ViewTemplate2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only the first newly selected row is shown; a cleared selection hides the panel.
        /// </summary>
        private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var row = e.AddedItems[0] as DataRow;
                if (row != null)
                {
                    ShowTemplate(row);
                    return;
                }
            }
            HideTemplate();
        }

        /// <summary>
        /// Scans the displayed grid items for an exact, case-sensitive FullName match; returns null
        /// when none is found.
        /// </summary>
        private DataRow FindRowByName(string fullName)
        {
            if (Grid.Items == null) return null;
            foreach (var item in Grid.Items)
            {
                var row = item as DataRow;
                if (row != null && row.FullName.Equals(fullName)) return row;
            }
            return null;
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_currentTemplate == null) return;
            if (_app.ShowDialogConfirm(string.Format(Properties.Resources.person_templates_template_delete_warning_confirm, _currentTemplate.Name)))
            {
                DeleteTemplate(_currentTemplate);
            }
        }

        /// <summary>
        /// Runs without the loading indicator. Success or NetworkStatus.Error0 reloads the list;
        /// other failures may retry with the same row.
        /// </summary>
        private async void DeleteTemplate(DataRow currentTemplate)
        {
            var request = NetworkRequest.BuildPost(_app.Conf.NetworkUrl + "/file/delete");
            request.AddParameter("type", "contractTmp");
            request.AddParameter("name", currentTemplate.FullName);
            NetworkResult result = await _app.Net.Request(request);
            if (result.Success || result.Status == NetworkStatus.Error0)
            {
                LoadData();
            }
            else if (_app.ShowDialogNetworkError(result))
            {
                DeleteTemplate(currentTemplate);
            }
        }

        /// <summary>
        /// Matches on the short Name, not FullName, so the same name under another type prefix also
        /// counts as existing; the first match in server order wins.
        /// </summary>
        private DataRow IsTemplateExist(string shortName)
        {
            if (_items != null)
            {
                foreach (DataRow row in _items)
                {
                    if (row.Name.Equals(shortName)) return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the downloaded temp file to a path picked by the user; a null path from the
        /// dialog skips the copy.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (_currentTemplate == null || _currentTemplate.TempFilePath == null) return;
            string fullName = Utils.GetSaveFileDialog(Properties.Resources.dialog_template_new_rtf_file_filter, "");
            if (fullName != null && !Utils.FileCopy(_currentTemplate.TempFilePath, fullName))
                _app.ShowDialogAlert(Properties.Resources.person_templates_file_save_warning);
        }

        private async void ButtonTest_Click(object sender, RoutedEventArgs e)
        {
            string printerName = _app.ShowDialogPrinterSelect();
            if (printerName == null) return;
            // Sample values for a test print: dt1 is the 1st of the current month and dt2 is 30
            // September of the current year.
            var dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var dt2 = new DateTime(DateTime.Now.Year, 9, 30);
            // Keys match the field names a Template2Row can carry, so every field of a type-2
            // template gets a value.
            var values = new Dictionary<string, string>()
            {
                { "num", "1234567890-" + DateTime.Now.ToString("HHmm-ddMMyyyy") },
                { "dt1", dt1.ToString("dd.MM.yyyy") },
                { "dt2", dt2.ToString("dd.MM.yyyy") },
                { "inn", "1234567890" },
                { "fio", "Прізвище Ім'я По батькові" },
                { "passportNum", "AA123456" },
                { "passportFrom", "Святошинським РУГУ МВС" },
                { "passportDate", "01.01.2020" },
                { "address", "Адреса" },
                { "phone", "+380000000000" }
            };
            await _app.MainView.Print(printerName, _currentTemplate.Name, _currentTemplate.TemplateType, _currentTemplate.TempFilePath,
                values, false);
        }

        private void ButtonSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            SaveTemplate();
        }

        /// <summary>
        /// Serialises the parameter grid to a temp file, deletes the server file under the current
        /// FullName, then uploads the JSON under FullName with ".json" appended. Success reloads
        /// the list and reopens that FullName; a retry regenerates the JSON from the grid.
        /// </summary>
        private async void SaveTemplate()
        {
            string filePath = Utils.GenTempFile(GenerateJsonTemplate());
            if (filePath == null)
            {
                _app.ShowDialogAlert(Properties.Resources.person_templates_temp_file_error);
                return;
            }
            _app.MainView.SetLoading(true);
            NetworkResult result = null;
            var request = NetworkRequest.BuildPost(_app.Conf.NetworkUrl + "/file/delete");
            request.AddParameter("type", "contractTmp");
            request.AddParameter("name", _currentTemplate.FullName);
            result = await _app.Net.Request(request);
            // As in UploadTemplate, NetworkStatus.Error0 from the delete still allows the upload.
            if (result == null || result.Success || result.Status == NetworkStatus.Error0)
            {
                var request2 = NetworkRequest.BuildPostFile(_app.Conf.NetworkUrl + "/file/save", filePath, _currentTemplate.FullName + ".json");
                request2.AddParameter("type", "contractTmp");
                result = await _app.Net.Request(request2);
            }
            _app.MainView.SetLoading(false);
            if (result.Success)
            {
                LoadData(_currentTemplate.FullName);
            }
            else if (_app.ShowDialogNetworkError(result))
            {
                SaveTemplate();
            }
        }

        /// <summary>
        /// Collects the rows in their displayed order, so the Up and Down buttons decide the order
        /// in the saved JSON. Orientation index 1 means landscape.
        /// </summary>
        private string GenerateJsonTemplate()
        {
            var list = new List<Template2Row>();
            for (int i = 0; i < Grid2.Items.Count; i++)
            {
                var item = Grid2.Items[i] as Template2Row;
                if (item != null) list.Add(item);
            }
            return Utils.Template2ToJson(ListTemplate2Orientation.SelectedIndex == 1, list);
        }

        /// <summary>
        /// Fills Grid2 and the orientation list from a type-2 file; returns false when
        /// Utils.LoadTemplate2 returns null, leaving Grid2 empty.
        /// </summary>
        private bool LoadTemplate2(string filePath)
        {
            Grid2.Items.Clear();
            Template2 template = Utils.LoadTemplate2(filePath);
            if (template == null) return false;
            // Index 0 is portrait and 1 is landscape, the same mapping GenerateJsonTemplate writes
            // back.
            ListTemplate2Orientation.SelectedIndex = template.Landscape ? 1 : 0;
            foreach (Template2Row row in template.List)
            {
                Grid2.Items.Add(row);
            }
            // Setting each column to a fixed width and then back to NaN makes the auto-sized
            // GridView columns measure the new rows again instead of keeping their earlier widths.
            foreach (var col in (Grid2.View as GridView).Columns)
            {
                if (double.IsNaN(col.Width)) col.Width = col.ActualWidth;
                col.Width = double.NaN;
            }
            return true;
        }

        /// <summary>
        /// Opens the row editor for the selected row; a non-null result replaces the item at the
        /// selected index.
        /// </summary>
        private void Grid2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var row = Grid2.SelectedItem as Template2Row;
            if (row != null)
            {
                var value = _app.ShowDialogTemplateRow(row);
                if (value != null)
                    Grid2.Items[Grid2.SelectedIndex] = value;
            }
        }

        private void ButtonAddParam_Click(object sender, RoutedEventArgs e)
        {
            // A null argument opens the editor for a new row, which is appended at the end.
            var value = _app.ShowDialogTemplateRow(null);
            if (value != null)
                Grid2.Items.Add(value);
        }

        /// <summary>
        /// The move and delete buttons are visible only while a parameter row is selected.
        /// </summary>
        private void Grid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ButtonUpParam.Visibility = ButtonDownParam.Visibility = ButtonDeleteParam.Visibility =
                e.AddedItems.Count > 0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void ButtonDeleteParam_Click(object sender, RoutedEventArgs e)
        {
            var row = Grid2.SelectedItem as Template2Row;
            if (row != null && _app.ShowDialogConfirm(string.Format(Properties.Resources.person_templates_param_delete_warning_confirm, row.NameString)))
            {
                // Any exception from removing the row is ignored.
                try
                {
                    Grid2.Items.Remove(row);
                }
                catch { }
            }
        }

        /// <summary>
        /// Swaps the selected row with the one above and selects it again at its new index, so
        /// repeated clicks keep moving the same row.
        /// </summary>
        private void ButtonUpParam_Click(object sender, RoutedEventArgs e)
        {
            int selIx = Grid2.SelectedIndex;
            if (selIx > 0)
            {
                var item = Grid2.Items[selIx];
                Grid2.Items.RemoveAt(selIx);
                Grid2.Items.Insert(selIx - 1, item);
                Grid2.SelectedIndex = selIx - 1;
            }
        }

        /// <summary>
        /// Moves the selected row one place down; on the last row the check fails and nothing
        /// changes.
        /// </summary>
        private void ButtonDownParam_Click(object sender, RoutedEventArgs e)
        {
            int selIx = Grid2.SelectedIndex;
            if (selIx + 1 < Grid2.Items.Count)
            {
                var item = Grid2.Items[selIx];
                Grid2.Items.RemoveAt(selIx);
                Grid2.Items.Insert(selIx + 1, item);
                Grid2.SelectedIndex = selIx + 1;
            }
        }

        /// <summary>
        /// Index 0 shows the portrait page image; any other index shows the landscape one.
        /// </summary>
        private void ListTemplate2Orientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ImageOrientation.Source = ListTemplate2Orientation.SelectedIndex == 0 ?
                App.Current.Resources["PagePortrait"] as System.Windows.Media.Imaging.BitmapImage :
                App.Current.Resources["PageLandscape"] as System.Windows.Media.Imaging.BitmapImage;
        }
    }
}

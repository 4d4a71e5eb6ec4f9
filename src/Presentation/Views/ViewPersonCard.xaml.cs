/*
 * Implements a WPF card for creating, editing, printing and deleting one worker record that is
 * held on a remote HTTP service. When loaded, it fills the settlement list and, for an existing
 * id, fetches the worker and that worker's photo list, then copies them into the controls. Photo
 * slots live in a dictionary of five PersonFile entries that the checkboxes, the preview buttons
 * and the save step all read and change; RefreshFiles keeps the checkboxes in step with that
 * dictionary. Saving validates the fields, posts the worker as JSON, then uploads or deletes each
 * changed photo under the id the server returned. Printing downloads a contract template, prints
 * it once per chosen date and registers each printed contract for the worker. A dirty flag, armed
 * only after loading, makes leaving through the menu ask for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Presentation.Dialogs;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Windows;
using CalriTia.Properties;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Logique d'interaction pour ViewPersonCard.xaml
    /// </summary>
    public partial class ViewPersonCard : UserControl, IView, IDisposable
    {
        public readonly int? Id; // ID записи редактируемого пользователя, если null - новая запись
        private readonly App app = App.Instance;
        /// <summary>
        /// Dirty flag read by BeforeMenuItemClick; it is set only by Text_TextChanged, and only
        /// while invalidatedEnabled is true.
        /// </summary>
        private bool invalidated = false;
        /// <summary>
        /// Stays false while ViewData fills the controls, so programmatic text changes do not mark
        /// the card dirty; it turns true once loading finishes, or at once for a new card.
        /// </summary>
        private bool invalidatedEnabled;
        /// <summary>
        /// Raw JSON of the worker request; ViewData reads its "data" object. It is null when that
        /// request failed.
        /// </summary>
        private JObject resData;
        /// <summary>
        /// Raw JSON of the photo-list request for an existing worker; ViewData walks its "data"
        /// array to mark which slots already hold a file on the server.
        /// </summary>
        private JObject resFileList;
        /// <summary>
        /// State of one photo slot: IsNull means no file, Invalidated means the slot changed since
        /// loading and must be synced on save, IsLocal means FilePath points to a file on this
        /// machine rather than one held on the server.
        /// </summary>
        private class PersonFile
        {
            public bool IsNull, Invalidated, IsLocal;
            public string FilePath;
            public DateTime FileDate;

            public PersonFile() { }

            /// <summary>
            /// The fileName argument is accepted but not stored; remote files are later addressed
            /// by slot key and worker id instead.
            /// </summary>
            public PersonFile(bool isNull, bool invalidated, bool isLocal, string fileName, string filePath, DateTime fileDate)
            {
                IsNull = isNull;
                Invalidated = invalidated;
                IsLocal = isLocal;
                FilePath = filePath;
                FileDate = fileDate;
            }

            /// <summary>
            /// Empty slot with the current time; callers set Invalidated themselves when the
            /// emptiness must be pushed to the server.
            /// </summary>
            public static PersonFile MakeNull() { return new PersonFile() { IsNull = true, FileDate = DateTime.Now }; }
        }
        /// <summary>
        /// Built by ViewData from the loaded record. It is used by RefreshFiles to tell a loaded
        /// card from one still loading, and by printing for the contract fields, so both depend on
        /// a successful load.
        /// </summary>
        private Worker worker;
        /// <summary>
        /// Keyed by slot name ("inn", "passport1" to "passport4"); the checkbox and preview-button
        /// Tag values are used directly as keys here.
        /// </summary>
        private Dictionary<string, PersonFile> personFiles;

        public ViewPersonCard(UserControl parent, int? id)
        {
            ParentView = parent;
            Id = id;
            invalidatedEnabled = false;
            // Init calls InitializeComponent, so the named controls exist only after this line.
            Init();
        }

        public UserControl ParentView { get; }

        /// <summary>
        /// Editable combo text, so a value not present in the settlement list can still be typed
        /// and saved.
        /// </summary>
        private string CurrentSettlement { get => ComboSettl.Text; set => ComboSettl.Text = value; }

        public void Dispose()
        {
            app.Warn("~ViewPersonCard()");
        }

        public IMenu GetMenu()
        {
            return new MenuPersons();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
            if (menuItem.Name.Equals("search"))
            {
                app.MainView.GoViewPersonSearch();
            }
        }

        public bool BeforeMenuItemClick()
        {
            // Without unsaved changes navigation proceeds at once; otherwise it proceeds only if
            // the user confirms leaving.
            return !invalidated || app.ShowDialogConfirm(Properties.Resources.person_card_leave_warning);
        }

        private void Init()
        {
            app.Warn($"ViewPersonCard({(Id.HasValue ? Id.Value.ToString() : string.Empty)})");
            
            // The slots must exist before InitializeComponent and ResetData, because ResetData
            // calls RefreshFiles, which indexes all five keys.
            personFiles = new Dictionary<string, PersonFile>
            {
                { "inn", PersonFile.MakeNull() },
                { "passport1", PersonFile.MakeNull() },
                { "passport2", PersonFile.MakeNull() },
                { "passport3", PersonFile.MakeNull() },
                { "passport4", PersonFile.MakeNull() }
            };
            
            InitializeComponent();
            
            ResetData();
            HideWarnings();

            // Deleting and printing need a server record, so both are offered only when an id is
            // present.
            ButtonDelete.Visibility = Id.HasValue ? Visibility.Visible : Visibility.Hidden;
            ButtonRefreshSettl.Visibility = Visibility.Visible;
            TextHead.Text = Id.HasValue ? Properties.Resources.person_card_edit_title : Properties.Resources.person_card_new_title;
            ButtonPrint.IsEnabled = Id.HasValue;

            // Read-only mode hides the delete button and the SMS, card-payment and blacklist
            // flags, and locks the photo checkboxes so no slot can be added or removed.
            if (app.ReadOnly)
            {
                ButtonDelete.Visibility = Visibility.Hidden;
                LabelNoSms.Visibility =
                LabelIsPayCard.Visibility =
                LabelBlackList.Visibility =
                CheckNoSms.Visibility =
                CheckIsPayCard.Visibility =
                CheckBlackList.Visibility =
                Visibility.Hidden;
                Check_Inn.IsEnabled =
                Check_Passport1.IsEnabled =
                Check_Passport2.IsEnabled =
                Check_Passport3.IsEnabled =
                Check_Passport4.IsEnabled =
                false;
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The settlement list is bound before the record loads, so the settlement text set by
            // ViewData is shown against a filled list.
            await LoadSettlementList();
            
            if (Id.HasValue)
            {
                LoadData();
            }
            else
            {
                invalidatedEnabled = true;
            }
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task; the loading indicator is
        /// switched on and off in the same call.
        /// </summary>
        private Task<bool> LoadSettlementList()
        {
            app.MainView.SetLoading(true);
            ComboSettl.ItemsSource = app.Settlements;
            app.MainView.SetLoading(false);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Requests the worker first and asks for the photo list only if that succeeded. On any
        /// failure the network dialog offers a retry, which calls this method again and repeats
        /// both requests.
        /// </summary>
        private async void LoadData()
        {
            NetworkRequest workerRequest = NetworkRequest.BuildGet(app.Conf.NetworkUrl + $"/hr/getworker?worker_id={Id.Value}");
            NetworkRequest filesRequest = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/file/getfiles");
            filesRequest.AddParameter("type", "person");
            // The filter "worker_{id}_" limits the list to files whose names start with this
            // worker's prefix, the same prefix SaveDataImages uses when uploading.
            filesRequest.AddParameter("filter", $"worker_{Id.Value}_");
            
            app.MainView.SetLoading(true);
            var workerResult = await app.Net.Request(workerRequest);
            NetworkResult filesResult = null;
            resData = workerResult.Success ? workerResult.Json : null;

            if (workerResult.Success)
            {
                if (Id.HasValue)
                {
                    filesResult = await app.Net.Request(filesRequest);
                    resFileList = filesResult.Success ? filesResult.Json : null;                   
                }
                else
                {
                    resFileList = null;
                }
            }
            
            app.MainView.SetLoading(false);
            
            // For an existing card both requests must succeed. On failure the failing result is
            // passed to the error dialog, and a retry reloads both.
            if (workerResult.Success && (!Id.HasValue || filesResult.Success))
            {
                ViewData();
                invalidatedEnabled = true;
            }
            else
            {
                // When the worker request succeeded, the failure must have come from the files
                // request, so that result is the one shown.
                if (app.ShowDialogNetworkError(workerResult.Success ? filesResult : workerResult))
                {
                    LoadData();
                }                
            }
        }

        private void ViewData()
        {
            // All field values come from the Worker built here; CheckNoSms shows the inverse of
            // IsSms, matching the inversion made again on save.
            var data = Utils.GetObject(resData, "data");
            worker = new Worker(data);
            
            TextInn.Text = worker.Inn;
            TextLastName.Text = worker.Lastname;
            TextName.Text = worker.Name;
            TextParentName.Text = worker.Parentname;
            DtBirthday.SelectedDate = worker.Birthday;
            TextPassport.Text = worker.PassportNum;
            DtPassportDate.SelectedDate = worker.PassportDt;
            TextPassportFrom.Text = worker.PassportFrom;
            TextState.Text = worker.State;
            CurrentSettlement = worker.Settlement;
            TextStreet.Text = worker.Street;
            TextHouse.Text = worker.House;
            TextActivityType.Text = worker.ActivityType;
            TextPhone.Text = worker.Phone;
            TextCard.Text = worker.Card;
            CheckDocMedic.IsChecked = worker.IsDocMedic;
            CheckDocDeclaration.IsChecked = worker.IsDocDeclaration;
            CheckNoSms.IsChecked = !worker.IsSms;
            CheckIsPayCard.IsChecked = worker.IsPayByCard;
            CheckBlackList.IsChecked = worker.InBlackList;
            CheckChecked.IsChecked = worker.IsChecked;
            
            // The blacklist warning is never shown in read-only mode, where the blacklist checkbox
            // itself is hidden.
            lblWarnBlackList.Visibility = !app.ReadOnly && worker.InBlackList ? Visibility.Visible : Visibility.Hidden;
            lblWarnCard.Visibility = worker.IsCardWarning ? Visibility : Visibility.Hidden;

            var files = Utils.GetArray(resFileList, "data");
            // Without a file list the slots stay empty and RefreshFiles is not called from here.
            if (files is null) return;
            for (var i = 0; i < files.Count; i++)
            {
                var name = Utils.GetString(files[i], "filE_NAME");
                var dt = Utils.GetDate(files[i], "date_create");

                if (name != null)
                {
                    // The server name minus the worker prefix becomes the slot key, e.g.
                    // "worker_12_inn" for worker 12 gives "inn". A key outside the five defaults
                    // is added as a new entry rather than rejected.
                    var indexKey = name.Replace($"worker_{Id.Value}_", string.Empty);
                    // Slots found on the server are neither local nor changed, so saving leaves
                    // them alone unless the user replaces or removes them.
                    personFiles[indexKey] = new PersonFile(false, false, false, name, null, dt ?? DateTime.Now);
                }
            }

            RefreshFiles();
        }

        private void Button_CheckInn_Click(object sender, RoutedEventArgs e)
        {
            CheckInn();
        }

        private async void Button_CheckCard_Click(object sender, RoutedEventArgs e)
        {
            await CheckCard();
        }

        /// <summary>
        /// Returns true when the card number is free or already belongs to this worker. It returns
        /// false when the field is empty, when another worker holds the card, or when a network
        /// error is not retried. noAlert suppresses the dialogs so Validate can call it silently.
        /// </summary>
        private async Task<bool> CheckCard(bool noAlert = false)
        {
            if (TextCard.Text.Trim().Length == 0)
            {
                if (!noAlert)
                {
                    app.ShowDialogAlert(Properties.Resources.person_card_check_card_validation_warning);
                    TextCard.Focus();
                }
                return false;
            }

            app.MainView.SetLoading(true);
            
            var result = await app.Net.Request(
                NetworkRequest.BuildGet(app.Conf.NetworkUrl + $"/hr/getworkerbycard?card={TextCard.Text}")
            );
            
            app.MainView.SetLoading(false);
            
            if (result.Success)
            {
                var worker = result.Json["data"]["worker_id"];
                // An absent or JSON-null "worker_id" token under "data" is read as no worker
                // holding the card.
                if (worker is null || worker.Type == JTokenType.Null)
                {
                    if (!noAlert) app.ShowDialogAlert(Properties.Resources.person_card_check_card_validation_free);
                    return true;
                }
                else
                {
                    var workerId = Utils.GetInt(worker, "worker_id");
                    // A match on this card's own id counts as free, so re-saving an existing
                    // worker with their own card passes.
                    if (workerId == Id)
                    {
                        if (!noAlert) app.ShowDialogAlert(Properties.Resources.person_card_check_card_validation_free);
                        return true;
                    }

                    var inn = Utils.GetString(worker, "inn");
                    var surname = Utils.GetString(worker, "lastname");
                    var name = Utils.GetString(worker, "name");
                    var patronymic = Utils.GetString(worker, "parentname");

                    if (!noAlert) app.ShowDialogAlert(string.Format(Properties.Resources.person_card_check_card_validation_busy, surname, name, patronymic, inn));
                    return false;
                }
            }
            else
            {
                // A retry awaits a fresh check with the same noAlert setting; declining the retry
                // gives false.
                return app.ShowDialogNetworkError(result) && await CheckCard(noAlert);
            }
        }

        private void Button_DeleteCard_Click(object sender, RoutedEventArgs e)
        {
            TextCard.Text = string.Empty;
        }

        /// <summary>
        /// Only the trimmed length is checked (exactly 10 characters); the untrimmed text is what
        /// goes into the query.
        /// </summary>
        private async void CheckInn()
        {
            if (TextInn.Text.Trim().Length != 10)
            {
                app.ShowDialogAlert(Properties.Resources.person_card_tin_validation_warning);
                TextInn.Focus();
                return;
            }

            app.MainView.SetLoading(true);
            var result = await app.Net.Request(
                NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkerbyinn?inn=" + TextInn.Text)
            );
            app.MainView.SetLoading(false);

            if (result.Success)
            {
                var workerId = Utils.GetInt(result.Json["data"], "worker_id");
                // A worker_id of 0 means the INN is unknown; any other id replaces this view with
                // that worker's card.
                if (workerId == 0)
                {
                    TextCheckResult.Text = Properties.Resources.person_card_tin_validation_not_found;
                }
                else
                {
                    app.MainView.GoViewPersonCard(ParentView, workerId);
                }
            }
            else
            {
                // A retry restarts the whole check, including the length validation.
                if (app.ShowDialogNetworkError(result)) CheckInn();
            }
        }

        /// <summary>
        /// Clears every field, then restores the region and passport issuer from the values
        /// persisted by the last successful save, so repeated entries keep them prefilled.
        /// </summary>
        private void ResetData()
        {
            TextInn.Text =
            TextLastName.Text =
            TextName.Text =
            TextParentName.Text =
            TextPhone.Text =
            TextCard.Text =
            TextPassport.Text =
            TextPassportFrom.Text =
            TextState.Text =
            TextStreet.Text =
            TextHouse.Text =
            CurrentSettlement =
            TextActivityType.Text = string.Empty;
            DtBirthday.SelectedDate =
            DtPassportDate.SelectedDate = null;
            TextState.Text = app.Conf.LastWorkerState;
            TextPassportFrom.Text = app.Conf.LastWorkerPassportFrom;
            RefreshFiles();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending field. Missing
        /// photos only need a confirmation; a non-empty card must also pass a silent CheckCard, so
        /// this can make a network call.
        /// </summary>
        private async Task<bool> Validate()
        {
            if (TextLastName.Text.Trim().Length == 0)
            {
                app.ShowDialogAlert(Properties.Resources.person_card_validation_warning_lastname);
                TextLastName.Focus();
                return false;
            }

            if (TextName.Text.Trim().Length == 0)
            {
                app.ShowDialogAlert(Properties.Resources.person_card_validation_warning_name);
                TextName.Focus();
                return false;
            }

            if (CurrentSettlement.Trim().Length == 0)
            {
                app.ShowDialogAlert(Properties.Resources.person_card_validation_warning_settlement);
                ComboSettl.Focus();
                return false;
            }

            // IsChecked == false skips the indeterminate null state; RefreshFiles always sets true
            // or false.
            if (Check_Inn.IsChecked == false || Check_Passport1.IsChecked == false || Check_Passport2.IsChecked == false || Check_Passport3.IsChecked == false || Check_Passport4.IsChecked == false)
            {
                if (!app.ShowDialogConfirm(Properties.Resources.person_card_validation_warning_photos))
                {
                    return false;
                }
            }
            
            if (TextCard.Text.Length > 0)
            {
                if (!await CheckCard(true))
                {
                    app.ShowDialogAlert(Properties.Resources.person_card_validation_warning_card);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the request body from the controls and hands it to SaveData; nothing is sent if
        /// Validate fails.
        /// </summary>
        private async void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            if (!await Validate()) return;

            // Dates use Utils.DateFormat and become null when unset. The phone loses spaces,
            // parentheses and dashes, e.g. "(12) 345-67" becomes "1234567". "is_sms" is the
            // inverse of the no-SMS checkbox.
            var values = new Dictionary<string, object>
            {
                { "lastname", TextLastName.Text },
                { "name", TextName.Text },
                { "parentname", TextParentName.Text },
                { "birthday", DtBirthday.SelectedDate?.ToString(Utils.DateFormat) },
                { "passport_num", TextPassport.Text },
                { "passport_date", DtPassportDate.SelectedDate?.ToString(Utils.DateFormat) },
                { "passport_from", TextPassportFrom.Text },
                { "addr_state", TextState.Text },
                { "addr_settlement", CurrentSettlement },
                { "addr_street", TextStreet.Text },
                { "addr_house", TextHouse.Text },
                { "activity_type", TextActivityType.Text },
                { "phone", TextPhone.Text.Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "") },
                { "is_doc_declaration", CheckDocDeclaration.IsChecked == true },
                { "is_doc_medic", CheckDocMedic.IsChecked == true },
                { "is_sms", CheckNoSms.IsChecked == false },
                { "pay_by_card", CheckIsPayCard.IsChecked == true },
                { "in_black_list", CheckBlackList.IsChecked == true },
                { "is_checked", CheckChecked.IsChecked == true }
            };
            
            // "inn" is sent only when typed, and SaveData looks for this key to decide whether to
            // run the duplicate-INN check.
            if (TextInn.Text.Length > 0)
            {
                values.Add("inn", TextInn.Text);
            }
            if (Id.HasValue)
            {
                // "id" is added here for an existing card; for an overwrite after the INN check
                // SaveData adds the id of the worker found.
                values.Add("id", Id.Value);
            }
            if (TextCard.Text.Length > 0)
            {
                values.Add("card", Utils.ToInt(TextCard.Text));
            }
            else
            {
                // An empty string is a marker here: SaveData rewrites "card":"" to "card":null in
                // the serialized JSON.
                values.Add("card", "");
            }

            SaveData(values);
        }

        /// <summary>
        /// Returns the id of the worker holding this INN (0 when none), or null when the request
        /// failed and the user declined the retry.
        /// </summary>
        private async Task<int?> CheckForInnOnSave(string inn)
        {
            var result = await app.Net.Request(
                NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/hr/getworkerbyinn?inn=" + inn)
            );

            if (result.Success)
            {
                return Utils.GetInt(result.Json["data"], "worker_id");
            }
            else
            {
                if (app.ShowDialogNetworkError(result)) return await CheckForInnOnSave(inn);
                return null;
            }
        }

        /// <summary>
        /// For a new card with an INN it first asks the server whether that INN is taken. null
        /// aborts the save, 0 keeps it as an add, and a positive id, once the overwrite is
        /// confirmed, puts that id into the body and turns the add into an edit. E.g. a lookup
        /// returning 57 sets dict["id"] to 57 and posts to "editworker".
        /// </summary>
        private async void SaveData(Dictionary<string, object> dict)
        {
            int? workerIdOverwrite = null;
            if (!Id.HasValue && dict.ContainsKey("inn"))
            {
                app.MainView.SetLoading(true);
                workerIdOverwrite = await CheckForInnOnSave(dict["inn"].ToString());
                app.MainView.SetLoading(false);
                if (!workerIdOverwrite.HasValue) return;
                
                if (workerIdOverwrite > 0 && !app.ShowDialogConfirm(string.Format(Properties.Resources.person_card_tin_is_busy_overwrite_question, dict["inn"])))
                {
                    return;
                }
                if (workerIdOverwrite == 0) workerIdOverwrite = null;
                else dict["id"] = workerIdOverwrite.Value;
            }

            // An overwrite id takes precedence over this card's id; no id at all selects
            // "addworker".
            var workerId = workerIdOverwrite ?? Id;

            var json = JsonConvert.SerializeObject(dict);
            // Sends a JSON null for an empty card number while other values keep their serialized
            // form.
            json = json.Replace("\"card\":\"\"", "\"card\":null");
            var req = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/" + (!workerId.HasValue ? "addworker" : "editworker"), json);

            app.MainView.SetLoading(true);
            var res = await app.Net.Request(req);
            
            NetworkResult imagesResult = null;
            if (res.Success)
            {
                // Photos are uploaded under the id returned by the server, which for an add is the
                // newly created worker.
                var workerIdSave = Utils.GetInt(res.Json["data"], "worker_id");
                imagesResult = await SaveDataImages(workerIdSave);
            }
            app.MainView.SetLoading(false);

            // imagesResult stays null when no photo was changed, which counts as success; if the worker
            // was saved but a photo upload failed, the retry below resends the whole worker record
            // as well.
            if (res.Success && (imagesResult == null || imagesResult.Success))
            {
                // Only a fully successful save persists the region and passport issuer used to
                // prefill the next new card.
                app.Conf.LastWorkerState = dict["addr_state"].ToString();
                app.Conf.LastWorkerPassportFrom = dict["passport_from"].ToString();
                app.Conf.SaveToFile();

                var id = Utils.GetInt(res.Json["data"], "worker_id");

                var message = string.Format(Properties.Resources.person_card_saved, dict["lastname"], dict["name"], dict["parentname"]);
                
                if (!Id.HasValue)
                {
                    var actionTitle = Properties.Resources.person_card_button_view;
                    // For a new card the snack bar offers to open the saved record using the id
                    // from the response, while the view itself moves on to a blank card for the
                    // next entry.
                    app.MainView.ShowSnackBar(message, actionTitle, () => app.MainView.GoViewPersonCard(ParentView, id));
                }
                else
                {
                    app.MainView.ShowSnackBar(message);
                }
                
                if (Id.HasValue)
                {
                    // An existing card is reopened by id, which reloads it from the server and
                    // leaves it no longer dirty.
                    app.MainView.GoViewPersonCard(ParentView, workerId);
                }
                else
                {
                    app.MainView.GoViewPersonCard(ParentView, null);
                }
            }
            else
            {
                // The failure shown is the photo result when the worker save itself succeeded; a
                // retry calls SaveData again with the same dictionary.
                if (app.ShowDialogNetworkError(res.Success ? imagesResult : res))
                {
                    SaveData(dict);
                }
            }
        }

        /// <summary>
        /// Syncs only slots marked Invalidated: it deletes the server file named
        /// "worker_{id}_{slot}" and then uploads the local file if the slot is not empty. It
        /// returns the last request's result, null when no slot changed, or the first failing
        /// result, at which point the remaining slots are skipped.
        /// </summary>
        private async Task<NetworkResult> SaveDataImages(int workerId)
        {
            NetworkResult result = null;
            
            foreach (var pair in personFiles)
            {
                if (pair.Value.Invalidated)
                {
                    var fileName = $"worker_{workerId}_{pair.Key}";

                    var deleteRequest = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/file/delete");
                    deleteRequest.AddParameter("type", "person");
                    deleteRequest.AddParameter("name", fileName);
                    
                    result = await app.Net.Request(deleteRequest);

                    // A failed delete with status Error0 is not treated as fatal and the upload
                    // still proceeds; any other failed delete stops the sync.
                    if (!result.Success && result.Status != NetworkStatus.Error0)
                    {
                        break;
                    }

                    if (!pair.Value.IsNull)
                    {
                        // The upload name keeps the local file's extension in lower case, e.g.
                        // "C:\\scan.JPG" for slot "inn" of worker 12 becomes "worker_12_inn.jpg".
                        var uploadName = fileName + Path.GetExtension(pair.Value.FilePath).ToLower();
                        var saveRequest = NetworkRequest.BuildPostFile(app.Conf.NetworkUrl + "/file/save", pair.Value.FilePath, uploadName);
                        saveRequest.AddParameter("type", "person");
                        result = await app.Net.Request(saveRequest);
                        if (!result.Success)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keystrokes rejected by Utils.IsTextAllowed are marked handled, so they never reach the
        /// text box.
        /// </summary>
        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Utils.IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Pastes are filtered by the same rule as typing; anything that is not string data is
        /// cancelled outright.
        /// </summary>
        private void Text_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var stringData = (string)e.DataObject.GetData(typeof(string));
                if (!Utils.IsTextAllowed(stringData))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Loads the image to make sure the file is readable before the slot takes it. A null path
        /// clears the slot without a message, while an unreadable file also clears it and shows its
        /// path in an alert.
        /// </summary>
        private void LoadCheckFileLocal(string type, string filePath)
        {
            System.Windows.Media.Imaging.BitmapImage source = null;

            if (filePath != null)
            {
                source = Utils.LoadBitmap(filePath);
            }

            if (source == null)
            {
                LoadLocalCheckFile(type, null);
                if (filePath != null)
                {
                    app.ShowDialogAlert(string.Format(Properties.Resources.person_card_photo_load_error, filePath));
                }
                return;
            }
            LoadLocalCheckFile(type, filePath);
        }

        /// <summary>
        /// In both branches the slot is marked Invalidated, so the next save deletes the server
        /// file for this slot and, when a path is given, uploads the new one.
        /// </summary>
        private void LoadLocalCheckFile(string type, string filePath)
        {
            if (filePath == null)
            {
                personFiles[type] = PersonFile.MakeNull();
                personFiles[type].Invalidated = true;
            }
            else
            {
                // The name built here is not stored by the constructor; the upload name is rebuilt
                // in SaveDataImages once the worker id is known.
                personFiles[type] = new PersonFile(false, true, true, $"worker_[ID]_{type}{Path.GetExtension(filePath)}", filePath, DateTime.Now);
            }
            RefreshFiles();
        }

        /// <summary>
        /// Checking a box asks for an image from a file or the scanner, and cancelling that choice
        /// unchecks the box again. Unchecking asks before clearing the slot; if the user declines,
        /// RefreshFiles puts the checkbox back to match the unchanged slot.
        /// </summary>
        private async void Check_File_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (checkBox.Tag is string type)
                {
                    if (checkBox.IsChecked == true)
                    {
                        string fileName = null;
                        var result = app.ShowDialogImage();

                        if (result == DialogImage.ResultType.ResultNone)
                        {
                            checkBox.IsChecked = false;
                            return;
                        }
                        else if (result == DialogImage.ResultType.ResultFile)
                        {
                            fileName = Utils.GetOpenFileDialog(Properties.Resources.person_card_photo_file_filter);
                        }
                        else if (result == DialogImage.ResultType.ResultScanner)
                        {
                            app.MainView.SetLoading(true);
                            fileName = await app.Scanner.GetImage();
                            app.MainView.SetLoading(false);
                            if (fileName == null)
                            {
                                app.ShowDialogAlert(Properties.Resources.person_card_scanner_error);
                            }
                        }
                    
                        // A null fileName here, from a closed file dialog or a failed scan, clears
                        // the slot.
                        LoadCheckFileLocal(type, fileName);
                    }
                    else
                    {
                        if (app.ShowDialogConfirm(Properties.Resources.person_card_photo_remove_confirm))
                        {
                            LoadCheckFileLocal(type, null);
                        }
                        else
                        {
                            RefreshFiles();
                        }
                    }
                }
            }
        }

        private async void Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            
            if (sender is Button button)
            {
                if (button.Tag is string type)
                {
                    // A local file is shown directly; a server file is first downloaded to a
                    // temporary file.
                    if (personFiles[type].IsLocal)
                    {
                        app.ShowDialogPreview(personFiles[type].FilePath, true);
                    }
                    else
                    {
                        var req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/file/get");
                        req.AddParameter("type", "person");
                        req.AddParameter("name", $"worker_{Id.Value}_{type}");
                        
                        app.MainView.SetLoading(true);
                        var result = await app.Net.Request(req);
                        app.MainView.SetLoading(false);
                        
                        if (result.Success)
                        {
                            if (Utils.SaveResponseToFile(result, out var tmpFileName))
                            {
                                // If the preview reports changes, the slot switches to the edited
                                // local file and is marked Invalidated, so the next save uploads
                                // it.
                                var changed = app.ShowDialogPreview(tmpFileName, false);

                                if (changed.Invalidated)
                                {
                                    personFiles[type].FilePath = changed.FilePath;
                                    personFiles[type].IsLocal = true;
                                    personFiles[type].FileDate = DateTime.Now;
                                    personFiles[type].Invalidated = true;
                                }
                            }
                            else
                            {
                                app.ShowDialogAlert(Properties.Resources.person_card_file_save_error);
                            }
                        }
                        else
                        {
                            if (app.ShowDialogNetworkError(result)) LoadData();
                        }
                    }
                }
            }
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            BeginPrint();
        }

        /// <summary>
        /// Fetches the list of contract templates and sorts them by name for the selection dialog.
        /// The choice is matched back by name, so with duplicate names the first row in sorted
        /// order is used. An empty list shows an alert instead of the dialog.
        /// </summary>
        private async void BeginPrint()
        {   
            var req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/file/getfiles");
            req.AddParameter("type", "contractTmp");
            
            app.MainView.SetLoading(true);
            var result = await app.Net.Request(req);
            app.MainView.SetLoading(false);
            
            if (result.Success)
            {
                var list = new List<ViewPersonTemplates.DataRow>();
                var arr = Utils.GetArray(result.Json, "data");
                
                if ((arr?.Count ?? 0) > 0)
                {
                    foreach (var token in arr ?? new JArray())
                    {
                        var row = new ViewPersonTemplates.DataRow(token);
                        list.Add(row);
                    }

                    var listSorted = list.OrderBy(o => o.Name).ToList();
                    var names = new List<string>(listSorted.Count);

                    foreach (var templateRow in listSorted)
                    {
                        names.Add(templateRow.Name);
                    }

                    var template = app.ShowDialogTemplateSelect(names);

                    if (template != null)
                    {
                        var selectedRow = listSorted.FirstOrDefault(o => o.Name == template.TemplateName);
                        if (selectedRow != null)
                        {
                            BeginPrint(selectedRow, template.TemplateDt, template.Delayed);
                        }
                    }
                }
                else
                {
                    app.ShowDialogAlert(Properties.Resources.person_card_templates_not_found_error);
                }
            }
            else
            {
                if (app.ShowDialogNetworkError(result)) BeginPrint();
            }
        }

        /// <summary>
        /// Downloads the chosen template once, asks for a printer unless printing is delayed, then
        /// prints once per date. Each successful print is handed to SaveContract.
        /// </summary>
        private async void BeginPrint(ViewPersonTemplates.DataRow template, DateTime[] dateList, bool delayed)
        {
            var req = NetworkRequest.BuildGet(app.Conf.NetworkUrl + "/file/get");
            req.AddParameter("type", "contractTmp");
            req.AddParameter("name", template.FullName);

            NetworkResult result = null;
            app.MainView.SetLoading(true);
            result = await app.Net.Request(req);
            app.MainView.SetLoading(false);

            if (result.Success)
            {
                
                string printerName = null;
                
                if (!delayed)
                {
                    printerName = app.ShowDialogPrinterSelect();
                    if (printerName == null) return;
                }

                if (Utils.SaveResponseToFile(result, out var tmpFileName))
                {
                    foreach (var date in dateList)
                    {
                        // dt1 is the first day of the chosen month and dt2 is always September 30
                        // of the same year; the contract number joins the INN, the current hour
                        // and minute, and dt1 as ddMMyyyy.
                        var dt1 = new DateTime(date.Year, date.Month, 1);
                        var dt2 = new DateTime(date.Year, 9, 30);

                        var values = new Dictionary<string, string>
                        {
                            { "num", $"{worker.Inn}-{DateTime.Now:HHmm}-{dt1:ddMMyyyy}" },
                            { "dt1", dt1.ToString("dd.MM.yyyy") },
                            { "dt2", dt2.ToString("dd.MM.yyyy") },
                            { "inn", worker.Inn },
                            { "fio", worker.Fio },
                            { "passportNum", worker.PassportNum },
                            { "passportFrom", worker.PassportFrom },
                            { "address", worker.Address },
                            { "phone", worker.Phone },
                            { "passportDate", worker.PassportDt != null ? worker.PassportDt.Value.ToString(Utils.DateFormat) : "" }
                        };
                        
                        var printResult = await app.MainView.Print(printerName, template.Name, template.TemplateType, tmpFileName, values, delayed);
                        
                        if (printResult.Success)
                        {
                            SaveContract(printResult);
                        }
                    }
                }
                else
                {
                    app.ShowDialogAlert(Properties.Resources.person_card_file_save_error);
                }
            }
            else
            {
                if (app.ShowDialogNetworkError(result)) BeginPrint(template, dateList, delayed);
            }
        }

        /// <summary>
        /// Uploads the printed file, replacing any earlier one of the same name, then adds a
        /// registry entry for the worker. When there is no output path, the upload is skipped and
        /// the entry is registered with a null filename.
        /// </summary>
        private async void SaveContract(WindowMain.TemplatePrintResult printRes)
        {
            // The name combines worker id, dt1 text and template type, plus "_delayed" for delayed
            // prints, so reprinting the same month and type replaces the earlier file.
            var fileName = $"worker_doc_{Id.Value}_{printRes.Values["dt1"]}_{printRes.Type}";
            if (printRes.Delayed) fileName += "_delayed";
            var uploadName = fileName + "." + Utils.GetFileExt(printRes.OutFilePath);

            NetworkRequest req;
            NetworkResult result = null;
            
            app.MainView.SetLoading(true);

            if (printRes.OutFilePath.Length > 0)
            {
                var deleteRequest = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/file/delete");
                deleteRequest.AddParameter("type", "contractPerson");
                deleteRequest.AddParameter("name", fileName);
                result = await app.Net.Request(deleteRequest);

                // As in SaveDataImages, a delete failing with status Error0 still lets the upload
                // go ahead.
                if (result == null || result.Success || result.Status == NetworkStatus.Error0)
                {
                    req = NetworkRequest.BuildPostFile(app.Conf.NetworkUrl + "/file/save", printRes.OutFilePath, uploadName);
                    req.AddParameter("type", "contractPerson");
                    result = await app.Net.Request(req);
                }
            }
            
            if (result == null || result.Success)
            {
                // The registry body is written by hand, and filename holds the name without
                // extension, not uploadName.
                var json = $"{{ \"worker_id\": {Id.Value}, \"dt\": \"{printRes.Values["dt1"]}\", \"filename\": {(printRes.OutFilePath.Length > 0 ? "\"" + fileName + "\"" : "null")} }}";
                req = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/registryadd/", json);
                result = await app.Net.Request(req);
            }
            
            app.MainView.SetLoading(false);

            // A retry resends the delete, the upload and the registry entry from the start.
            if (!result.Success && app.ShowDialogNetworkError(result))
            {
                SaveContract(printRes);
            }
        }

        /// <summary>
        /// Mirrors the five slots onto their checkboxes and shows each preview button only when its
        /// slot holds a file. For an existing card it does nothing until ViewData has built the
        /// worker.
        /// </summary>
        private void RefreshFiles()
        {
            if (Id.HasValue && worker is null)
            {
                return;
            }
            
            var isChecked = new List<bool>();

            // Index i is matched below to Check_Inn and then Check_Passport1 to 4, so
            // Utils.GetPhotoNameByIndex must return the keys in that same order; a key missing
            // from the dictionary would throw.
            for (var i = 0; i < 5; i++)
            {
                var fileExists = !personFiles[Utils.GetPhotoNameByIndex(i)].IsNull;
                isChecked.Add(fileExists);
            }
            
            Check_Inn.IsChecked = isChecked[0];
            ButtonPreviewInn.Visibility = Check_Inn.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            
            Check_Passport1.IsChecked = isChecked[1];
            ButtonPreviewPassport1.Visibility = Check_Passport1.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            
            Check_Passport2.IsChecked = isChecked[2];
            ButtonPreviewPassport2.Visibility = Check_Passport2.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            
            Check_Passport3.IsChecked = isChecked[3];
            ButtonPreviewPassport3.Visibility = Check_Passport3.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            
            Check_Passport4.IsChecked = isChecked[4];
            ButtonPreviewPassport4.Visibility = Check_Passport4.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Id.HasValue && app.ShowDialogConfirm(Properties.Resources.person_card_employee_delete_confirmation))
            {
                DeleteWorker();
            }
        }

        /// <summary>
        /// On success the view returns to the search screen; a retry repeats the delete request.
        /// </summary>
        private async void DeleteWorker()
        {
            var req = NetworkRequest.BuildPost(app.Conf.NetworkUrl + "/hr/deleteworker");
            req.AddParameter("worker_id", Id.Value.ToString());
            
            app.MainView.SetLoading(true);
            var result = await app.Net.Request(req);
            app.MainView.SetLoading(false);
            
            if (result.Success)
            {
                app.MainView.ShowSnackBar(Properties.Resources.person_card_deleted);
                app.MainView.GoViewPersonSearch();
            }
            else
            {
                if (app.ShowDialogNetworkError(result))
                {
                    DeleteWorker();
                }
            }
        }

        /// <summary>
        /// Any text change after loading marks the card as having unsaved changes.
        /// </summary>
        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (invalidatedEnabled)
            {
                invalidated = true;
            }
        }

        /// <summary>
        /// Reloads the settlement list from the server, then rebinds the combo box to the refreshed
        /// list.
        /// </summary>
        private async void ButtonRefreshSettl_Click(object sender, RoutedEventArgs e)
        {
            app.MainView.SetLoading(true);
            await app.GetSettlements();
            await LoadSettlementList();
            app.MainView.SetLoading(false);
        }

        private void HideWarnings()
        {
            lblWarnBlackList.Visibility = Visibility.Hidden;
            lblWarnCard.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Runs the startup sign-in window. On load it first asks the updater service whether an update is
 * needed, and if the user agrees it starts the updater and skips sign-in. Otherwise it checks
 * app.Msal for an existing session, loads the company list, and switches between the sign-in view
 * and the signed-in user view. During async work a shadow and wait overlay is shown. Choosing a
 * company and logging in passes that company to app.GoMain.
 */
using CalriTia.Data.Net;
using CalriTia.Domain;
using CalriTia.Interfaces;
using CalriTia.Presentation.Ui;
using CalriTia.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CalriTia.Presentation.Windows {
    public partial class WindowAuth : Window, IDisposable, IWaitableWindow {
        private readonly IUpdaterService _updaterService;

        private readonly App app = App.Instance;

        public WindowAuth(IUpdaterService updaterService) {
            app.Warn($"{nameof(WindowAuth)}()");

            this.InitializeComponent();

            // Both views stay hidden until RefreshState picks one, so neither shows before the
            // session is known.
            ViewUser.Visibility = Visibility.Hidden;
            ViewAuth.Visibility = Visibility.Hidden;

            this.Title = $"CalriTia - {App.Instance.Version}";
            _updaterService = updaterService;
        }

        #region desctructor

        public void Dispose() {
            app.Warn($"~{nameof(WindowAuth)}()");
        }

        #endregion desctructor

        public bool IsLoading() => ViewWait.Visibility == Visibility.Visible;

        /// <summary>
        /// Shows the shadow and the spinner together and disables the settings button, so settings
        /// cannot be opened in the middle of an operation.
        /// </summary>
        public void SetLoading(bool value) {
            ViewShadow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            ViewWait.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            ButtonSettings.IsEnabled = !value;
        }

        /// <summary>
        /// Shadowed means the overlay without the spinner, which tells it apart from the loading
        /// state where both are visible.
        /// </summary>
        public bool IsShadowed() => ViewShadow.Visibility == Visibility.Visible && ViewWait.Visibility == Visibility.Collapsed;

        /// <summary>
        /// Always hides the spinner; passing false also collapses the shadow.
        /// </summary>
        public void SetShadowed(bool value) {
            ViewShadow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            ViewWait.Visibility = Visibility.Collapsed;
        }

        private async void InitMsal() {
            SetLoading(true);

            // A non-null result means a session already exists, so companies are loaded before
            // RefreshState fills the combo box.
            if (await app.Msal.MsalCheck() != null) {
                await LoadCompanies();
            }

            SetLoading(false);
            RefreshState();
        }

        private async Task LoadCompanies() {
            var res = await app.Net.UpdateCompanies();

            // Signing out on failure makes RefreshState fall back to the sign-in view rather than
            // a user view with no companies.
            if (!res.IsSuccessful) {
                await app.Msal.SignOut();
                app.ShowDialogNetworkError(res);
            }
        }

        #region handlers

        private void ButtonExit_Click(object sender, RoutedEventArgs e) {
            this.Close();
            app.MainView?.Close();
        }

        private void ButtonAuth_Click(object sender, RoutedEventArgs e) => Auth();

        #endregion handlers

        private void RefreshCompanyList() {
            // Each item keeps its Company in Tag for ButtonLogin_Click to read back. With exactly
            // one company the box is disabled but its first item is still preselected.
            ComboGroup.ItemsSource = app.Net.Companies.Select(company => new ComboBoxItem { Content = company.Name, Tag = company });
            ComboGroup.SelectedIndex = 0;
            ComboGroup.IsEnabled = app.Net.Companies.Count > 1;
        }

        private void RefreshState() {
            if (app.Msal.Session != null) {
                ViewAuth.Visibility = Visibility.Hidden;
                ViewUser.Visibility = Visibility.Visible;

                RefreshCompanyList();

                TextUser.Text = app.Msal.Session.Account.Username;
            }
            else {
                ViewAuth.Visibility = Visibility.Visible;
                ViewUser.Visibility = Visibility.Hidden;
            }
        }

        private async void Auth() {
            SetLoading(true);

            // Passes this window's native handle to SignIn.
            if (await app.Msal.SignIn(new WindowInteropHelper(this).Handle) != null) {
                await LoadCompanies();
            }

            SetLoading(false);
            RefreshState();
        }

        #region handlers

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            Dispose();
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e) => app.ShowDialogSettings();

        #endregion handlers


        private async void Window_Loaded(object sender, RoutedEventArgs e) {
            // If an update was started, InitMsal never runs and both views stay hidden.
            if (!await CheckUpdateAppAsync()) {
                InitMsal();
            }
        }

        public async Task<bool> CheckUpdateAppAsync() {
            // The confirmation dialog appears only when NeedUpdate is true. Declining it returns
            // false, so sign-in continues.
            if (await _updaterService.NeedUpdate() && app.ShowDialogConfirm(Properties.Resources.update_confirmation)) {
                _updaterService.StartUpdater();

                return true;
            }

            return false;
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e) {
            // Only a ComboBoxItem whose Tag is a Company proceeds; anything else does nothing.
            if (ComboGroup.SelectedItem is ComboBoxItem { Tag: Company company }) {
                app.GoMain(company);
            }
        }

        private async void ButtonLogout_Click(object sender, RoutedEventArgs e) {
            await app.Msal.SignOut();
            RefreshState();
        }
    }
}

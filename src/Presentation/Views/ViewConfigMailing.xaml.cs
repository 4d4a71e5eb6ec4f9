/*
 * Edits the Vodafone user name and key kept in the shared app configuration. The constructor
 * copies the stored values into the input fields, and Save writes them back into the
 * configuration, saves it to file and then shows a confirmation snackbar. A toggle swaps the
 * masked password box for a plain text box that shows the same value. The menu hooks hand back the
 * config menu and let every menu click through.
 */
using System.Web;
using System.Windows;
using System.Windows.Controls;
using CalriTia.Presentation.Dialogs;
using CalriTia.Presentation.Ui;

using CalriTia.Presentation.Menu;
using CalriTia.Properties;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using UserControl = System.Windows.Controls.UserControl;

namespace CalriTia.Presentation.Views
{
    public partial class ViewConfigMailing : UserControl, IDisposable, IView
    {
        readonly App app = App.Instance;

        public ViewConfigMailing()
        {
            this.app.Warn("ViewConfigMailing()");

            InitializeComponent();

            TextVodafoneUser.Text = this.app.Conf.VodafoneUser;
            TextVodafonePassword.Password = this.app.Conf.VodafoneKey;
        }

        public void Dispose() => this.app.Warn("~ViewConfigMailing()");

        public void OnMenuItemClick(UiMenuItem menuItem)
        {

        }

        public IMenu GetMenu()
        {
            return new MenuConfig();
        }
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        private void ButtonEye_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the comparison with true treats null the same as
            // unchecked.
            if (ButtonEye.IsChecked == true)
            {
                // The text is copied only when the password is revealed, so the plain box shows
                // the current masked value.
                this.TextVodafonePassword2.Text = this.TextVodafonePassword.Password;
                this.TextVodafonePassword2.Visibility = Visibility.Visible;
                this.TextVodafonePassword.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.TextVodafonePassword.Visibility = Visibility.Visible;
                this.TextVodafonePassword2.Visibility = Visibility.Collapsed;
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.app.Conf.VodafoneUser = TextVodafoneUser.Text;
            // Save reads only the masked box, so only its value is stored as the key.
            this.app.Conf.VodafoneKey = TextVodafonePassword.Password;
            // Both fields are assigned before the file is written, so the file gets them in one
            // save.
            this.app.Conf.SaveToFile();

            this.app.MainView.ShowSnackBar(CalriTia.Properties.Resources.config_saved_message);
        }
    }
}

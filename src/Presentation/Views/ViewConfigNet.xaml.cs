/*
 * Edits the network URL and timeout kept in the shared app configuration. The constructor fills
 * the fields from the configuration, showing the timeout as text. Save converts the timeout text
 * with Utils.ToInt, stores both values, saves the configuration to file and shows a confirmation
 * snackbar.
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
    public partial class ViewConfigNet : UserControl, IDisposable, IView
    {
        readonly App app = App.Instance;

        public ViewConfigNet()
        {
            this.app.Warn("ViewConfigNet()");

            InitializeComponent();


            TextNetworkUrl.Text = this.app.Conf.NetworkUrl;
            // The numeric timeout is turned into text for the box, so a stored 30 appears as "30".
            TextNetworkTimeout.Text = this.app.Conf.NetworkTimeout.ToString();
        }
        public void Dispose() => this.app.Warn("~ViewConfigNet()");

        public void OnMenuItemClick(UiMenuItem menuItem)
        {

        }

        public IMenu GetMenu()
        {
            return new MenuConfig();
        }
        /// <summary>
        /// This always returns true, whatever the page's state.
        /// </summary>
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.app.Conf.NetworkUrl = TextNetworkUrl.Text;
            // The timeout is held as an integer, so the box's text has to be converted before it
            // is stored.
            this.app.Conf.NetworkTimeout = Utils.ToInt(TextNetworkTimeout.Text);

            this.app.Conf.SaveToFile();

            this.app.MainView.ShowSnackBar(CalriTia.Properties.Resources.config_saved_message);
        }
    }
}

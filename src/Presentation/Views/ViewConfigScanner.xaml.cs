/*
 * Shows the scanner settings from the shared app configuration and writes them back when Save is
 * clicked. The constructor copies each config value into a text box, the LED check box or the gain
 * combo. The save handler parses the edits back into the same config, turns the combo index back
 * into a gain, saves to file and shows a confirmation snack bar.
 */
using CalriTia.Data;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using CalriTia.Properties;
using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Views
{

    public partial class ViewConfigScanner : UserControl, IDisposable, IView
    {

        private readonly App app = App.Instance;

        public ViewConfigScanner()
        {
            app.Warn("ViewConfigScanner()");
            InitializeComponent();
            TextScannerSerialPort.Text = app.Conf.ScannerSerialPort;
            TextScannerSerialSpeed.Text = app.Conf.ScannerSerialSpeed.ToString();
            TextScannerQuality.Text = app.Conf.ScannerJpegQuality.ToString();
			TextScannerGamma.Text = app.Conf.ScannerGamma.ToString();
			// Gains 2, 4 and 8 select combo indexes 1 to 3; any other gain, such as 1 or 3,
			// selects index 0.
			ComboScannerGain.SelectedIndex = app.Conf.ScannerGain switch
			{
				2 => 1,
				4 => 2,
				8 => 3,
				_ => 0
			};
			TextScannerWhite.Text = app.Conf.ScannerWhite.ToString();
			TextScannerExposure.Text = app.Conf.ScannerExposure.ToString();
			CheckScannerLed.IsChecked = app.Conf.ScannerLed;
        }

        public void Dispose()
        {
            app.Warn("~ViewConfigScanner()");
        }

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

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			app.Conf.ScannerSerialPort = TextScannerSerialPort.Text;
			app.Conf.ScannerSerialSpeed = Utils.ToInt(TextScannerSerialSpeed.Text);
			app.Conf.ScannerJpegQuality = Utils.ToInt(TextScannerQuality.Text);
			app.Conf.ScannerGamma = Utils.ToInt(TextScannerGamma.Text);
			app.Conf.ScannerWhite = Utils.ToInt(TextScannerWhite.Text);
			app.Conf.ScannerExposure = Utils.ToInt(TextScannerExposure.Text);
			app.Conf.ScannerLed = CheckScannerLed.IsChecked == true;
            // Reverses the constructor's mapping, but index 0 or no selection (-1) stores gain 1,
            // so a stored gain of 3 is saved back as 1.
            app.Conf.ScannerGain = ComboScannerGain.SelectedIndex switch
            {
                1 => 2,
                2 => 4,
                3 => 8,
                _ => 1
            };
            // Runs after every field is assigned, so the file gets the full edited set.
            app.Conf.SaveToFile();
			app.MainView.ShowSnackBar(CalriTia.Properties.Resources.config_saved_message);
		}

	}
}

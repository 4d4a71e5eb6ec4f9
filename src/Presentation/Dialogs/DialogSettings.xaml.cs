using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Dialogs
{
	/// <summary>
	/// The settings reachable before sign-in: UI language, server address and timeout. Save writes
	/// config.txt; Back or Escape closes with nothing changed.
	/// </summary>
	public partial class DialogSettings : Window
	{
		public enum RESULT { SAVE, BACK }

		private readonly App app = App.Instance;

		public RESULT Result { get; private set; } = RESULT.BACK;

		public DialogSettings()
		{
			InitializeComponent();

			// A language outside the list (set by hand in config.txt) selects nothing and is kept
			// on save.
			ComboLanguage.SelectedItem = ComboLanguage.Items.OfType<ComboBoxItem>()
				.FirstOrDefault(item => (string)item.Tag == app.Conf.UiLanguage);
			TextNetworkUrl.Text = app.Conf.NetworkUrl;
			TextNetworkTimeout.Text = app.Conf.NetworkTimeout.ToString();
		}

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			// The language takes effect at the next start, where App() sets the culture; the
			// address and timeout with the next request.
			if (ComboLanguage.SelectedItem is ComboBoxItem { Tag: string language })
			{
				app.Conf.UiLanguage = language;
			}
			// As in ViewConfigNet: the typed values are assigned, then saved once.
			app.Conf.NetworkUrl = TextNetworkUrl.Text.Trim();
			app.Conf.NetworkTimeout = Utils.ToInt(TextNetworkTimeout.Text);
			app.Conf.SaveToFile();

			Result = RESULT.SAVE;
			DialogResult = true;
		}
	}
}

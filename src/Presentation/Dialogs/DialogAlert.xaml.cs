/*
 * Modal message box showing one text. OK, Return and Escape all close it with a true dialog
 * result, so the caller cannot tell how it was dismissed.
 */
using System.Windows;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogAlert : Window
	{
		private readonly App app = App.Instance;

		public DialogAlert(string message)
		{
			InitializeComponent();
			TextMessage.Text = message;
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window that was opened with ShowDialog.
			DialogResult = true;
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				DialogResult = true;
			}
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Escape)
			{
				ButtonOk_Click(sender, null);
			}
		}
	}
}

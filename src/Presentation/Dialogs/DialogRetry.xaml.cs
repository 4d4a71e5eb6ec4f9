using System.Windows;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	/// <summary>
	/// The network-error dialog: ShowDialog() gives true for Retry, false for Cancel.
	/// </summary>
	public partial class DialogRetry : Window
	{
		public DialogRetry(string message)
		{
			InitializeComponent();
			TextMessage.Text = message;
		}

		private void ButtonRetry_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			// Return retries and Escape cancels, as in DialogConfirm.
			if (e.Key == Key.Return)
			{
				ButtonRetry_Click(sender, null);
			}
			else if (e.Key == Key.Escape)
			{
				ButtonCancel_Click(sender, null);
			}
		}
	}
}

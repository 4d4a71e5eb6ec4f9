/*
 * Yes/no confirmation box. The dialog result is true for Yes or Return and false for No or Escape,
 * and the caller reads it from ShowDialog.
 */
using System.Windows;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogConfirm : Window
	{
		private readonly App app = App.Instance;

		public DialogConfirm(string message)
		{
			InitializeComponent();
			TextMessage.Text = message;
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void ButtonNo_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Keys reuse the button handlers, so each key gives the same result as its button.
		/// </summary>
		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ButtonYes_Click(sender, null);
			}
			else if (e.Key == Key.Escape)
			{
				ButtonNo_Click(sender, null);
			}
		}
	}
}

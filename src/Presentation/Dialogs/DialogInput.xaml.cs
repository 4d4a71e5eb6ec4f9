/*
 * Single-line prompt showing a message and an editable prefilled value. Yes or Return copy the
 * text into Result with a true dialog result, while No or Escape return false and leave Result
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogInput : Window
	{
		private readonly App app = App.Instance;

		public string Result { get; private set; }

		public DialogInput(string message, string value = "", int maxLength = 0)
		{
			InitializeComponent();
			TextMessage.Text = message;
			TextValue.Text = value;
			// With the default maxLength of 0, WPF's TextBox applies no length limit.
			TextValue.MaxLength = maxLength;
			// Puts the caret after the prefilled text with nothing selected.
			TextValue.Select(TextValue.Text.Length, 0);
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			Result = TextValue.Text;
			DialogResult = true;
		}

		private void ButtonNo_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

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

		private void TextValue_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus is set once the window has loaded, so typing goes straight into the box.
			TextValue.Focus();
		}
	}
}

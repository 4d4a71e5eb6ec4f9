/*
 * Asks where an image should come from. File or Scan set Result and close with true, while Close
 * or Escape set ResultNone and close with false.
 */
using System.Windows;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogImage : Window
	{
		/// <summary>
		/// The choice the caller reads from Result after ShowDialog returns.
		/// </summary>
		public enum ResultType
		{
			ResultFile,
			ResultScanner,
			ResultNone
		}

		private readonly App app = App.Instance;

		public ResultType Result { get; private set; }

		public DialogImage()
		{
			InitializeComponent();
			// Starting at ResultNone means that closing the window any other way still reports no
			// choice.
			Result = ResultType.ResultNone;
		}

		private void Button_File_Click(object sender, RoutedEventArgs e)
		{
			Result = ResultType.ResultFile;
			DialogResult = true;
		}

		private void Button_Scan_Click(object sender, RoutedEventArgs e)
		{
			Result = ResultType.ResultScanner;
			DialogResult = true;
		}

		private void Button_Close_Click(object sender, RoutedEventArgs e)
		{
			Result = ResultType.ResultNone;
			DialogResult = false;
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Button_Close_Click(sender, null);
			}
		}
	}
}

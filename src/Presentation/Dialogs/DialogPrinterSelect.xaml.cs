/*
 * Lets the user pick a printer from the machine's local and connected print queues, listed by full
 * name, with the one matching Conf.LastPrinterName (case ignored) preselected. Confirming with
 * nothing selected shows an alert and keeps the dialog open. Confirming with a selection sets
 * Result, saves it as the last printer to config and closes with true. Return and Escape act as
 * the two buttons.
 */
using System.Printing;
using System.Windows;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogPrinterSelect : Window
	{
		private readonly App app = App.Instance;

		/// <summary>
		/// Null until ButtonYes_Click sets it; read it only after ShowDialog returns true.
		/// </summary>
		public string Result { get; private set; }

		public DialogPrinterSelect()
		{
			InitializeComponent();
			// The same queues that WindowMain searches when it prints, listed by full name.
			var ps = new PrintServer();
			var printQueues = ps.GetPrintQueues(new[]
				{ EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
			foreach (var pq in printQueues)
			{
				ListPrinter.Items.Add(pq.FullName);
				if (pq.FullName.Equals(app.Conf.LastPrinterName, StringComparison.InvariantCultureIgnoreCase))
					ListPrinter.SelectedItem = pq.FullName;
			}
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			if (ListPrinter.SelectedItem == null)
			{
				app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
				return;
			}
			Result = (string)ListPrinter.SelectedItem;
			app.Conf.LastPrinterName = Result;
			app.Conf.SaveToFile();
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

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ListPrinter.Focus();
		}
	}
}

/*
 * Read-only table dialog. It builds one list-view column per entry of the first row, binds each
 * column to that index of a row's string array, and closes with a true result on OK, Return or
 * Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogGrid : Window
	{
		private class Row
		{
			public string[] vals { get; set; }
		}

		private readonly App app = App.Instance;

		public DialogGrid(string[] columns, string[][] cells)
		{
			InitializeComponent();
			// The column count comes from the first row, so cells needs at least one row and
			// columns needs at least that many headers; rows of 3 strings give columns bound to
			// [0], [1] and [2].
			for (int i = 0; i < cells[0].Length; i++)
			{
				MyGridView.Columns.Add(new GridViewColumn
				{
					Header = columns[i],
					DisplayMemberBinding = new Binding($"[{i}]")
				});
			}
			// Each item is a string array, so the indexer bindings above read its cells directly.
			MyGrid.ItemsSource = cells;
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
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

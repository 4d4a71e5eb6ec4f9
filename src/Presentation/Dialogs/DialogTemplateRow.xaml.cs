/*
 * Edits one row of a field template: the value it prints, whether it is active, its position, size
 * and angle. Passing null sets up a new row, active with angle 0; otherwise the controls are
 * filled from the row. On confirm a new Template2Row is built from the parsed fields into Result,
 * and the row passed in is not changed. The caller reads Result after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static CalriTia.Presentation.Views.ViewPersonTemplates;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogTemplateRow : Window
	{
		// The keys that the card's print and the templates' test print fill.
		private static readonly string[] ParamNames =
			{ "num", "dt1", "dt2", "inn", "fio", "passportNum", "passportFrom", "passportDate", "address", "phone" };

		private readonly App app = App.Instance;

		public Template2Row Result { get; private set; }

		public DialogTemplateRow(Template2Row row)
		{
			InitializeComponent();
			Title = row == null ? Properties.Resources.dialog_template_row_new_title : Properties.Resources.dialog_template_row_edit_title;
			foreach (string name in ParamNames)
			{
				ListParam.Items.Add(new ComboBoxItem { Content = Utils.TemplateRowNameToString(name), Tag = name });
			}
			if (row == null)
			{
				CheckActive.IsChecked = true;
				TextAngle.Text = "0";
				return;
			}
			// A row name not in ParamNames gives index -1 and leaves nothing selected, so
			// confirming asks for the value again.
			ListParam.SelectedIndex = Array.IndexOf(ParamNames, row.Name);
			CheckActive.IsChecked = row.Active;
			TextX.Text = row.X.ToString();
			TextY.Text = row.Y.ToString();
			TextSize.Text = row.Size.ToString();
			TextAngle.Text = row.Angle.ToString();
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			var item = ListParam.SelectedItem as ComboBoxItem;
			// X and Y are millimetres and the size is in points; a size of 0 cannot make a font.
			if (item == null || TextX.Text.Length == 0 || TextY.Text.Length == 0 || Utils.ToInt(TextSize.Text) == 0 || TextAngle.Text.Length == 0)
			{
				app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
				return;
			}
			// The checks above only require non-empty text for X, Y and angle, so each value is
			// whatever Utils.ToInt makes of the typed text.
			Result = new Template2Row((string)item.Tag, CheckActive.IsChecked == true, Utils.ToInt(TextX.Text), Utils.ToInt(TextY.Text),
				Utils.ToInt(TextSize.Text), Utils.ToInt(TextAngle.Text));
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

		private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Typed characters that Utils.IsTextAllowed rejects are dropped before they reach the
			// box.
			e.Handled = !Utils.IsTextAllowed(e.Text);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ListParam.Focus();
		}
	}
}

/*
 * Asks which template to print and for which months of one year, and returns the choice as Result.
 * The template list comes from the caller with its first entry preselected. The years offered are
 * the previous, current and next; the month boxes start ticked from Conf.LastDocMonthList. Both
 * confirm buttons go through Finish, which differs only in the Delayed flag. It rejects a missing
 * template or no ticked month, saves the year and months to config for the next opening, and
 * builds one date per month. Escape closes with false and leaves Result null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogTemplateSelect : Window
	{
		public class ResultValue { public string TemplateName; public DateTime[] TemplateDt; public bool Delayed; }

		private readonly App app = App.Instance;

		public ResultValue Result { get; private set; }

		public DialogTemplateSelect(List<string> templateList)
		{
			InitializeComponent();
			foreach (string name in templateList)
			{
				ListTemplate.Items.Add(name);
			}
			ListTemplate.SelectedIndex = 0;

			// The last year printed is offered when it is still in the range of the previous,
			// current and next year.
			int year = DateTime.Now.Year;
			for (int y = year - 1; y <= year + 1; y++)
			{
				ListYear.Items.Add(y);
			}
			ListYear.SelectedItem = app.Conf.LastDocYear >= year - 1 && app.Conf.LastDocYear <= year + 1 ? app.Conf.LastDocYear : year;

			// One check box per month, its Tag the month number.
			string[] months = { Properties.Resources.month_january, Properties.Resources.month_february, Properties.Resources.month_march,
				Properties.Resources.month_april, Properties.Resources.month_may, Properties.Resources.month_june, Properties.Resources.month_july,
				Properties.Resources.month_august, Properties.Resources.month_september, Properties.Resources.month_october,
				Properties.Resources.month_november, Properties.Resources.month_december };
			for (int m = 1; m <= 12; m++)
			{
				PanelMonths.Children.Add(new CheckBox
				{
					Content = months[m - 1],
					Tag = m,
					IsChecked = app.Conf.LastDocMonthList?.Contains(m) == true,
					Margin = new Thickness(0, 0, 8, 4)
				});
			}
		}

		private void Finish(bool delayed)
		{
			// Boxes are read in panel order, so ticking March and then January still gives months
			// 1 and 3, and TemplateDt comes out in calendar order.
			var months = PanelMonths.Children.OfType<CheckBox>().Where(o => o.IsChecked == true).Select(o => (int)o.Tag).ToList();
			if (ListTemplate.SelectedItem == null || months.Count == 0)
			{
				app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
				return;
			}
			int year = (int)ListYear.SelectedItem;

			// Config is written only after validation passes, so a cancelled or rejected attempt
			// keeps the previous year and months.
			app.Conf.LastDocYear = year;
			app.Conf.LastDocMonthList = months;
			app.Conf.SaveToFile();

			// One contract per chosen month, dated the first day of that month.
			Result = new ResultValue
			{
				TemplateName = (string)ListTemplate.SelectedItem,
				TemplateDt = months.Select(m => new DateTime(year, m, 1)).ToArray(),
				Delayed = delayed
			};
			DialogResult = true;
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			Finish(false);
		}

		/// <summary>
		/// Same checks and saving as Yes; only Result.Delayed is true.
		/// </summary>
		private void ButtonLazy_Click(object sender, RoutedEventArgs e)
		{
			Finish(true);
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
			ListTemplate.Focus();
		}
	}
}

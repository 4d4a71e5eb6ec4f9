using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static CalriTia.Presentation.Views.ViewPersonTemplates;

namespace CalriTia.Presentation.Dialogs
{
	public partial class DialogTemplateNew : Window
	{
		public class ResultValue { public string ShortName; public string FullName; public string FilePath; }

		private readonly App app = App.Instance;

		public ResultValue Result { get; private set; }

		public DialogTemplateNew()
		{
			InitializeComponent();
			// Index 0 is type 1 (RTF) and index 1 is type 2 (field template).
			ListType.SelectedIndex = 0;
		}

		private void ListType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only an RTF template is uploaded from a local file.
			PanelFile.Visibility = ListType.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ButtonFile_Click(object sender, RoutedEventArgs e)
		{
			string fileName = Utils.GetOpenFileDialog(Properties.Resources.dialog_template_new_rtf_file_filter);
			if (fileName != null) TextFile.Text = fileName;
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			string name = TextName.Text.Trim();
			int type = ListType.SelectedIndex + 1;
			if (name.Length == 0 || (type == 1 && !Utils.FileExist(TextFile.Text)))
			{
				app.ShowDialogAlert(Properties.Resources.dialog_not_all_data_enter);
				return;
			}

			string filePath = TextFile.Text;
			string ext = Path.GetExtension(filePath);
			if (type == 2)
			{
				// A new field template starts empty and in portrait.
				filePath = Utils.GenTempFile(Utils.Template2ToJson(false, new List<Template2Row>()));
				if (filePath == null)
				{
					app.ShowDialogAlert(Properties.Resources.person_templates_temp_file_error);
					return;
				}
				ext = ".json";
			}

			// The short name has no extension, as the listed DataRow.Name, so the templates view
			// finds an existing template by it. FullName, with the extension, is the upload name.
			Result = new ResultValue { ShortName = name, FullName = $"template{type}_{name}{ext}", FilePath = filePath };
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
			TextName.Focus();
		}
	}
}

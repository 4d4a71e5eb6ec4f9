/*
 * Templates menu with one item tied to the person templates view. Attaching that view checks the
 * item, and clicking it opens the view; any other name returns false.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuTemplates : IMenu
	{
		public MenuTemplates()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("templates", Resources.menu_templates_templates, (PackIconKind)2666, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			// Views of any other type leave the item unchecked here.
			if (view is ViewPersonTemplates)
			{
				SelectMenuItem(FindMenuItem("templates"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("templates"))
			{
				app.MainView.GoViewPersonTemplates();
				return true;
			}
			return false;
		}
	}
}

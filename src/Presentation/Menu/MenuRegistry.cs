/*
 * Registry menu with one list item. It is checked when the registry view attaches, and clicking it
 * opens the registry view; any other item name returns false.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuRegistry : IMenu
	{
		public MenuRegistry()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("list", Resources.menu_registry_list, (PackIconKind)2780, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			if (view is ViewRegistry)
			{
				SelectMenuItem(FindMenuItem("list"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			// Names are matched with string.Equals, so the match is case-sensitive.
			if (menuItem.Name.Equals("list"))
			{
				app.MainView.GoViewRegistry();
				return true;
			}
			return false;
		}
	}
}

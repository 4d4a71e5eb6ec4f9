/*
 * Routes menu with one list item. It is checked when the routes view attaches, and clicking it
 * opens the routes view; any other item name returns false.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuRoutes : IMenu
	{
		public MenuRoutes()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("list", Resources.menu_routes_list, (PackIconKind)5319, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			if (view is ViewRoutes)
			{
				SelectMenuItem(FindMenuItem("list"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("list"))
			{
				// Navigation goes through the application's main view, which swaps in the routes
				// view.
				app.MainView.GoViewRoutes();
				return true;
			}
			return false;
		}
	}
}

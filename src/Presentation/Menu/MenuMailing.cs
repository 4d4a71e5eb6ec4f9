/*
 * Mailing section menu with four items that all start hidden, with view and reports disabled. On
 * attach it checks the item that matches the shown view, and clicks on search, reports or new
 * navigate the main view.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuMailing : IMenu
	{
		public MenuMailing()
		{
			// These names are the keys that OnAttach and OnMenuItemClick look up, so renaming one
			// means changing it in all three places.
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("search", Resources.menu_mailing_search, (PackIconKind)2484, isVisible: false, isEnabled: true),
				new UiMenuItem("view",   Resources.menu_mailing_view,   (PackIconKind)6195, isVisible: false, isEnabled: false),
				new UiMenuItem("reports",Resources.menu_mailing_reports,null,               isVisible: false, isEnabled: false),
				new UiMenuItem("new",    Resources.menu_mailing_new,    (PackIconKind)2476, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			// The checks are separate ifs, not else-if; a view of none of these types gets no item
			// selected here.
			if (view is ViewMailingSearch)
			{
				SelectMenuItem(FindMenuItem("search"));
			}
			if (view is ViewMailingReports)
			{
				SelectMenuItem(FindMenuItem("reports"));
			}
			if (view is ViewMailingNew)
			{
				SelectMenuItem(FindMenuItem("new"));
			}
			if (view is ViewMailingView)
			{
				SelectMenuItem(FindMenuItem("view"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("search"))
			{
				app.MainView.GoViewMailingSearch(false);
				return true;
			}
			if (menuItem.Name.Equals("reports"))
			{
				app.MainView.GoViewMailingReports();
				return true;
			}
			if (menuItem.Name.Equals("new"))
			{
				app.MainView.GoViewMailingNew();
				return true;
			}
			// The view item has no branch, so a click on it or on any unknown name returns false.
			return false;
		}
	}
}

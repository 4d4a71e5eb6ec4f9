using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuConfig : IMenu
	{
		public MenuConfig()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("net",     Resources.menu_config_net,     PackIconKind.Cog,   isVisible: false, isEnabled: true),
				new UiMenuItem("scanner", Resources.menu_config_scanner, PackIconKind.Cog,   isVisible: false, isEnabled: true),
				new UiMenuItem("mailing", Resources.menu_config_mailing, PackIconKind.Email, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			if (view is ViewConfigNet)
			{
				SelectMenuItem(FindMenuItem("net"));
			}
			if (view is ViewConfigScanner)
			{
				SelectMenuItem(FindMenuItem("scanner"));
			}
			if (view is ViewConfigMailing)
			{
				SelectMenuItem(FindMenuItem("mailing"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("net"))
			{
				app.MainView.GoViewConfigNet();
				return true;
			}
			if (menuItem.Name.Equals("scanner"))
			{
				app.MainView.GoViewConfigScanner();
				return true;
			}
			if (menuItem.Name.Equals("mailing"))
			{
				app.MainView.GoViewConfigMailing();
				return true;
			}
			return false;
		}
	}
}

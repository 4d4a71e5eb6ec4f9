/*
 * Main section menu with a single item, which is checked every time the menu attaches to a view,
 * whatever that view is.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Properties;

namespace CalriTia.Presentation.Menu
{
	internal class MenuMain : IMenu
	{
		public MenuMain()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("main", Resources.menu_main_main, null, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			MenuItems[0].IsChecked = true;
		}
	}
}

using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Presentation.Views.Dictionary;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuDictionary : IMenu
	{
		public MenuDictionary()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("devices", Resources.menu_dictionary_devices, PackIconKind.Cellphone,     isVisible: false, isEnabled: true),
				new UiMenuItem("plants",  Resources.menu_dictionary_plants,  PackIconKind.LeafOutline,   isVisible: false, isEnabled: true),
				new UiMenuItem("works",   Resources.menu_dictionary_works,   PackIconKind.ClipboardList, isVisible: false, isEnabled: true),
				new UiMenuItem("fields",  Resources.menu_dictionary_fields,  PackIconKind.BoxMultiple,   isVisible: false, isEnabled: true),
				new UiMenuItem("taras",   Resources.menu_dictionary_taras,   PackIconKind.CurrencyUsd,   isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			if (view is ViewDictionaryDevices)
			{
				SelectMenuItem(FindMenuItem("devices"));
			}
			if (view is ViewDictionaryPlants)
			{
				SelectMenuItem(FindMenuItem("plants"));
			}
			if (view is ViewDictionaryWorks)
			{
				SelectMenuItem(FindMenuItem("works"));
			}
			if (view is ViewDictionaryFields)
			{
				SelectMenuItem(FindMenuItem("fields"));
			}
			if (view is ViewDictionaryTaras)
			{
				SelectMenuItem(FindMenuItem("taras"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("devices"))
			{
				app.MainView.GoViewDictionary();
				return true;
			}
			if (menuItem.Name.Equals("plants"))
			{
				app.MainView.GoViewDictionaryPlants();
				return true;
			}
			if (menuItem.Name.Equals("works"))
			{
				app.MainView.GoViewDictionaryWorks();
				return true;
			}
			if (menuItem.Name.Equals("fields"))
			{
				app.MainView.GoViewDictionaryFields();
				return true;
			}
			if (menuItem.Name.Equals("taras"))
			{
				app.MainView.GoViewDictionaryTaras();
				return true;
			}
			return false;
		}
	}
}

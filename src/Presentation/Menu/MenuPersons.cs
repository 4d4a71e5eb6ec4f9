/*
 * Persons menu with search, edit and new items. On attach it checks the item for the view, where a
 * person card without an Id counts as new and one with an Id counts as edit, and it shows edit
 * only for such a saved card.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuPersons : IMenu
	{
		public MenuPersons()
		{
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("search", Resources.menu_persons_search, (PackIconKind)4093,  isVisible: false, isEnabled: true),
				new UiMenuItem("edit",   Resources.menu_persons_edit,   PackIconKind.Account, isVisible: false, isEnabled: true),
				new UiMenuItem("new",    Resources.menu_persons_new,    PackIconKind.Account, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			if (view is ViewPersonSearch)
			{
				SelectMenuItem(FindMenuItem("search"));
			}
			if (view is ViewPersonCard viewPersonCard)
			{
				if (!viewPersonCard.Id.HasValue)
				{
					SelectMenuItem(FindMenuItem("new"));
				}
				else
				{
					SelectMenuItem(FindMenuItem("edit"));
				}
			}
			// Recomputed on every attach, so leaving the card hides edit again; a card with Id 5
			// shows it, while a new card or the search view hides it.
			FindMenuItem("edit").IsVisible = (view is ViewPersonCard openCard && openCard.Id.HasValue);
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("edit"))
			{
				// Edit only reflects the open card, so clicking it navigates nowhere.
				return false;
			}
			if (menuItem.Name.Equals("new"))
			{
				// A null Id opens an empty card, which OnAttach then marks as new.
				app.MainView.GoViewPersonCard(null);
				return true;
			}
			if (menuItem.Name.Equals("search"))
			{
				app.MainView.GoViewPersonSearch();
				return true;
			}
			return false;
		}
	}
}

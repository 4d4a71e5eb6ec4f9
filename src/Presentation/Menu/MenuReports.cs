/*
 * Reports menu offering month, season and blacklist reports. Attaching one of the three report
 * views checks its item, and clicking an item opens the matching report view on the main view.
 */
using System.Collections.Generic;
using CalriTia.Presentation.Ui;
using CalriTia.Presentation.Views;
using CalriTia.Properties;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Menu
{
	internal class MenuReports : IMenu
	{
		public MenuReports()
		{
			// All three items share one icon and start hidden but enabled.
			MenuItems = new List<UiMenuItem>
			{
				new UiMenuItem("report_month",  Resources.menu_reports_month,     (PackIconKind)1535, isVisible: false, isEnabled: true),
				new UiMenuItem("report_season", Resources.menu_reports_season,    (PackIconKind)1535, isVisible: false, isEnabled: true),
				new UiMenuItem("report_black",  Resources.menu_reports_blacklist, (PackIconKind)1535, isVisible: false, isEnabled: true)
			};
		}

		public override void OnAttach(IView view)
		{
			base.OnAttach(view);
			// Each report view type maps to exactly one item; any other view checks nothing here.
			if (view is ViewReportMonth)
			{
				SelectMenuItem(FindMenuItem("report_month"));
			}
			if (view is ViewReportSeason)
			{
				SelectMenuItem(FindMenuItem("report_season"));
			}
			if (view is ViewReportBlack)
			{
				SelectMenuItem(FindMenuItem("report_black"));
			}
		}

		public override bool OnMenuItemClick(UiMenuItem menuItem)
		{
			if (menuItem.Name.Equals("report_month"))
			{
				app.MainView.GoViewReportMonth();
				return true;
			}
			if (menuItem.Name.Equals("report_season"))
			{
				app.MainView.GoViewReportSeason();
				return true;
			}
			if (menuItem.Name.Equals("report_black"))
			{
				app.MainView.GoViewReportBlack();
				return true;
			}
			// Any other name returns false.
			return false;
		}
	}
}

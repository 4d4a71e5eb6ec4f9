/*
 * Shows the mailing reports screen inside the main view through IView; it logs its creation and
 * disposal as warnings and supplies the mailing menu.
 */
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ViewMailingReports.xaml
    /// </summary>
    public partial class ViewMailingReports : UserControl, IView, IDisposable
    {
        private readonly App app = App.Instance;

        public ViewMailingReports()
        {
            app.Warn("ViewMailingReports()");
            InitializeComponent();
        }

        public void Dispose()
        {
            app.Warn("~ViewMailingReports()");
        }

        public IMenu GetMenu()
        {
            // A fresh menu object is built on each call, so no menu state carries over between
            // calls.
            return new MenuMailing();
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        {
            if (menuItem.Name.Equals("new"))
            {
            }
        }

        public bool BeforeMenuItemClick()
        {
            // Always true, so this view raises no objection to any menu click.
            return true;
        }
    }
}

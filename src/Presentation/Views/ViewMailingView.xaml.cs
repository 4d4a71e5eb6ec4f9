/*
 * Shows the details of one mailing, identified by the id and name passed in from the search list.
 * The name appears at once; on Loaded, a non-zero id starts a fetch through app.Vodafone, and the
 * result fills the text fields. A failed fetch either starts again or goes back to the mailing
 * search, and the close button goes back the same way, passing false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using CalriTia.Data.Sms;

namespace CalriTia.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ViewMailingView.xaml
    /// </summary>
    public partial class ViewMailingView : UserControl, IView, IDisposable
    {
        private readonly App app = App.Instance;

        public readonly long mailingId;
        public readonly string mailingName;

        public ViewMailingView(long mailingId, string mailingName)
        {
            this.mailingId = mailingId;
            this.mailingName = mailingName;
            app.Warn($"ViewMailingView({mailingId}, {mailingName})");
            InitializeComponent();
            // The passed-in name fills the title before the fetch; ViewData later replaces it with
            // the name the server returns.
            TextName.Text = mailingName;
        }

        public void Dispose()
        {
            app.Warn("~ViewMailingView()");
        }

        public IMenu GetMenu()
        {
            MenuMailing menu = new MenuMailing();
            if (mailingId != 0)
            {
                // The "view" menu item is made visible only when a non-zero mailing id was given.
                menu.FindMenuItem("view").IsVisible = true;
            }
            return menu;
        }

        public void OnMenuItemClick(UiMenuItem menuItem)
        { }

        public bool BeforeMenuItemClick()
        {
            return true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With an id of zero nothing is fetched, and only the passed-in name is shown.
            if (mailingId != 0)
            {
                LoadData();
            }
        }

        private async void LoadData()
        {
            app.MainView.SetLoading(true);
            ResultLetter result = await app.Vodafone.GetMailingInfoAsync(mailingId);
            app.MainView.SetLoading(false);
            if (result.Success)
            {
                ViewData(result.Mail);
            }
            else if (app.ShowDialogNetworkError(result))
            {
                // When ShowDialogNetworkError returns true, LoadData starts again; being async
                // void, it is not awaited, so each attempt switches the loading indicator itself.
                LoadData();
            }
            else
            {
                // Any other failure leaves this view and returns to the mailing search.
                app.MainView.GoViewMailingSearch(false);
            }
        }

        private void ViewData(Mailing mail)
        {
            TextName.Text = mail.Name;
            TextState.Text = mail.State;
            // Dates use the same Utils.DateTimeFormat as the rows in the search list.
            TextDate.Text = mail.DateStart.ToString(Utils.DateTimeFormat);
            TextContent.Text = mail.Content;
            TextRecipients.Text = $"{mail.ReceiversCount}";
            TextDelivered.Text = $"{mail.DeliveredCount}";
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            app.MainView.GoViewMailingSearch(false);
        }
    }
}

/*
 * Shows a block of fixed statistic sentences in TextStat each time the control loads; nothing is
 * fetched. The view supplies the main menu, ignores menu clicks, and BeforeMenuItemClick always
 * allows them. The constructor and Dispose only write warning log lines.
 */
using CalriTia.Data;
using CalriTia.Presentation.Dialogs;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalriTia.Presentation.Views
{
    public partial class ViewStatus : System.Windows.Controls.UserControl, IDisposable, IView
    {
        private readonly App app = App.Instance;    
        
        /// <summary>
        /// Constructor. Note that data may not have been initialized yet.
        /// </summary>
        public ViewStatus()
        {
            app.Warn("ViewStatus()");
            InitializeComponent();
        }

        /// <summary>
        /// Releases nothing; it only logs the call.
        /// </summary>
        public void Dispose()
        {
            app.Warn("~ViewStatus()");
        }
        /// <inheritdoc/>
        public void OnMenuItemClick(UiMenuItem menuItem)
        {

        }
        /// <inheritdoc/>
        public IMenu GetMenu()
        {
            return new MenuMain();
        }
        /// <inheritdoc/>
        public bool BeforeMenuItemClick()
        {
            return true;
        }

        private void LoadData()
        {
            // The text is hard-coded: seven Ukrainian sentences joined with CRLF line breaks, with
            // no data source behind the numbers.
            TextStat.Text = "Цікаво, що вік наймолодшого працівника складає 34 років\r\n" + 
                "Кількість ягід зібраних за піковий день становить 7843782 штук\r\n" +
                "Кількість браку, що реєструється виробничою лінією становить 002% від загального збору\r\n" +
                "Вік найстаршого працівника становить 67 років\r\n" + 
                "Набільше штрафних балів в полі проставлено в понеділок\r\n" +
                "Максимальна кількість обертів ящика в день між складом і полем становить 3\r\n" +
                "Ви друкуєте приблизно 1000 етикеток в день";
        }
        /// <summary>
        /// View UI loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event overwrites the text again.
            LoadData();
        }
    }
}

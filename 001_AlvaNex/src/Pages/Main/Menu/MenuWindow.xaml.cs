/*
 * A page that shows one of four menu subpages in PageCC, starting on ACCOUNTINFO. Each menu button
 * carries its MenuPages value in Tag. Logout runs Commands.Logout with the MainWindow as target.
 * In test mode, loading steps through every subpage, captures each through MainWindow and finally
 * asks the settings page to restart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using Localization = AlvaNex.Resources.Localization.Localization;

namespace AlvaNex.Pages.Main.Menu
{
    public enum MenuPages
    {
        ACCOUNTINFO,
        AUTOCONNECT,
        PRIVACY,
        SETTINGS
    }

    /// <summary>
    /// The menu: its four pages, logout and the version.
    /// </summary>
    public partial class MenuWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// Used as the logout command's target and for test screenshots.
        /// </summary>
        private readonly MainWindow mainWindow;

        public MenuWindow(MainWindow window)
        {
            mainWindow = window;
            InitializeComponent();
            // Set after InitializeComponent so that the loaded controls follow the language's
            // direction.
            FlowDirection = Settings.General.LanguageFlowDirection;

            VersionTB.Text = Localization.menu_version + " " + Globals.State.Version;
            SetPage(MenuPages.ACCOUNTINFO);
        }

        /// <summary>
        /// Each call builds the page anew, so it shows the current settings.
        /// </summary>
        private void SetPage(MenuPages page)
        {
            switch (page)
            {
                case MenuPages.ACCOUNTINFO:
                    PageCC.Content = new AccountInfoPage();
                    break;
                case MenuPages.AUTOCONNECT:
                    PageCC.Content = new AutoConnectPage();
                    break;
                case MenuPages.PRIVACY:
                    PageCC.Content = new PrivacyPage();
                    break;
                case MenuPages.SETTINGS:
                    PageCC.Content = new SettingsPage();
                    break;
            }
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a MenuPages value, or the cast throws.
            SetPage((MenuPages)(sender as Button).Tag);
        }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            Commands.Logout.Execute(null, mainWindow);
        }

        private async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (Globals.State.TestMode)
            {
                Log.Debug("MenuWindow.OnLoaded.Test");
                // Enum.GetValues returns the declared order, which puts SETTINGS last.
                foreach (MenuPages _page in Enum.GetValues(typeof(MenuPages)))
                {
                    SetPage(_page);
                    // Lets the page render before the capture.
                    await Helper.SleepAsync(1);
                    // Captures are named by page, for example "Main.Menu.PRIVACY".
                    mainWindow.Screenshot($"Main.Menu.{_page}", null);
                }

                // The settings page is shown last; its restart question ends the run.
                (PageCC.Content as SettingsPage).AskRestart();
            }
        }
    }
}

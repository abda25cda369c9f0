using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using AlvaNex.UserControls;
using AlvaNex.UserControls.Dialogs;
using AlvaNex.Windows;
using Localization = AlvaNex.Resources.Localization.Localization;

namespace AlvaNex.Pages.Main.Menu
{
    /// <summary>
    /// General settings: launch on startup, start minimized, notifications, logging, language.
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
            SettingsItem.SetHintBox(RowsSP, HintHB);

            LaunchCB.IsChecked = Settings.General.LaunchOnStartup;
            MinimizedCB.IsChecked = Settings.General.Minimized;
            NotificationsCB.IsChecked = Settings.General.Notifications;
            LoggingCB.IsChecked = Settings.General.Logging;

            // The handler is attached after the saved language is selected, so that selection
            // asks nothing.
            LanguageCB.ItemsSource = Cultures.GetAvailableLanguages();
            LanguageCB.SelectedValue = Settings.General.Language;
            LanguageCB.SelectionChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Takes effect at the next start: HomePage writes or removes the Run entry on its first load.
        /// </summary>
        private void OnLaunchClick(object sender, RoutedEventArgs e)
        {
            Settings.General.LaunchOnStartup = LaunchCB.IsChecked == true;
        }

        /// <summary>
        /// Takes effect at the next start (StartWindow reads it).
        /// </summary>
        private void OnMinimizedClick(object sender, RoutedEventArgs e)
        {
            Settings.General.Minimized = MinimizedCB.IsChecked == true;
        }

        private void OnNotificationsClick(object sender, RoutedEventArgs e)
        {
            Settings.General.Notifications = NotificationsCB.IsChecked == true;
        }

        private void OnLoggingClick(object sender, RoutedEventArgs e)
        {
            Settings.General.Logging = LoggingCB.IsChecked == true;
            // Takes effect at once, the way App() applies it at start.
            Log.Level = (Settings.General.Logging ? LogLevel.DEBUG : LogLevel.DISABLED);
            VpnConnector.Instance.Logging(Log.Level);
        }

        /// <summary>
        /// The language is saved at once and applies from the next start; the user may restart now.
        /// </summary>
        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.General.Language = (string)LanguageCB.SelectedValue;
            AskRestart();
        }

        internal void AskRestart()
        {
            DialogWindow _dialog = new DialogWindow()
            {
                Title = Localization.restart_app_wnd_title,
                Content = new Confirmation(Localization.question_restart_app, OnRestartAnswer),
                Center = true,
            };
            _dialog.OnTest = (object _s, RoutedEventArgs _e) =>
            {
                Test.VisualSnapshot(_dialog, "Main.Menu.Settings.Restart", new PdfParams() { Row = 2 });
                NotificiationWindow.Show("Test");
            };
            BaseWindow.DialogShow(_dialog, MainWindow.Instance);
        }

        private void OnRestartAnswer(Answers answer)
        {
            if (answer == Answers.YES)
            {
                Commands.Quit(QuitModifiers.RESTART);
            }
        }
    }
}

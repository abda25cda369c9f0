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
    /// Privacy: the kill switch, and the apps to close when the tunnel drops.
    /// </summary>
    public partial class PrivacyPage : UserControl
    {
        public PrivacyPage()
        {
            InitializeComponent();
            SettingsItem.SetHintBox(RowsSP, HintHB);

            InternetKillCB.IsChecked = Settings.Privacy.InternetKill;
            AppKillCB.IsChecked = Settings.Privacy.AppKill;
            // The list itself, so apps added by the AppSelector or removed here show at once.
            AppsLB.ItemsSource = AppKillList.Instance.List;
        }

        /// <summary>
        /// Saved, and applied at once through the service.
        /// </summary>
        private void OnInternetKillClick(object sender, RoutedEventArgs e)
        {
            Settings.Privacy.InternetKill = InternetKillCB.IsChecked == true;
            VpnConnector.Instance.SetKillSwitch(Settings.Privacy.InternetKill);
        }

        private void OnAppKillClick(object sender, RoutedEventArgs e)
        {
            Settings.Privacy.AppKill = AppKillCB.IsChecked == true;
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            DialogWindow _dialog = new DialogWindow()
            {
                Title = Localization.add_apps_wnd_title,
                Content = new AppSelector(),
                Center = true,
            };
            BaseWindow.DialogShow(_dialog, MainWindow.Instance);
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            AppKillList.Instance.Remove((string)(sender as Button).Tag);
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using Localization = AlvaNex.Resources.Localization.Localization;

namespace AlvaNex.Pages.Main.Menu
{
    /// <summary>
    /// The account: login, status and expiry date.
    /// </summary>
    public partial class AccountInfoPage : UserControl
    {
        public AccountInfoPage()
        {
            InitializeComponent();
            ShowAccount();
        }

        /// <summary>
        /// Shows what is known at once, then again after a successful refresh.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (await AccountHelper.UpdateAccountInfoAsync())
            {
                ShowAccount();
            }
        }

        private void ShowAccount()
        {
            LoginAR.Data = Settings.Account.Login;
            StatusAR.Data = Globals.Account.IsExpired ? Localization.account_status_expired : Localization.account_status_active;
            ExpiryAR.Data = Globals.Account.ExpiryTime.ToShortDateString();
        }
    }
}

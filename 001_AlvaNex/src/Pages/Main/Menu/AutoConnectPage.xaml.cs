using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using AlvaNex.Models;
using AlvaNex.UserControls;

namespace AlvaNex.Pages.Main.Menu
{
    /// <summary>
    /// Auto-connect: on or off, the country, and "Fastest" or a server of that country.
    /// </summary>
    public partial class AutoConnectPage : UserControl
    {
        private Servers servers;

        public AutoConnectPage()
        {
            InitializeComponent();
            SettingsItem.SetHintBox(RowsSP, HintHB);

            EnabledCB.IsChecked = Settings.AutoConnect.Enabled;
        }

        /// <summary>
        /// The selection handlers are attached after the saved values are selected, so filling
        /// the lists writes no setting.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            servers = await Servers.GetInstanceAsync();

            // One entry per country of the server list; Country is the value the setting keeps.
            CountryCB.ItemsSource = servers.AllServers
                .GroupBy(_server => _server.Country)
                .Select(_group => _group.First())
                .OrderBy(_server => _server.LocCountry)
                .ToList();
            CountryCB.SelectedValue = Settings.AutoConnect.Country;
            CountryCB.SelectionChanged += OnCountryChanged;

            FillServers();
        }

        /// <summary>
        /// The entry without an ip is "Fastest" (its Ip and Title say so), followed by the servers
        /// of the chosen country; Ip is the value the setting keeps.
        /// </summary>
        private void FillServers()
        {
            var _list = new List<IpInfoModel> { new IpInfoModel() };
            _list.AddRange(servers.AllServers.Where(_server => _server.Country == Settings.AutoConnect.Country));

            ServerCB.SelectionChanged -= OnServerChanged;
            ServerCB.ItemsSource = _list;
            ServerCB.SelectedValue = Settings.AutoConnect.Server;
            ServerCB.SelectionChanged += OnServerChanged;
        }

        private void OnEnabledClick(object sender, RoutedEventArgs e)
        {
            Settings.AutoConnect.Enabled = EnabledCB.IsChecked == true;
        }

        /// <summary>
        /// A server of the old country does not belong to the new one, so it goes back to Fastest.
        /// </summary>
        private void OnCountryChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.AutoConnect.Country = (string)CountryCB.SelectedValue;
            Settings.AutoConnect.Server = Settings.acFASTEST;
            FillServers();
        }

        private void OnServerChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.AutoConnect.Server = (string)ServerCB.SelectedValue;
        }
    }
}

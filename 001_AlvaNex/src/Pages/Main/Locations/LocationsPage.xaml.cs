using AlvaNex.Class;
using AlvaNex.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AlvaNex.Pages.Main.Locations
{
    /// <summary>
    /// The server list with its search box and the favourites; choosing a server connects to it.
    /// </summary>
    public partial class LocationsPage : Page
    {
        private readonly MainWindow mainWindow;
        private Servers servers;
        private ListCollectionView serversView;
        private ListCollectionView favoritesView;

        public LocationsPage(MainWindow window)
        {
            mainWindow = window;
            InitializeComponent();
            FlowDirection = Settings.General.LanguageFlowDirection;
        }

        private async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            servers = await Servers.GetInstanceAsync();
            // FavoritesVisibility is bound to the page's DataContext.
            DataContext = servers;

            // The search box starts empty, so a filter left from an earlier visit is cleared.
            SetFilter(null);
            serversView = new ListCollectionView(servers.AllServers) { Filter = IsShown };
            ServersLB.ItemsSource = serversView;

            // Live filtering takes a server in or out when its IsFavorite changes.
            favoritesView = new ListCollectionView(servers.AllServers)
            {
                Filter = _item => IsShown(_item) && (_item as IpInfoModel).IsFavorite,
                IsLiveFiltering = true
            };
            favoritesView.LiveFilteringProperties.Add("IsFavorite");
            FavoritesLB.ItemsSource = favoritesView;

            servers.UpdatePing();

            if (Globals.State.TestMode)
            {
                Log.Debug("LocationsPage.OnLoaded.Test");
                // Lets the lists render before the capture.
                await Helper.SleepAsync(1);
                mainWindow.Screenshot("Main.Locations", null);

                mainWindow.SetPage(MainPages.MENU);
            }
        }

        private static bool IsShown(object item)
        {
            return (item as IpInfoModel).IsFiltered;
        }

        /// <summary>
        /// IpInfoModel.Filter is shared by all servers, so setting it on the first one sets it for
        /// the whole list.
        /// </summary>
        private void SetFilter(string text)
        {
            IpInfoModel _server = servers.AllServers.FirstOrDefault();
            if (_server != null)
            {
                _server.Filter = text;
            }
        }

        private void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            SetFilter(SearchTB.Text);
            serversView.Refresh();
            favoritesView.Refresh();
        }

        private void OnServerSelected(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedItem is IpInfoModel _server)
            {
                mainWindow.Connect(_server);
                mainWindow.SetPage(MainPages.HOME);
            }
        }
    }
}

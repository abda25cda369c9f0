/*
 * Keeps one shared list of VPN servers and refreshes the flags derived from it on a background
 * thread: favorites, recommended, ping, last use, insights and the machine's own IP. The public
 * Update methods only raise boolean flags. ServersUpdater polls those flags about every 100 ms,
 * runs the matching refresh, clears the flag and raises ListUpdated on the UI dispatcher.
 * GetInstanceAsync creates the single instance on first use, which starts the thread, and then
 * loads the list. Changes to server items go through Application.Current.Dispatcher, while network
 * calls are blocked on with .Result off the UI thread.
 */
#nullable enable

using AlvaNex.Class.NordVpn;
using AlvaNex.Models;
using AlvaNex.Models.Nord.ClientApi;
using Localization = AlvaNex.Resources.Localization.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace AlvaNex.Class
{
    internal class Servers : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs ServersUpdater from the constructor onward and is never joined. It ends when
        /// Globals.State.Shutdown or stopThread is seen, or when an exception escapes the loop.
        /// </summary>
        private readonly System.Threading.Thread thread;
        
        /// <summary>
        /// Set during the favorites rebuild when any server matches a favorite address, and read
        /// through FavoritesVisibility.
        /// </summary>
        private bool _hasFavorites = false;
        private readonly APIClass api = new APIClass();
        /// <summary>
        /// Cached result of GetFastestRecommended, where null means recompute. It is reset after
        /// recommendations or pings change.
        /// </summary>
        private IpInfoModel? fastestRecommended = null;
        /// <summary>
        /// Get/Set the value of IsRunning
        /// </summary>
        public static bool IsRunning { get; internal set; } = true;
        private static readonly Random random = new Random();

        /// <summary>
        /// Assigned by GetInstanceAsync on its first call.
        /// </summary>
        private static Servers? _servers = null;


        /// <summary>
        /// Stays null if the lookup returns null, so the loop calls the IP lookup again on every
        /// pass until one succeeds.
        /// </summary>
        public static IpInfoModel? SelfIp { get; private set; } = null;
        public ObservableCollection<IpInfoModel> AllServers { get; } = new ObservableCollection<IpInfoModel>();
        /// <summary>
        /// Visibility of the favorites
        /// </summary>
        public Visibility FavoritesVisibility => Helper.Bool2Visibility(_hasFavorites);
        public static bool InitSuccess { get; set; } = false;
        /// <summary>
        /// Starts as the localized placeholder and is replaced by SelfIp?.Ip, which may be null.
        /// </summary>
        public string? SelfIpText { get; private set; } = Localization.server_retrieving;

        /// <summary>
        /// Written by the Update methods from any thread and read and cleared by the loop.
        /// favoritesIgnoreCache is false only for the first favorites fetch.
        /// </summary>
        private bool stopThread = false, updateFavorites = false, updateRecommended = false, updatePing = false,
            updateRecent = false, updateInsights = false, favoritesIgnoreCache = false;

        private Servers()
        {
            thread = new System.Threading.Thread(ServersUpdater);
            thread.Start();
        }

        /// <summary>
        /// Only sets the flag; the loop notices it on its next pass.
        /// </summary>
        ~Servers()
        {
            stopThread = true;
        }

        public event EventHandler? ListUpdated;
        /// <summary>
        /// Invoke is synchronous, so the worker waits until every handler has run on the UI thread.
        /// </summary>
        protected virtual void OnListUpdated() => Application.Current.Dispatcher.Invoke(() => ListUpdated?.Invoke(this, null!));

        private void ServersUpdater()
        {
            // An exception escaping any step without its own catch ends the loop here, and
            // IsRunning keeps its current value.
            try
            {
                while (true)
                {
                    if (Globals.State.Shutdown || stopThread)
                    {
                        IsRunning = false;
                        stopThread = false;
                        return;
                    }

                    // Если список серверов пуст - сон и все (Все операции так или иначе работают со списком)
                    if (AllServers.Count() == 0)
                    {
                        // Flags set while the list is empty stay set, so refreshes requested
                        // before loading run once servers exist.
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }

                    // OnListUpdated will be called at the end of the if sentence
                    bool listUpdated = false;
                    
                    if (updateFavorites)
                    {
                        UpdateFavoritesThread();
                        updateFavorites = false;
                        listUpdated = true;
                    }

                    // While connected, pending recommendation and ping requests are dropped rather
                    // than postponed, and they run only if requested again.
                    if (VpnConnector.Instance.IsConnected)
                        updateRecommended = updatePing = false;
                    
                    if (updateRecommended)
                    {
                        // If the fetch throws, updateRecommended stays true, so it is retried on
                        // the next pass.
                        try
                        {
                            UpdateRecommendedThread(true);
                            updateRecommended = false;
                            listUpdated = true;
                        }
                        catch { }
                    }

                    if (updatePing)
                    {
                        UpdatePingThread();
                        updatePing = false;
                        listUpdated = true;
                    }

                    if (updateRecent)
                    {
                        UpdateRecentThread();
                        updateRecent = false;
                        listUpdated = true;
                    }

                    if (updateInsights)
                    {
                        UpdateInsightsThread();
                        updateInsights = false;
                        listUpdated = true;
                    }

                    if (SelfIp is null)
                    {
                        SelfIp = api.GetIpInsightsAsync().Result;
                        SelfIpText = SelfIp?.Ip;
                        listUpdated = true;
                    }

                    if (listUpdated)
                    {
                        OnListUpdated();
                    }

                    System.Threading.Thread.Sleep(100);

                }
            } catch { }
        }

        internal void Clear()
        {
            AllServers.Clear();
        }

        /// <summary>
        /// Loads only when the list is empty, for example after Clear. Because it is async void,
        /// callers such as InitAsync continue before loading finishes.
        /// </summary>
        internal async void Reload()
        {
            if (AllServers.Count() == 0)
                await LoadServersAsync();
        }

        /// <summary>
        /// With exactly one recommended server, that server is returned uncached. With several, the
        /// one with the lowest Ping is cached until a refresh resets it. For example, pings of 40,
        /// 25 and 60 give the 25 ms server. With none, or on any exception, the result is null.
        /// </summary>
        internal IpInfoModel? GetFastestRecommended()
        {
            try
            {
                if (fastestRecommended is null)
                {
                    if (AllServers is null || AllServers.Count() == 0)
                        return null;

                    var _recommended = AllServers.Where(_server => _server.Recommended);
                    if (_recommended.Count() == 1) return _recommended.First();
                    
                    if (_recommended.Count() > 0)
                        fastestRecommended = AllServers.Where(_server => _server.Recommended).Aggregate((_curMin, _x)
                        => (_curMin is null || _x.Ping < _curMin.Ping) ? _x : _curMin);
                }
                return fastestRecommended;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// After filling the list, it fetches recommendations on a worker, then sets flags so the
        /// loop refreshes favorites, recommendations, pings and recent times.
        /// </summary>
        private async Task LoadServersAsync()
        {
            await api.GetServersListAsync(AllServers);

            if (AllServers.Count == 0)
                InitSuccess = false;

            try
            {
                // On a worker, so the UI thread is not held while the recommendation is fetched.
                await Task.Run(() => UpdateRecommendedThread(false));
                // Test mode fills favorites and recent times right away instead of waiting for the
                // loop.
                if (Globals.State.TestMode)
                {
                    UpdateFavoritesThread();
                    UpdateRecentThread();
                }
            }
            catch { }
            UpdateAll();
            UpdateRecent();
        }

        /// <summary>
        /// Call all updaters
        /// </summary>
        public void UpdateAll()
        {
            // Recent times and insights are not part of this set.
            updateFavorites = updateRecommended = updatePing = true;
        }
        public void UpdateFavorites()
        {
            updateFavorites = true;
        }
        public void UpdateRecommended()
        {
            updateRecommended = true;
        }
        public void UpdatePing()
        {
            updatePing = true;
        }
        public void UpdateRecent()
        {
            updateRecent = true;
        }
        public void UpdateInsights()
        {
            updateInsights = true;
        }


        /// <summary>
        /// In test mode, one random server gets FavoriteId "1" and other servers are left
        /// unchanged. Otherwise each server's FavoriteId is rebuilt from the fetched favorites,
        /// with null when there is no match.
        /// </summary>
        private void UpdateFavoritesThread()
        {
            if (AllServers is null || AllServers.Count() == 0) return;

            if (Globals.State.TestMode)
            {
                GetRandomServer().FavoriteId = "1";
            }
            else
            {
                FavoritesVpnVM _response = api.GetFavoriteServerAsync(favoritesIgnoreCache).Result;
                // Reset before the rebuild, so only matches found in this pass make the favorites
                // visible.
                _hasFavorites = false;
                favoritesIgnoreCache = true;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (IpInfoModel _server in AllServers)
                    {
                        _server.FavoriteId = GetIdIfExists(_server);
                    }

                    // Raised after the loop so the binding sees the final _hasFavorites.
                    OnPropertyChanged(nameof(FavoritesVisibility));
                });

                // Returns the id of the first VPN entry whose address equals the server's ip,
                // searching the groups in order. Any exception, such as a null list, gives null.
                string? GetIdIfExists(IpInfoModel _server)
                {
                    try
                    {
                        foreach (AlvaNex.Models.FavoritesVpn _fVpn in _response.FavoritesVpns)
                        {
                            VPNS? _host = _fVpn.vpns.FirstOrDefault(_vpn => _vpn.address == _server.ip);
                            if (_host != null)
                            {
                                _hasFavorites = true;
                                return _host._id;
                            }
                        }
                    }
                    catch { }
                    return null;
                }
            }
        }

        /// <summary>
        /// With startServer set, it first moves to the next server in the same city, wrapping at
        /// the end. If that step lands back on startServer, the city has been cycled through, so it
        /// moves on through the whole country list instead. A server missing from the list gives
        /// IndexOf -1, so index 0 is chosen. A country with fewer than two servers returns server
        /// itself.
        /// </summary>
        internal IpInfoModel GetNextCountryServer(IpInfoModel server, IpInfoModel? startServer = null)
        {
            if (startServer is object)
            {
                List<IpInfoModel> cityServers = AllServers
                    .Where(_server => _server.country_code == server.country_code && _server.city == server.city).ToList();
                if (cityServers.Count > 1)
                {
                    int indexOfStart = cityServers.IndexOf(server) + 1;
                    // For city servers [A, B, C], server C and startServer A: the index is 3,
                    // which equals Count, so it wraps to A. That matches startServer, so the
                    // country list is used instead.
                    IpInfoModel nextCityServer = cityServers[indexOfStart == cityServers.Count ? 0 : indexOfStart];
                    if (nextCityServer != startServer)
                    {
                        Log.Debug($"Next city server: {nextCityServer.Country} {nextCityServer.city} {nextCityServer.Ip}");
                        return nextCityServer;
                    }
                }
            }

            List<IpInfoModel> countryServers = AllServers.Where(_server => _server.country_code == server.country_code).ToList();
            if (countryServers.Count < 2)
                return server;
            int indexOfStart1 = countryServers.IndexOf(server) + 1;
            IpInfoModel _nextCountryServer = countryServers[indexOfStart1 == countryServers.Count ? 0 : indexOfStart1];
            Log.Debug($"Next city server: {_nextCountryServer.Country} {_nextCountryServer.city} {_nextCountryServer.Ip}");
            return _nextCountryServer;
        }

        /// <summary>
        /// A null server, or no fastest recommended server, gives false.
        /// </summary>
        public bool IsFastestRecommended(IpInfoModel? server)
        {
            return server?.Equals(GetFastestRecommended()) == true;
        }

        /// <summary>
        /// Random.Next(n) returns a value from 0 to n−1, so the index stays within the list.
        /// </summary>
        private IpInfoModel GetRandomServer()
        {
            return AllServers[random.Next(AllServers.Count)];
        }

        /// <summary>
        /// In test mode, exactly one random server ends up recommended.
        /// </summary>
        private void UpdateRecommendedThread(bool ignoreCache = false)
        {
            Log.Debug("UpdateRecommendedThread()");
            if (AllServers is null || AllServers.Count() == 0)
            {
                Log.Debug("Servers not found");
                InitSuccess = false;
            }

            if (Globals.State.TestMode)
            {
                foreach (IpInfoModel server in AllServers)
                {
                    server.Recommended = false;
                }

                GetRandomServer().Recommended = true;
            }
            else
            {
                // Fetched off the UI thread and waited for, so a failure reaches the caller.
                UserServerBundle? bundle = Task.Run(() => NordVpn.ClientApi.Instance.GetServerBundleRecommendationsAsync()).Result;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (bundle is object)
                    {
                        // Only the first technology's addresses are used. If any part of that
                        // chain is null, every server ends up not recommended.
                        IEnumerable<string?>? listHosts = bundle.Technologies?.FirstOrDefault()?.Ips?.Select(_ip => _ip.Address);
                        foreach (IpInfoModel server in AllServers)
                        {
                            server.Recommended = listHosts?.Contains(server.ip) == true;
                        }
                    }
                    else
                    {
                        Log.Debug("Recommended servers not found");
                        foreach (IpInfoModel server in AllServers)
                        {
                            server.Recommended = false;
                        }

                        InitSuccess = false;
                    }

                    // Reset on the UI thread after the flags change, so the next
                    // GetFastestRecommended uses the new set.
                    fastestRecommended = null;
                });
                Log.Debug("UpdateRecommendedThread finished");
            }
        }

        private void UpdatePingThread()
        {
            if (AllServers is null || AllServers.Count() == 0) return;

            try
            {
                IpInfoModel.UpdatePing(AllServers);
                // New pings can change which recommended server is fastest, so the cache is
                // dropped.
                fastestRecommended = null;
            }
            catch { }
        }

        /// <summary>
        /// Because it is async void, the loop's call returns at the first await. The loop therefore
        /// clears the flag and raises ListUpdated before insights have arrived.
        /// </summary>
        private async void UpdateInsightsThread()
        {
            if (AllServers is null || AllServers.Count() == 0) return;

            try
            {
                await IpInfoModel.UpdateInsightsAsync(AllServers);
            }
            catch { }
        }


        /// <summary>
        /// Update the last server connection time
        /// </summary>
        private void UpdateRecentThread()
        {
            // In test mode, only one random server is stamped with the current time. Otherwise
            // every server's LastUsed is read from Recent on the UI thread, and an exception stops
            // the remaining servers.
            if (AllServers is null || AllServers.Count() == 0) return;

            if (Globals.State.TestMode)
            {
                GetRandomServer().LastUsed = DateTime.Now;
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (IpInfoModel server in AllServers)
                    {
                        server.LastUsed = Recent.GetTime(server.ip);
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Init async instance
        /// </summary>
        /// <returns>Returns initSuccess</returns>
        public static async Task<bool> InitAsync()
        {
            // Set to true first, so that loading steps which find no servers or no recommendations
            // can turn it false before it is returned.
            InitSuccess = true;
            Servers servers = await GetInstanceAsync();
            servers.Reload();

            return InitSuccess;
        }

        public static Servers GetInstance()
        {
            // Blocks the caller until the instance exists and, on the first call, until its list
            // has loaded.
            return GetInstanceAsync().Result;
        }

        public static async Task<Servers> GetInstanceAsync()
        {
            if (_servers is null)
            {
                _servers = new Servers();
                await _servers.LoadServersAsync();
            }

            return _servers;
        }



        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        internal IpInfoModel? GetByIp(string ip)
        {
            // Returns the first server whose Ip matches, or null.
            return AllServers.FirstOrDefault(_server => _server.Ip == ip);
        }

        internal IpInfoModel? GetByCountry(string country)
        {
            return AllServers.FirstOrDefault(_server => _server.Country == country);
        }

        internal async Task<IpInfoModel?> GetFastestByCountry(string country, bool refreshPing = true)
        {
            // This is a deferred query, so it is enumerated again by Count, UpdatePing and
            // Aggregate.
            var _servers = AllServers.Where(_server => _server.Country == country);
            if (_servers.Count() == 0)
                return null;


            if (refreshPing)
            {
                // ConfigureAwait(false) lets the rest of the method run off the UI thread.
                await Task.Run(() => IpInfoModel.UpdatePing(_servers)).ConfigureAwait(false);
            }

            // Lowest Ping wins, and on ties the earlier server is kept. For example, pings of 30,
            // 30 and 50 return the first 30 ms server.
            return _servers.Aggregate((_min, _next) => _next.Ping < _min.Ping ? _next : _min);
        }

        public void UpdateRecent(IpInfoModel server)
        {
            // Records the use right away. The loop later copies the new times into LastUsed.
            Recent.Update(server.Ip);
            UpdateRecent();
        }

        internal IpInfoModel? GetMostRecent()
        {
            try
            {
                var _recent = AllServers.Where(_server => _server.IsRecent);
                // Aggregate throws on an empty sequence, which the catch turns into null.
                // Otherwise the latest LastUsed wins, and on ties the first server is kept.
                return _recent.Aggregate((_min, _next) => _next.LastUsed > _min.LastUsed ? _next : _min);
            }
            catch
            {
                return null;
            }
        }
    }
}

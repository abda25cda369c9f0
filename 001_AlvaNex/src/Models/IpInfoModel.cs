/*
 * Holds one server location read from JSON (address, country, city, provider, coordinates) and
 * turns it into properties for WPF binding: a title, localized names, a flag brush, ping text and
 * brush, a favorite icon and a filter match. Localized names, the title and the flag brush are
 * built on first read and cached. Update copies fresh insight data on the UI dispatcher, clears
 * the affected caches and raises change notifications. Static helpers ping or request insights for
 * many servers at once. A null ip stands for the "Fastest" entry, and the filter text is static,
 * so it is shared by every instance.
 */
using AlvaNex.Class;
using AlvaNex.Resources.Localization;
using AlvaNex.Resources.Localization.Countries;
using AlvaNex.Resources.Localization.Cities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlvaNex.Models
{
    public class IpInfoModel : System.ComponentModel.INotifyPropertyChanged
    {
        public string ip { get; set; }
        public string country { get; set; }
        public string country_code { get; set; }
        public string city { get; set; }
        public string isp { get; set; }
        [JsonProperty("protected")]
        public string IsProtected { get; set; }
        public double longitude { get; set; }
        public double latitude { get; set; }

        #region Helper Methods

        private string GetIpCode(string ipAddress)
        {
            if (ip == null) return "";
            int index = 4;
            StringBuilder code = new StringBuilder("#0000");
            for (int i = ipAddress.Length - 1; index > 0 && i >= 0; --i)
            {
                char c = ipAddress[i];
                switch (c)
                {
                    case '.':
                        continue;
                    default:
                        code[index] = c;
                        --index;
                        break;
                }
            }
            return code.ToString();
        }

        #endregion

        #region Observable Properties

        string title = null;
        /// <summary>
        /// Computed once and cached until Update clears it. A null ip gives "Fastest"; otherwise it
        /// is the localized city and a space (empty when city is null) followed by the address
        /// code, such as "#0125".
        /// </summary>
        public string Title
        {
            get
            {
                if (title == null)
                    title = (ip == null) ? "Fastest" : (((city == null) ? "" : LocCity + " ") + GetIpCode(ip));
                return title;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public ImageSource FlagImage { get => Class.Flag.GetImage(country_code); }
        ImageBrush flagBrush;
        public ImageBrush FlagBrush
        {
            get
            {
                if (flagBrush == null)
                {
                    flagBrush = new ImageBrush
                    {
                        ImageSource = FlagImage as BitmapSource,
                        Stretch = Stretch.UniformToFill
                    };
                    flagBrush.Freeze();
                }
                return flagBrush;
            }
        }

        public string Country { get => country; }
        string locCountry;
        public string LocCountry
        {
            get
            {
                // The cache test is IsNullOrEmpty, so an empty result is looked up again on every
                // read.
                if (string.IsNullOrEmpty(locCountry))
                {
                    string cc = country_code.ToLower();
                    // The country resource uses the key "uk" for the code "gb".
                    if (cc == "gb")
                        cc = "uk";
                    locCountry = Resources.Localization.Countries.Countries.ResourceManager.GetString("country_" + cc);
                    // With no resource entry, the raw country name is shown instead.
                    if (string.IsNullOrEmpty(locCountry))
                        locCountry = country;
                }
                return locCountry;
            }
        }

        string locCity;
        public string LocCity
        {
            get
            {
                if (string.IsNullOrEmpty(locCity))
                {
                    // The resource key comes from the city name passed through
                    // Helper.CityToSnakeCase; if there is no entry, the raw city name is used.
                    locCity = Cities.ResourceManager.GetString(Class.Helper.CityToSnakeCase(city));
                    if (string.IsNullOrEmpty(locCity))
                        locCity = city;
                }
                return locCity;
            }
        }

        public string Ip
        {
            get => ip ?? "Fastest";
            // "Fastest" round-trips to a null ip, which Title and GetIpCode treat as the
            // fastest-server entry.
            set => ip = (value == "Fastest") ? null : value;
        }

        public string CountryRegion { get => LocCountry + " - " + Title; }

        public string PingTime => Resources.Localization.Localization.locations_item_ping.Replace("%1$d", ping.ToString());

        /// <summary>
        /// Negative (not yet measured) gives White, 0–99 Green, 100–299 Black and 300 or more Red.
        /// </summary>
        public string PingColor => (ping < 0) ? "White" : ((ping < 100) ? "Green" : ((ping < 300) ? "Black" : "Red"));

        static readonly Brush errorBrush = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// Read from application resources when the type is first used, so these keys must already
        /// be loaded then; a missing key leaves the brush null.
        /// </summary>
        static readonly Brush fastBrush = Application.Current.Resources["PingFastBrush"] as SolidColorBrush;
        static readonly Brush averageBrush = Application.Current.Resources["PingAverageBrush"] as SolidColorBrush;
        static readonly Brush slowBrush = Application.Current.Resources["PingSlowBrush"] as SolidColorBrush;
        /// <summary>
        /// Unlike PingColor, a ping of exactly 0 also gets the transparent brush.
        /// </summary>
        public Brush PingBrush => (ping <= 0) ? errorBrush : ((ping < 100) ? fastBrush : ((ping < 300) ? averageBrush : slowBrush));

        static readonly ImageSource iconFavorite = Application.Current.FindResource("IconFavorite") as ImageSource;
        static readonly ImageSource iconNotFavorite = Application.Current.FindResource("IconNotFavorite") as ImageSource;
        public ImageSource FavoriteImage => IsFavorite ? iconFavorite : iconNotFavorite;

        string favoriteId;
        public bool IsFavorite => favoriteId != null;

        bool recommended;
        public bool Recommended
        {
            get => recommended;
            internal set
            {
                recommended = value;
                OnPropertyChanged("Recommended");
            }
        }
        public string FavoriteId
        {
            get => favoriteId;
            set
            {
                favoriteId = value;
                OnPropertyChanged("IsFavorite");
                OnPropertyChanged("FavoriteImage");
            }
        }

        static string filter = null;
        /// <summary>
        /// The setter changes the value shared by all instances, but it raises PropertyChanged only
        /// on the instance it was called on. Null or empty input is stored as null.
        /// </summary>
        public string Filter
        {
            get => filter;
            set
            {
                filter = ((value??"").Length == 0) ? null : value;
                OnPropertyChanged("Filter");
            }
        }
        /// <summary>
        /// A null filter matches everything; otherwise country, or a non-null city, must contain
        /// the filter text according to ContainsCI.
        /// </summary>
        public bool IsFiltered => (filter == null) || (country.ContainsCI(filter) || (city != null && city.ContainsCI(filter)));

        /// <summary>
        /// -1 means no ping has been measured yet.
        /// </summary>
        int ping = -1;
        public int Ping
        {
            get => ping;
            set
            {
                ping = value;
                OnPropertyChanged("Ping");
            }
        }

        public bool IsRecent => lastUsed != null;
        DateTime? lastUsed;
        public DateTime? LastUsed
        {
            get => lastUsed;
            set => lastUsed = value;
        }


        #endregion

        #region Ping Helpers

        /// <summary>
        /// Every instance uses the one static APIClass.
        /// </summary>
        readonly APIClass api = sharedApi;

        internal async Task PingUpdate()
        {
            using Ping _ping = new Ping();
            // The timeout is 1000 ms. When the reply is not a success, RoundtripTime is 0, which
            // PingBrush shows as transparent.
            PingReply reply = await _ping.SendPingAsync(ip, 1000);
            Ping = (int)reply.RoundtripTime;
            // The Ping setter has already raised "Ping"; PingTime and PingBrush are derived from
            // it and need their own notifications.
            OnPropertyChanged("Ping");
            OnPropertyChanged("PingTime");
            OnPropertyChanged("PingBrush");
        }

        internal async Task InsightsUpdate()
        {
            await api.GetIpInsightsAsync(ip, true);
        }

        #endregion

        static readonly APIClass sharedApi = new APIClass();

        #region Static Ping Helpers

        internal static void UpdatePing(IEnumerable<IpInfoModel> servers)
        {
            // The lambda starts on the UI thread. Its returned Task is not awaited here, so this
            // method returns once the pings are started, and each result is written when its reply
            // arrives.
            Application.Current.Dispatcher.Invoke(new Func<Task>(async () =>
            {
                IEnumerable<Task> tasks = servers.Select((_server) => _server.PingUpdate());
                await Task.WhenAll(tasks.ToArray());
            }));
        }

        internal static async Task UpdateInsightsAsync(IEnumerable<IpInfoModel> servers)
        {
            IEnumerable<Task> tasks = servers.Select((_server) => _server.InsightsUpdate());
            // Runs all requests concurrently; if any of them throws, the returned task fails.
            await Task.WhenAll(tasks.ToArray());
        }

        #endregion

        /// <summary>
        /// Runs synchronously on the UI thread, so the caches and notifications change on the
        /// thread that reads the bindings.
        /// </summary>
        internal void Update(IpInfoModel insights)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (city != insights.city)
                {
                    city = insights.city;
                    // Clears the cached title and city so they are rebuilt with the new city.
                    title = null;
                    locCity = null;
                    OnPropertyChanged("Title");
                    OnPropertyChanged("CountryRegion");
                }
                // LocCountry can fall back to the country name, so its cache is cleared here as
                // well.
                if (country != insights.country)
                {
                    country = insights.country;
                    locCountry = null;
                    OnPropertyChanged("Country");
                    OnPropertyChanged("CountryRegion");
                }
                if (country_code != insights.country_code)
                {
                    country_code = insights.country_code;
                    // Drops the frozen brush and the country name so the next read builds them
                    // for the new code.
                    flagBrush = null;
                    locCountry = null;
                    OnPropertyChanged("CountryRegion");
                    OnPropertyChanged("FlagImage");
                    OnPropertyChanged("FlagBrush");
                }
                // The provider is copied every time, without raising a change notification.
                isp = insights.isp;
            }));
        }
    }
}

/*
 * Builds the grouped entries of a server-location ComboBox from the shared server list and keeps
 * them in sync. CreateAsync constructs the object, awaits the Servers instance, subscribes
 * Generate to its ListUpdated event and requests a refresh. Each Generate clears the entries on
 * the UI thread, rebuilds the recommended, favorite, recent and per-country rows for the
 * configured groups, and restores the selection through the getSelected callback. The user's pick
 * is passed to setSelected when the drop-down closes. ServerLocation is the row type, carrying the
 * group, its localized label and whether the row is a real server or a placeholder.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using AlvaNex.Models;
using Localization = AlvaNex.Resources.Localization.Localization;
using System.Threading.Tasks;

namespace AlvaNex.Class {

    class ServerLocation {
        public GroupType Group { get; set; }

        /// <summary>
        /// Filled once when the type is initialised, so the labels hold the localized strings
        /// current at that moment.
        /// </summary>
        private static readonly Dictionary<GroupType, string> groups = new Dictionary<GroupType, string>() {
            { GroupType.FAVORITE, Localization.group_favorite  },
            { GroupType.LOCATIONS, Localization.group_locations },
            { GroupType.RECENT, Localization.group_recent },
            { GroupType.RECOMMENDED, Localization.group_recommended },
            { GroupType.EMPTY_FAVORITE, Localization.group_no_favorites },
            { GroupType.EMPTY_RECENT, Localization.group_no_recent }
        };

        /// <summary>
        /// A group with no entry in the dictionary makes this throw KeyNotFoundException.
        /// </summary>
        public string GroupName { get => groups[Group]; }
        public string Title { get; set; }
        public IpInfoModel Server { get; set; }

        public Visibility VisStatus {
            // Placeholder groups pass false to Bool2Visibility, so the row's status element
            // differs from that of real server rows.
            get => Helper.Bool2Visibility(Group != GroupType.EMPTY_FAVORITE && Group != GroupType.EMPTY_RECENT && Group != GroupType.EMPTY_RECOMMENDED);
        }

        public DateTime? LastUsed { get; set; }
    }

    class LocationList {
        private readonly ComboBox locationsComboBox;
        /// <summary>
        /// Lists which sections Generate builds. It is set once by the constructor.
        /// </summary>
        private readonly List<GroupType> groups;
        private readonly Action<ServerLocation> SetSelected;
        private readonly Func<IpInfoModel> GetSelected;
        /// <summary>
        /// Holds the Servers collection itself, taken once in Init, so Generate reads whatever that
        /// collection holds at the time it runs.
        /// </summary>
        private ObservableCollection<IpInfoModel> allServers;
        private Servers serversClass;

        private readonly ObservableCollection<ServerLocation> locations = new ObservableCollection<ServerLocation>();
        internal ObservableCollection<ServerLocation> GetList() => locations;

        /// <summary>Prend une combobox existante et la structure en fonction de ce que nous attendons lors de l'affichage des locations serveurs</summary>
        private LocationList(ComboBox comboBox, Func<IpInfoModel> getSelected, Action<ServerLocation> setSelected, List<GroupType> groupTypes) {
            locationsComboBox = comboBox;
            GetSelected = getSelected;
            SetSelected = setSelected;

            locationsComboBox.DropDownClosed += OnDropDownClosed;
            locationsComboBox.DropDownOpened += OnDropDownOpened;
            groups = groupTypes;
        }

        private void OnDropDownOpened(object sender, EventArgs e) {
            // CBScrollViewer is looked up in the ComboBox template. If the template has no such
            // element, the scroll is skipped.
            var s = locationsComboBox.Template.FindName("CBScrollViewer", locationsComboBox) as ScrollViewer;
            s?.ScrollToTop();

            if (GetSelected == null) {
                //premiere sélection on reset 
                locationsComboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// The choice is committed only when the drop-down closes, so moving through items does not
        /// call setSelected each time.
        /// </summary>
        private void OnDropDownClosed(object sender, EventArgs e) {
            if (locationsComboBox.SelectedItem != null) {
                SetSelected(locationsComboBox.SelectedItem as ServerLocation);
            }
        }

        /// <summary>
        /// The constructor is private, so this is the only way to get an instance, and Init has
        /// finished before the caller receives it.
        /// </summary>
        public static async Task<LocationList> CreateAsync(ComboBox comboBox, Func<IpInfoModel> getSelected, Action<ServerLocation> setSelected, List<GroupType> groupTypes) {
            var ret = new LocationList(comboBox, getSelected, setSelected, groupTypes);
            await ret.Init();
            return ret;
        }

        private async Task Init() {
            // Generate is subscribed before UpdateAll is requested, so a refresh that completes
            // after this point still rebuilds the list. The direct Generate call at the end fills
            // it from the data already present.
            serversClass = await Servers.GetInstanceAsync();
            serversClass.ListUpdated += (_sender, _args) => Generate();
            serversClass.UpdateAll();

            allServers = serversClass.AllServers;
            Generate();
        }

        public void Update() {
            serversClass.UpdateAll();
        }

        internal void Generate() {
            // Returns early until Init has set serversClass. Dispatcher.Invoke makes the bound
            // collection and the ComboBox change on the UI thread, whichever thread raises
            // ListUpdated, and the caller waits until the rebuild is done.
            if (serversClass == null) return;
            
            Application.Current.Dispatcher.Invoke(new Action(() => {
                var favorite = groups.Contains(GroupType.FAVORITE);
                var recommended = groups.Contains(GroupType.RECOMMENDED);
                var recent = groups.Contains(GroupType.RECENT);
                // This local shadows the field of the same name, which is why the collection is
                // reached through this.
                var locations = groups.Contains(GroupType.LOCATIONS);

                var emptyRecent = true;

                this.locations.Clear();

                // Nothing is rebuilt unless FAVORITE or RECENT is requested. RECOMMENDED and
                // LOCATIONS rows are only produced inside this branch.
                if (favorite || recent) {
                    try {
                        foreach (var _server in allServers) {
                            if (_server == null) continue;

                            // Each check has its own try, so an exception from one property skips
                            // only that row for this server. A server can appear in several
                            // groups: a recent favorite gives one FAVORITE row and one RECENT row.
                            try {
                                if (recommended && serversClass.IsFastestRecommended(_server)) {
                                    this.locations.Add(new ServerLocation() { Group = GroupType.RECOMMENDED, Server = _server, Title = _server.CountryRegion });
                                }
                            }
                            catch {
                            }

                            try {
                                if (favorite && _server.IsFavorite) {
                                    this.locations.Add(new ServerLocation() { Group = GroupType.FAVORITE, Server = _server, Title = _server.CountryRegion });
                                }
                            }
                            catch {
                            }

                            try {
                                if (recent && _server.IsRecent) {
                                    emptyRecent = false;
                                    this.locations.Add(new ServerLocation() { Group = GroupType.RECENT, Server = _server, Title = _server.CountryRegion, LastUsed = _server.LastUsed });
                                }
                            }
                            catch {
                            }
                        }

                        // The placeholder is added only when RECENT is requested and no server was
                        // recent.
                        if (recent && emptyRecent) {
                            this.locations.Add(new ServerLocation() { Group = GroupType.EMPTY_RECENT });
                        }
                                                
                        if( locations) {
                            // One row per country, taken from the first server of that country in
                            // list order; null entries are skipped as in the loop above.
                            var countryServers = allServers.Where(_server => _server != null).GroupBy(_server => _server.Country).Select(_server => _server.First());
                            foreach (var _server in countryServers) {
                                this.locations.Add(new ServerLocation() { Group = GroupType.LOCATIONS, Server = _server, Title = _server.LocCountry });
                            }
                        }

                        // Clear dropped the selected item, so the selection is matched again
                        // against the new rows.
                        InitLocation();//init selection
                    }
                    catch {
                    }
                }
            }));
        }

        /// <summary>
        /// With no getSelected callback the selection is cleared. Otherwise the current server is
        /// looked up, and SelectedItem is assigned only when it differs, to avoid a redundant
        /// selection change.
        /// </summary>
        private void InitLocation() {
            if (GetSelected == null) {
                //premiere sélection on reset 
                locationsComboBox.SelectedIndex = -1;
            }else {
                var l = this.SearchLocation(GetSelected());
                if (locationsComboBox.SelectedItem as ServerLocation != l) {
                    locationsComboBox.SelectedItem = l;
                }
            }
        }

        private ServerLocation SearchLocation(IpInfoModel server) {
            // Prefers a row in a server-specific group that holds this exact server. Failing that,
            // it takes the country row whose server shares its Country, so a server with no
            // favorite or recent row selects its country entry. Returns null when neither exists.
            var ret = this.locations.FirstOrDefault(_location => _location.Group != GroupType.LOCATIONS && _location.Server == server);
            if (ret != null) return ret;

            ret = this.locations.FirstOrDefault(_location => _location.Group == GroupType.LOCATIONS && _location.Server.Country == server.Country);
            return ret;
        }

        private void OnSelectLocation(object sender, SelectionChangedEventArgs e) {
            // Forwards the item only while the drop-down is open and something is selected.
            if (!locationsComboBox.IsDropDownOpen || locationsComboBox.SelectedItem == null) return;

            SetSelected(locationsComboBox.SelectedItem as ServerLocation);
        }

        /// <summary>
        /// Replaces all rows with a single EMPTY_RECENT placeholder. This runs on the calling
        /// thread, unlike Generate.
        /// </summary>
        internal void SetEmpty() {
            this.locations.Clear();
            this.locations.Add(new ServerLocation() { Group = GroupType.EMPTY_RECENT });
        }
    }
}

/*
 * Drives the home screen of a VPN client: the power button, the pause menu, the quick-connect
 * list, the status indicator and an elapsed or countdown clock. User actions go through Connect
 * and Disconnect, which pick a server and call RealConnect or RealDisconnect on the shared
 * VpnConnector. Its events come back into VpnOnConnected, VpnOnDisconnected and VpnOnError, which
 * update the UI, the tray icon and notifications. Flags set before each call (disconnectRequest,
 * changeServer, pauseTime, retryCounter) let VpnOnDisconnected tell a requested stop, a server
 * switch, a pause and a failure to retry apart. A single page is kept in a static field and built
 * by GetInstanceAsync, whose InitServers must finish before servers is used.
 */
using AutoUpdaterDotNET;
using AlvaNex.Class;
using AlvaNex.Models;
using AlvaNex.Pages.Main.Locations;
using AlvaNex.Properties;
using Localization = AlvaNex.Resources.Localization.Localization;
using AlvaNex.UserControls;
using AlvaNex.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Globals = AlvaNex.Class.Globals;

namespace AlvaNex.Pages.Main.Home
{
    public partial class HomePage : Page
    {
        private readonly APIClass api = new APIClass();
        private readonly VpnConnector vpn;
        /// <summary>
        /// Wraps QuickConnectCB; it is created in InitServers, so it is null until that has run.
        /// </summary>
        private LocationList locationList; // quick-connect combobox
        /// <summary>
        /// Shared server catalogue, also assigned in InitServers. Connect, the event handlers and
        /// CheckAutoConnect all dereference it.
        /// </summary>
        private Servers servers;
        /// <summary>
        /// Fallback after a requested disconnect. It ticks every 5 seconds until DisconnectUI stops
        /// it.
        /// </summary>
        private readonly DispatcherTimer disconnectTimer;
        /// <summary>
        /// Resumes the connection after a pause. Its interval is reset to the chosen pause length
        /// in VpnOnDisconnected.
        /// </summary>
        private readonly DispatcherTimer pauseTimer;

        /// <summary>
        /// Set by RealDisconnect and cleared by RealConnect. It makes VpnOnDisconnected treat the
        /// drop as wanted, not as a failure.
        /// </summary>
        private bool disconnectRequest;

        /// <summary>
        /// Pause length in minutes taken from the disconnect menu. Zero means a plain disconnect
        /// with no resume.
        /// </summary>
        private int pauseTime;
        /// <summary>
        /// True when RealConnect was called while a connection was active or pending. The next
        /// disconnect event is then treated as part of the switch.
        /// </summary>
        private bool changeServer;
        /// <summary>
        /// Remaining reconnect attempts after an unexpected drop. RealConnect sets it to
        /// Int32.MaxValue, and each drop handled in VpnOnDisconnected uses up one attempt.
        /// </summary>
        private int retryCounter;

        /// <summary>
        /// Backing field for the single page created by GetInstanceAsync.
        /// </summary>
        private static HomePage home;
        /// <summary>
        /// Loaded can fire again when the page is shown again. This flag limits auto-connect and
        /// the startup registry entry to the first load.
        /// </summary>
        private bool firstLaunch = true;

        /// <summary>
        /// Registered as a dependency property so that WPF bindings see changes.
        /// Servers_ListUpdated refreshes it after the server list changes.
        /// </summary>
        public static readonly DependencyProperty SelfIpProperty = DependencyProperty.Register("SelfIp", typeof(string), typeof(HomePage));
        public string SelfIp
        {
            get 
            {
                return GetValue(SelfIpProperty) as string;
            }
            set
            {
                SetValue(SelfIpProperty, value);
            }
        }

        #region Fields

        /// <summary>
        /// One entry in the pause/disconnect drop-down. Pause is in minutes and is handed to
        /// Disconnect when the menu closes.
        /// </summary>
        class DisconnectMenuItem
        {
            public int Pause { get; set; }
            public string Title { get; set; }
        }

        /// <summary>
        /// Static, so it is shared by every use of the page. Pause 0 is the plain disconnect item
        /// and does not start the resume timer.
        /// </summary>
        private static readonly ObservableCollection<DisconnectMenuItem> disconnectMenuItems = new ObservableCollection<DisconnectMenuItem>()
        {
            new DisconnectMenuItem { Pause = 5, Title = Localization.tray_pause_for_5_mins},
            new DisconnectMenuItem { Pause = 15, Title = Localization.tray_pause_for_15_mins},
            new DisconnectMenuItem { Pause = 60, Title = Localization.tray_pause_for_1_hour},
            new DisconnectMenuItem { Pause = 0, Title = Localization.tray_disconnect },
        };


        #endregion

        #region Init
        /// <summary>
        /// Private because instances are only made by GetInstanceAsync, which also loads the server
        /// lists this constructor does not touch.
        /// </summary>
        private HomePage(MainWindow parentWindow)
        {
            InitializeComponent();

            FlowDirection = Settings.General.LanguageFlowDirection;
            // Lets the page's own bindings resolve against its properties, such as SelfIp.
            DataContext = this;

            InitAutoUpdater();

            PowerButtonHB.Title = Localization.hint_title_pause;
            PowerButtonHB.Text = Localization.hint_text_pause;
            PowerButtonHB.Text2 = Localization.hint_text_pause_2;
            QuickConnectHB.Title = Localization.quick_connection_bottom_sheet_title;
            QuickConnectHB.Text = Localization.quick_connection_hint;

            // Subscribes to the shared connector's events. The page is kept in a static field and
            // these handlers are never removed.
            vpn = VpnConnector.Instance;
            vpn.OnConnecting += VpnOnConnecting;
            vpn.OnConnected += VpnOnConnected;
            vpn.OnDisconnected += VpnOnDisconnected;
            vpn.OnError += VpnOnError;

            TimePanel.Visibility = Visibility.Hidden;

            // This DispatcherTimer constructor starts the timer right away, so it is stopped on
            // the next line. It is started only by RealDisconnect.
            disconnectTimer = new DispatcherTimer(TimeSpan.FromSeconds(5),
                DispatcherPriority.Normal,
                OnDisconnectTimer, Dispatcher);
            disconnectTimer.Stop();

            // Also starts immediately and ticks every 5 minutes from construction. OnPauseTimer
            // ignores ticks while pauseTime is 0.
            pauseTimer = new DispatcherTimer(TimeSpan.FromMinutes(5), DispatcherPriority.Normal,
                OnPauseTimer, Dispatcher);
            // Any left click in the main area closes an open error box before the click is handled
            // further.
            ClickAreaG.PreviewMouseLeftButtonDown += (_s,_a) => ErrorBox.Close();
        }

        /// <summary>
        /// Runs one update check now and then again every hour. If the updater asks the application
        /// to exit, the request goes through the normal quit command.
        /// </summary>
        private void InitAutoUpdater()
        {
            AutoUpdater.ApplicationExitEvent += OnAutoUpdaterCloseApp;
            AutoUpdater.Start(Globals.Const.UpdateXmlUrl);

            var timer = new DispatcherTimer() {Interval = TimeSpan.FromHours(1)};
            timer.Tick += OnPeriodCheckUpdate;
            timer.Start();
        }

        private void OnPeriodCheckUpdate(object sender, EventArgs e)
        {
            AutoUpdater.Start(Globals.Const.UpdateXmlUrl);
        }

        private void OnAutoUpdaterCloseApp()
        {
            Commands.Quit();
        }

        /// <summary>
        /// Ticks every 5 seconds after a disconnect request. It does nothing while the connector
        /// still reports a connection, and forces the disconnected UI (which stops this timer) once
        /// the connection is gone.
        /// </summary>
        private void OnDisconnectTimer(object sender, EventArgs e)
        {
            if (VpnConnector.Instance.IsConnected)
            {
                return;
           }
            DisconnectUI();
        }

        /// <summary>
        /// Runs when a pause ends. Connect clears pauseTime and stops this timer, so the pause
        /// resumes only once.
        /// </summary>
        private void OnPauseTimer(object o, EventArgs ea)
        {
            if (pauseTime > 0)
            {
                Connect();
            }
        }
        #endregion

        #region Vpn events
        /// <summary>
        /// On a connector error, marks the tray icon off and brings the main window forward so the
        /// user can see the state.
        /// </summary>
        private void VpnOnError(object sender, EventArgs args)
        {
            TrayIcon.Instance.State = IconStates.OFF;
            
            Commands.OpenApp.Execute(null, Globals.State.CurrentWindow);
        }

        /// <summary>
        /// Polls every 3 seconds until the internet is reachable, then closes the error, stops
        /// polling and retries auto-connect. If auto-connect is off, nothing reconnects on its own.
        /// </summary>
        private void WaitForInternet()
        {
            DispatcherTimer _checkTimer = null;

            _checkTimer = new DispatcherTimer(
                TimeSpan.FromSeconds(3),
                DispatcherPriority.Normal,
                async (sender, e) =>
                {
                    if (await Helper.IsInternetAvailable())
                    {
                        ErrorBox.Close();
                        // The lambda captures the local variable, which is why it is declared as
                        // null first and assigned afterwards.
                        _checkTimer.Stop();
                        await AutoConnect();
                    }
                }, Dispatcher);
            _checkTimer.Start();
        }

        /// <summary>
        /// Decides what a disconnect means, in this order: a requested stop, a logout or a
        /// shutdown; then a server switch; then a lost internet connection; then a retry on another
        /// server while attempts remain; and finally a "location unavailable" error.
        /// </summary>
        private async void VpnOnDisconnected(object sender, EventArgs e)
        {
            TrayIcon.Instance.State = IconStates.OFF;

            Notification(Localization.notification_disconnected);

            if (disconnectRequest || Globals.State.Shutdown || !Globals.Account.IsLogged)
            {
                DisconnectUI();

				// After a pause request, shows the paused state, arms pauseTimer for the chosen
				// minutes and runs the clock as a countdown. For example, a 15-minute pause starts
				// at 00:15:00 and resumes when the timer fires.
				if (pauseTime > 0)
				{
					VpnStatusI.Status = VpnStatus.PAUSED;
					pauseTimer.Interval = TimeSpan.FromMinutes(pauseTime);
					pauseTimer.Start();
					StartClock();
				}

				return;
            }

            // A server switch makes the old tunnel drop. The UI shows reconnecting and the new
            // connection's OnConnected finishes the switch.
            if (changeServer)
            {
                VpnPowerButton.Connected = false;
                VpnPowerButton.Connecting = true;
                VpnStatusI.Status = VpnStatus.RECONECTING;
                StopClock();

                changeServer = false;
                return;
            }

            // Runs on every unexpected drop, including the one that comes before the internet
            // check below.
            AppKillList.Instance.Kill();

            if (!await Helper.IsInternetAvailable())
            {
                ConnectionError(Localization.error_internet_problem);
                WaitForInternet();
                return;
            }

            // The test uses the value before it is decremented. With Int32.MaxValue left by
            // RealConnect, the test passes and the counter becomes Int32.MaxValue - 1.
            if (retryCounter-- > 0)
            {
                // RealConnect below may reset the counter to Int32.MaxValue. Saving it here and
                // restoring it afterwards means each drop still uses up one attempt.
                int oldRetryCounter = retryCounter;
                // seems something wrong
                VpnStatus _status = VpnStatus.DONOTCHANGE;
                // A connection that was up is retried on the same server. The status becomes
                // reconnecting and the clock is paused, not reset, so it can resume on reconnect.
                if (VpnStatusI.Status == VpnStatus.CONNECTED)
                {
                    // connection lost somehow
                    VpnPowerButton.Connecting = true;
                    _status = VpnStatus.RECONECTING;
                    PauseClock();
                }
                else if (VpnStatusI.Status == VpnStatus.CONNECTING ||
                    VpnStatusI.Status == VpnStatus.RECONECTING)
                {
                    // try to connect further
                    if (startServer == null)
                    {
                        startServer = CurrentServerB.Server;
                    }
                    CurrentServerB.Server = servers.GetNextCountryServer(
                                CurrentServerB.Server, startServer);
                }
                RealConnect(_status);
                retryCounter = oldRetryCounter;
                return;
            }
            ConnectionError(Localization.error_location_unavailable);
        }

        /// <summary>
        /// Shows a lasting error, resets the UI to disconnected and brings the window forward.
        /// </summary>
        private void ConnectionError(string message)
        {
            ErrorBox.ShowBig(message, 0);
            DisconnectUI();
            Commands.OpenApp.Execute(null, Globals.State.CurrentWindow);
        }

        /// <summary>
        /// Single place that returns the UI to disconnected. It also stops the fallback timer and
        /// hides the clock, so any later clock start begins fresh.
        /// </summary>
        private void DisconnectUI()
        {
            disconnectTimer.Stop();
            VpnStatusI.Status = VpnStatus.DISCONNECTED;
            VpnPowerButton.Connected = false;
            VpnPowerButton.Connecting = false;
            StopClock();
        }

        /// <summary>
        /// After a reconnect, the clock carries on from its paused value. Any other connection
        /// restarts it from zero, or as a countdown if pauseTime is still set.
        /// </summary>
        private void VpnOnConnected(object sender, EventArgs e)
        {
            if (VpnStatusI.Status == VpnStatus.RECONECTING)
            {
                ResumeClock();
            }
            else
            {
                StartClock();
            }

            VpnStatusI.Status = VpnStatus.CONNECTED;
            VpnPowerButton.Connected = true;
            VpnPowerButton.Connecting = false;
            TrayIcon.Instance.State = IconStates.ON;
            Notification(Localization.notification_connected);
            // Records the server that actually connected, which can differ from the one first
            // chosen after a failover.
            servers.UpdateRecent(CurrentServerB.Server);
        }

        /// <summary>
        /// A notification appears only when the connector's own status is CONNECTED and the user
        /// has notifications turned on.
        /// </summary>
        private void Notification(string message)
        {
            if (vpn.Status == VpnStatus.CONNECTED && Settings.General.Notifications)
            {
                NotificiationWindow.Show(message);
            }
        }

        private void VpnOnConnecting(object sender, EventArgs e)
        {
        }
        #endregion

        #region Connection
        /// <summary>
        /// Default status CONNECTING resets the retry budget and shows progress. DONOTCHANGE, used
        /// by the retry path, leaves both alone. A null current server cancels the call.
        /// </summary>
        private void RealConnect(VpnStatus status = VpnStatus.CONNECTING)
        {
            Log.Debug("RealConnect()");
            if (CurrentServerB.Server == null)
            {
                Log.Debug("CurrentServerB.Server invalid! Cancel connect");
                return;
            }

            disconnectRequest = false;

            if (status != VpnStatus.DONOTCHANGE)
            {
                retryCounter = Int32.MaxValue;
                VpnPowerButton.Connecting = true;
                VpnStatusI.Status = status;
            }

            // Read before Connect is called, so it describes the connection that is about to be
            // replaced.
            changeServer = (vpn.Status == VpnStatus.CONNECTED ||
                            vpn.Status == VpnStatus.CONNECTING) || vpn.Status == VpnStatus.RECONECTING;
                

            vpn.Connect(CurrentServerB.Server.Ip, Globals.NordVpn.Login, Globals.NordVpn.Password);
        }

        /// <summary>
        /// Sets the flags that VpnOnDisconnected reads first, then starts the 5-second fallback in
        /// case no disconnect event shows up.
        /// </summary>
        private void RealDisconnect(int pause)
        {
            disconnectRequest = true;
            pauseTime = pause;

            VpnStatusI.Status = VpnStatus.DISCONNECTING;
            VpnPowerButton.Connecting = true;
            vpn.Disconnect();
            disconnectTimer.Start();
        }

        /// <summary>
        /// Blocked while auto-connect is enabled. Only connected or pending states start a
        /// disconnect; every other state is left as it is.
        /// </summary>
        internal void Disconnect(int pause)
        {
            if (AutoConnectMessage())
            {
                return;
            }

            switch (VpnStatusI.Status)
            {
                case VpnStatus.CONNECTED:
                case VpnStatus.CONNECTING:
                case VpnStatus.RECONECTING:
                    RealDisconnect(pause);
                    break;
                case VpnStatus.DISCONNECTED:
                    break;
                case VpnStatus.DISCONNECTING:
                    // nothing to do, just waiting
                    break;
                case VpnStatus.PAUSED:
                    break;
                case VpnStatus.DONOTCHANGE:
                    break;
            }
        }

        #endregion

        #region Loading
        /// <summary>
        /// Builds the page and loads its servers the first time, then returns that same instance.
        /// The field is set before InitServers finishes, so a call made during that await gets a
        /// page whose lists may not be loaded yet.
        /// </summary>
        internal static async Task<HomePage> GetInstanceAsync(MainWindow window)
        {
            if (home is null)
            {
                home = new HomePage(window);
                await home.InitServers();

                // stupid trick due to page wasn't loaded for minimized application
                if (Globals.State.Minimized)
                {
                    home.OnPageLoaded(null, null);
                }
            }
            return home;
        }

        /// <summary>
        /// Loads the server catalogue, builds the quick-connect list limited to the recommended,
        /// favourite and recent groups, and binds both drop-downs.
        /// </summary>
        private async Task InitServers()
        {
            var _groups = new List<GroupType>
            {
                GroupType.RECOMMENDED,
                GroupType.FAVORITE,
                GroupType.RECENT
            };

            servers = await Servers.GetInstanceAsync();
            servers.ListUpdated += Servers_ListUpdated;

            locationList = await LocationList.CreateAsync(QuickConnectCB, null, OnQuickConnectSelected, _groups);

            // Groups items by their Group property and sorts by Group, then by LastUsed
            // descending, so the most recently used entry is first within each group.
            var _view = new ListCollectionView(locationList.GetList());
            _view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            _view.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
            _view.SortDescriptions.Add(new SortDescription("LastUsed", ListSortDirection.Descending));
            QuickConnectCB.ItemsSource = _view;

            SelfIp = servers.SelfIpText;

            DisconnectCB.ItemsSource = new ListCollectionView(disconnectMenuItems);
        }

        /// <summary>
        /// Fills in a default server only if none has been chosen, so a list refresh never replaces
        /// the user's selection.
        /// </summary>
        private void Servers_ListUpdated(object sender, EventArgs e)
        {
            if (CurrentServerB.Server == null)
            {
                CurrentServerB.Server = servers.GetFastestRecommended();
            }
            SelfIp = servers.SelfIpText;
        }

        #endregion

        #region Events
        
        private void OnQuickConnectSelected(ServerLocation location)
        {
            Connect(location.Server);
        }

        /// <summary>
        /// The login is URL-encoded for the query string; for example "a+b" becomes "a%2Bb".
        /// Failures to start the browser are swallowed.
        /// </summary>
        private void OnOrderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var login = WebUtility.UrlEncode(Settings.Account.Login);
                Process.Start($"{Globals.Const.SiteUrl}order/?email={login}");
            }
            catch { }
        }

        /// <summary>
        /// Opens the quick-connect drop-down. OnQuickConnectClosed resets the server button's open
        /// state.
        /// </summary>
        private void OnServerClick(object sender, RoutedEventArgs e)
        {
            CurrentServerB.SetOpenState(true);
            QuickConnectCB.IsDropDownOpen = true;
        }

        private void OnQuickConnectClosed(object sender, EventArgs e)
        {
            CurrentServerB.SetOpenState(false);
        }

        /// <summary>
        /// Shows the auto-connect warning and returns true while auto-connect is enabled. Callers
        /// treat true as "cancel the manual action".
        /// </summary>
        private bool AutoConnectMessage()
        {
            if (Settings.AutoConnect.Enabled)
            {
                ErrorBox.ShowBig(Localization.warning_auto_connect_enabled, 6);
            }
            return Settings.AutoConnect.Enabled;
        }

        /// <summary>
        /// Connect sequence: cancel any pause, refuse if the account is still expired, respect
        /// auto-connect unless forced, skip if already on this server, pick a server, then connect.
        /// Being async void, its failures are not observed by callers.
        /// </summary>
        public async void Connect(IpInfoModel server = null, bool force=false)
        {
            Log.Debug("Connect()");
            if (pauseTime > 0)
            {
                StopClock();
                pauseTime = 0;
                pauseTimer.Stop();
            }

            if (await IsExpired())
            {
                Log.Debug("Account isn't active! Cancel connect");
                return;
            }

            if (!force && AutoConnectMessage())
            {
                return;
            }

            // A null argument matches only when there is also no current server, so Connect() with
            // no server reconnects to the current one.
            if ((vpn.Status == VpnStatus.CONNECTED ||
                vpn.Status == VpnStatus.CONNECTING ||
                vpn.Status == VpnStatus.RECONECTING) &&
                CurrentServerB.Server == server)
            {
                Log.Debug("Already connected to this server! Cancel connect");
                return;
            }

            if (server != null)
            {
                CurrentServerB.Server = server;
            }

            // Falls back to the fastest recommended server. If there is none, the call is
            // cancelled without a message.
            if (CurrentServerB.Server == null)
            {
                IpInfoModel _server = servers.GetFastestRecommended();
                if (_server == null)
                {
                    Log.Debug("Recommended server doesn't found. Cancel connect");
                    return;
                }
                CurrentServerB.Server = _server;
            }
            // Remembered as the first server of this attempt. The failover in VpnOnDisconnected
            // passes it to GetNextCountryServer.
            startServer = CurrentServerB.Server;

            CurrentServerB.Title = Localization.home_current_location_vpn_location;
            RealConnect(VpnStatus.CONNECTING);
        }
        #endregion
        #region Actions
        /// <summary>
        /// Asks the API only when the cached flag says expired. A local flag of false returns false
        /// without a request.
        /// </summary>
        private async Task<bool> IsExpired()
        {
            if (!Globals.Account.IsExpired)
            {
                return false;
            }

            // ConfigureAwait(false) may continue on a pool thread, so the UI update below is sent
            // through the Dispatcher. Connect's own await still resumes on the UI thread.
            var _isExpired = await api.GetExpiryAsync().ConfigureAwait(false);

            if (!_isExpired) // back to normal
            {
                await Dispatcher.BeginInvoke(new Action(UpdateExpiredStatus));
            }
            return _isExpired;
        }

        /// <summary>
        /// In test mode, steps through each visual state and captures it instead of running normal
        /// startup. Otherwise it refreshes the expiry banner and the kill-switch setting on every
        /// load.
        /// </summary>
        private async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (Globals.State.TestMode)
            {
                Log.Debug("HomePage.OnLoaded.Test");
                var _mainWindow = Window.GetWindow(this) as MainWindow;

                AlertMessage.Visibility = Visibility.Visible;
                OrderB.Visibility = Visibility.Visible;
                _mainWindow.Screenshot("Main.Home", null);

                // Connection hint popup
                QuickConnectHB.IsOpen = true;
                Test.VisualSnapshot(QuickConnectHB.Child as Grid, "Main.Home.Hint.QuickConnect", new PdfParams { Row = 1, Column = 1 });
                QuickConnectHB.IsOpen = false;

                // Quick connect hint popup
                PowerButtonHB.IsOpen = true;
                Test.VisualSnapshot(PowerButtonHB.Child, "Main.Home.Hint.Connection", new PdfParams { NewPage = false, Row = 1, Column = 3 });
                PowerButtonHB.IsOpen = false;

                // Connection statuses with time
                VpnStatusI.Background = FindResource("HBWndBackgroundBrush") as Brush;
                // Captures each status in a two-column grid. For example, i = 3 gives Row 3 + 3/2
                // = 4 and Column 1 + 2 * (3 % 2) = 3.
                for (int i = 0; i < VpnStatusI.Statuses.Count; i++)
                {
                    var key = VpnStatusI.Statuses.Keys.ElementAt(i);
                    VpnStatusI.Status = key;
                    // The short sleeps let WPF render the new state before the snapshot is taken.
                    await Helper.SleepAsync(1);
                    Test.VisualSnapshot(VpnStatusI, $"Main.Home.Status.{key}", new PdfParams { NewPage = false, Row = 3 + i / 2, Column = 1 + 2 * (i % 2) });
                }

                // Connection breaking hint
                DisconnectCB.IsDropDownOpen = true;
                Test.PopupSnapshot("DisconnectCB", "Main.Home.Popup.Pause", new PdfParams { NewPage = false, Row = 7, Column = 1 });
                DisconnectCB.IsDropDownOpen = false;

                // Quick connect
                QuickConnectCB.IsDropDownOpen = true;
                Test.PopupSnapshot("QuickConnectCB", "Main.Home.Combobox.QuickConnect", new PdfParams { NewPage = false, Row = 6, Column = 3 });
                QuickConnectCB.IsDropDownOpen = false;

                // Quick connect empty
                locationList.SetEmpty();
                await Helper.SleepAsync(10);
                QuickConnectCB.IsDropDownOpen = true;
                Test.PopupSnapshot("QuickConnectCB", "Main.Home.Combobox.QuickConnect", new PdfParams { NewPage = false, Row = 6, Column = 1 });
                QuickConnectCB.IsDropDownOpen = false;

                // Error messages
                ErrorBox.ShowBig(Localization.warning_auto_connect_enabled, 0);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Main.Home.Error.AutoConnect", new PdfParams { NewPage = false, Row = 9 });
                ErrorBox.ShowBig(Localization.error_location_unavailable, 0);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Main.Home.Error.BadLocation", new PdfParams { NewPage = false, Row = 8 });

                // Locations bottom sheet
                _mainWindow.SetPage(MainPages.LOCATIONS);
            }
            else
            {
                UpdateExpiredStatus();
                UpdateKillSwitch();

                if (firstLaunch)
                {
                    firstLaunch = false;
                    // Auto-connect runs before the startup entry is written, so the registry write
                    // waits for the server lookup.
                    await CheckAutoConnect();
                    StartAppAutomatically(Settings.General.LaunchOnStartup);
                }
            }
        }

        /// <summary>
        /// Writes or removes the per-user Run entry under the assembly name; errors are swallowed,
        /// and removing a value that does not exist is not one.
        /// </summary>
        private void StartAppAutomatically(bool autoStart)
        {
            try
            {
                // Opened writable under HKEY_CURRENT_USER, so no administrator rights are needed.
                // The stored value is the executing assembly's file path.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (autoStart)
                {
                    rk.SetValue(assembly.GetName().Name, assembly.Location);
                }
                else
                {
                    rk.DeleteValue(assembly.GetName().Name, false);
                }
                rk.Close();
            }
            catch { }
        }

        /// <summary>
        /// Finds open popups by walking every HwndSource whose root visual's parent is a Popup.
        /// </summary>
        public static IEnumerable<Popup> GetOpenPopups()
        {
            return PresentationSource.CurrentSources.OfType<HwndSource>()
                .Select(h => h.RootVisual).OfType<FrameworkElement>().Select(f => f.Parent).OfType<Popup>()
                .Where(p => p.IsOpen);
        }

        /// <summary>
        /// Passes the privacy setting to the connector on each page load, so a change made on
        /// another page takes effect when the user returns here.
        /// </summary>
        private void UpdateKillSwitch()
        {
            vpn.SetKillSwitch(Settings.Privacy.InternetKill);
        }

        /// <summary>
        /// The expiry banner and the order button share one visibility, taken from the cached
        /// expired flag.
        /// </summary>
        private void UpdateExpiredStatus()
        {
            Visibility expired = Helper.Bool2Visibility(Globals.Account.IsExpired);
            AlertMessage.Visibility = expired;
            OrderB.Visibility = expired;
        }

        private void OnGuideClick(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start($"{Globals.Const.SiteUrl}vpn-guides/how-to-stream-content-using-jalrevio-vpn/");
            }
            catch { }
            // Marks the link event handled so the Hyperlink does not also try to navigate inside
            // the page frame.
            e.Handled = true;
        }

        /// <summary>
        /// The power button toggles: active states disconnect without a pause, while disconnected
        /// or paused states connect to the current or recommended server.
        /// </summary>
        private void OnPowerButtonClick()
        {
            Log.Debug("OnPowerButtonClick()");
            Log.Debug("Status = " + VpnStatusI.TextStatus);
            switch (VpnStatusI.Status)
            {
                case VpnStatus.CONNECTED:
                case VpnStatus.CONNECTING:
                case VpnStatus.RECONECTING:
                    Disconnect(0);
                    break;
                case VpnStatus.DISCONNECTED:
                case VpnStatus.PAUSED:
                    Connect();
                    break;
                case VpnStatus.DISCONNECTING:
                    // ignore button disabled
                    break;
                case VpnStatus.DONOTCHANGE:
                    break;
            }
        }

        /// <summary>
        /// Opens the pause menu at the cursor, only while connected. Clearing the selection first
        /// means that closing the menu without a choice leaves SelectedItem null, so no action is
        /// taken.
        /// </summary>
        private void OnPauseMenu(object sender, MouseButtonEventArgs e)
        {
            if (VpnStatusI.Status != VpnStatus.CONNECTED)
            {
                return;
            }

            var _point = Mouse.GetPosition(ClickAreaG);
            DisconnectCB.Margin = new Thickness{Left = _point.X, Top = _point.Y};
            DisconnectCB.SelectedIndex = -1;
            DisconnectCB.IsDropDownOpen = true;
        }

        /// <summary>
        /// Two overloads so the same toggle can handle both a routed click and a raw mouse event.
        /// </summary>
        private void OnVpnButtonClick(object sender, RoutedEventArgs e)
        {
            OnPowerButtonClick();
        }

        private void OnVpnButtonClick(object sender, MouseButtonEventArgs e)
        {
            OnPowerButtonClick();
        }
        #endregion

        #region Clock
        
        /// <summary>
        /// Creates the one-second clock only once. That constructor starts it, so the clock also
        /// runs before StartClock calls Start.
        /// </summary>
        private void InitClock()
        {
            if(clock != null)
            {

                return;
            }
            clock = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (_s, _a) =>
            {
                current += delta;

                // Hours are taken from TotalHours so the display goes past 24; for example, 26 h 5
                // min 3 s shows as "26:05:03".
                Time.Text = Math.Floor(current.TotalHours).ToString("00") + current.ToString("\\:mm\\:ss");
            }, Dispatcher);
        }

        /// <summary>
        /// Counts up from zero for a connection, or down from the pause length. For example,
        /// pauseTime 5 starts at 00:05:00 and steps by minus one second.
        /// </summary>
        private void StartClock()
        {
            clockStopped = false;
            current = pauseTime > 0 
                ? TimeSpan.FromMinutes(pauseTime) 
                : TimeSpan.Zero;
            delta = pauseTime > 0 
                ? -TimeSpan.FromSeconds(1)
                : TimeSpan.FromSeconds(1);
            Time.Text = current.ToString("c");
            TimePanel.Visibility = Visibility.Visible;
            InitClock();
            clock.Start();
        }
        
        /// <summary>
        /// Stops ticking but leaves clockStopped false, so ResumeClock continues from the current
        /// value.
        /// </summary>
        private void PauseClock()
        {
            clock?.Stop();
        }

        /// <summary>
        /// After StopClock the clock restarts from its initial value. After PauseClock it carries
        /// on from where it stopped.
        /// </summary>
        private void ResumeClock()
        {
            if (clockStopped)
            {
                StartClock();
            }
            TimePanel.Visibility = Visibility.Visible;
            clock?.Start();
        }

        /// <summary>
        /// Hides the display and marks the clock as stopped, so the next resume starts it fresh.
        /// </summary>
        private void StopClock()
        {
            TimePanel.Visibility = Visibility.Hidden;
            clock?.Stop();
            clockStopped = true;
        }

        #endregion
        #region AutoConnect

        /// <summary>
        /// Clock state shared by the Clock methods. current is advanced by delta on each tick, and
        /// clockStopped chooses between restarting and resuming.
        /// </summary>
        private DispatcherTimer clock;
        private TimeSpan current;
        private TimeSpan delta;
        private bool clockStopped = true;
        /// <summary>
        /// First server of the current connect attempt. It is set in Connect, or in the retry path
        /// when still null, and passed to GetNextCountryServer.
        /// </summary>
        private IpInfoModel startServer;

        /// <summary>
        /// Used once the internet is back. It connects only if auto-connect is enabled and its
        /// server resolves, and it bypasses the auto-connect block through force.
        /// </summary>
        internal async Task AutoConnect()
        {
            if (!Settings.AutoConnect.Enabled)
            {
                return;
            }

            IpInfoModel _ip = await GetAutoConnectIp();
            if (_ip == null)
            {
                return;
            }

            Connect(_ip, true);
        }

        /// <summary>
        /// First-load version of auto-connect. If the configured server cannot be resolved, a
        /// minimized window is shown again and the fastest recommended server becomes the default
        /// without connecting.
        /// </summary>
        private async Task CheckAutoConnect()
        {
            if (Settings.AutoConnect.Enabled)
            {
                IpInfoModel _ip = await GetAutoConnectIp();
                if (_ip != null)
                {
                    Connect(_ip, true);
                    return;
                }

                // can't connect to settings server, show the window
                if (Globals.State.Minimized)
                {
                    Globals.State.Minimized = false;
                    Window.GetWindow(this).Show();
                }
            }

            // default server
            CurrentServerB.Server = servers.GetFastestRecommended();
            CurrentServerB.Title = Localization.home_current_location_recommended;
        }

        /// <summary>
        /// The value "Fastest" picks the fastest server in the configured country. Any other value
        /// is looked up as a server IP, which can return null.
        /// </summary>
        private async Task<IpInfoModel> GetAutoConnectIp()
        {
            return (Settings.AutoConnect.Server == "Fastest")
                ? await servers.GetFastestByCountry(Settings.AutoConnect.Country, true)
                : servers.GetByIp(Settings.AutoConnect.Server);
        }
        #endregion

        /// <summary>
        /// Applies the menu choice when the drop-down closes. Pause 0 disconnects, and 5, 15 or 60
        /// also set the resume timer.
        /// </summary>
        private void OnDisconnectMenuClosed(object sender, EventArgs e)
        {
            var item = DisconnectCB.SelectedItem as DisconnectMenuItem;
            if (item != null)
            {
                Disconnect(item.Pause);
            }
        }

        private void OnQuickConnectHint(object sender, MouseButtonEventArgs e)
        {
            QuickConnectHB.IsOpen = true;
        }

        private void OnPowerButtonHint(object sender, MouseButtonEventArgs e)
        {
            PowerButtonHB.IsOpen = true;
        }

        /// <summary>
        /// Static, so the drop-down width is measured from its items only once per process, on the
        /// first time the menu opens.
        /// </summary>
        private static bool widthOk = false;
        private void OnDisconnectMenu(object sender, EventArgs e)
        {
            if (widthOk)
            {
                return;
            }
            widthOk = true;
            Helper.SetWidthFromItems(DisconnectCB);
        }
    }
}

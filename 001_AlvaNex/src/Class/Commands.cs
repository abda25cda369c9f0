/*
 * Defines routed commands for quitting, reopening the current window and logging out, each wired
 * to its handlers through a CommandBinding. Quit takes a QuitModifiers parameter. A test-mode
 * restart relaunches with the next culture, and FORCE disconnects and exits at once. Any other
 * value hides the UI and waits for the VPN to disconnect or the Servers thread to stop, then
 * exits, relaunching first for RESTART. Logout resets session state, shows the login page and
 * clears stored tokens and credentials.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using AlvaNex.Windows;

namespace AlvaNex.Class
{
    internal class Commands
    {
        public static RoutedCommand QuitCommand { get; set; } = new RoutedCommand("Quit", typeof(Commands));
        public static CommandBinding QuitBinding { get; private set; } = new CommandBinding(QuitCommand, QuitExecute, AlwaysCanExecute);

        public static RoutedCommand OpenApp { get; set; } = new RoutedCommand("Open", typeof(Commands));
        public static CommandBinding OpenAppBinding { get; private set; } = new CommandBinding(OpenApp, OpenAppExecute, AlwaysCanExecute);

        public static RoutedCommand Logout { get; set; } = new RoutedCommand("Logout", typeof(Commands));
        public static CommandBinding LogoutBinding { get; private set; } = new CommandBinding(Logout, LogoutExecute, LogoutCanExecute);



        /// <summary>
        /// Routing starts at the current window, so the binding must be registered on it or on an
        /// element it routes through.
        /// </summary>
        public static void Quit(QuitModifiers modifier = QuitModifiers.DEFAULT) => QuitCommand.Execute(modifier, Globals.State.CurrentWindow);

        private static void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static async void QuitExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Debug("QuitExecute() started");

            try
            {
                VpnConnector.Instance.SetKillSwitch(false);
            }
            catch
            {
                // баг с выгрузкой dll
            }

            // Set before any waiting, so that OpenAppExecute refuses to show a window while
            // quitting is under way.
            Globals.State.Shutdown = true;

            // Any parameter that is not a QuitModifiers, including null, is treated as DEFAULT.
            var _modifier = e.Parameter as QuitModifiers? ?? QuitModifiers.DEFAULT;

            // When Test.Restart reports that it handled the modifier, nothing else in this handler
            // runs.
            if (Test.Restart(_modifier))
                return;

            if (_modifier == QuitModifiers.RESTART && Globals.State.TestMode)   // Is in test mode
            {
                Log.Debug("Test mode restart");

                // Next culture
                string path = new System.IO.DirectoryInfo(Test.Path).Parent.FullName;
                // GetNextCulture returning null ends the test run instead of relaunching.
                string nextCulture = Cultures.GetNextCulture(Test.CultureCode);
                if (nextCulture != null)
                {
                    Log.Debug("Restart application with locale " + nextCulture);
                    ((App)Application.Current).PrepareToRestart();
                    // The new process gets "test", the parent folder of Test.Path and the next
                    // culture code as arguments before this process exits.
                    Process.Start(Application.ResourceAssembly.Location, "test " + path + " " + nextCulture);
                }
                else
                {
                    // Test finished
                    Log.Debug("Test finished");
                }

                Environment.Exit(0);

            }
            else if (_modifier == QuitModifiers.FORCE)  // Disconnect and quit immediately
            {
                Log.Debug("Force quit. Disconnect & Exit.");

                TrayIcon.Instance.Hide();

                try
                {
                    // Disconnect failures are ignored so that a forced quit still reaches the
                    // exit.
                    VpnConnector.Instance.Disconnect();
                }
                catch
                {
                }

                Helper.CloseAllWindows();

                Environment.Exit(0);
            }
            else
            {
                Log.Debug("Hide tray icon");
                TrayIcon.Instance.Hide();

                Log.Debug("Hide windows");
                // Windows are only hidden here, not closed, so they stay alive while the waits
                // below run.
                Helper.HideAllWindows();

                bool waited = false;

                bool connected = false;
                try
                {
                    connected = VpnConnector.Instance.IsConnected;
                }
                catch
                {
                }

                if (connected)
                {
                    Log.Debug("Active VPN connection found");
                    // waited records that the disconnect wait ran, so the Servers wait below is
                    // skipped.
                    waited = true;

                    Log.Debug("Call Disconnect()");
                    VpnConnector.Instance.Disconnect();

                    await Task.Run(() =>
                    {
                        Log.Debug("Waiting for disconnect...");
                        // 200 polls of 50 ms make the 10 second cap, and counter stays above zero
                        // only when the connection dropped before the cap.
                        int counter = 200;  // Continue waiting up to 10 seconds
                        while (VpnConnector.Instance.IsConnected && counter > 0)
                        {
                            counter--;
                            System.Threading.Thread.Sleep(50);
                        }

                        if (counter > 0 && Settings.General.Notifications)
                        {
                            Log.Debug("Disconnected! Waiting for notification...");
                            // The 1.6 second pause happens only when the disconnect finished in
                            // time and notifications are on.
                            System.Threading.Thread.Sleep(1600);    // For disconnect notification to be shown
                            Log.Debug("Wait end");
                        }
                        else
                        {
                            Log.Debug("Too long!");
                        }
                    });
                }

                if (!waited)
                {
                    await Task.Run(() =>
                    {
                        Log.Debug("Waiting for Servers thread...");
                        // 60 polls of 50 ms cap the wait on Servers.IsRunning at 3 seconds, and
                        // the quit goes on whether or not the thread stopped.
                        int counter = 60;  // Continue waiting up to 3 seconds
                        while (Servers.IsRunning && counter > 0)
                        {
                            counter--;
                            System.Threading.Thread.Sleep(50);
                        }
                    });
                }

                Log.Debug("Closing all windows");
                Helper.CloseAllWindows();

                if (_modifier == QuitModifiers.RESTART)
                {
                    Log.Debug("Restart application");
                    ((App)Application.Current).PrepareToRestart();
                    // Relaunches the same executable with no arguments, after the windows are
                    // closed and PrepareToRestart has run.
                    Process.Start(Application.ResourceAssembly.Location);
                }

                Log.Debug("Environment.Exit(0)");
                Environment.Exit(0);
            }
        }

        private static void OpenAppExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Debug("OpenAppExecute()");
            if (Globals.State.Shutdown)
            {
                Log.Debug("Shutdown state! Open canceled");
                return;
            }

            // With no current window there is nothing to show, so the command does nothing.
            if (Globals.State.CurrentWindow == null)
            {
                Log.Debug("Active window not found! Open canceled");
                return;
            }

            // A closed current window cannot be shown, so quit is requested instead of Open.
            if (Globals.State.CurrentWindow.IsClosed)
            {
                Log.Debug("Active window closed! Open canceled. Quiting...");
                Commands.Quit();
                return;
            }

            Log.Debug("Opening...");
            // Minimized is cleared before Open so that the state matches a visible window.
            Globals.State.Minimized = false;
            Globals.State.CurrentWindow.Open();
        }

        private static void LogoutCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static async void LogoutExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The logged flag is cleared and the VPN disconnected before the server list is
            // cleared and the login page is shown.
            Globals.Account.IsLogged = false;
            VpnConnector.Instance.Disconnect();
            Servers servers = await Servers.GetInstanceAsync();
            servers.Clear();

            Helper.HideAllWindows();

            // LogoutMode is set before the login page is shown.
            Globals.State.LogoutMode = true;
            StartWindow.Instance.ShowPage(StartWindow.Pages.LOGIN);

            // Log out
            await JalreVioApi.Instance.LogoutAsync(Globals.State.DeviceId);

            // Remove all cache data
            Settings.Vpn.Token = null;
            Settings.Vpn.RenewToken = null;
            Settings.Account.JwtToken = null;
            Settings.Account.RefreshToken = null;
            Settings.Account.UserId = null;

            // Credentials are cleared last, after the server logout request has completed and the
            // tokens have been reset.
            Globals.NordVpn.Login = null;
            Globals.NordVpn.Password = null;
        }
    }
}

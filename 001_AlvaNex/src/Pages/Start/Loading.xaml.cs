/*
 * Runs the startup authentication flow in two steps, using the stored JWT token or the credentials
 * just entered. First it initialises the VPN connector and authenticates; then it loads the server
 * list, closes the start window and selects the main window. Failures either show an error box,
 * whose Retry runs the same flow again, or send the user to the login or welcome page.
 * Globals.State flags steer it: TestMode skips authentication, Minimized suppresses progress
 * updates and starts the flow at initialization, and LogoutMode chooses the login page once.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using AlvaNex.Class.NordVpn;
using AlvaNex.Pages.Main;
using Localization = AlvaNex.Resources.Localization;
using AlvaNex.Windows;
using Log = AlvaNex.Class.Log;

namespace AlvaNex.Pages.Start
{
    /// <summary>
    /// Carries credentials into Loading through the constructor's untyped parameters argument.
    /// </summary>
    public class Auth
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        /// <summary>
        /// The start window that hosts this page
        /// </summary>
        private readonly StartWindow startWindow;
        private readonly Auth auth;
        /// <summary>
        /// Used only for the credential login path; its LastMessage supplies the error text for
        /// that path.
        /// </summary>
        private readonly APIClass api = new APIClass();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="window"></param>
        public Loading(StartWindow window, object parameters = null)
        {
            startWindow = window;
            InitializeComponent();
            // Any parameter that is null or not an Auth leaves auth null, which selects the
            // stored-token path.
            auth = parameters as Auth;
            FlowDirection = Settings.General.LanguageFlowDirection;
        }

        /// <summary>
        /// Set login progress bar value
        /// </summary>
        /// <param name="value"></param>
        private void SetProgress(int value)
        {
            // Progress is not drawn while the app runs minimized.
            if (!Globals.State.Minimized)
            {
                ProgressIndicator.Value = value;
            }
        }

        /// <summary>
        /// Besides the Loaded event, this is called directly with null arguments by Retry and
        /// OnInitialized, so it must not use sender or e.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Shows each error message in turn for visual snapshots, then opens the main window
            // without any authentication.
            if (Globals.State.TestMode)
            {
                startWindow.Screenshot("Start.Loading", new PdfParams { Orientation = PdfOrientation.LANDSCAPE });
                await Servers.InitAsync();

                ShowErrorBox(Localization.Localization.error_service_not_found);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Loading.Error.Service", new PdfParams { Row = 2 });
                ShowErrorBox(Localization.Localization.error_undefined);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Loading.Error.Undefined", new PdfParams { NewPage = false, Row = 4 });
                ShowErrorBox(Localization.Localization.error_vpn_unavailable);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Loading.Error.VpnUnavailable", new PdfParams { NewPage = false, Row = 6 });
                ShowErrorBox(Localization.Localization.error_internet_problem);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Loading.Error.Internet", new PdfParams { NewPage = false, Row = 8 });

                startWindow.Hide();
                MainWindow.Instance.Select();
                return;
            }
            Log.Debug("Loading.OnLoaded()");
            // get login and password (auth) if user has just submitted his credentials
            var _login = auth?.Login;
            var _password = auth?.Password;
            SetProgress(10);

            // Nothing to authenticate with: there is neither a newly entered password nor a saved
            // token.
            if (string.IsNullOrEmpty(_password) && string.IsNullOrEmpty(Settings.Account.JwtToken))
            {
                Log.Debug("Loading.GoToLoginPage()");
                GoToLoginPage();
                return;
            }

            // Progress<int> captures the UI synchronization context when it is created here, so
            // reports from the Task.Run work below update the bar on the UI thread.
            var _progressCallback = new Progress<int>(p => SetProgress(p));

            // If the connector cannot be initialised, the flow stops at an error box, and Retry
            // restarts from the top.
            if (!VpnConnector.Init())
            {
                ShowErrorBox(Localization.Localization.error_service_not_found);
                return;
            }
            VpnConnector.Instance.SetupClose();
            var _responseCode = HttpStatusCode.OK;
            string _errorMessage;

            // Both values are required; a password without a login falls through to the
            // stored-token check.
            if (!string.IsNullOrEmpty(_login) && !string.IsNullOrEmpty(_password))
            {
                await Task.Run(async () =>
                {
                    _responseCode = await api.LoginAsync(_login, _password, _progressCallback);
                });
                _errorMessage = api.LastMessage;
            }
            else
            {
                // The status comes from whichever API ran last. If the token check fails, its
                // status decides. If it succeeds, UpdateNordAccess's status replaces it, so a 503
                // from that call ends in the error box.
                var _success = await AccountHelper.CheckAuthAsync();
                _errorMessage = JalreVioApi.Instance.LastMessage;
                _responseCode = JalreVioApi.Instance.LastStatusCode;

                if (_success)
                {
                    SetProgress(30);
                    _success = await AccountHelper.UpdateNordAccess();
                    _errorMessage = ClientApi.Instance.LastMessage;
                    _responseCode = ClientApi.Instance.LastStatusCode;
                    SetProgress(60);
                }
            }

            // 200 continues, 500/503/504 offer a retry in the error box, and every other code
            // returns to a page via GoToLoginPage.
            switch (_responseCode)
            {
                case HttpStatusCode.OK:
                    Log.Debug("Login successful or JWT token already created");
                    var success = await Servers.InitAsync();
                    if (!success)
                    {
                        Log.Error("Cannot get the list of servers.");
                        ShowErrorBox(Localization.Localization.error_undefined);
                        return;
                    }
                    SetProgress(100);
                    // A short pause leaves the full progress bar visible before the window closes.
                    await Task.Run(() => Thread.Sleep(750));
                    startWindow.Close();
                    MainWindow.Instance.Select();
                    break;

                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    Log.Error(_errorMessage);
                    ShowErrorBox(_errorMessage);
                    break;

                default:
                    Log.Error(_errorMessage);
                    GoToLoginPage(_errorMessage);
                    break;
            }
        }

        private void ShowErrorBox(string message)
        {
            // The window is shown even when minimized, because the error box needs the user to
            // choose Retry or Quit.
            startWindow.Show();
            Commands.OpenApp.Execute(null, null);
            ErrorBox.Show(message);
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            OnLoaded(null, null);
        }

        private void OnQuitClick(object sender, RoutedEventArgs e)
        {
            Commands.Quit();
        }

        #region public methods

        /// <summary>
        /// If user not authorized go to login page
        /// </summary>
        private void GoToLoginPage(string message = null)
        {
            // A non-null auth means the credentials just submitted failed, so the user returns to
            // login with the error message. LogoutMode is cleared so it takes effect only once.
            if (auth != null || Globals.State.LogoutMode) // "Exit" menu item has been clicked or "Logout" button pressed
            {
                Globals.State.LogoutMode = false;
                LoginPage.Instance.Message = message;
                startWindow.ShowPage(StartWindow.Pages.LOGIN);
            }

            // otherwise display Welcome screen
            else
            {
                // The message is not shown on the welcome page.
                startWindow.ShowPage(StartWindow.Pages.LAUNCH);
            }
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            // When the app starts minimized, the flow begins as soon as the control is
            // initialized.
            if (Globals.State.Minimized)
            {
                OnLoaded(null, null);
            }
        }
        #endregion
    }
}

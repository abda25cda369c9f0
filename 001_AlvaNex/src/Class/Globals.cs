/*
 * Holds process-wide state in static instances: account flags, runtime state, fixed endpoints and
 * directories, and client API credentials. Other classes read and write these fields directly.
 */
using System;
using AlvaNex.Windows;

namespace AlvaNex.Class
{
    internal class Globals
    {
        public class AccountVars
        {
            public bool IsActive = false;
            public bool IsTrial = false;
            public bool IsSubscription = false;
            public bool IsLogged = false;
            public DateTime ExpiryTime;

            /// <summary>
            /// True whenever neither trial nor subscription is set, whatever IsActive or ExpiryTime
            /// hold.
            /// </summary>
            public bool IsExpired
            {
                get { return !IsTrial && !IsSubscription; }
            }
        }

        public class StateVars
        {
            public string Version = null;

            /// <summary>
            /// Only code in this assembly can replace the current window, and the Quit and Open
            /// commands act on it.
            /// </summary>
            public BaseWindow CurrentWindow { get; internal set; } = null;

            /// <summary>
            /// Set once quitting begins, and OpenAppExecute checks it to refuse reopening a window
            /// during shutdown.
            /// </summary>
            internal bool Shutdown = false;

            public bool Minimized = false;
            public bool TestMode = false;

            public bool LogoutMode = false;

            internal string DeviceId = null;
        }

        public class ConstSettings
        {
            public readonly string SiteUrl      = "https://www.vpnapp.example/";
            public readonly string[] ApiUrl     = { "https://api.vpnapp.example/api/", "https://api.vpnbackup.example/api/" };
            public readonly string UpdateXmlUrl = "https://assets.vpnapp.example/windows/VpnUpdate.xml";
            public readonly string OrderUrl     = "";
            public readonly string LogDirectory = "C:\\temp\\AlvaNexLogs\\";
        }

        public class NordVpnVars
        {
            /// <summary>
            /// Login and Password are reset to null on logout.
            /// </summary>
            public string Login = null;
            public string Password = null;

            public class ClientApiClass
            {
                public readonly string BaseURL = "https://api.netaltr.com/v1/";
                public readonly string XIdentity = "X_IDENTITY_PLACEHOLDER";
            }

            public ClientApiClass ClientApi = new ClientApiClass();
        }

        public static AccountVars Account   = new AccountVars();
        public static StateVars State       = new StateVars();
        public static ConstSettings Const   = new ConstSettings();

        public static NordVpnVars NordVpn   = new NordVpnVars();
    }
}

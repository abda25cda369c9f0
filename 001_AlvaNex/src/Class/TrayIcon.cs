/*
 * Shows one system-tray icon with a context menu whose entries forward to the main window or to
 * shared commands. The private constructor builds the icon, sets its image through State, and adds
 * menu items in a fixed order. OnMenuPopup then shows or hides items by their position, so that
 * order and those indexes must stay in step. Hide disposes the icon and sets a flag that makes
 * later State changes do nothing, and Create builds the instance through the lazy Instance
 * property.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace AlvaNex.Class
{
    internal class TrayIcon
    {
        private readonly NotifyIcon icon = null;
        private readonly ContextMenu menu = null;
        private static TrayIcon instance = null;
        private bool isDispose = true;


        private TrayIcon()
        {
            icon = new NotifyIcon()
            {
                Visible = true,
                Text = Resources.Localization.Localization.tray_icon_hint
            };

            // Must be cleared before State is set below, or the setter returns early and the icon
            // starts with no image.
            isDispose = false;
            State = IconStates.OFF;
            icon.DoubleClick += OnOpenClick;
            menu = new ContextMenu();
            AddMenuItem(Resources.Localization.Localization.menu_settings, OnSettingsClick);
            AddMenuItem(Resources.Localization.Localization.menu_logout, OnLogoutClick);
            AddMenuItem(Resources.Localization.Localization.onboarding_login_btn, OnLoginClick);
            AddMenuItem(Resources.Localization.Localization.tray_open_app, OnOpenClick);
            AddMenuItem(Resources.Localization.Localization.tray_connect, OnConnectClick);
            AddMenuItem(Resources.Localization.Localization.tray_disconnect, OnDisconnectClick);

            // The pause entry has no handler of its own; its three child items reuse
            // OnDisconnectClick and carry 5, 15 or 60 minutes in Tag.
            var pause = AddMenuItem(Resources.Localization.Localization.tray_pause_connection);
            AddMenuItem(Resources.Localization.Localization.tray_pause_for_5_mins, OnDisconnectClick, pause.MenuItems, 5);
            AddMenuItem(Resources.Localization.Localization.tray_pause_for_15_mins, OnDisconnectClick, pause.MenuItems, 15);
            AddMenuItem(Resources.Localization.Localization.tray_pause_for_1_hour, OnDisconnectClick, pause.MenuItems, 60);

            AddMenuItem(Resources.Localization.Localization.tray_app_quit, OnQuitClick);
            icon.ContextMenu = menu;
            menu.Popup += OnMenuPopup;

            menu.RightToLeft = Settings.General.LanguageFlowDirection == System.Windows.FlowDirection.RightToLeft ? RightToLeft.Yes : RightToLeft.No;
        }


        /// <summary>
        /// With no collection given, the item goes into the top-level menu; tag defaults to 0,
        /// which is what the plain Disconnect item passes on.
        /// </summary>
        private MenuItem AddMenuItem(string name, EventHandler handler = null, MenuItem.MenuItemCollection collection = null, int tag = 0)
        {
            var item = new MenuItem()
            {
                Text = name,
                Tag = tag,
            };

            if (handler != null) item.Click += handler;
            if (collection == null) collection = menu.MenuItems;
            collection.Add(item);

            return item;
        }


        /// <summary>
        /// Write-only; once Hide has run, any value is ignored, and an unknown value is logged
        /// while the current image is kept.
        /// </summary>
        public IconStates State { set {
                if (isDispose) return;

                switch (value)
                {
                    case IconStates.OFF:
                        icon.Icon = Properties.Resources.TrayIconOff;
                        break;
                    case IconStates.ON:
                        icon.Icon = Properties.Resources.TrayIconOn;
                        break;
                    default:
                        Log.Error("Invalid tray icon state");
                        break;
                }
            }
        }


        /// <summary>
        /// Runs each time the menu opens, so visibility follows the current login and VPN status;
        /// indexes 0 to 7 follow the order of the AddMenuItem calls in the constructor, and
        /// Settings, Logout and Login are always hidden here.
        /// </summary>
        private void OnMenuPopup(object sender, EventArgs e)
        {
            menu.MenuItems[0].Visible = false; // Settings
            menu.MenuItems[1].Visible = false; // Logout
            menu.MenuItems[2].Visible = false; // Login
            menu.MenuItems[3].Visible = true; // Open app
            // Connect shows only when the status is exactly DISCONNECTED, so during other states
            // it may be hidden even when Disconnect is hidden too.
            menu.MenuItems[4].Visible = Globals.Account.IsLogged && VpnConnector.Instance.Status == UserControls.VpnStatus.DISCONNECTED; // Connect
            menu.MenuItems[5].Visible = Globals.Account.IsLogged && VpnConnector.Instance.IsConnected; // Disconnect
            menu.MenuItems[6].Visible = Globals.Account.IsLogged && VpnConnector.Instance.IsConnected; // Pause
            menu.MenuItems[7].Visible = true; // Quit
        }

        private void OnConnectClick(object sender, EventArgs e)
        {
            // Clicks do nothing unless the current window is the main window.
            if (Globals.State.CurrentWindow is Pages.Main.MainWindow)
                (Globals.State.CurrentWindow as Pages.Main.MainWindow).Connect(null);
        }

        private void OnDisconnectClick(object sender, EventArgs e)
        {
            // Tag is 0 for the plain Disconnect item and the minutes for a pause item, e.g. 15 for
            // the second pause entry.
            if (Globals.State.CurrentWindow is Pages.Main.MainWindow)
                (Globals.State.CurrentWindow as Pages.Main.MainWindow).Disconnect((int)(sender as MenuItem).Tag);
        }

        private void OnOpenClick(object sender, EventArgs e)
        {
            Commands.OpenApp.Execute(null, Globals.State.CurrentWindow);
        }

        private void OnQuitClick(object sender, EventArgs e)
        {
            Commands.Quit(QuitModifiers.DEFAULT);
        }

        private void OnLoginClick(object sender, EventArgs e)
        {
        }

        private void OnLogoutClick(object sender, EventArgs e)
        {
            Commands.Logout.Execute(null, Globals.State.CurrentWindow);
        }

        private void OnSettingsClick(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// After this, the State setter returns at once; Instance keeps returning this same object.
        /// </summary>
        internal void Hide()
        {
            icon.Visible = false;
            icon.Icon = null;
            icon.Dispose();
            isDispose = true;
        }


        public static TrayIcon Instance { get {
                if (instance == null) instance = new TrayIcon();
                return instance;
            }
        }

        public static void Create()
        {
            // Discarding the property value only forces the constructor to run, which makes the
            // icon visible.
            _ = Instance;
        }
    }
}

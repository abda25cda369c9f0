/*
 * Keeps the application settings in one lazily loaded instance that is stored as indented JSON
 * through CacheFile, with one nested object for each group of settings. The first use of any
 * static group accessor loads the file; if reading or parsing throws or gives null, a default
 * instance is created and written back. Each group setter returns early when the value is
 * unchanged and otherwise calls Settings.Save, which rewrites the whole file. Token values are
 * kept only in the form returned by Crypto.Base64Protect and are converted back on every get.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace AlvaNex.Class
{
    class Settings
    {
        /// <summary>
        /// Cached instance; it stays null until Instance first runs.
        /// </summary>
        static Settings settings = null;
        /// <summary>
        /// Stays false while Json.NET fills the nested objects, because their setters call Save
        /// then; without this guard Save would serialize the still-null instance over the file.
        /// </summary>
        static bool init = false;

        public const string acFASTEST = "Fastest"; //AutoConnect Server option

        static Settings Instance
        {
            get
            {
                // Loading happens only once; later calls return the cached object.
                if (settings == null)
                {
                    try
                    {
                        init = false;
                        // Params() with its empty default content is used here only to name the
                        // file to read.
                        settings = JsonConvert.DeserializeObject<Settings>(CacheFile.Read(Params()));
                        init = true;

                        // A "null" JSON document deserializes to null, so throwing sends it down
                        // the same default path as a failed read or parse.
                        if (settings == null) throw new Exception();
                    }
                    catch
                    {
                        settings = new Settings();
                        // Set before Save, which would otherwise return without writing the new
                        // defaults.
                        init = true;
                        Save();
                    }
                }

                return settings;
            }
        }

        public static void Save()
        {
            // Any setter that runs before Instance has finished loading or creating the settings
            // writes nothing.
            if (!init) return;

            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            CacheFile.Write(Params(json));
        }

        /// <summary>
        /// Gives both reads and writes the same file name and the Crypt = false flag; only writes
        /// pass real content.
        /// </summary>
        private static CacheParams Params(string content = "")
        {
            return new CacheParams() { Filename = AppDataPath.SETTINGS, Content = content, Crypt = false };
        }

        /// <summary>
        /// Each accessor goes through Instance, so touching any group first loads the file.
        /// </summary>
        public static SettingsAutoConnect AutoConnect { get { return Instance.AutoConnectSettings; } }
        public static SettingsFirstLaunch FirstLaunch { get { return Instance.FirstLaunchSettings; } }
        public static SettingsGeneral General { get { return Instance.GeneralSettings; } }
        public static SettingsPrivacy Privacy { get { return Instance.PrivacySettings; } }
        public static SettingsAccount Account { get { return Instance.AccountSettings; } }
        public static SettingsVpn Vpn { get { return Instance.VpnSettings; } }

        /// <summary>
        /// Public fields so Json.NET writes them; a group that is missing from the file keeps these
        /// defaults.
        /// </summary>
        public SettingsAutoConnect AutoConnectSettings = new SettingsAutoConnect();
        public SettingsFirstLaunch FirstLaunchSettings = new SettingsFirstLaunch();
        public SettingsGeneral GeneralSettings = new SettingsGeneral();
        public SettingsPrivacy PrivacySettings = new SettingsPrivacy();
        public SettingsAccount AccountSettings = new SettingsAccount();
        public SettingsVpn VpnSettings = new SettingsVpn();
    }

    public class SettingsAutoConnect
    {
        bool _enabled = false;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // An unchanged value causes no write, and the same guard appears in every setter
                // below.
                if (value == _enabled) return;
                _enabled = value;
                Settings.Save();
            }
        }

        string _country = "United States";
        public string Country
        {
            get { return _country; }
            set
            {
                if (value == _country) return;
                _country = value;
                Settings.Save();
            }
        }

        /// <summary>
        /// The default server is the acFASTEST option rather than a named server.
        /// </summary>
        string _server = Settings.acFASTEST;
        public string Server
        {
            get { return _server; }
            set
            {
                if (value == _server) return;
                _server = value;
                Settings.Save();
            }
        }
    }

    public class SettingsFirstLaunch
    {
        bool _onboarding = true;
        public bool Onboarding
        {
            get { return _onboarding; }
            set
            {
                if (value == _onboarding) return;
                _onboarding = value;
                Settings.Save();
            }
        }

        bool _hint = true;
        public bool Hint
        {
            get { return _hint; }
            set
            {
                if (value == _hint) return;
                _hint = value;
                Settings.Save();
            }
        }
    }

    public class SettingsGeneral
    {
        bool _launchOnStartUp = true;
        public bool LaunchOnStartup
        {
            get { return _launchOnStartUp; }
            set
            {
                if (value == _launchOnStartUp) return;
                _launchOnStartUp = value;
                Settings.Save();
            }
        }

        bool _minimized = true;
        public bool Minimized
        {
            get { return _minimized; }
            set
            {
                if (value == _minimized) return;
                _minimized = value;
                Settings.Save();
            }
        }

        bool _notifications = true;
        public bool Notifications
        {
            get { return _notifications; }
            set
            {
                if (value == _notifications) return;
                _notifications = value;
                Settings.Save();
            }
        }

        bool _logging = false;
        public bool Logging
        {
            get { return _logging; }
            set
            {
                if (value == _logging) return;
                _logging = value;
                Settings.Save();
            }
        }

        /// <summary>
        /// The default is the two-letter code of the installed UI culture, for example "en".
        /// </summary>
        string _language = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        public string Language
        {
            get
            {
                // In test mode with Test.Run set, this returns Test.CultureCode, while the setter
                // still compares against and stores only _language.
                return (Globals.State.TestMode && Test.Run) ? Test.CultureCode : _language;
            }
            set
            {
                if (value == _language) return;
                _language = value;
                Settings.Save();
            }
        }

        /// <summary>
        /// It is derived from Language on each get, so it is left out of the JSON.
        /// </summary>
        [JsonIgnore]
        public CultureInfo LanguageCulture
        {
            get
            {
                // A new CultureInfo is built on every call, and a Language that is not a valid
                // culture name makes the constructor throw.
                return new CultureInfo(Language);
            }
        }

        [JsonIgnore]
        public System.Windows.FlowDirection LanguageFlowDirection
        {
            get
            {
                // For example, "ar" gives RightToLeft and "en" gives LeftToRight.
                return LanguageCulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            }
        }
    }

    public class SettingsPrivacy
    {
        bool _internetKill = false;
        public bool InternetKill
        {
            get { return _internetKill; }
            set
            {
                if (value == _internetKill) return;
                _internetKill = value;
                Settings.Save();
            }
        }

        bool _lanInvisibility = false;
        public bool LanInvisibility
        {
            get { return _lanInvisibility; }
            set
            {
                if (value == _lanInvisibility) return;
                _lanInvisibility = value;
                Settings.Save();
            }
        }

        bool _appKill = false;
        public bool AppKill
        {
            get { return _appKill; }
            set
            {
                if (value == _appKill) return;
                _appKill = value;
                Settings.Save();
            }
        }
    }

    public class SettingsAccount
    {
        string _login = null;
        public string Login
        {
            get { return _login; }
            set
            {
                if (value == _login) return;
                _login = value;
                Settings.Save();
            }
        }

        string _userId;
        public string UserId
        {
            get { return _userId; }
            set
            {
                if (value == _userId) return;
                _userId = value;
                Settings.Save();
            }
        }

        /// <summary>
        /// A private property marked JsonProperty, so the protected value is written to the file
        /// while the public JwtToken is ignored.
        /// </summary>
        [JsonProperty]
        string JwtTokenP { get; set; }

        [JsonIgnore]
        public string JwtToken
        {

            get
            {
                return Crypto.Base64Unprotect(JwtTokenP);
            }
            set
            {
                // The new value is protected first and compared in that form, so a save happens
                // only when the stored string would change.
                string vp = Crypto.Base64Protect(value);

                if (vp != JwtTokenP)
                {
                    JwtTokenP = vp;
                    Settings.Save();
                }
            }
        }

        /// <summary>
        /// Stored like JwtTokenP: only the protected form goes to JSON.
        /// </summary>
        [JsonProperty]
        string RefreshTokenP { get; set; }

        [JsonIgnore]
        public string RefreshToken
        {

            get
            {
                return Crypto.Base64Unprotect(RefreshTokenP);
            }
            set
            {
                string vp = Crypto.Base64Protect(value);

                if (vp != RefreshTokenP)
                {
                    RefreshTokenP = vp;
                    Settings.Save();
                }
            }
        }
    }

    public class SettingsVpn
    {
        /// <summary>
        /// Same pattern: the protected form is serialized and Token converts it on access.
        /// </summary>
        [JsonProperty]
        string TokenP { get; set; }

        [JsonIgnore]
        public string Token
        {

            get
            {
                return Crypto.Base64Unprotect(TokenP);
            }
            set
            {
                string vp = Crypto.Base64Protect(value);

                if (vp != TokenP)
                {
                    TokenP = vp;
                    Settings.Save();
                }
            }
        }

        [JsonProperty]
        string RenewTokenP { get; set; }

        [JsonIgnore]
        public string RenewToken
        {

            get
            {
                return Crypto.Base64Unprotect(RenewTokenP);
            }
            set
            {
                // Same rule as the other tokens: it is protected, compared with RenewTokenP, and
                // saved only on a difference.
                string vp = Crypto.Base64Protect(value);

                if (vp != RenewTokenP)
                {
                    RenewTokenP = vp;
                    Settings.Save();
                }
            }
        }
    }
}

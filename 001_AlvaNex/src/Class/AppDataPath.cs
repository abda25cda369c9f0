/*
 * Resolves file and folder paths under a per-user local application data folder, and creates the
 * root and its two subfolders on first use. Every path request goes through Get, which runs the
 * folder check once per process before joining the requested name to the root.
 */
using System.IO;

namespace AlvaNex.Class
{
    internal class AppDataPath
    {
        internal static readonly string STATE        = "StateValue1.xml";
        internal static readonly string KILL_LIST    = "AppKillList.xml";
        internal static readonly string SERVER_LIST  = "RecentServerList.xml";
        internal static readonly string BUNDLES      = "Bundles.cache";
        internal static readonly string FAVORITES    = "Favorites.cache";
        internal static readonly string RECOMMENDED  = "Recommended.cache";
        /// <summary>
        /// INSIGHTS and APPKILLPATH end with a backslash because they name subfolders, and APPKILL
        /// nests its file inside APPKILLPATH, so Get(APPKILL) gives
        /// "&lt;LocalAppData&gt;\AlvaNex\AppKill\List.json".
        /// </summary>
        internal static readonly string INSIGHTS     = "Ips\\";
        internal static readonly string RECENT       = "Recent.xml";
        internal static readonly string SETTINGS     = "Settings.json";
        internal static readonly string APPKILLPATH  = "AppKill\\";
        internal static readonly string APPKILL      = APPKILLPATH + "List.json";

        private static readonly string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "AlvaNex");

        private static bool isChecked = false;

        /// <summary>
        /// Returns the root folder when fileName is null, otherwise the file path under it, e.g.
        /// Get(BUNDLES) gives "&lt;LocalAppData&gt;\AlvaNex\Bundles.cache".
        /// </summary>
        public static string Get(string fileName = null)
        {
            CheckDirectories();
            if (fileName == null)
            {
                return path;
            }

            return Path.Combine(path, fileName);
        }

        private static void CheckDirectories()
        {
            // isChecked is set whatever CreateDirectory returns, so after the first call no later
            // call checks or creates the folders again.
            if (isChecked)
                return;

            CreateDirectory(path);
            CreateDirectory(Path.Combine(path, INSIGHTS));
            CreateDirectory(Path.Combine(path, APPKILLPATH));

            isChecked = true;
        }

        /// <summary>
        /// Returns false instead of throwing when the folder cannot be checked or created, and
        /// returns true for a folder that already exists. The parameter hides the static path
        /// field.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            try
            {
                if (!d.Exists)
                {
                    d.Create();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}

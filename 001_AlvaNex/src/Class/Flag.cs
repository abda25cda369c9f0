/*
 * Maps country codes to flag images held as application resources, and caches each image it finds.
 * A code is lowercased and checked against a fixed list, then uppercased into a resource key, so
 * "gb" gives "Flag.GB".
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace AlvaNex.Class
{
    /// <summary>
    /// Список кодов для используемых флагов см. AlvaNex/Resources/Flags.xaml
    /// </summary>
    internal class Flag
    {
        /// <summary>
        /// Keyed by the code exactly as passed in, so "gb" and "GB" get separate entries for the
        /// same resource.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> cache = new Dictionary<string, ImageSource>();

        private static readonly List<string> codes = new List<string>
        {
            "ae", "at", "au", "be", "ca", "ch", "de", "dk", "es", "fr", "gb", "ie", "nl", "no", "se", "sg", "uk", "us", "bg", "hr", "cz", "fi", "hu", "il", "it", "jp", "mx", "pl", "pt", "ro", "rs", "sk", "tr", "hk"
        };

        public static ImageSource GetImage(string code)
        {
            if (cache.ContainsKey(code))
            {
                return cache[code];
            }
            else
            {
                string sourceId = GetResourceId(code);
                // Codes outside the list return null and leave the cache untouched.
                if (sourceId == null)
                {
                    return null;
                }

                // A missing resource makes FindResource throw, and that null result is not cached,
                // so the lookup runs again on the next call.
                try
                {
                    var image = Application.Current.FindResource(sourceId) as ImageSource;
                    cache.Add(code, image);
                    return image;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static string GetResourceId(string code)
        {
            if (!codes.Contains(code.ToLower()))
                return null;
            return "Flag." + code.ToUpper();
        }

    }
}

/*
 * Reads and writes single cache files under the app data folder, with optional encryption through
 * Crypto and optional expiry by age. A failed read becomes null, and a failed write does nothing.
 */
using System;
using System.IO;

namespace AlvaNex.Class
{
    internal class CacheParams
    {
        public string Filename = null;
        public string Content = null;
        /// <summary>
        /// Ttl is counted in hours, and zero or any negative value turns expiry off.
        /// </summary>
        public int Ttl = -1;    // Time to live
        public bool Crypt = true;   // Encrypt
    }
    
    internal static class CacheFile
    {
        public static string Read(CacheParams cp)
        {
            string path = AppDataPath.Get(cp.Filename);
            try
            {
                // Age is measured from the file's last write time, so Ttl 24 with a file written
                // 30 hours ago returns null. Test mode skips expiry.
                if (cp.Ttl > 0 && !Globals.State.TestMode)
                {
                    var date = File.GetLastWriteTime(path);
                    var diff = DateTime.Now.Subtract(date);
                    if (diff.TotalHours >= cp.Ttl)
                        return null;     // TTL Expired. Need to renew data
                }

                // Crypt must match the value used when the file was written, because unprotecting
                // plain text throws and so returns null.
                if (cp.Crypt)
                {
                    return Crypto.Unprotect(File.ReadAllBytes(path));
                }

                return File.ReadAllText(path);
            }
            catch
            {
                return null;
            }

        }

        public static void Write(CacheParams cp)
        {
            string path = AppDataPath.Get(cp.Filename);
            try
            {
                if (cp.Crypt)
                {
                    File.WriteAllBytes(path, Crypto.Protect(cp.Content));
                }
                else
                {
                    File.WriteAllText(path, cp.Content);
                }
            }
            catch
            {
            }
        }
    }
}

/*
 * Keeps the last use time, in UTC, of up to Max addresses, loaded from an unencrypted cache file
 * when the type is first used. Update stamps an address, evicts the oldest entries until Max
 * remain, then rewrites the whole file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvaNex.Class
{
    class Recent
    {
        static readonly Dictionary<string, DateTime> list = Load();
        public static readonly int Max = 5;
        public static object List => list;

        #region methods
        public static void Update(string ip)
        {
            list[ip] = DateTime.UtcNow;
            // A loop rather than one removal, because a loaded file may already hold more than Max
            // entries.
            while (list.Count > Max)
            {
                // Aggregate keeps the pair with the earlier time, so the key with the oldest stamp
                // is evicted; e.g. a sixth address pushes out the least recent one.
                string key = list.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
                list.Remove(key);
            }
            Save();
        }

        public static DateTime? GetTime(string ip)
        {
            if (list.ContainsKey(ip))
                return list[ip];
            return null;
        }
        #endregion

        #region cache
        static Dictionary<string, DateTime> Load()
        {
            try
            {
                // A missing, unreadable or empty file, or one holding JSON null, yields an empty list.
                return JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(CacheFile.Read(Params())) ?? new Dictionary<string, DateTime>();
            }
            catch
            {
                return new Dictionary<string, DateTime>();
            }
        }

        static void Save()
        {
            var content = JsonConvert.SerializeObject(list);
            CacheFile.Write(Params(content));
        }

        /// <summary>
        /// Reads pass no content, so the default empty string is only used there.
        /// </summary>
        static CacheParams Params(string content = "")
        {
            return new CacheParams { Filename = AppDataPath.RECENT, Content = content, Crypt = false };
        }
        #endregion cache
    }
}

/*
 * Appends timestamped, level-filtered messages to one log file per process run, with the file name
 * fixed from the UTC time at which the type was initialised. Setting Level prepares or removes the
 * log directory. Every write failure is swallowed, so logging never throws to callers.
 */
using System;
using System.IO;
using static AlvaNex.Class.Globals;
using System.Text.RegularExpressions;

namespace AlvaNex.Class {
    static class Log {
        private static readonly string filename;

        private static LogLevel _level = LogLevel.DISABLED;
        public static LogLevel Level { get => _level; set {
                _level = value;
                // Each assignment checks the directory again: DISABLED passes it to
                // RemoveDirectory, and any other level passes it to CheckDirectory.
                ManageDirectory();
            } }


        static Log() {
            string dt = DateTime.UtcNow.ToString("yyyy.MM.dd-HH.mm.ss.ff");
            filename = $"log.{dt}.txt";
        }

        private static void ManageDirectory() {
            if (Level == LogLevel.DISABLED) {
                Helper.RemoveDirectory(Const.LogDirectory);

            } else {
                Helper.CheckDirectory(Const.LogDirectory);
            }
        }
      
        public static void Debug(string message) => Out("DBG", LogLevel.DEBUG, message);
        public static void Info(string message) => Out("INF", LogLevel.INFO, message);
        public static void Error(string message) => Out("ERR", LogLevel.ERROR, message);
        public static void Warning(string message) => Out("WRN", LogLevel.WARNING, message);

        private static void Out(string type, LogLevel requested, string message) {
            // A message is dropped when its level's enum value is greater than the current Level.
            if (requested > Level) return;

            try {
                string msg = ReplaceNord(message);
                string dt = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss.fff");
                string sout = dt + ":" + type + ":" + msg + "\n";
                File.AppendAllText(Const.LogDirectory + filename, sout);
            }
            catch {
            }
        }

        /// <summary>
        /// The match ignores letter case, so every occurrence of the pattern in any casing becomes
        /// the same fixed replacement before the line is written.
        /// </summary>
        private static string ReplaceNord(string message) {
            var pattern = "nord";
            var replacement = "HBVL";
            var rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            return rgx.Replace(message, replacement);
        }
    }
}

/*
 * Keeps a persisted list of applications, keyed by name, whose running processes can be terminated
 * on demand. The singleton loads the list from a JSON cache file on first access, then loads each
 * entry's icon from a PNG stored under the entry's name. Add and Remove rewrite the whole JSON
 * file and the matching PNG only when the list actually changed. Kill, gated by a privacy setting,
 * asks WMI for the running processes and kills each one whose executable path equals a listed
 * path.
 */
using System;
using AlvaNex.Models;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Management;

namespace AlvaNex.Class {
    class AppKillList {
        /// <summary>
        /// Created lazily by Instance. Init only touches Instance, so the load runs when Init is
        /// called rather than on first use.
        /// </summary>
        private static AppKillList instance;

        public ObservableCollection<AppKill> List { get; private set; }
        public static AppKillList Instance {
            get {
                return instance ?? (instance = new AppKillList());
            }
        }

        public static void Init() {
            _ = Instance;
        }

        private AppKillList() {
            List = Load();
        }

        /// <summary>
        /// Any failure gives an empty list instead of an exception, whether the cache is
        /// unreadable, the JSON is bad or a null result makes the foreach throw. Each entry's Icon
        /// is then set from its PNG, replacing whatever the JSON held, and is null when that file
        /// cannot be read.
        /// </summary>
        private ObservableCollection<AppKill> Load() {
            try {
                var apps = JsonConvert.DeserializeObject<ObservableCollection<AppKill>>(CacheFile.Read(Params()));
                foreach (var _app in apps) {
                    _app.Icon = LoadIcon(_app.Name);
                }
                return apps;
            }
            catch {
                return new ObservableCollection<AppKill>();
            }
        }

        /// <summary>
        /// Writes the whole list each time, unencrypted, through the same cache file that Load
        /// reads.
        /// </summary>
        private void Save() {
            var content = JsonConvert.SerializeObject(List);
            CacheFile.Write(Params(content));
        }

        /// <summary>
        /// Entries are matched by Name. A new name is appended. An existing name with a different
        /// Path takes the new path and icon. The same name with the same path changes nothing, so
        /// no file is written.
        /// </summary>
        public void Add(AppKill app) {
            var existing = List.Where(_app => _app.Name == app.Name).FirstOrDefault();

            var change = false;

            if (existing == null) {
                change = true;

                List.Add(app);
            } else {
                if (existing.Path != app.Path) {
                    change = true;

                    existing.Path = app.Path;
                    existing.Icon = app.Icon;
                }
            }

            if (change) {
                Save();
                // The icon file is named after the entry, so an updated entry overwrites its
                // earlier PNG.
                SaveIcon(app.Name, app.Icon);
            }
        }

        public void Kill() {
            if (!Settings.Privacy.AppKill) return;

            // Each WMI row supplies id, name and executable path, but only the path is used for
            // matching, with exact, case-sensitive string equality.
            var query = "SELECT * FROM Win32_Process";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query )) {
                using (var results = searcher.Get()) {
                    var runnings = results.Cast<ManagementObject>().Select(x => new { Id = (uint)x["ProcessId"], Name = (string)x["Name"], Path = (string)x["ExecutablePath"] });
                    foreach (var _toKill in List) {
                        var commonProcess = runnings.Where(_p => _p.Path == _toKill.Path);
                        foreach (var p in commonProcess) {
                            try {
                                // Opening or killing throws if the process has already exited or
                                // cannot be accessed. The exception is swallowed so the remaining
                                // matches are still tried.
                                using (var process = Process.GetProcessById((int)p.Id)) {
                                    process.Kill();
                                }
                            } catch {
                                //process was not running
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When no entry has the name, FirstOrDefault gives null and Remove returns false, so
        /// nothing is saved or deleted.
        /// </summary>
        public void Remove(string name) {
            var remove = List.Where(_app => _app.Name == name).FirstOrDefault();

            if (List.Remove(remove)) {
                Save();
                RemoveIcon(name);
            }
        }

        private void RemoveIcon(string name) {
            try {
                var path = GetIconPath(name);
                File.Delete(path);

            }
            catch {
            }
        }

        private void SaveIcon(string name, BitmapSource icon) {
            try {
                var path = GetIconPath(name);
                // Create truncates, so a smaller PNG written over a larger one leaves no old bytes.
                using (var fileStream = new FileStream(path, FileMode.Create)) {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(icon));
                    encoder.Save(fileStream);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit, so the PNG is not left open and SaveIcon or
        /// RemoveIcon can later replace or delete it. A missing file or a path the Uri constructor
        /// rejects makes this return null.
        /// </summary>
        private BitmapSource LoadIcon(string name) {
            try {
                var path = GetIconPath(name);

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                return bitmap;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// The entry name goes straight into the file name: an entry named "app" maps to the
        /// APPKILLPATH prefix followed by "app.png".
        /// </summary>
        private string GetIconPath(string name) {
            return AppDataPath.Get(AppDataPath.APPKILLPATH + name + ".png");
        }

        /// <summary>
        /// Reads pass no content, so Content keeps the empty default. Writes pass the serialized
        /// list.
        /// </summary>
        private CacheParams Params(string content = "") {
            return new CacheParams() { Filename = AppDataPath.APPKILL, Content = content, Crypt = false };
        }

        /// <summary>
        /// Matches by executable path, unlike Add and Remove, which match by name.
        /// </summary>
        internal bool Contains(string path) {
            return List.Where( _app => _app.Path == path).Count() > 0;
        }
    }

    
}

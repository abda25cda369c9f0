/*
 * Represents an application entry whose name and path serialize to JSON, while its icon and
 * selection flag are excluded from JSON. Only setting Selected raises PropertyChanged, and it does
 * so even when the value is unchanged.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace AlvaNex.Class {
    public class AppKill : INotifyPropertyChanged {
        private bool selected;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name { get; set; }
        public string Path { get; set; }

        [JsonIgnore]
        public BitmapSource Icon { get; set; }

        [JsonIgnore]
        public bool Selected {
            get {
                return selected;
            }
            set {
                selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Selected passes its own name explicitly, so CallerMemberName supplies the name only when
        /// a caller omits it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

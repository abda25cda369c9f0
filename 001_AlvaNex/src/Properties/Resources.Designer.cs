namespace AlvaNex.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // The tray icons are blank placeholders.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AlvaNex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Icon TrayIconOff {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("TrayIconOff")));
            }
        }
        
        internal static System.Drawing.Icon TrayIconOn {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("TrayIconOn")));
            }
        }
    }
}

using System.Windows;
using AlvaNex.Resources.Localization;

namespace AlvaNex.Pages.Main.Menu
{
    /// <summary>
    /// Pages inside the menu.
    /// </summary>
    public enum MenuPages
    {
        ACCOUNTINFO,
        AUTOCONNECT,
        PRIVACY,
        SETTINGS
    }
}

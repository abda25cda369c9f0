/*
 * Routes mouse clicks on hint images in this resource dictionary to the SettingsItem they are
 * bound to.
 */
using AlvaNex.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaNex.Resources
{
    /// <summary>
    /// Логика взаимодействия для Buttons.xaml
    /// </summary>
    public partial class Buttons : ResourceDictionary
    {
        /// <summary>
        /// Expects sender to be an Image whose DataContext is a SettingsItem.
        /// </summary>
        private void OnHintClick(object sender, MouseButtonEventArgs e)
        {
            ((sender as Image).DataContext as SettingsItem).OnHintClick(sender, e);
        }
    }
}

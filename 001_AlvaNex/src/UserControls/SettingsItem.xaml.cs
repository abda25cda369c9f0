/*
 * A settings row whose hint icon opens a popup. Applying the template finds the HintIcon image and
 * collapses it when Hint is empty; a click on it fills the shared HintBox with this row's texts
 * and opens it at the pointer. SetHintBox must run before any click, since HintBox starts null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlvaNex.Properties;

namespace AlvaNex.UserControls
{
    public class SettingsItem : ContentControl
    {
        #region Properties

        public string Title { get; set; }
        public string Data { get; set; }
        public string HintTitle { get; set; }
        public string Hint { get; set; }
        public string Hint2 { get; set; }

        #endregion

        #region Fields

        private Image HintIcon;
        public HintBox HintBox;

        #endregion

        #region Constructors

        public SettingsItem()
        {
            DataContext = this;
            IsEnabledChanged += OnEnabledChanged;
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                HintIcon = Template.FindName("HintIcon", this) as Image;
                // If the template lacks an element named HintIcon, the cast gives null and the
                // exception here is caught, leaving HintIcon null.
                HintIcon.Visibility = string.IsNullOrEmpty(Hint) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Opacity drops to 0.3 when disabled; only the direct visual children, usually the
            // template root, get the new IsEnabled value.
            Opacity = IsEnabled ? 1 : 0.3;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
            {
                if (VisualTreeHelper.GetChild(this, i) is UIElement element)
                    element.IsEnabled = IsEnabled;
            }
        }

        /// <summary>
        /// Gives every settings row of the panel the page's hint popup.
        /// </summary>
        public static void SetHintBox(Panel rows, HintBox hintBox)
        {
            foreach (SettingsItem _item in rows.Children.OfType<SettingsItem>())
            {
                _item.HintBox = hintBox;
            }
        }

        public void OnHintClick(object sender, MouseButtonEventArgs ea)
        {
            // The pointer position is taken relative to the clicked image, then turned into screen
            // coordinates through HintIcon.
            Point point = HintIcon.PointToScreen(ea.GetPosition(sender as Image));
            HintBox.SetPosition(point);
            HintBox.Title = HintTitle;
            HintBox.Text = Hint;
            HintBox.Text2 = Hint2;
            HintBox.IsOpen = true;
        }

        #endregion
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// Title bar of the window template (part MainTB): the window's title, minimize and close.
    /// </summary>
    public partial class TitleBar : UserControl
    {
        #region Fields

        /// <summary>
        /// Set by the owning window; invoked by the close button. A window that sets none (the
        /// test window) is closed by the button itself.
        /// </summary>
        public RoutedEventHandler Close;

        /// <summary>
        /// Set by the owning window; invoked by the minimize button, which otherwise minimizes
        /// the window itself.
        /// </summary>
        public RoutedEventHandler Minimize;

        #endregion

        #region Properties

        /// <summary>
        /// Whether the minimize button is shown.
        /// </summary>
        public bool Minimized
        {
            get => MinimizeB.Visibility == Visibility.Visible;
            set => MinimizeB.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Constructors

        public TitleBar()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            if (Minimize != null)
                Minimize(this, e);
            else
                Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            if (Close != null)
                Close(this, e);
            else
                Window.GetWindow(this).Close();
        }

        /// <summary>
        /// The buttons handle their own mouse down, so only a press on the bar itself drags.
        /// </summary>
        private void OnDrag(object sender, MouseButtonEventArgs e)
        {
            Window.GetWindow(this)?.DragMove();
        }

        #endregion
    }
}

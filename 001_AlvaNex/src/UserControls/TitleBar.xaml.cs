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
        /// Set by the owning window; invoked by the close button.
        /// </summary>
        public RoutedEventHandler Close;

        /// <summary>
        /// Set by the owning window; invoked by the minimize button.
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
            Minimize?.Invoke(this, e);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(this, e);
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

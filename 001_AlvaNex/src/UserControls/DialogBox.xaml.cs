using System.Windows;
using System.Windows.Controls;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// A message with Retry and Quit buttons, hidden until shown.
    /// </summary>
    public partial class DialogBox : UserControl
    {
        #region Events

        public event RoutedEventHandler Retry;
        public event RoutedEventHandler Quit;

        #endregion

        #region Constructors

        public DialogBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void Show(string message)
        {
            MessageTB.Text = message;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The box is hidden before Retry is raised, so a new failure can show it again.
        /// </summary>
        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            Retry?.Invoke(this, e);
        }

        private void OnQuitClick(object sender, RoutedEventArgs e)
        {
            Quit?.Invoke(this, e);
        }

        #endregion
    }
}

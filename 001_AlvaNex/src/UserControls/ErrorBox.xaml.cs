using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// An error message box, hidden until shown: a small one for field errors and a big one
    /// that may close itself after some seconds.
    /// </summary>
    public partial class ErrorBox : UserControl
    {
        #region Fields

        private readonly DispatcherTimer closeTimer;

        #endregion

        #region Constructors

        public ErrorBox()
        {
            InitializeComponent();
            closeTimer = new DispatcherTimer();
            closeTimer.Tick += (_s, _a) => Close();
        }

        #endregion

        #region Methods

        public void Show(string message)
        {
            SetMessage(message, new Thickness(8, 4, 8, 4), 12);
        }

        /// <summary>
        /// seconds above 0 closes the box after that many seconds; 0 keeps it until Close.
        /// </summary>
        public void ShowBig(string message, int seconds)
        {
            SetMessage(message, new Thickness(16, 12, 16, 12), 16);
            if (seconds > 0)
            {
                closeTimer.Interval = TimeSpan.FromSeconds(seconds);
                closeTimer.Start();
            }
        }

        public void Close()
        {
            closeTimer.Stop();
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A new message cancels the pending close of the previous one.
        /// </summary>
        private void SetMessage(string message, Thickness padding, double fontSize)
        {
            closeTimer.Stop();
            MessageTB.Text = message;
            MessageTB.FontSize = fontSize;
            BoxB.Padding = padding;
            Visibility = Visibility.Visible;
        }

        #endregion
    }
}

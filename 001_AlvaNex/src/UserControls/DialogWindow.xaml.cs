using AlvaNex.Class;
using System.Windows;
using System.Windows.Controls;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// A dialog shown inside a window's Dialog grid (BaseWindow.DialogShow): a title, a close
    /// button and the content, which gets this control as its Parent.
    /// </summary>
    public partial class DialogWindow : ContentControl
    {
        #region Fields

        /// <summary>
        /// Invoked by the close button and by the content when it is done; BaseWindow.DialogShow
        /// adds the handler that removes the dialog.
        /// </summary>
        public RoutedEventHandler Close;

        /// <summary>
        /// Invoked once when the dialog is loaded in test mode.
        /// </summary>
        public RoutedEventHandler OnTest;

        #endregion

        #region Properties

        /// <summary>
        /// Read by the template when it is applied, so it is set before the dialog is shown.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Centres the dialog vertically in the window; otherwise it sits at the top.
        /// </summary>
        public bool Center
        {
            get => VerticalAlignment == VerticalAlignment.Center;
            set => VerticalAlignment = value ? VerticalAlignment.Center : VerticalAlignment.Top;
        }

        #endregion

        #region Constructors

        public DialogWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(this, e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            if (Globals.State.TestMode)
            {
                OnTest?.Invoke(this, e);
            }
        }

        #endregion
    }
}

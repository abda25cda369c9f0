/*
 * Holds a text box and a password box in one frame, with the isPassword flag choosing which is
 * visible and which one Text reads and writes. Enter is forwarded as EnterPressed, and Error swaps
 * the frame border between two fixed brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// A single-line editor, or a password editor when IsPassword is set; Error marks it red.
    /// </summary>
    public partial class TextEdit : UserControl
    {
        #region Fields

        private static readonly Brush normalBrush = new SolidColorBrush(Color.FromRgb(138, 143, 153));
        private static readonly Brush errorBrush = new SolidColorBrush(Color.FromRgb(242, 163, 172));

        private bool isPassword;

        #endregion

        #region Events

        /// <summary>
        /// Raised when Enter is pressed in the editor.
        /// </summary>
        public event KeyEventHandler EnterPressed;

        #endregion

        #region Properties

        /// <summary>
        /// Shows the password box in place of the text box.
        /// </summary>
        public bool IsPassword
        {
            get => isPassword;
            set
            {
                // Only visibility changes; the value is not moved between editors, so after a
                // switch Text reads the newly visible one, and IsPassword should be set before
                // Text.
                isPassword = value;
                ValueTB.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                ValuePB.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Text
        {
            // A PasswordBox password is read here as plain text, and the inactive editor is
            // ignored.
            get => isPassword ? ValuePB.Password : ValueTB.Text;
            set
            {
                if (isPassword)
                {
                    ValuePB.Password = value;
                }
                else
                {
                    ValueTB.Text = value;
                }
            }
        }

        /// <summary>
        /// Goes through Text, so it checks the active editor only; both null and "" count as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Text);

        #endregion

        #region Constructors

        public TextEdit()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void Error(bool error)
        {
            FrameB.BorderBrush = error ? errorBrush : normalBrush;
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched; the same event args are handed on, so a handler
            // can mark the key handled.
            if (e.Key == Key.Enter)
            {
                EnterPressed?.Invoke(this, e);
            }
        }

        #endregion
    }
}

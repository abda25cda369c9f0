using System.Windows;
using System.Windows.Controls.Primitives;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// A hint popup with a title and one or two paragraphs; a click outside closes it. Shown at
    /// the mouse unless SetPosition gave it a screen point.
    /// </summary>
    public partial class HintBox : Popup
    {
        #region Properties

        public string Title
        {
            get => TitleTB.Text;
            set => TitleTB.Text = value;
        }

        public string Text
        {
            get => TextTB.Text;
            set => TextTB.Text = value;
        }

        /// <summary>
        /// The second paragraph is hidden when empty.
        /// </summary>
        public string Text2
        {
            get => Text2TB.Text;
            set
            {
                Text2TB.Text = value;
                Text2TB.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region Constructors

        public HintBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Places the popup at a point in screen coordinates.
        /// </summary>
        public void SetPosition(Point screenPoint)
        {
            Placement = PlacementMode.AbsolutePoint;
            HorizontalOffset = screenPoint.X;
            VerticalOffset = screenPoint.Y;
        }

        #endregion
    }
}

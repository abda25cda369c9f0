using System.Windows.Controls;
using System.Windows.Media;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// The connect button of the home page: grey when disconnected, amber while connecting or
    /// disconnecting, green when connected.
    /// </summary>
    public partial class PowerButton : Button
    {
        #region Fields

        private static readonly Brush offBrush = new SolidColorBrush(Color.FromRgb(138, 143, 153));
        private static readonly Brush connectingBrush = new SolidColorBrush(Color.FromRgb(240, 173, 78));
        private static readonly Brush onBrush = new SolidColorBrush(Color.FromRgb(76, 175, 80));

        private bool connected;
        private bool connecting;

        #endregion

        #region Properties

        public bool Connected
        {
            get => connected;
            set
            {
                connected = value;
                UpdateLook();
            }
        }

        public bool Connecting
        {
            get => connecting;
            set
            {
                connecting = value;
                UpdateLook();
            }
        }

        #endregion

        #region Constructors

        public PowerButton()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connecting wins over Connected, since HomePage sets it while a connected tunnel is
        /// being dropped or switched.
        /// </summary>
        private void UpdateLook()
        {
            Brush brush = connecting ? connectingBrush : (connected ? onBrush : offBrush);
            RingE.Stroke = brush;
            CoreE.Fill = brush;
        }

        #endregion
    }
}

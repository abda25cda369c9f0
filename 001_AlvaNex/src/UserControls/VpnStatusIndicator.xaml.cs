/*
 * Maps each VpnStatus to its localized text through the Statuses table and writes that text into
 * the block whenever Status is set. The constructor shows the text of the starting status before
 * any is assigned.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Localization = AlvaNex.Resources.Localization.Localization;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// Shows the text of the current connection status.
    /// </summary>
    public partial class VpnStatusIndicator : UserControl
    {
        #region Fields

        /// <summary>
        /// Starts as DISCONNECTED, which has an entry, so the constructor's lookup succeeds.
        /// </summary>
        private VpnStatus status = VpnStatus.DISCONNECTED;

        #endregion

        #region Properties

        /// <summary>
        /// Each status that is shown, with its text; DONOTCHANGE is not one of them.
        /// </summary>
        public Dictionary<VpnStatus, string> Statuses { get; } = new Dictionary<VpnStatus, string>
        {
            { VpnStatus.DISCONNECTED, Localization.home_status_disconnected },
            { VpnStatus.CONNECTED, Localization.home_status_connected },
            { VpnStatus.CONNECTING, Localization.home_status_connecting },
            { VpnStatus.RECONECTING, Localization.home_status_reconnecting },
            { VpnStatus.DISCONNECTING, Localization.home_status_disconnecting },
            { VpnStatus.PAUSED, Localization.home_status_paused },
        };

        public VpnStatus Status
        {
            get => status;
            set
            {
                status = value;
                StatusTB.Text = TextStatus;
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a status with no entry, such as
        /// DONOTCHANGE; the setter then keeps the new status while the text stays as it was.
        /// </summary>
        public string TextStatus => Statuses[status];

        #endregion

        #region Constructors

        public VpnStatusIndicator()
        {
            InitializeComponent();
            StatusTB.Text = TextStatus;
        }

        #endregion
    }
}

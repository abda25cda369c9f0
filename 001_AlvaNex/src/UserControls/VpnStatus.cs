/*
 * Connection states, with DONOTCHANGE as a seventh value; DISCONNECTED is the zero default.
 */
using AlvaNex.Class;
using AlvaNex.Class.NordVpn;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AlvaNex.UserControls
{
    public enum VpnStatus
    {
        DISCONNECTED,
        CONNECTED,
        CONNECTING,
        RECONECTING,
        DISCONNECTING,
        PAUSED,
        DONOTCHANGE
    }
}

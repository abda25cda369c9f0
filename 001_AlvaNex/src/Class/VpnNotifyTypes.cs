/*
 * A notification handler delegate and the kinds of VPN notification.
 */
namespace AlvaNex.Class
{
	internal delegate void VpnNotifyHandler(VpnNotify notify);

	public enum VpnNotifyTypes
	{
		CONNECTING,
		CONNECTED,
		DISCONNECTED,
		ERROR,
		SHUTDOWN
	}
}

/*
 * Static read-only string identifiers for VPN technologies; the struct holds no instance data.
 */
namespace AlvaNex.Class.NordVpn
{
	internal struct TechnologyIdentifier
	{
		#region VPN_TECHNOLOGIES

		public static readonly string OPENVPN_UDP = "openvpn_udp";

		public static readonly string OPENVPN_TCP = "openvpn_tcp";

		public static readonly string IKEV2_IPSEC = "ikev2_ipsec";

		#endregion
	}
}

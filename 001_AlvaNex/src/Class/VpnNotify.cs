using System;

namespace AlvaNex.Class
{
	/// <summary>
	/// A pipe notification: its type, plus error details for ERROR ones.
	/// </summary>
	public class VpnNotify
	{
		public VpnNotifyTypes Type { get; set; }
		public VpnManager.VpnErrorEventArgs Error { get; set; }
	}
}

using AlvaNex.Resources.Localization;
using AlvaNex.UserControls;
using AlvaNex.UserControls.Dialogs;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;

namespace AlvaNex.Class
{
	public class VpnManager
	{
		#region VpnServerErrors

		/// <summary>
		/// Error details from a VPN server; Code is null when there is no numeric code.
		/// </summary>
		public class VpnErrorEventArgs : EventArgs
		{
			public int? Code { get; set; }
			public string Message { get; set; }
			public string Server { get; set; }
		}

		#endregion
	}
}

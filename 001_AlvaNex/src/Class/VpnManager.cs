using AlvaNex.Resources.Localization;
using AlvaNex.UserControls;
using AlvaNex.UserControls.Dialogs;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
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

		/// <summary>
		/// How long rasdial may take to bring the tunnel up.
		/// </summary>
		private const int DialTimeout = 60000;

		private static VpnManager manager = null;

		private readonly object sync = new object();
		/// <summary>
		/// True from a successful dial until a requested hang-up or a drop; the drop watcher only
		/// acts while it is set.
		/// </summary>
		private bool connected = false;
		private string server;

		private VpnManager()
		{
			// The tunnel's interface losing its address is how a drop shows up.
			NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
		}

		#region methods
		/// <summary>
		/// Dials the server through the Windows VPN client with the given credentials. Runs on the
		/// caller's thread and returns when the dial has ended, at the latest after DialTimeout.
		/// </summary>
		public void Connect(string ip, string login, string password)
		{
			Log.Debug($"VpnManager.Connect({ip}, {login})");

			// Connecting while connected is a server change: the old tunnel is hung up first, and
			// the client takes its disconnect for the switch.
			if (connected)
				Disconnect();

			server = ip;
			OnConnecting?.Invoke(this, EventArgs.Empty);

			NetworkConnections.Set(ip);
			int code = NetworkConnections.Run("rasdial.exe",
				$"{Quote(NetworkConnections.EntryName)} {Quote(login)} {Quote(password)}",
				out string output, DialTimeout);

			if (code == 0)
			{
				lock (sync)
					connected = true;
				Log.Debug($"VpnManager: connected to {ip}");
				OnConnected?.Invoke(this, EventArgs.Empty);
				return;
			}

			// A dial cut off by the timeout may have left a half-open connection.
			if (code == -1)
				HangUp();

			Error(code, output);
			// The tunnel did not come up; the client moves on to its next server on this.
			OnDisconnected?.Invoke(this, EventArgs.Empty);
		}

		public void Disconnect()
		{
			Log.Debug("VpnManager.Disconnect()");

			// Cleared before the hang-up so the watcher does not take it for a drop.
			lock (sync)
				connected = false;
			HangUp();
			OnDisconnected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Hangs up without notifying and stops watching, so the tunnel's adapter does not outlive
		/// the service.
		/// </summary>
		public void RemoveAdapter()
		{
			Log.Debug("VpnManager.RemoveAdapter()");

			NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
			lock (sync)
				connected = false;
			HangUp();
		}

		private void HangUp()
		{
			NetworkConnections.Run("rasdial.exe", $"{Quote(NetworkConnections.EntryName)} /disconnect", out string output);
			Log.Debug($"VpnManager.HangUp(): {output.Trim()}");
		}

		private void OnNetworkAddressChanged(object sender, EventArgs e)
		{
			lock (sync)
			{
				if (!connected || IsTunnelUp())
					return;
				connected = false;
			}

			Log.Debug("VpnManager: tunnel dropped");
			OnDisconnected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// While the tunnel is up, Windows lists it as a network interface named after the entry.
		/// </summary>
		private static bool IsTunnelUp()
		{
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.Name == NetworkConnections.EntryName && nic.OperationalStatus == OperationalStatus.Up)
					return true;
			}
			return false;
		}

		/// <summary>
		/// rasdial exits with the Remote Access error number and prints it as
		/// "... error 691 - text"; -1 is the timeout of Run.
		/// </summary>
		private void Error(int code, string output)
		{
			var match = Regex.Match(output, @"\d+\s+-\s+(.+)");
			var error = new VpnErrorEventArgs
			{
				Code = code > 0 ? code : (int?)null,
				Message = code == -1 ? $"No answer within {DialTimeout / 1000} seconds"
					: match.Success ? match.Groups[1].Value.Trim() : output.Trim(),
				Server = server
			};

			Log.Error($"VpnManager: error {error.Code}: {error.Message} ({error.Server})");
			OnError?.Invoke(this, error);
		}

		private static string Quote(string value) => "\"" + value.Replace("\"", "\\\"") + "\"";
		#endregion

		#region events
		public event EventHandler OnConnecting;
		public event EventHandler OnConnected;
		/// <summary>
		/// Raised after a requested hang-up, after a failed dial, and when the tunnel drops by
		/// itself.
		/// </summary>
		public event EventHandler OnDisconnected;
		/// <summary>
		/// Raised with a VpnErrorEventArgs when a dial fails.
		/// </summary>
		public event EventHandler OnError;
		#endregion

		#region properties
		public static VpnManager Instance
		{
			get
			{
				if (manager == null)
					manager = new VpnManager();
				return manager;
			}
		}
		#endregion
	}
}

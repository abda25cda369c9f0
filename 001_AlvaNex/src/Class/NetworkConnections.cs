using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace AlvaNex.Class
{
	/// <summary>
	/// The Windows VPN connection entry that the service dials, and the one helper that runs the
	/// Windows tools (rasdial, PowerShell, netsh) for the service's classes.
	/// </summary>
	static class NetworkConnections
	{
		/// <summary>
		/// Name of the entry in the all-users phonebook; the tunnel's network interface carries
		/// the same name while it is up.
		/// </summary>
		internal const string EntryName = "AlvaNex";

		/// <summary>
		/// Creates the IKEv2 entry for the server address, or points the existing one at it.
		/// </summary>
		internal static void Set(string serverAddress)
		{
			Log.Debug($"NetworkConnections.Set({serverAddress})");

			var name = PsQuote(EntryName);
			var address = PsQuote(serverAddress);
			var script =
				$"if (Get-VpnConnection -Name {name} -AllUserConnection -ErrorAction SilentlyContinue) " +
				$"{{ Set-VpnConnection -Name {name} -ServerAddress {address} -AllUserConnection -Force -ErrorAction Stop }} " +
				$"else {{ Add-VpnConnection -Name {name} -ServerAddress {address} -TunnelType Ikev2 " +
				$"-AuthenticationMethod Eap -EncryptionLevel Required -AllUserConnection -Force -ErrorAction Stop }}";

			if (PowerShell(script, out string output) != 0)
				Log.Error($"NetworkConnections.Set: {output}");
		}

		/// <summary>
		/// Removes the entry; the service calls it when it stops.
		/// </summary>
		public static void Remove()
		{
			Log.Debug("NetworkConnections.Remove()");

			var script = $"Remove-VpnConnection -Name {PsQuote(EntryName)} -AllUserConnection -Force -ErrorAction Stop";
			if (PowerShell(script, out string output) != 0)
				Log.Error($"NetworkConnections.Remove: {output}");
		}

		/// <summary>
		/// Runs a program hidden and returns its exit code, or -1 when it did not end within
		/// timeout ms (it is then killed). Output holds what it wrote to stdout and stderr.
		/// </summary>
		internal static int Run(string fileName, string arguments, out string output, int timeout = 30000)
		{
			// Console tools write in the OEM code page.
			var encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
			var info = new ProcessStartInfo(fileName, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = encoding,
				StandardErrorEncoding = encoding
			};

			using (var process = Process.Start(info))
			{
				// Both streams are read while waiting, so a full pipe cannot stall the program.
				var stdout = process.StandardOutput.ReadToEndAsync();
				var stderr = process.StandardError.ReadToEndAsync();

				int code;
				if (process.WaitForExit(timeout))
				{
					code = process.ExitCode;
				}
				else
				{
					process.Kill();
					process.WaitForExit();
					code = -1;
				}

				output = stdout.Result + stderr.Result;
				return code;
			}
		}

		private static int PowerShell(string script, out string output)
		{
			// An encoded command needs no quoting on the command line.
			var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
			return Run("powershell.exe", $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand {encoded}", out output);
		}

		private static string PsQuote(string value) => "'" + value.Replace("'", "''") + "'";
	}
}

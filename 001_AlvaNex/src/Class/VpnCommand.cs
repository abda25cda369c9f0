namespace AlvaNex.Class
{
	/// <summary>
	/// The values are passed from the app to the VPN service, so both sides must use the same set.
	/// </summary>
	public enum VpnCommands
	{
		CONNECT,
		DISCONNECT,
		SETUP_CLOSE,
		KILLSWITCH_ON,
		KILLSWITCH_OFF,
		APP_CLOSE,
		LOGGING
	}

	/// <summary>
	/// Класс для передачи команд из приложения в vpn-сервис.
	/// </summary>
	public class VpnCommand
	{
		/// <summary>
		/// Chooses which action the service runs; the remaining fields only matter for commands
		/// that need them.
		/// </summary>
		public VpnCommands Command { get; set; }
		/// <summary>
		/// Address of the server to connect to.
		/// </summary>
		public string Ip { get; set; } // к какому серваку подключаться
		public string Login { get; set; }
		public string Password { get; set; }
		public string Extra { get; set; }
	}
}

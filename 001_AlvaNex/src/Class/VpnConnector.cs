/*
 * Client for a VPN service on the local named pipe "AlvaNexPipe", reached through the lazily built
 * Instance. Commands go out as JSON VpnCommand strings; incoming strings are read as VpnNotify,
 * checked by type and sent through the notifyHandlers table. The handlers update Status and raise
 * events on the WPF dispatcher, so UI code can subscribe directly. Init forces the instance into
 * being and turns any exception into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using Dalvavio.Core.Pipes;
using AlvaNex.UserControls;
using Newtonsoft.Json;

namespace AlvaNex.Class
{
	public class VpnConnector
	{
		public class VpnErrorEventArgs : EventArgs
		{
			public int Code { get; set; }
			public string Message { get; set; }
			public string Server { get; set; }
		}

		public VpnStatus Status { get; private set; } = VpnStatus.DISCONNECTED;
		public bool IsConnected { get => Status == VpnStatus.CONNECTED; }

		private readonly Dictionary<VpnNotifyTypes, VpnNotifyHandler> notifyHandlers;

		private const string PipeName = "AlvaNexPipe";
		private ClientPipe clientPipe;

		private static VpnConnector connector = null;
		private VpnConnector()
		{
			CreateClient();
			// Has an entry for every type accepted by the switch in OnVpnNotifyReceived, so a
			// valid notification always finds its handler.
			notifyHandlers = new Dictionary<VpnNotifyTypes, VpnNotifyHandler>
			{
				{ VpnNotifyTypes.CONNECTING,	new VpnNotifyHandler(OnConnectingInvoke) },
				{ VpnNotifyTypes.CONNECTED,		new VpnNotifyHandler(OnConnectedInvoke) },
				{ VpnNotifyTypes.DISCONNECTED,	new VpnNotifyHandler(OnDisconnectedInvoke) },
				{ VpnNotifyTypes.ERROR,			new VpnNotifyHandler(OnErrorInvoke) },
				{ VpnNotifyTypes.SHUTDOWN,		new VpnNotifyHandler(OnShutdown) }
			};
		}

		~VpnConnector()
		{
			Log.Debug("VpnConnector.~VpnConnector()");
        }

        #region methods
        #region command
        internal void SetKillSwitch(bool internetKill)
		{
			Log.Debug($"VpnConnector.SetKillSwitch({internetKill})");

			var command = internetKill ? VpnCommands.KILLSWITCH_ON : VpnCommands.KILLSWITCH_OFF;
			Command(command);
		}

		internal void Connect(string ip, string userName, string password)
		{
			Log.Debug($"VpnConnector.Connect({ip}, {userName})");
			Command(VpnCommands.CONNECT, ip, userName, password);
		}

		public void Disconnect()
		{
			Log.Debug("VpnConnector.Disconnect()");
			Command(VpnCommands.DISCONNECT);
		}

		public void AppClosed()
		{
			Log.Debug("VpnConnector.AppClosed()");
			Command(VpnCommands.APP_CLOSE);
		}

		public void SetupClose()
		{
			Log.Debug("VpnConnector.SetupClose()");
			Command(VpnCommands.SETUP_CLOSE);
		}

		internal void Logging(LogLevel level)
		{
			Log.Debug($"VpnConnector.Logging({level})");
			// The log level travels in Extra; address and credentials stay null.
			Command(VpnCommands.LOGGING, null, null, null, level.ToString());
		}
		#endregion

		#region notification
		//this event must be raised, when receiving a notification that VPN connection is being established
		public event EventHandler OnConnecting;
		protected virtual void OnConnectingInvoke(VpnNotify notify)
		{
			Log.Debug("VpnConnector.OnConnecting()");

			// Status changes before the event is raised, so subscribers already see CONNECTING.
			Status = VpnStatus.CONNECTING;
			// Dispatcher.Invoke blocks the calling pipe thread until every UI subscriber returns.
			Application.Current.Dispatcher.Invoke(() => OnConnecting?.Invoke(this, null));
		}

		//this event must be raised, when receiving a notification that VPN connection has been established
		public event EventHandler OnConnected;
		protected virtual void OnConnectedInvoke(VpnNotify notify)
		{
			Log.Debug("VpnConnector.OnConnected()");

			Status = VpnStatus.CONNECTED;
			Application.Current.Dispatcher.Invoke(() => OnConnected?.Invoke(this, null));
		}

		//this event must be raised, when receiving a notification that VPN connection has been closed
		public event EventHandler OnDisconnected;
		protected virtual void OnDisconnectedInvoke(VpnNotify notify)
		{
			Log.Debug("VpnConnector.OnDisconnected()");
			// Here the event is raised first, so subscribers still see the previous Status while
			// running.
			Application.Current.Dispatcher.Invoke(() => OnDisconnected?.Invoke(this, null));
			Status = VpnStatus.DISCONNECTED;
		}

		public event EventHandler OnError;
		protected virtual void OnErrorInvoke(VpnNotify notify)
		{
			Log.Debug("VpnConnector.OnError()");
			var error = notify.Error;
			
			Status = VpnStatus.DISCONNECTED;
			Log.Error($"ERROR {error.Code}: {error.Message} while connecting to server {error.Server}");
			Application.Current.Dispatcher.Invoke(() =>
			{
				// With no subscribers the error is shown in a message box.
				if (OnError == null)
					MessageBox.Show($"ERROR {error.Code}: {error.Message} while connecting to server {error.Server}");
				else
					OnError(this, error);
			});
		}

		void OnShutdown(VpnNotify notify)
		{
			// A shutdown notification from the service forces the app to quit.
			Application.Current.Dispatcher.Invoke(() => Commands.Quit(QuitModifiers.FORCE));
		}
		#endregion command/notification

		#region pipe connection
		void CreateClient()
		{
			Log.Debug("VpnConnector.CreateClient()");
			// "." names the local machine; the callback starts the string reader on the pipe.
			clientPipe = new ClientPipe(".", PipeName, (p) => p.StartStringReaderAsync());
			clientPipe.DataReceived += OnVpnNotifyReceived;
			clientPipe.PipeClosed += (sndr, args) => Log.Debug("Pipe closed");
			clientPipe.Connect();
		}

		void OnVpnNotifyReceived(object sender, PipeEventArgs args)
		{
			try
			{
				var notify = JsonConvert.DeserializeObject<VpnNotify>(args.String);

				// The switch only logs; an unknown type returns before the table lookup, which
				// would otherwise throw.
				switch (notify.Type)
				{
					case VpnNotifyTypes.CONNECTING:
						Log.Debug("Received 'connecting' notification");
						break;
					case VpnNotifyTypes.CONNECTED:
						Log.Debug("Received 'connected' notification");
						break;
					case VpnNotifyTypes.DISCONNECTED:
						Log.Debug("Received 'disconnected' notification");
						break;
					case VpnNotifyTypes.ERROR:
						Log.Error("Received 'error' notification");
						break;
					case VpnNotifyTypes.SHUTDOWN:
						Log.Debug("Received 'shutdown' notification");
						break;
					default:
						Log.Error("Invalid VpnNotify type");
						return;
				}
				notifyHandlers[notify.Type](notify);
			}
			catch (Exception e)
			{
				// Deserialization or handler exceptions are logged at debug level and dropped,
				// leaving the reader running.
				Log.Debug(e.Message);
			}
		}
		
		void Command(VpnCommands command, string ip = null, string login = null, string password = null, string extra = null)
		{
			VpnCommand c = new VpnCommand { Command = command, Ip = ip, Login = login, Password = password, Extra = extra };
			// Each command is one JSON string on the pipe.
			clientPipe.WriteString(JsonConvert.SerializeObject(c));
		}
		#endregion pipe connection
		#endregion methods

		#region properties
		public static VpnConnector Instance
		{
			get
			{
				// Built on first access with a plain null check and no lock.
				if (connector == null)
					connector = new VpnConnector();
				return connector;
			}
		}
		#endregion

		#region native
		internal static bool Init()
		{
			try
			{
				// The discard forces construction, which builds the pipe client and connects it.
				_ = Instance;
				return true;
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
				return false;
			}
		}
		#endregion native
	}
}

/*
 * Runs as a Windows service that takes JSON commands from a client over a named pipe and uses them
 * to drive a VPN connection and a kill switch, sending JSON status notifications back over the
 * same pipe. OnStart creates the pipe server, subscribes to the VPN manager's events and builds
 * the kill switch. Each VPN event becomes one notification, and each received string is dispatched
 * in OnCommandReceive. When the pipe closes while the service is not stopping, the server is
 * destroyed and rebuilt. The stopping flag, set by OnStop and OnShutdown, ends this rebuild loop.
 */
using AlvaNex.Class;
using Dalvavio.Core.Pipes;
using QuaroBex.Classes;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace QuaroBex
{
    public class HBService : ServiceBase
    {
        private const string PipeName = "AlvaNexPipe";

        ServerPipe serverPipe;
        VpnManager vpn;
        /// <summary>
        /// Read by OnPipeClosed; once true, a closed pipe is no longer rebuilt.
        /// </summary>
        bool stopping = false;
        KillSwitch killSwitch;
        private IContainer components;

        public HBService()
        {
            Log.Debug("HBService()");

            InitializeComponent();
            {
                CanStop = true;
                CanPauseAndContinue = false;
                AutoLog = true;
            }
        }

        protected override void OnStart(string[] args)
        {
            Log.Debug("HBService.OnStart()");
            CreateServer();

            vpn = VpnManager.Instance;
            vpn.OnConnecting += Vpn_OnConnecting;
            vpn.OnConnected += Vpn_OnConnected;
            vpn.OnDisconnected += Vpn_OnDisconnected;
            vpn.OnError += Vpn_OnError;

            killSwitch = new KillSwitch();
        }

        protected override void OnStop()
        {
            Log.Debug("HBService.OnStop()");
            // Set before the shutdown steps so that a PipeClosed raised while closing the pipe
            // below does not start a new server.
            stopping = true;

            try
            {                
                // The SHUTDOWN notification is sent before the pipe is closed so the client can
                // still receive it. An exception in any step skips the steps after it and is only
                // logged.
                killSwitch.Shutdown();
                ShutdownApp();
                vpn?.RemoveAdapter();
                serverPipe?.Close();                
                NetworkConnections.Remove();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

        }

        protected override void OnShutdown()
        {
            Log.Debug("HBService.OnShutdown()");
            stopping = true;
            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Log.Debug($"HBService.OnPowerEvent({powerStatus})");
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Log.Debug($"HBService.OnSessionChange({changeDescription.Reason})");
            base.OnSessionChange(changeDescription);
        }

        private void Vpn_OnConnecting(object sender, EventArgs e)
        {
            Notification(VpnNotifyTypes.CONNECTING);
        }

        private void Vpn_OnConnected(object sender, EventArgs e)
        {
            Notification(VpnNotifyTypes.CONNECTED);
        }

        private void Vpn_OnDisconnected(object sender, EventArgs e)
        {
            // The default route is restored before the client is told about the disconnect.
            killSwitch.RestoreDefaultRoute();
            Notification(VpnNotifyTypes.DISCONNECTED);
        }

        private void Vpn_OnError(object sender, EventArgs e)
        {
            // The `as` cast gives null if the args are not VpnErrorEventArgs, and the notification
            // is then sent with a null Error.
            var error = e as VpnManager.VpnErrorEventArgs;
            Notification(VpnNotifyTypes.ERROR, error);
        }

        private void ShutdownApp()
        {
            Log.Debug("Send SHUTDOWN Notification");
            Notification(VpnNotifyTypes.SHUTDOWN);
        }


        private void CreateServer()
        {
            Log.Debug("HBService.CreateServer()");

            // Each connection starts an asynchronous string reader, and every string it reads is
            // handled as one JSON command.
            serverPipe = new ServerPipe(PipeName, p => p.StartStringReaderAsync());
            serverPipe.DataReceived += (_, args) => OnCommandReceive(args.String);
            serverPipe.Connected += (_, __) =>
            {
                Log.Debug("Pipe connected");
            };
            serverPipe.PipeClosed += OnPipeClosed;

        }

        private void OnPipeClosed(object sender, EventArgs e)
        {
            Log.Debug("Pipe closed");

            if (!stopping)
            {
                // The closed server is destroyed and a fresh one is created so that a new client
                // can connect.
                serverPipe.Destroy();
                CreateServer();
            }
        }

        private void Notification(VpnNotifyTypes type, VpnManager.VpnErrorEventArgs error = null)
        {
            // With no connected client the notification is silently dropped, not queued.
            if (serverPipe == null || !serverPipe.IsConnected) return;

            var notify = new VpnNotify
            {
                Type = type,
                Error = error
            };

            var svcResponseJson = JsonConvert.SerializeObject(notify);

            serverPipe.WriteString(svcResponseJson);
        }

        private void OnCommandReceive(string commandJson)
        {
            try
            {
                // If the JSON is the literal null, DeserializeObject returns null and reading
                // command.Command throws. The catch below logs that exception.
                var command = JsonConvert.DeserializeObject<VpnCommand>(commandJson);

                Log.Debug($"Received command '{command.Command}'");

                switch (command.Command)
                {
                    case VpnCommands.CONNECT:
                        {
                            // The VPN IP is given to the kill switch before connecting. DISCONNECT
                            // clears it with null only after the disconnect call.
                            killSwitch.UpdateVpnIp(command.Ip);
                            vpn.Connect(command.Ip, command.Login, command.Password);
                        }
                        break;

                    case VpnCommands.DISCONNECT:
                        {
                            vpn.Disconnect();
                            killSwitch.UpdateVpnIp(null);
                        }
                        break;

                    case VpnCommands.SETUP_CLOSE:
                        {
                            SetupCloser.Close();                            
                        }
                        break;

                    case VpnCommands.KILLSWITCH_ON:
                        {
                            killSwitch.TurnOn();
                        }
                        break;
                    case VpnCommands.KILLSWITCH_OFF:
                        {
                            killSwitch.TurnOff();
                        }
                        break;

                    case VpnCommands.LOGGING:
                        {
                            // Extra must parse as a LogLevel member name, and by default the match
                            // is case-sensitive. Any other string leaves the level unchanged, but
                            // the message below is still logged.
                            if (Enum.TryParse<LogLevel>(command.Extra, out var level)) {
                                Log.Level = level;
                            }

                            Log.Debug("Logging enabled");
                            break;
                        }

                    default:
                        Log.Error("Command isn't implemented");
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failing command is logged by message only. The pipe stays open and nothing is
                // sent back to the client.
                Log.Error(ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the service name. The constructor then sets the stop, pause and auto-log flags
        /// after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "AlvaNex Service";
        }
    }
}

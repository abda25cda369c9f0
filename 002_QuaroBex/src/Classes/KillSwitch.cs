using AlvaNex.Class;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace QuaroBex.Classes
{
    /// <summary>
    /// Blocks all outbound traffic with Windows Firewall except to the VPN server and over the
    /// tunnel. The firewall state and policy of each profile are remembered at TurnOn and put back
    /// at TurnOff.
    /// </summary>
    public class KillSwitch
    {
        private const string TunnelRule = "AlvaNex KillSwitch Tunnel";
        private const string ServerRule = "AlvaNex KillSwitch Server";
        private static readonly string[] Profiles = { "domainprofile", "privateprofile", "publicprofile" };

        private bool enabled = false;
        private string vpnIp;
        // profile -> "ON"/"OFF" and its "Inbound,Outbound" policy before TurnOn
        private readonly Dictionary<string, string> savedStates = new Dictionary<string, string>();
        private readonly Dictionary<string, string> savedPolicies = new Dictionary<string, string>();

        // The physical default route, remembered before each dial.
        private IPAddress gateway;
        private int gatewayInterface;

        public void TurnOn()
        {
            Log.Debug("KillSwitch.TurnOn()");
            if (enabled) return;

            foreach (var profile in Profiles)
            {
                var state = Regex.Match(Netsh($"advfirewall show {profile} state"), @"\b(ON|OFF)\s*$", RegexOptions.Multiline);
                var policy = Regex.Match(Netsh($"advfirewall show {profile} firewallpolicy"), @"(\w+Inbound\w*),(\w+Outbound)");
                if (!state.Success || !policy.Success)
                {
                    Log.Error($"KillSwitch: cannot read the firewall settings of {profile}");
                    continue;
                }

                savedStates[profile] = state.Groups[1].Value;
                savedPolicies[profile] = policy.Value;
                Netsh($"advfirewall set {profile} state on");
                Netsh($"advfirewall set {profile} firewallpolicy {policy.Groups[1].Value},BlockOutbound");
            }

            Netsh($"advfirewall firewall add rule name=\"{TunnelRule}\" dir=out action=allow interfacetype=ras");
            enabled = true;
            AllowServer();
        }

        public void TurnOff()
        {
            Log.Debug("KillSwitch.TurnOff()");
            if (!enabled) return;

            Netsh($"advfirewall firewall delete rule name=\"{TunnelRule}\"");
            Netsh($"advfirewall firewall delete rule name=\"{ServerRule}\"");

            foreach (var profile in savedPolicies.Keys)
            {
                Netsh($"advfirewall set {profile} firewallpolicy {savedPolicies[profile]}");
                Netsh($"advfirewall set {profile} state {savedStates[profile]}");
            }
            savedPolicies.Clear();
            savedStates.Clear();
            enabled = false;
        }

        /// <summary>
        /// The server being dialled, or null after a disconnect; while on, only this address is
        /// reachable outside the tunnel.
        /// </summary>
        public void UpdateVpnIp(string ip)
        {
            Log.Debug($"KillSwitch.UpdateVpnIp({ip})");

            if (ip != null)
                SaveDefaultRoute();

            vpnIp = ip;
            if (enabled)
            {
                Netsh($"advfirewall firewall delete rule name=\"{ServerRule}\"");
                AllowServer();
            }
        }

        /// <summary>
        /// A tunnel that goes down can take the physical default route with it; it is put back
        /// from what was remembered before the dial.
        /// </summary>
        public void RestoreDefaultRoute()
        {
            Log.Debug("KillSwitch.RestoreDefaultRoute()");
            if (gateway == null || FindDefaultGateway(out _, out _)) return;

            NetworkConnections.Run("route.exe", $"add 0.0.0.0 mask 0.0.0.0 {gateway} if {gatewayInterface}", out string output);
            Log.Debug($"KillSwitch: default route via {gateway}: {output.Trim()}");
        }

        /// <summary>
        /// The service is stopping: the firewall is left as it was before TurnOn.
        /// </summary>
        public void Shutdown()
        {
            Log.Debug("KillSwitch.Shutdown()");
            TurnOff();
        }

        private void AllowServer()
        {
            if (vpnIp == null) return;
            Netsh($"advfirewall firewall add rule name=\"{ServerRule}\" dir=out action=allow remoteip={vpnIp}");
        }

        private void SaveDefaultRoute()
        {
            if (FindDefaultGateway(out var address, out var index))
            {
                gateway = address;
                gatewayInterface = index;
            }
        }

        /// <summary>
        /// The IPv4 default gateway of an interface that is up and is not the tunnel.
        /// </summary>
        private static bool FindDefaultGateway(out IPAddress address, out int index)
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up
                    || nic.NetworkInterfaceType == NetworkInterfaceType.Ppp
                    || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                var properties = nic.GetIPProperties();
                foreach (var gw in properties.GatewayAddresses)
                {
                    if (gw.Address.AddressFamily == AddressFamily.InterNetwork && !gw.Address.Equals(IPAddress.Any))
                    {
                        address = gw.Address;
                        index = properties.GetIPv4Properties().Index;
                        return true;
                    }
                }
            }

            address = null;
            index = 0;
            return false;
        }

        private static string Netsh(string arguments)
        {
            int code = NetworkConnections.Run("netsh.exe", arguments, out string output);
            if (code != 0)
                Log.Error($"KillSwitch: netsh {arguments}: {output.Trim()}");
            return output;
        }
    }
}

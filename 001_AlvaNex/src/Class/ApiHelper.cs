using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

using AlvaNex.Models.Nord.ClientApi;
using AlvaNex.Models.JalreVioApi;
using AlvaNex.Class.NordVpn;

namespace AlvaNex.Class
{
    internal class ApiHelper
    {
        /// <summary>
        /// Renews the VPN token through the client API first and falls back to the JalreVio API with
        /// the same renew token. Returns true only when one of them answered OK; otherwise both
        /// stored tokens stay unchanged.
        /// </summary>
        internal static async Task<bool> NordClientApiTokenRestorer()
        {
            var nordClientInfo = await ClientApi.Instance.AccessTokenRenewalAsync(Settings.Vpn.RenewToken);
            // Success is read from LastStatusCode on the shared instance, not from the returned
            // object, so the result is only used once that code is OK.
            if (ClientApi.Instance.LastStatusCode == HttpStatusCode.OK)
            {
                Settings.Vpn.Token = nordClientInfo.Token;
                Settings.Vpn.RenewToken = nordClientInfo.RenewToken;
                return true;
            }
            else
            {
                var serverInfo = await JalreVioApi.Instance.GetTokenNordAsync(Settings.Vpn.RenewToken);
                if (JalreVioApi.Instance.LastStatusCode == HttpStatusCode.OK)
                {
                    // Token renew on AlvaNex API
                    Settings.Vpn.Token = serverInfo.Response.Data.Token;
                    Settings.Vpn.RenewToken = serverInfo.Response.Data.RenewToken;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renews the account JWT with user id, device id and refresh token; both tokens are
        /// replaced together so they never mix generations.
        /// </summary>
        internal static async Task<bool> JalreVioTokenRestorer()
        {
            var result = await JalreVioApi.Instance.RenewToken(Settings.Account.UserId, Globals.State.DeviceId, Settings.Account.RefreshToken);
            if (JalreVioApi.Instance.LastStatusCode == HttpStatusCode.OK)
            {
                Settings.Account.JwtToken = result.Response.Data.JwtToken;
                Settings.Account.RefreshToken = result.Response.Data.RefreshToken;
                return true;
            }

            return false;
        }
    }
}

using AlvaNex.Class.API;
using AlvaNex.Models;
using AlvaNex.Models.Nord.ClientApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static AlvaNex.Class.API.AbstractApi;

namespace AlvaNex.Class.NordVpn
{
    /// <summary>
    /// Implements communication with client API: https://my.nordaccount.com/api/client-api/help/v1/#/
    /// </summary>
    internal class ClientApi : AbstractApi
    {
        private static ClientApi instance;

        /// <summary>
        /// Built lazily by Instance. The constructor registers the token restorer with the base
        /// class.
        /// </summary>
        private ClientApi()
        {
            tokenRestorerCallback = ApiHelper.NordClientApiTokenRestorer;
        }


        internal static ClientApi Instance { get { if (instance == null) instance = new ClientApi(); return instance; } }


        /// <summary>
        /// Creates access token and renew token. 
        /// </summary>
        /// <returns>
        /// Information about the created access token.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<TokenInfo> AccessTokenCreationAsync(string username, string password, DateTime renewExpiresAt = default)
        {
            var query = CreateRequestBuilder(Method.POST, "tokens");
            query.Add("username", username);
            query.Add("password", password);
            // A default DateTime means the parameter is left out, so the request carries no renew
            // expiry of its own.
            if (renewExpiresAt != default) query.Add("renew_expires_at", NordTime(renewExpiresAt));

            return await MakeRequestAsync<TokenInfo>(query, true, true);
        }


        /// <summary>
        /// Renews acess token and renew token.
        /// Old access token and renew token are invalidated on successful renewal.
        /// </summary>
        /// <returns>
        /// Created access token and renew tokens.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<TokenInfo> AccessTokenRenewalAsync(string renewToken, DateTime renewExpiresAt = default)
        {
            var query = CreateRequestBuilder(Method.POST, "tokens/renew");
            query.Add("renew_token", renewToken);
            // As in token creation, a default DateTime leaves renew_expires_at out of the request.
            if (renewExpiresAt != default) query.Add("renew_expires_at", NordTime(renewExpiresAt));

            // This is the only request in this class that passes false as the second argument;
            // every other call passes true.
            return await MakeRequestAsync<TokenInfo>(query, false, true);
        }


        /// <summary>
        /// Returns information about the current autheticated user. 
        /// </summary>
        /// <returns>
        /// Information about the authenticated user.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<UserInfo> GetUserAsync()
        {
            var query = CreateRequestBuilder(Method.GET, "users/current");

            return await MakeRequestAsync<UserInfo>(query, true, true);
        }


        /// <summary>
        /// Returns user purchased products.
        /// </summary>
        /// <returns>
        /// List of services.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<List<UserServiceInfo>> GetUserServicesAsync()
        {
            var request = CreateRequestBuilder(Method.GET, "users/current/services");

            return await MakeRequestAsync<List<UserServiceInfo>>(request, true, true);
        }


        /// <summary>
        /// Returns user credentials required for authentication for specific products.
        /// Strictly used for VPN connections from VPN clients.
        /// </summary>
        /// <returns>
        /// Credentials.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<Credentials> GetUserServicesCredentialsAsync()
        {
            var query = CreateRequestBuilder(Method.GET, "users/current/services/credentials");

            return await MakeRequestAsync<Credentials>(query, true, true);
        }


        /// <summary>
        /// Register a new user.
        /// </summary>
        /// <returns>
        /// Created user's basic information.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<UserInfo> CreateUserAsync(string username, string password)
        {
            var request = CreateRequestBuilder(Method.POST, "users");
            request.Add("username", username);
            request.Add("password", password);

            return await MakeRequestAsync<UserInfo>(request, true, true);
        }


        /// <summary>
        /// Update current user's password;
        /// all other user's sessions for the product will be removed from listing after password update.
        /// </summary>
        /// <returns>
        /// Updated user's basic information.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<UserInfo> UpdateUserAsync(string password)
        {
            var request = CreateRequestBuilder(Method.PUT, "users/current");
            request.Add("password", password);

            return await MakeRequestAsync<UserInfo>(request, true, true);
        }


        /// <summary>
        /// Get information about specific IP address or current device's address.
        /// </summary>
        /// <returns>
        /// Information about IP address.
        /// </returns>
        /// <remarks>
        /// If requested IP address is current device's IP no authentication is required, match_requested_server flag is set in the response.
        /// If requested IP address is an arbitrary IP, the request must be authenticated with user's credentials.
        /// </remarks>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<IpInfoModel> IpInsightsAsync(string ip = null)
        {
            var query = CreateRequestBuilder(Method.GET, "users/current/insights");
            // With no ip the service reports on the caller's own address, as the remarks describe.
            // An arbitrary ip needs the authenticated request.
            if (Helper.IsNotNull(ip)) query.Add("ip", ip);

            return await MakeRequestAsync<IpInfoModel>(query, true, true);
        }


        /// <summary>
        /// Returns list of server bundles available.
        /// </summary>
        /// <returns>
        /// List of server bundles
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<List<UserServerBundle>> GetUserServerBundlesAsync()
        {
            var request = CreateRequestBuilder(Method.GET, "users/current/servers/bundles");

            return await MakeRequestAsync<List<UserServerBundle>>(request, true, true);
        }

        /// <summary>
        /// Gets recommended server bundle for VPN connection based on users's current location and user's hardware ID.
        /// </summary>
        /// <returns>
        /// Recommended server bundle.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<UserServerBundle> GetServerBundleRecommendationsAsync(string ip = null, List<string> filters = null)
        {
            var request = CreateRequestBuilder(Method.GET, "users/current/servers/bundles/recommendations");
            if (Helper.IsNotNull(ip)) request.Add("ip", ip);

            // Each filter adds its own technology.identifier parameter, so two filters send the
            // key twice. An empty list adds none.
            if (Helper.IsNotNull(filters))
                foreach (var id in filters)
                    request.Add("technology.identifier", id);

            return await MakeRequestAsync<UserServerBundle>(request, true, true);
        }

        /// <summary>
        /// Gets recommended servers for VPN connection based on users's current location and user's hardware ID, service and network.
        /// </summary>
        /// <returns>
        /// Recommended servers.
        /// </returns>
        /// <seealso cref="ApiException">base exception with more specialized information (if any)</seealso>
        internal async Task<List<UserServerBundle>> GetServerRecommendationsAsync(double lat, double lng)
        {
            var request = CreateRequestBuilder(Method.GET, "users/current/servers/recommendations");
            // Invariant culture keeps '.' as the decimal separator, so 51.5 is sent as "51.5" and
            // not "51,5" under a comma locale.
            request.Add("lat", lat.ToString(CultureInfo.InvariantCulture));
            request.Add("lng", lng.ToString(CultureInfo.InvariantCulture));

            return await MakeRequestAsync<List<UserServerBundle>>(request, true, true);
        }


        /// <summary>
        /// Sets LastMessage to "[code] message" from the errors object. Any failure here, such as a
        /// body that is not JSON, is swallowed and LastMessage keeps its earlier value. A body
        /// without errors also leaves it unchanged.
        /// </summary>
        protected override void ParseError(string body)
        {
            try
            {
                ErrorResponse jsonResp = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorResponse>(body);
                if (jsonResp.Errors != null)
                    LastMessage = string.Format("[{0}] {1}", jsonResp.Errors.Code, jsonResp.Errors.Message);
            }
            catch (Exception)
            {
            }
        }


        protected override void SetHeaders(HttpClient client, bool auth)
        {
            if (auth)
            {
                // Basic auth with the fixed user name "token" and the stored token as password,
                // read on each call. For example, token "abc" becomes "token:abc", which encodes
                // to "dG9rZW46YWJj". ASCII encoding turns any non-ASCII character into '?'.
                string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes($"token:{Settings.Vpn.Token}"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authInfo);
            }

            // Added on every request, whether or not it is authenticated.
            client.DefaultRequestHeaders.Add("X-Identity", Globals.NordVpn.ClientApi.XIdentity);
        }


        /// <summary>
        /// Formats the value as given, with dots between date parts and a 24-hour clock. No zone is
        /// written and Kind is not converted.
        /// </summary>
        private static string NordTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy.MM.dd HH:mm:ss");
        }


        protected override string GetBaseUrl()
        {
            return Globals.NordVpn.ClientApi.BaseURL;
        }

    }
}

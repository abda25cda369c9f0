/*
 * Wraps the account service's endpoints for login, token refresh, expiry check, profile,
 * favorites, logout and password reset behind one lazily created shared instance. Each method
 * builds a request with CreateRequestBuilder, adds its fields and awaits the base class's
 * MakeRequestAsync for a typed response. The three overrides supply headers, base URL and error
 * text to the base class.
 */
using AlvaNex.Class.API;
using AlvaNex.Models;
using AlvaNex.Models.JalreVioApi;
using JalreVio = AlvaNex.Class.API.JalreVio;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlvaNex.Class {
    class JalreVioApi : AbstractApi {

        /// <summary>
        /// Backing field for Instance, which stays null until the first access creates the object.
        /// </summary>
        private static JalreVioApi instance;

        private JalreVioApi() {
            // Hands the base class its token-restore and base-URL-switch callbacks. The
            // constructor is private, so only Instance builds the object.
            tokenRestorerCallback = ApiHelper.JalreVioTokenRestorer;
            baseUrlSwitcherCallback = JalreVio.BaseUrl.Switch;
        }

        public static JalreVioApi Instance {
            get {
                if (instance == null) {
                    instance = new JalreVioApi();
                }
                return instance;
            }
        }


        public async Task<LoginResponse> LoginAsync(string email, string password, string deviceId) {
            RequestBuilder builder = CreateRequestBuilder(Method.POST, "v1/auth/login");
            builder.Add("email", email);
            builder.Add("password", password);
            builder.Add("deviceId", deviceId);
            // Login, token refresh and the expiry check pass false as the first flag, while every
            // other call here passes true. The last flag is true in all of them.
            return await MakeRequestAsync<LoginResponse>(builder, false, true);
        }

        public async Task<FavoritesVpnVM> GetFavoritesAsync() {
            RequestBuilder builder = CreateRequestBuilder(Method.GET, "v1/users/favorites");
            return await MakeRequestAsync<FavoritesVpnVM>(builder, true, true);
        }

        public async Task<RenewTokenResponse> RenewToken(string userId, string deviceId, string token) {
            RequestBuilder builder = CreateRequestBuilder(Method.POST, "v1/auth/refresh-token");
            builder.Add("userId", userId);
            builder.Add("deviceId", deviceId);
            builder.Add("token", token);
            return await MakeRequestAsync<RenewTokenResponse>(builder, false, true);
        }

        public async Task<CheckExpiryResponse> CheckExpiryAsync(string userId) {
            // The user id goes into the path rather than into the request fields, and this route
            // uses v4 while the others use v1 or v2.
            RequestBuilder builder = CreateRequestBuilder(Method.GET, $"v4/auth/checkExpiry/{userId}");
            return await MakeRequestAsync<CheckExpiryResponse>(builder, false, true);
        }

        public async Task<NordTokenResponse> GetTokenNordAsync(string token) {
            RequestBuilder builder = CreateRequestBuilder(Method.GET, "v2/users/getTokenNord");
            builder.Add("token", token);
            return await MakeRequestAsync<NordTokenResponse>(builder, true, true);
        }

        public async Task<MeResponse> MeAsync() {
            RequestBuilder builder = CreateRequestBuilder(Method.GET, "v1/users/me");
            return await MakeRequestAsync<MeResponse>(builder, true, true);
        }

        public async Task<ResponseBody> LogoutAsync(string deviceId) {
            RequestBuilder builder = CreateRequestBuilder(Method.POST, "v1/auth/logout");
            builder.Add("deviceId", deviceId);
            return await MakeRequestAsync<ResponseBody>(builder, true, true);
        }

        public async Task<ForgotPasswordResponse> ForgotPassword(string email) {
            RequestBuilder builder = CreateRequestBuilder(Method.POST, "v1/auth/forgotPassword");
            builder.Add("email", email);
            return await MakeRequestAsync<ForgotPasswordResponse>(builder, true, true);
        }

        protected override void ParseError(string body) {
            // Turns an error body into LastMessage as "[Status] Message": for example, status 401
            // with the message Invalid token gives "[401] Invalid token". A body without a
            // message, or one that fails to parse, leaves LastMessage unchanged.
            try {
                ErrorBody b = JsonConvert.DeserializeObject<ErrorBody>(body);
                if (Helper.IsNotNull(b?.Message)) {
                    LastMessage = $"[{b.Status}] {b.Message}";
                }
            } catch (System.Exception) {}
        }

        protected override void SetHeaders(HttpClient client, bool auth) {
            // The JWT is read from Settings on each call, so whatever token is stored at that
            // moment is sent. When auth is false, no header is added.
            if (auth) {
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {Settings.Account.JwtToken}");
            }
        }

        protected override string GetBaseUrl() {
            // Reads from the same JalreVio.BaseUrl whose Switch method the constructor registers
            // as the base-URL callback.
            return JalreVio.BaseUrl.Get();
        }
    }
}

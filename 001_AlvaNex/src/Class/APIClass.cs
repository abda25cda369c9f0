using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlvaNex.Class.API;
using AlvaNex.Class.NordVpn;
using AlvaNex.Models;
using AlvaNex.Models.Nord.ClientApi;
using Newtonsoft.Json;

namespace AlvaNex.Class
{
	/// <summary>
	/// Joins the account API, the VPN provider's API and the local caches for the pages.
	/// </summary>
	internal class APIClass
	{
		/// <summary>
		/// Hours that cached server bundles and server insights stay valid.
		/// </summary>
		private const int CacheTtl = 24;

		public string LastMessage { get; private set; }

		/// <summary>
		/// Signs in to the account, checks it, then gets the provider's token and the VPN
		/// credentials. Returns OK, or the status of the step that failed with its message in
		/// LastMessage.
		/// </summary>
		public async Task<HttpStatusCode> LoginAsync(string login, string password, IProgress<int> progress)
		{
			Log.Debug("APIClass.LoginAsync()");

			var _login = await JalreVioApi.Instance.LoginAsync(login, password, Globals.State.DeviceId);
			if (JalreVioApi.Instance.LastStatusCode != HttpStatusCode.OK)
				return Failed(JalreVioApi.Instance);

			Settings.Account.Login = login;
			Settings.Account.UserId = _login.Response.Data.UserId;
			Settings.Account.JwtToken = _login.Response.Data.JwtToken;
			Settings.Account.RefreshToken = _login.Response.Data.RefreshToken;
			progress.Report(25);

			if (!await AccountHelper.CheckAuthAsync())
				return Failed(JalreVioApi.Instance);
			progress.Report(40);

			var _token = await ClientApi.Instance.AccessTokenCreationAsync(login, password);
			if (ClientApi.Instance.LastStatusCode != HttpStatusCode.OK)
				return Failed(ClientApi.Instance);

			Settings.Vpn.Token = _token.Token;
			Settings.Vpn.RenewToken = _token.RenewToken;
			progress.Report(55);

			if (!await AccountHelper.UpdateNordAccess())
				return Failed(ClientApi.Instance);
			progress.Report(70);

			LastMessage = null;
			return HttpStatusCode.OK;
		}

		private HttpStatusCode Failed(AbstractApi api)
		{
			LastMessage = api.LastMessage;
			return api.LastStatusCode;
		}

		/// <summary>
		/// Refreshes the account flags; true while the account is still expired.
		/// </summary>
		public async Task<bool> GetExpiryAsync()
		{
			await AccountHelper.UpdateAccountInfoAsync();
			return Globals.Account.IsExpired;
		}

		/// <summary>
		/// Insights of this machine's address (no ip, never cached) or of a server's address
		/// (cached per ip); with update, that server takes the result.
		/// </summary>
		public async Task<IpInfoModel> GetIpInsightsAsync(string ip = null, bool update = false)
		{
			if (ip == null)
				return await ClientApi.Instance.IpInsightsAsync();

			var _cache = new CacheParams { Filename = AppDataPath.INSIGHTS + ip, Ttl = CacheTtl };
			var _insights = JsonConvert.DeserializeObject<IpInfoModel>(CacheFile.Read(_cache) ?? "null");
			if (_insights == null)
			{
				_insights = await ClientApi.Instance.IpInsightsAsync(ip);
				if (_insights == null)
					return null;
				// Only the fields of the answer are kept: the model's other properties are views
				// made from them.
				_cache.Content = JsonConvert.SerializeObject(new { _insights.ip, _insights.country, _insights.country_code, _insights.city, _insights.isp, _insights.latitude, _insights.longitude });
				CacheFile.Write(_cache);
			}

			if (update)
				(await Servers.GetInstanceAsync()).GetByIp(ip)?.Update(_insights);
			return _insights;
		}

		/// <summary>
		/// One server per IKEv2 address of the provider's bundles, the technology the service
		/// dials.
		/// </summary>
		public async Task GetServersListAsync(ObservableCollection<IpInfoModel> list)
		{
			var _bundles = await CachedAsync(new CacheParams { Filename = AppDataPath.BUNDLES, Ttl = CacheTtl }, false,
				() => ClientApi.Instance.GetUserServerBundlesAsync());
			if (_bundles == null)
				return;

			foreach (UserServerBundle _bundle in _bundles)
			{
				var _addresses = _bundle.Technologies?
					.Where(_technology => _technology.Identifier == TechnologyIdentifier.IKEV2_IPSEC)
					.SelectMany(_technology => _technology.Ips ?? new List<UserServerBundle.TechnologyIp>())
					.Select(_ip => _ip.Address) ?? Enumerable.Empty<string>();
				foreach (string _address in _addresses)
				{
					if (list.Any(_server => _server.ip == _address))
						continue;
					list.Add(new IpInfoModel
					{
						ip = _address,
						country = _bundle.Location?.Country?.Name,
						country_code = _bundle.Location?.Country?.Code,
						city = _bundle.Location?.Country?.City?.Name,
						latitude = _bundle.Location?.Latitude ?? 0,
						longitude = _bundle.Location?.Longitude ?? 0
					});
				}
			}
		}

		/// <summary>
		/// The favourite servers of the account, from the cache unless ignoreCache.
		/// </summary>
		public async Task<FavoritesVpnVM> GetFavoriteServerAsync(bool ignoreCache)
		{
			return await CachedAsync(new CacheParams { Filename = AppDataPath.FAVORITES }, ignoreCache,
				() => JalreVioApi.Instance.GetFavoritesAsync());
		}

		/// <summary>
		/// The cached answer while it is valid, otherwise the request's answer, which is cached
		/// when there is one.
		/// </summary>
		private static async Task<T> CachedAsync<T>(CacheParams cache, bool ignoreCache, Func<Task<T>> request) where T : class
		{
			string _cached = ignoreCache ? null : CacheFile.Read(cache);
			if (_cached != null)
				return JsonConvert.DeserializeObject<T>(_cached);

			T _answer = await request();
			if (_answer != null)
			{
				cache.Content = JsonConvert.SerializeObject(_answer);
				CacheFile.Write(cache);
			}
			return _answer;
		}
	}
}

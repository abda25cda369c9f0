/*
 * Sends HTTP requests for subclasses that supply the headers, the base URL and the error parsing.
 * A RequestBuilder holds the verb, the URL and a list of key/value pairs; DoRequestAsync turns it
 * into a GET with a query, or a POST or PUT with a form body. MakeRequestAsync wraps this. On a
 * 401 or 403 it restores the token and retries once. On a connection reset it switches the base
 * URL and retries once. A non-success body goes to ParseError. Any other exception ends in
 * OnRequestException. LastStatusCode and LastMessage carry the outcome to callers whenever a call
 * returns default(T).
 */
using AlvaNex.Class.API.JalreVio;
using AlvaNex.Resources.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AlvaNex.Class.API
{
	/// <summary>
	/// Returns the next base URL after a connection reset; BaseUrl.Switch has this shape.
	/// </summary>
	public delegate string UrlSwitcher();

	internal abstract class AbstractApi
	{
		internal enum Method
		{
			GET,
			POST,
			PUT
		}

		protected TokenRestorer tokenRestorerCallback;

		/// <summary>
		/// Setting headers by default
		/// </summary>
		protected abstract void SetHeaders(HttpClient client, bool auth);

		/// <summary>
		/// Parsing errors that have occurred
		/// </summary>
		protected abstract void ParseError(string body);

		/// <summary>
		/// Get the base url
		/// </summary>
		protected abstract string GetBaseUrl();

		public HttpStatusCode LastStatusCode { get; protected set; }
		public string LastMessage { get; protected set; }
		protected UrlSwitcher baseUrlSwitcherCallback = null;

		/// <summary>
		/// first is true on the caller's call and false on the one recursive retry, so the base URL
		/// is switched at most once per request.
		/// </summary>
		protected async Task<T> MakeRequestAsync<T>(RequestBuilder builder, bool auth = true, bool first = true)
		{
			try
			{
				var response = await DoRequestAsync(builder, auth);

				// Only authorized requests try a restore, and only one retry follows it; a second
				// 401 or 403 goes on to ParseError.
				if (auth && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
				{
					bool isRestoreSuccess = await tokenRestorerCallback.Invoke();
					if (!isRestoreSuccess)
					{
						// A failed restore is reported as Unauthorized even when the server
						// answered Forbidden.
						LastStatusCode = HttpStatusCode.Unauthorized;
						return default(T);
					}
					response = await DoRequestAsync(builder, auth);
				}

				LastStatusCode = response.StatusCode;
				LastMessage    = response.ReasonPhrase;
				var body = await response.Content.ReadAsStringAsync();

				if (!response.IsSuccessStatusCode)
				{
					ParseError(body);
					return default(T);
				}

				// Malformed JSON throws into the catch below and ends in OnRequestException; a
				// body of "null" gives default(T).
				var json = JsonConvert.DeserializeObject<T>(body);
				return json;
			}
			catch (Exception e)
			{
				Log.Error("AbstractApi: Exception: " + e.Message);

				// Example: the first try is reset, the URL switches and the call repeats with
				// first false; a second reset goes to OnRequestException.
				if (first && IsSocketException(e) && baseUrlSwitcherCallback != null)
				{
					// connection was reset, try change base Url once time
					string baseUrl = baseUrlSwitcherCallback.Invoke();
					builder.SwitchBaseUrl(baseUrl);
					return await MakeRequestAsync<T>(builder, auth, false);
				}
				else
				{
					// general exception
					await OnRequestException();
					return default(T);
				}
			}
		}

		/// <summary>
		/// Walks the InnerException chain, so a reset wrapped inside HttpRequestException still
		/// counts; other socket error codes do not.
		/// </summary>
		protected bool IsSocketException(Exception e)
		{
			return e is System.Net.Sockets.SocketException se
				? se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset
				: e.InnerException != null && IsSocketException(e.InnerException);
		}

		/// <summary>
		/// These statuses are set locally, not received: ServiceUnavailable when the internet is
		/// reachable, GatewayTimeout when it is not.
		/// </summary>
		protected async Task OnRequestException()
		{
			var _hasInternet = await Helper.IsInternetAvailable();
			if (_hasInternet)
			{
				LastMessage = Localization.error_vpn_unavailable;
				LastStatusCode = HttpStatusCode.ServiceUnavailable;
			}
			else
			{
				LastMessage = Localization.error_internet_problem;
				LastStatusCode = HttpStatusCode.GatewayTimeout;
			}
			Log.Error($"OnRequestException: [{LastStatusCode}] {LastMessage}");
		}

		private async Task<HttpResponseMessage> DoRequestAsync(RequestBuilder builder, bool auth)
		{
			// The full URL, query included, becomes BaseAddress, and each call below sends to the
			// empty relative path, so the request goes to exactly that URL.
			var client = new HttpClient() {
				BaseAddress = new Uri(builder.Get())
			};
			SetHeaders(client, auth);

			HttpResponseMessage response;
			switch (builder.Method)
			{
				case Method.GET:
					response = await client.GetAsync(string.Empty).ConfigureAwait(false);
					break;
				case Method.POST:
					response = await client.PostAsync(string.Empty, builder.GetContent()).ConfigureAwait(false);
					break;
				case Method.PUT:
					response = await client.PutAsync(string.Empty, builder.GetContent()).ConfigureAwait(false);
					break;
				default:
					throw new Exception("AbstractApi.MakeRequestAsync: Unknown method");
			}

			return response;
		}

		protected RequestBuilder CreateRequestBuilder(Method method, string endpoint)
		{
			// The endpoint is appended to the subclass's current base URL.
			return new RequestBuilder(method, GetBaseUrl(), endpoint);
		}

		internal class RequestBuilder
		{
			public Method Method { get; private set; }

			private UriBuilder builder;
			private readonly string endpoint;

			/// <summary>
			/// The same pairs serve as the query for GET and as the form body for POST and PUT.
			/// </summary>
			public readonly List<KeyValuePair<string, string>> data;

			public RequestBuilder(Method method, string baseUrl, string endpoint)
			{
				this.endpoint = endpoint;
				Method = method;
				builder = new UriBuilder(baseUrl + endpoint);
				data = new List<KeyValuePair<string, string>>();
			}

			public void SwitchBaseUrl(string baseUrl)
			{
				builder = new UriBuilder(baseUrl + endpoint);
			}

			public void Add(string param, string value)
			{
				data.Add(new KeyValuePair<string, string>(param, value));
			}

			public string Get()
			{
				if(Method == Method.GET)
					builder.Query = DataToQuery(data);
				return builder.ToString();
			}

			/// <summary>
			/// Example: [("a","1"),("b","2")] gives "a=1&amp;b=2"; an empty list gives "".
			/// </summary>
			private string DataToQuery(List<KeyValuePair<string, string>> data)
			{
				StringBuilder query = new StringBuilder();
				foreach (KeyValuePair<string, string> item in data)
				{
					if (query.Length > 0)
					{
						query.Append("&");
					}
					query.Append(item.Key).Append("=").Append(item.Value);
				}
				return query.ToString();
			}

			public HttpContent GetContent()
			{
				return new FormUrlEncodedContent(data);
			}
		}

		/// <summary>
		/// Reading only: a blank or unparsable date becomes null instead of an exception, and
		/// DateTime.Parse uses the current culture.
		/// </summary>
		protected class ApiDateTimeConverter : DateTimeConverterBase
		{
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				try
				{
					if (string.IsNullOrWhiteSpace((string)reader.Value))
					{
						return null;
					}
					var str = reader.Value.ToString();
					return DateTime.Parse(str);
				}
				catch (FormatException)
				{
					return null;
				}
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotImplementedException();
			}
		}
	}
}

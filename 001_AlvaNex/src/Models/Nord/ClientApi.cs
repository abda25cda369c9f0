using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlvaNex.Models.Nord.ClientApi
{
    internal class TokenInfo
    {
        public string Token { get; set; }
        [JsonProperty("renew_token")]
        public string RenewToken { get; set; }
    }

    /// <summary>
    /// The service credentials that the VPN connection is dialled with.
    /// </summary>
    internal class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Answer of the user calls; the client reads none of its fields.
    /// </summary>
    internal class UserInfo
    {
    }

    /// <summary>
    /// One purchased service; the client reads none of its fields.
    /// </summary>
    internal class UserServiceInfo
    {
    }

    /// <summary>
    /// A server bundle: where it is and the addresses of each VPN technology it offers.
    /// </summary>
    internal class UserServerBundle
    {
        public BundleLocation Location { get; set; }
        public List<Technology> Technologies { get; set; }

        internal class BundleLocation
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public BundleCountry Country { get; set; }
        }

        internal class BundleCountry
        {
            public string Name { get; set; }
            public string Code { get; set; }
            public BundleCity City { get; set; }
        }

        internal class BundleCity
        {
            public string Name { get; set; }
        }

        internal class Technology
        {
            public string Identifier { get; set; }
            public List<TechnologyIp> Ips { get; set; }
        }

        internal class TechnologyIp
        {
            public string Address { get; set; }
        }
    }

    internal class ErrorResponse
    {
        public ErrorInfo Errors { get; set; }

        internal class ErrorInfo
        {
            public int Code { get; set; }
            public string Message { get; set; }
        }
    }
}

/*
 * Typed result of a token request, using new to hide the base Response and Data with subclasses
 * that add the token, renew token and user id.
 */
namespace AlvaNex.Models.JalreVioApi
{
  class NordTokenResponse : ResponseBody
  {
    public new RootNordToken Response { get; set; }

    public class RootNordToken : RootResponse
    {
      public new NordTokenData Data { get; set; }

      public class NordTokenData : ResponseData
      {
        public string Token { get; set; }
        public string RenewToken { get; set; }
        public int UserId { get; set; }
      }
    }
  }
}

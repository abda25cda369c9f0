namespace AlvaNex.Models.JalreVioApi
{
  class RenewTokenResponse : ResponseBody
  {
    public new RootRenewToken Response { get; set; }

    public class RootRenewToken : RootResponse
    {
      public new RenewTokenData Data { get; set; }

      public class RenewTokenData : ResponseData
      {
        public string JwtToken { get; set; }
        public string RefreshToken { get; set; }
      }
    }
  }
}

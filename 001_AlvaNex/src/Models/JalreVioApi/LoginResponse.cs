namespace AlvaNex.Models.JalreVioApi
{
  class LoginResponse : ResponseBody
  {
    public new RootLogin Response { get; set; }

    public class RootLogin : RootResponse
    {
      public new LoginData Data { get; set; }

      /// <summary>
      /// The tokens of a renewal, with the id of the user who signed in.
      /// </summary>
      public class LoginData : RenewTokenResponse.RootRenewToken.RenewTokenData
      {
        public string UserId { get; set; }
      }
    }
  }
}

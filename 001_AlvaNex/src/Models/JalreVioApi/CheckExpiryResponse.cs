namespace AlvaNex.Models.JalreVioApi
{
  /// <summary>
  /// The expiry check answers with the account flags themselves in place of a status wrapper.
  /// </summary>
  class CheckExpiryResponse : ResponseBody
  {
    public new UserCommonData Response { get; set; }
  }
}

namespace AlvaNex.Models.JalreVioApi
{
  /// <summary>
  /// Only Response.Status is read: 200 means the reset mail was sent.
  /// </summary>
  class ForgotPasswordResponse : ResponseBody
  {
  }
}

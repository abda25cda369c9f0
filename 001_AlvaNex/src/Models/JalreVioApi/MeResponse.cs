namespace AlvaNex.Models.JalreVioApi
{
  class MeResponse : ResponseBody
  {
    public new RootMe Response { get; set; }

    public class RootMe : RootResponse
    {
      public UserCommonData User { get; set; }
    }
  }
}

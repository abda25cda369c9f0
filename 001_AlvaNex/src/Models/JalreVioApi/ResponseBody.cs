/*
 * Response models for the API: a root with status, message and data, plus shared user account
 * flags. Subclasses hide Response and Data with new to add typed fields. ErrorBody reads status
 * and message through null-conditional access, so both are null when Response is absent.
 */
using System;

namespace AlvaNex.Models.JalreVioApi
{
  class ResponseBody
  {
    public RootResponse Response { get; set; }

    public class RootResponse
    {
      public int Status { get; set; }
      public string Message { get; set; }
      public ResponseData Data { get; set; }

      internal class ResponseData
      { }
    }

    internal class UserCommonData
    {
      public bool IsTrialActive { get; set; }
      public bool IsSubscription { get; set; }
      public bool IsActive { get; set; }
      public DateTime ExpiryDate { get; set; }
    }

  }

  class CommonResponseObject
  {
    public int Status { get; set; }
    public string Message { get; set; }
  }

  class ErrorBody : ResponseBody
  {
    public string Message => Response?.Message;
    public int? Status => Response?.Status;
  }


}

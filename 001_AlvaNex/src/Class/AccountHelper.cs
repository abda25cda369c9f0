/*
 * Checks the signed-in account against a remote API and copies the returned user flags into
 * Globals.Account, and separately loads VPN service credentials into Globals.NordVpn. The two
 * account methods await an API call and hand its user data to GetAccountInfo, which checks the
 * API's last HTTP status before writing anything. They return true on success; a null response or
 * a non-OK status returns false and leaves the globals unchanged.
 */
using AlvaNex.Models.JalreVioApi;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AlvaNex.Class
{
  class AccountHelper
  {
    #region Internal methods

    internal static async Task<bool> CheckAuthAsync()
    {
      Log.Debug("AccountHelper.CheckAuthAsync()");

      var _res = await JalreVioApi.Instance.MeAsync();

      // Short-circuits: when the call returns null, GetAccountInfo is never reached.
      return _res != null && GetAccountInfo(_res.Response.User);
    }

    internal static async Task<bool> UpdateAccountInfoAsync()
    {
      Log.Debug("AccountHelper.UpdateAccountInfo()");

      // Queries by Settings.Account.UserId, so that setting must already hold the current user's
      // id.
      var _res = await JalreVioApi.Instance.CheckExpiryAsync(Settings.Account.UserId);

      return _res != null && GetAccountInfo(_res.Response);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Without inlining this method keeps its own stack frame, so StackFrame(1) below refers to the
    /// method that called it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool GetAccountInfo(ResponseBody.UserCommonData _user)
    {
      // The status comes from the shared API instance, so it reflects that instance's most recent
      // request, the one the caller just awaited.
      if (JalreVioApi.Instance.LastStatusCode != System.Net.HttpStatusCode.OK)
      {
        string _name = new StackFrame(1).GetMethod().Name;
        Log.Error("AccountHelper." + _name + ": error: " + JalreVioApi.Instance.LastMessage);
        return false;
      }

      // Store login result data to globals
      Globals.Account.ExpiryTime = _user.ExpiryDate;
      Globals.Account.IsActive = _user.IsActive;
      Globals.Account.IsTrial = _user.IsTrialActive;
      Globals.Account.IsSubscription = _user.IsSubscription;
      // Only this success path marks the account as logged in.
      Globals.Account.IsLogged = true;

      // Debug logging
      Log.Debug($"ExpiryTime = {Globals.Account.ExpiryTime}");
      Log.Debug($"IsActive = {Globals.Account.IsActive}");
      Log.Debug($"IsTrial = {Globals.Account.IsTrial}");
      Log.Debug($"IsSubscription = {Globals.Account.IsSubscription}");

      return true;
    }

    #endregion

    #region NordVpn access functions

    internal static async Task<bool> UpdateNordAccess()
    {
      Log.Debug("AccountHelper.UpdateNordAccess()");

      var _res = await NordVpn.ClientApi.Instance.GetUserServicesCredentialsAsync();
      // Response failed.

      if (NordVpn.ClientApi.Instance.LastStatusCode != System.Net.HttpStatusCode.OK)
      {
        Log.Error("AccountHelper.UpdateNordAccess: error: " + NordVpn.ClientApi.Instance.LastMessage);
        return false;
      }

      Globals.NordVpn.Login = _res.Username;
      Globals.NordVpn.Password = _res.Password;
      return true;
    }

    #endregion
  }
}

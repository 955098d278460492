/*
 * Signs the player in with Facebook and exchanges the result for a login on the game's private
 * server. AuthenticateLocalPlayer stores the caller's callbacks, initializes the Facebook SDK if
 * needed and requests the public_profile read permission. A valid login result yields a
 * FacebookLoginData that is sent through Protocol.AuthenticateWithFacebook. A separate Graph API
 * request fetches the display name and hands it to SocialManager.
 */
using GooglePlayGames.BasicApi;
using SaveData;
using SocialProtocol;
using SocialProtocol.DTO;
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using Facebook.Unity;

namespace SocialPlatforms
{
  public class FacebookTokenizedSocialPlatform : BaseTokenizedSocialPlatform
  {
    public FacebookTokenizedSocialPlatform()
    {

    }

    public override void Deinit()
    {

    }

    public override void AuthenticateLocalPlayer(Action<ServerAuthenticationResponse> successCallback, Action<string> failCallback)
    {
      // Stored before any SDK call, because initialization and login complete later through
      // callbacks.
      m_successCallback = successCallback;
      m_failCallback = failCallback;

      // Both branches end in OnInitComplete, so login starts either after a fresh init or
      // immediately.
      if (!FB.IsInitialized)
        FB.Init(OnInitComplete);
      else
        OnInitComplete();
    }

    public override SocialNetworkType socialNetworkType
    {
      get { return SocialNetworkType.Facebook; }
     }

    public FacebookLoginData loginData { get; private set; }

    private void OnInitComplete()
    {
      var readPermissions = new List<string>() { "public_profile" };
      FB.LogInWithReadPermissions(readPermissions, OnFacebookLoginResult);
    }

    /// <summary>
    /// Does nothing when the SDK was never initialized.
    /// </summary>
    public static void FBLogout()
    {
      if (FB.IsInitialized)
        FB.LogOut();

    }

    /// <summary>
    /// Checks run in this order and the first failure sets the message; on success resultError
    /// stays empty.
    /// </summary>
    bool IsResultOk(ILoginResult result, out string resultError)
    {
      resultError = string.Empty;

      if (result == null)
      {
        resultError = "Null responce";
        return false;
      }

      if (result.Cancelled)
      {
        resultError = "User cancel";
        return false;
      }

      if (!string.IsNullOrEmpty(result.Error))
      {
        resultError = "Error Response: " + result.Error;
        return false;
      }

      if (string.IsNullOrEmpty(result.RawResult))
      {
        resultError = "Empty Response";
        return false;
      }

      if (!FB.IsLoggedIn)
      {
        resultError = "Not logged";
        return false;
      }

      return true;
    }

    void OnFacebookLoginResult(ILoginResult result)
    {
      string resultError;
      if (IsResultOk(result, out resultError))
      {
        loginData = new FacebookLoginData();
        loginData.faceBookUserId = (string)result.ResultDictionary["user_id"];
        loginData.facebookAccessToken = (string)result.ResultDictionary["access_token"];
        // The server also receives the current private-server login token alongside the Facebook
        // credentials.
        loginData.hwOldLoginToken = GetCurrentPrivateServerLoginToken();

        Protocol protocol = Protocol.GetProtocol();
        protocol.AuthenticateWithFacebook(loginData, OnLoggedInToPrivateServer, OnErrorLoggingInToPrivateServer);

        // The name request runs alongside server authentication and does not wait for it.
        var query = "me?fields=name";
        FB.API(query, HttpMethod.GET, GetFacebookName);
        return;
      }
      else
      {
        // Facebook-side failures reach the same error handler as server-login errors, wrapped in
        // an Exception.
        OnErrorLoggingInToPrivateServer(new System.Exception("Error logging in to Facebook: " + resultError));
      }
    }

    /// <summary>
    /// Null, cancelled or empty-name results are ignored; any other name is stored through
    /// SocialManager.SetFBName.
    /// </summary>
    void GetFacebookName(IGraphResult result)
    {
      if (result != null && !result.Cancelled)
      {
        string fbName = null;
        if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "name", out fbName) &&
            !string.IsNullOrEmpty(fbName))
        {
          var manager = DI.DependencyInjector.Resolve<SocialManager>();
          manager.SetFBName(fbName);
        }
      }
    }
  }
}

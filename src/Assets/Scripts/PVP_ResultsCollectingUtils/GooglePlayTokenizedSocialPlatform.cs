/*
 * Signs the player in through Google Play Games and exchanges its ID token for a private-server
 * login. The constructor configures Play Games to request ID tokens and activates it;
 * AuthenticateLocalPlayer stores the callbacks and starts Social.localUser.Authenticate. A failed
 * sign-in or an empty token goes to CallFailCallback. Otherwise the token and the current server
 * login token go to Protocol.AuthenticateWithGoogleToken.
 */
using GooglePlayGames.BasicApi;
using SaveData;
using SocialProtocol;
using SocialProtocol.DTO;
using System;
using UnityEngine;
using DB;

namespace SocialPlatforms
{
  public class GooglePlayTokenizedSocialPlatform : BaseTokenizedSocialPlatform
  {
    public GooglePlayTokenizedSocialPlatform()
    {
      // RequestIdToken is needed for GetIdToken to return the token that AuthenticationCallback
      // checks.
      PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().RequestIdToken().Build();
      GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
      GooglePlayGames.PlayGamesPlatform.Activate();
    }
    
    public override void Deinit()
    {
        
    }

    public override void AuthenticateLocalPlayer(Action<ServerAuthenticationResponse> successCallback, Action<string> failCallback)
    {
      m_successCallback = successCallback;
      m_failCallback = failCallback;
      Social.localUser.Authenticate(AuthenticationCallback);
    }

    public override SocialNetworkType socialNetworkType
    {
      get
      {
        return SocialNetworkType.GooglePlayServices;
      }
    }

    private void AuthenticationCallback(bool isAuthenticated, string errorMessage)
    {
      if (!isAuthenticated)
      {
        CallFailCallback("GP login error: " + errorMessage);
        return;
      }

      var idToken = GooglePlayGames.PlayGamesPlatform.Instance.GetIdToken();
      // A successful sign-in without a token is treated as a failure before the server is
      // contacted.
      if (String.IsNullOrEmpty(idToken))
      {
        CallFailCallback("GP login error, empty token!");
        return;
      }

      GoogleLoginData loginData = new GoogleLoginData
      {
        googleIdToken = idToken,
        hwOldLoginToken = GetCurrentPrivateServerLoginToken()
      };

      Protocol protocol = Protocol.GetProtocol();
      protocol.AuthenticateWithGoogleToken(loginData, OnLoggedInToPrivateServer, OnErrorLoggingInToPrivateServer);
    }
  }
}

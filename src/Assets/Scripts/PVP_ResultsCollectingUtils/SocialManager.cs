/*
 * Drives start-up connection and social login. Start resolves and initializes SyncManager, then a
 * coroutine retries the Protocol connection until it is online, after which the default social
 * platform is authenticated. Login outcomes are recorded in loggedInWith and reported to
 * SyncManager. LoginToFacebookPlatform can swap the current platform for Facebook.
 * m_socialLogginInProgress stops InitAuthenticateToSocialPlatform from starting a second login
 * while one is pending.
 */
using DB.Globals;
using SaveData;
using SocialPlatforms.IapVerification;
using SocialProtocol;
using SocialProtocol.DTO;
using System;
using System.Collections;
using UnityEngine;

namespace SocialPlatforms
{
  public class SocialManager : MonoBehaviour
  {
    public SocialNetworkType loggedInWith { get; private set; }
    public ITokenizedSocialPlatform socialPlatform { get; private set; }

    private SyncManager  m_syncManger;
    private bool         m_socialLogginInProgress;
    /// <summary>
    /// Seconds left before the next connection attempt; ConnectProcedure counts it down and
    /// ResetLoginAttemptTimeout shortens it.
    /// </summary>
    private float        m_timeOut;
    
    void Start()
    {
      loggedInWith = SocialNetworkType.None;

      m_syncManger = DI.DependencyInjector.Resolve<SyncManager>();
      m_syncManger.Init();

      StartProcolConnection();
    }

    private void StartProcolConnection()
    {
      var procotol = Protocol.GetProtocol();
      Action initConnection = () =>
      {
        Protocol.PreWarmAndStartConnection();
      };
      // An attempt counts as finished once Protocol stops connecting, whether or not it came
      // online.
      Func<bool> attemptDone = () => { return !procotol.IsConnectingInProgress(); };
      Func<bool> onDoneConnection = () =>
      {
        if (procotol.IsOnline())
        {
          m_syncManger.ForceUpdateStateEvent();
          InitAuthenticateToSocialPlatform();
          return true;
        }
        return false;
      };      

      // maxAttemps is left at -1, so this retries until Protocol is online.
      StartCoroutine(ConnectProcedure("Protocol", initConnection, attemptDone, onDoneConnection));
    }

    private IEnumerator ConnectProcedure(string target, Action initCoonection, Func<bool> isConnectionDone, Func<bool> onDoneConnection, int maxAttemps = -1)
    {
      int attempt = 1;
      while (true)
      {
        // No attempt is made while a race context exists; this is rechecked every 3 seconds.
        while (RaceGameCtx.instance != null)
        {
          yield return new WaitForSeconds(3);
        }
        
        Debug.LogFormat("Attempt to {0} connect #{1}...", target, attempt);

        initCoonection.Invoke();

        // Polled once per frame until the attempt finishes.
        while (!isConnectionDone.Invoke())
        {
          yield return null;
        }

        if (onDoneConnection.Invoke())
        {
          Debug.LogFormat("Done connect to {0} from attempt #{1}", target, attempt);
          yield break;
        }

        attempt++;

        // A value of -1 means unlimited. With maxAttemps 3, attempt becomes 2 after the first
        // failure and 3 after the second, so the loop stops after two tries.
        if (maxAttemps != -1 && attempt >= maxAttemps)
        {
          Debug.LogWarningFormat("Fail connect to {0} from attempt #{1} max attemps reached: {2}", target, attempt, maxAttemps);
          yield break;
        }

        // Realtime waits keep the countdown independent of Time.timeScale; e.g. a period of 30
        // waits about 30 seconds unless it is shortened.
        m_timeOut = GlobalParams.instance.general.loginToServerPeriod;
       
        while(m_timeOut>0)
        {
          yield return new WaitForSecondsRealtime(1);
          m_timeOut--;
        }
      }
    }

    /// <summary>
    /// Cuts a longer wait to one second, so returning to the app retries soon; e.g. 20 seconds left
    /// becomes 1.
    /// </summary>
    void ResetLoginAttemptTimeout()
    {
      if(m_timeOut > 1)
      {
        m_timeOut = 1;
      }
    }

    void OnApplicationPause(bool paused)
    {
      if(!paused)
      {
        ResetLoginAttemptTimeout();
      }
    }

    void OnApplicationFocus(bool focus)
    {
      if (focus)
      {
        ResetLoginAttemptTimeout();
      }
    }
    
    public bool IsConnectingToSocial()
    {
      return m_socialLogginInProgress;
    }

    public void InitAuthenticateToSocialPlatform()
    {
      // A call made while a login is pending is ignored.
      if (!m_socialLogginInProgress)
      {
        Protocol protocol = Protocol.GetProtocol();
        // Being offline only logs a warning, and authentication still proceeds.
        if (!protocol.IsOnline())
        {
          Debug.LogWarning("Login to Social while Protocol is offline");
        }

        m_socialLogginInProgress = true;
        m_syncManger.ForceUpdateStateEvent();

        // An existing platform is reused, so one set by LoginToFacebookPlatform is kept instead of
        // the factory default.
        socialPlatform = socialPlatform ?? SocialPlatformFactory.GetSocialPlatform();
        socialPlatform.AuthenticateLocalPlayer(OnLoginSuccess, OnLoginFail);
      }
    }

    void OnLoginSuccess(ServerAuthenticationResponse data)
    {
      m_socialLogginInProgress = false;
      Debug.LogFormat("Success logging user ID:{0} by [{1}] to Server", data.hwUserId, socialPlatform.socialNetworkType);      

      loggedInWith = socialPlatform.socialNetworkType;
      m_syncManger.OnLoginToServerSuccess(loggedInWith, data);
    }

    void OnLoginFail(string message)
    {
      m_socialLogginInProgress = false;
      Debug.Log("Error logging in to private server " + message);
      m_syncManger.OnLoginToServerFail(socialPlatform.socialNetworkType);
    }
    
    /// <summary>
    /// Replaces any non-Facebook platform, calling its Deinit first, and wraps the caller's
    /// callbacks with the shared success and failure handling. It does not check
    /// m_socialLogginInProgress before starting.
    /// </summary>
    public void LoginToFacebookPlatform(Action<ServerAuthenticationResponse> successCallback, Action<string> failCallback)
    {
      if(socialPlatform == null || socialPlatform.socialNetworkType != SocialNetworkType.Facebook)
      {      
        if (socialPlatform != null) socialPlatform.Deinit();
        socialPlatform = new FacebookTokenizedSocialPlatform();        
      }

      socialPlatform.AuthenticateLocalPlayer( (ServerAuthenticationResponse data) =>
      {
        // Facebook credentials are saved before the shared success handling and the caller's
        // callback run.
        if(socialPlatform.socialNetworkType == SocialNetworkType.Facebook)
        {
          SaveFBLogin();
        }        
        OnLoginSuccess(data);
        successCallback.Call(data);
      },
      (string error)=>
      {
        OnLoginFail(error);
        failCallback.Invoke(error);
      });
    }

    void SaveFBLogin()
    {
      // Saves only when the current platform is Facebook and holds login data.
      var fbPlatform = socialPlatform as FacebookTokenizedSocialPlatform;
      if (fbPlatform != null && fbPlatform.loginData != null)
      {
        var save          = DI.DependencyInjector.Resolve<SaveDataProxy>();
        var upSave        = save.Get<UserProfileSaveData>();
        var loginData     = fbPlatform.loginData;
        upSave.SetFBLoggedData(loginData.faceBookUserId, loginData.facebookAccessToken);    
      }
    }

    /// <summary>
    /// Reached from the Facebook platform once the Graph API returns a name; the sync state is
    /// refreshed after storing it.
    /// </summary>
    public void SetFBName(string fbName)
    {
      var save = DI.DependencyInjector.Resolve<SaveDataProxy>();
      var upSave = save.Get<UserProfileSaveData>();
      upSave.SetFBName(fbName);
      m_syncManger.ForceUpdateStateEvent();
    }
  }
}

/*
 * Lazily created singleton client for the game backend. Construction starts initialization: a
 * config request is handed to ProtocolConnection, and OnInitializeSuccess or OnInitializeError
 * then moves the state from Process to Success or Error. Success stores the API base path and the
 * CDN file paths from the config JSON, and every authentication, save and CDN request needs them.
 * Those requests therefore go through DelayIfNotInitialized and wait in a queue until success,
 * while AddInitializeErrorActions queues callbacks for failure. Each request is a WWWForm wrapped
 * in a RequestBearing together with the shared header dictionary.
 */
using System.Collections.Generic;

using UnityEngine;

namespace SocialProtocol
{
  public class Protocol
  {
    #region constants & enums

    /// <summary>
    /// Lifecycle of the config fetch: None before any attempt, Process while waiting, then Success
    /// or Error. Initialize may start a new fetch only from None or Error.
    /// </summary>
    private enum InitializeState
    {
      None,
      Process,
      Success,
      Error
    }

    /// <summary>
    /// Config servers. m_configServerIndex is a position in this array, set by OnInitializeSuccess,
    /// and GetConnectedServerName strips the eight-character https scheme from the chosen entry.
    /// </summary>
    public static string[] CONFIG_PATHES = new[]
    {
      "https://config.game-backend.example",

      "https://config-1.game-backend.example",
      "https://config-2.game-backend.example",

      "https://config-1.racing-backend.example",
      "https://config-2.racing-backend.example",
    };

    /// <summary>
    /// Probed by CheckConnection directly, without waiting for initialization.
    /// </summary>
    public static string CHECK_CONNECTION_PATH = "http://google.com";

    private const string GOOGLE_AUTHENTICATION_SUBPATH = "/authenticate/google";
    private const string IOS_AUTHENTICATION_SUBPATH = "/authenticate/ios";

    private const string GOOGLE_PURCHASE_VERIFICATION_SUBPATH = "/verifypurchase/android";
    private const string IOS_PURCHASE_VERIFICATION_SUBPATH = "/verifypurchase/ios";

    private const string FACEBOOK_AUTHENTICATION_SUBPATH = "/authenticate/facebook";
    private const string SYNCHRONIZATION_SUBPATH = "/userstate";
    private const string RESOLVE_SUBPATH = "/authenticate/resolve";

    public const string CONFIG_SUB_PATH = "/gcs/config/cxhr/";
    private const string SEPARATOR_PATH = "/";

    #endregion

    #region static value

    private static Protocol s_instance;
    /// <summary>
    /// Environment segment appended to the config request path after the platform and version.
    /// </summary>
    public static string landscape { get { return "PROD"; } }

    #endregion

    #region value

    private InitializeState initializeState;

    private string m_basePath;
    private string m_cdnRootPath;
    /// <summary>
    /// Stays -1 until a config server answers; GetConnectedServerName treats any index outside
    /// CONFIG_PATHES as not connected.
    /// </summary>
    private int m_configServerIndex = -1;

    /// <summary>
    /// Requests waiting for a successful init. DoInitializedActions runs and clears them, and they
    /// are cleared without running when init fails.
    /// </summary>
    private List<System.Action> m_initializedActions = new List<System.Action>();
    /// <summary>
    /// Callbacks for init failure; AddInitializeErrorActions keeps out duplicates.
    /// </summary>
    private List<System.Action> m_initializeErrorActions = new List<System.Action>();

    #endregion

    #region Protocol


    /// <summary>
    /// Construction immediately starts the config request, so the first call to GetProtocol begins
    /// connecting.
    /// </summary>
    public Protocol()
    {
      Initialize();
    }

    /// <summary>
    /// These CDN URLs stay null until the first successful config parse sets them.
    /// </summary>
    public string cdnMetaDatabasePath { get; private set; }
    public string cdnMetaStagesPath { get; private set; }
    public string cdnMetaCommonPath { get; private set; }

    #endregion
    #region Protocol: common methods

    public void Initialize()
    {
      // Repeat calls do nothing while a request is in flight or after success; from None or Error
      // a new config request starts.
      if (IsInitializeState(InitializeState.Process) ||
         IsInitializeState(InitializeState.Success)
         )
      {
        return;
      }

      SetInitializeState(InitializeState.Process);

      // Example: with landscape PROD and system language English, the path is CONFIG_SUB_PATH,
      // then the platform-and-version string, then "/PROD?language=English".
      string subPath = CONFIG_SUB_PATH + GameVersion.platformAndVersionAsString + "/" + landscape;
      subPath += string.Format("?language={0}", Application.systemLanguage.ToString());

      ProtocolConnection.Get().Initialize(this, subPath);
    }


    /// <summary>
    /// Records which config server answered, marks the protocol online, reads paths from the config
    /// JSON and then releases every queued request.
    /// </summary>
    public void OnInitializeSuccess(int configServerIndex, string response)
    {
      ProtocolConnection.Clear();
      m_configServerIndex = configServerIndex;

      // State becomes Success before queued actions run. An action that calls
      // DelayIfNotInitialized therefore executes at once instead of adding to the list being
      // enumerated.
      SetInitializeState(InitializeState.Success);

      var configResponseData = JsonUtility.FromJson<SocialProtocol.DTO.ServerConfigResponseData>(response);

      // If the response parses to null, the base and CDN paths keep their earlier values, yet
      // queued requests still run.
      if (configResponseData != null)
      {
        m_basePath = configResponseData.server;
        m_cdnRootPath = configResponseData.cdnRoot;
        // Each CDN URL is cdnRoot concatenated directly with the relative path, with no separator
        // inserted, so the config values must carry any slash.
        cdnMetaDatabasePath = m_cdnRootPath + configResponseData.dictionaryFilePath;
        cdnMetaStagesPath = m_cdnRootPath + configResponseData.stageFilePath;
        cdnMetaCommonPath = m_cdnRootPath + configResponseData.commonFilePath;
      }

      DoInitializedActions();
    }


    public void OnInitializeError()
    {
      // Error is set before callbacks run, so a callback that registers another error action has
      // it invoked immediately rather than added during the loop.
      SetInitializeState(InitializeState.Error);

      DoInitializeErrorActions();
    }

    private void DoInitializedActions()
    {
      foreach (var action in m_initializedActions)
      {
        GeneralExtensions.Call(action);
      }
      m_initializedActions.Clear();
    }

    private void DoInitializeErrorActions()
    {
      foreach (var action in m_initializeErrorActions)
      {
        GeneralExtensions.Call(action);
      }

      // Failure also drops every queued request. They are not replayed if a later Initialize
      // succeeds, so callers must issue them again.
      m_initializedActions.Clear();
      m_initializeErrorActions.Clear();
    }

    /// <summary>
    /// return server name from config path (without scheme)
    /// </summary>
    public static string GetServerNameFromPath(string configPath)
    {
      return configPath.Remove(0, 8);
    }

    public string GetConnectedServerName()
    {
      if (m_configServerIndex < 0 ||
          m_configServerIndex >= CONFIG_PATHES.Length)
        return "not_connected";

      return GetServerNameFromPath(CONFIG_PATHES[m_configServerIndex]);
    }

    private void SetInitializeState(InitializeState state)
    {
      initializeState = state;
    }

    /// <summary>
    /// Online means only that the config fetch succeeded; no network probe is made.
    /// </summary>
    public bool IsOnline()
    {
      return (s_instance.initializeState == InitializeState.Success);
    }

    public bool IsConnectingInProgress()
    {
      return (s_instance.initializeState == InitializeState.Process);
    }

    private bool IsInitializeState(InitializeState state)
    {
      return initializeState == state;
    }


    /// <summary>
    /// A null form is replaced by an empty WWWForm before the request is built.
    /// </summary>
    public void SendGet(string path, System.Action<WWW> onNext, System.Action<System.Exception> onError, WWWForm form = null)
    {
      if (form == null)
      {
        form = new WWWForm();
      }

      RequestBearing requestBearing = new RequestBearing(path, form, m_defaultHeaders, onNext, onError);
      requestBearing.SendGet();
    }

    private void SendPost(string path, System.Action<WWW> onNext, System.Action<System.Exception> onError, WWWForm form)
    {
      RequestBearing requestBearing = new RequestBearing(path, form, m_defaultHeaders, onNext, onError);
      requestBearing.SendPost();
    }

    /// <summary>
    /// Shared by every request built here.
    /// </summary>
    private Dictionary<string, string> m_defaultHeaders = new Dictionary<string, string>();

    #endregion

    #region Protocol: static methods

    /// <summary>
    /// Gets or creates the singleton and calls Initialize unless a fetch is already in progress.
    /// After Success that call returns at once, so in effect this retries only from None or Error.
    /// </summary>
    public static void PreWarmAndStartConnection()
    {
      Protocol protocol = GetProtocol();

      if (protocol.initializeState != InitializeState.Process)
      {
        protocol.Initialize();
      }
    }

    public static Protocol GetProtocol()
    {
      if (s_instance == null)
      {
        s_instance = new Protocol();
      }

      return s_instance;
    }

    /// <summary>
    /// Uses a fixed URL rather than the config base path, so it is sent at once, even before
    /// initialization.
    /// </summary>
    public void CheckConnection(System.Action<WWW> onSuccess, System.Action<System.Exception> onError)
    {
      SendGet(CHECK_CONNECTION_PATH, onSuccess, onError);
    }
    #endregion

    #region Protocol authentication methods

    public void AuthenticateWithGoogleToken(GoogleLoginData loginData, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      // m_basePath exists only after a successful config fetch, so the form is built inside the
      // deferred action. loginData is read when that action runs, not when this method is called.
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + GOOGLE_AUTHENTICATION_SUBPATH;

          WWWForm form = new WWWForm();
          form.AddField("googleIdToken", loginData.googleIdToken);

          // Optional fields are added only when non-empty, so the server receives no empty values
          // for them.
          if (!string.IsNullOrEmpty(loginData.hwOldLoginToken))
            form.AddField("hwOldLoginToken", loginData.hwOldLoginToken);

          if (!string.IsNullOrEmpty(loginData.countryCode))
            form.AddField("countryCode", loginData.countryCode);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    public void ValidateGooglePurchase(PurchaseVerificationData verificationData, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + GOOGLE_PURCHASE_VERIFICATION_SUBPATH;

          WWWForm form = new WWWForm();
          PrepareVerificationForm(verificationData, form);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    public void AuthenticateWithGameCenter(GameCenterLoginData loginData, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + IOS_AUTHENTICATION_SUBPATH;

          WWWForm form = new WWWForm();
          // All six Game Center fields are added unconditionally, whatever their values.
          form.AddField("publicKeyURLString", loginData.publicKeyURLString);
          form.AddField("signature", loginData.signature);
          form.AddField("salt", loginData.salt);
          form.AddField("timeStamp", loginData.timeStamp);
          form.AddField("gameCenterPlayerId", loginData.gameCenterPlayerId);
          form.AddField("userName", loginData.userName);

          if (!string.IsNullOrEmpty(loginData.hwOldLoginToken))
            form.AddField("hwOldLoginToken", loginData.hwOldLoginToken);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    public void ValidateiOSPurchase(PurchaseVerificationData verificationData, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + IOS_PURCHASE_VERIFICATION_SUBPATH;

          WWWForm form = new WWWForm();
          PrepareVerificationForm(verificationData, form);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    /// <summary>
    /// hwLoginToken and requestId are optional, and the request id is sent under the field name
    /// cx_requestId.
    /// </summary>
    private static void PrepareVerificationForm(PurchaseVerificationData verificationData, WWWForm form)
    {
      if (!string.IsNullOrEmpty(verificationData.hwLoginToken))
      {
        form.AddField("hwLoginToken", verificationData.hwLoginToken);
      }
      form.AddField("purchaseId", verificationData.purchaseId);
      form.AddField("transactionData", verificationData.transactionData);
      if (!string.IsNullOrEmpty(verificationData.requestId))
      {
        form.AddField("cx_requestId", verificationData.requestId);
      }
    }

    public void AuthenticateWithFacebook(FacebookLoginData loginData, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + FACEBOOK_AUTHENTICATION_SUBPATH;

          WWWForm form = new WWWForm();
          form.AddField("facebookAccessToken", loginData.facebookAccessToken);
          form.AddField("faceBookUserId", loginData.faceBookUserId);

          if (!string.IsNullOrEmpty(loginData.hwOldLoginToken))
            form.AddField("hwOldLoginToken", loginData.hwOldLoginToken);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    #endregion

    #region Protocol: user data methods

    /// <summary>
    /// Posts the state string with the login token. SaveResolveDataOnServer sends the same two
    /// fields to the resolve endpoint instead.
    /// </summary>
    public void SaveDataOnServer(string hwLoginToken, string userState, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + SYNCHRONIZATION_SUBPATH;
          WWWForm form = new WWWForm();
          form.AddField("hwLoginToken", hwLoginToken);
          form.AddField("userState", userState);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    public void SaveResolveDataOnServer(string hwLoginToken, string userState, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          string path = m_basePath + RESOLVE_SUBPATH;
          WWWForm form = new WWWForm();
          form.AddField("hwLoginToken", hwLoginToken);
          form.AddField("userState", userState);

          SendPost(path, onNext, onError, form);
        }
      );
    }

    public void GetSaveDataFromServer(string hwLoginToken, System.Action<WWW> onNext, System.Action<System.Exception> onError)
    {
      DelayIfNotInitialized(
        () =>
        {
          // Builds a GET URL with the token appended as is as the hwLoginToken query parameter;
          // SendGet supplies an empty form.
          System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
          pathBuilder.Append(m_basePath);
          pathBuilder.Append(SYNCHRONIZATION_SUBPATH);
          pathBuilder.Append("?");
          pathBuilder.Append("hwLoginToken=");
          pathBuilder.Append(hwLoginToken);

          string path = pathBuilder.ToString();
          SendGet(path, onNext, onError);
        }
      );
    }

    #endregion

    #region CDN methods

    /// <summary>
    /// path is a full URL; only the send is deferred until initialization.
    /// </summary>
    public void SendGetCDNMetaDataContent(string path, System.Action<WWW> onNext, System.Action<System.Exception> onError, WWWForm form = null)
    {
      DelayIfNotInitialized(
        () =>
        {
          SendGet(path, onNext, onError, form);
        }
      );
    }

    /// <summary>
    /// Send request for a particular CDN Meta File
    /// </summary>
    /// <param name="metaPath">CDN Meta File URL</param>
    /// <param name="onNext">When it's ok</param>
    /// <param name="onError">When it's</param>
    /// <param name="onInitializeError">When connection failed</param>
    public void GetCDNMetaFile(string metaPath, System.Action<WWW> onNext, System.Action<System.Exception> onError, System.Action onInitializeError)
    {
      // The failure callback is registered before the request is queued. If init has already
      // failed, it runs at once, while the request itself waits in the queue for a later success.
      AddInitializeErrorActions(onInitializeError);
      DelayIfNotInitialized(
        () =>
        {
          SendGet(metaPath, onNext, onError);
        }
      );
    }

    /// <summary>
    /// Send Meta database request 
    /// </summary>
    /// <param name="onNext">When it's ok</param>
    /// <param name="onError">When it's</param>
    /// <param name="onInitializeError">When connection failed</param>
    public void GetCDNMetaDatabase(System.Action<WWW> onNext, System.Action<System.Exception> onError, System.Action onInitializeError)
    {
      AddInitializeErrorActions(onInitializeError);
      DelayIfNotInitialized(
        () =>
        {
          // cdnMetaDatabasePath is read when the deferred action runs, so it holds the value set
          // by OnInitializeSuccess rather than the value at call time.
          string path = cdnMetaDatabasePath;
          SendGet(path, onNext, onError);
        }
      );
    }

    /// <summary>
    /// Send Stages meta database json request
    /// </summary>
    /// <param name="onNext">When it's ok</param>
    /// <param name="onError">When it's</param>
    /// <param name="onInitializeError">When connection failed</param>
    public void GetCDNMetaStages(System.Action<WWW> onNext, System.Action<System.Exception> onError, System.Action onInitializeError)
    {

      AddInitializeErrorActions(onInitializeError);
      DelayIfNotInitialized(
        () =>
        {
          string path = cdnMetaStagesPath;
          SendGet(path, onNext, onError);
        }
      );
    }

    /// <summary>
    /// Send Common(Meta) database json request (all static info except 'Meta' like titles, captions, etc.)
    /// </summary>
    /// <param name="onNext">When it's ok</param>
    /// <param name="onError">When it's</param>
    /// <param name="onInitializeError">When connection failed</param>
    public void GetCDNMetaCommon(System.Action<WWW> onNext, System.Action<System.Exception> onError, System.Action onInitializeError)
    {
      AddInitializeErrorActions(onInitializeError);
      DelayIfNotInitialized(
        () =>
        {
          string path = cdnMetaCommonPath;
          SendGet(path, onNext, onError);
        }
      );
    }


    #endregion

    #region protocol utility
    /// <summary>
    /// Runs the action now only in Success. In None, Process or Error it is queued, and a queued
    /// action is discarded if init then fails.
    /// </summary>
    public void DelayIfNotInitialized(System.Action action)
    {
      if (IsInitializeState(InitializeState.Success))
      {
        GeneralExtensions.Call(action);
      }
      else
      {
        m_initializedActions.Add(action);
      }
    }

    /// <summary>
    /// Runs the action now if init has already failed. Otherwise it is added unless an equal
    /// delegate is already queued, so repeated registrations of one delegate fire once.
    /// </summary>
    public void AddInitializeErrorActions(System.Action action)
    {
      if (IsInitializeState(InitializeState.Error))
      {
        GeneralExtensions.Call(action);
      }
      else
      {
        if (!m_initializeErrorActions.Contains(action))
        {
          m_initializeErrorActions.Add(action);
        }
      }
    }
    #endregion
  }
}

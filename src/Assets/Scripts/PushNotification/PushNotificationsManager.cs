/*
 * Unity component that keeps the device's scheduled local notifications in step with game state.
 * Awake loads the push-note settings, hooks the UTNotifications manager and builds the list of
 * ICustomPushNote producers; Start adds the special-offer producer once the store is ready. When
 * the app gains focus, every notification and the badge are cleared; when it loses focus, pauses,
 * quits or is destroyed, UpdateSheduledNotes clears them again and lets each producer schedule
 * afresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class PushNotificationsManager : MonoBehaviour
{
  public static bool useTitles;
  public static int badgeNumber = 0;

  private static DB.Globals.GlobalParams.PushNotesParams m_params;
  private List<ICustomPushNote> m_customNotes;
  List<UTNotifications.ReceivedNotification> m_receivedNotifications = new List<UTNotifications.ReceivedNotification>();
  private SaveData.SaveDataProxy m_saveDataProxy;
  private Ads.AdsManager m_adsManager;

  private int m_lastUpdateFrame = -1;

  public static int GetBadgeAndIncrement() {
    // Returns the current badge and then increments it; after Reset sets 1, the first note
    // scheduled gets badge 1 and the next gets 2.
    return badgeNumber++;
  }

  public UTNotifications.Manager pushManager
  {
    get;
    private set;
  }

  public SaveData.LocalNotificationsSaveData saveData
  {
    get {
      return m_saveDataProxy.Get<SaveData.LocalNotificationsSaveData>();
    }
  }

  /// <summary>
  /// Scales and floors: 90 s at a time scale of 0.5 becomes 45 s. m_params is set only in Awake, so
  /// these helpers need an awakened manager.
  /// </summary>
  public static int SecToSecScaled(int seconds)
  {
    return Mathf.FloorToInt(seconds * m_params.timeScale);
  }

  public static int MinToSecScaled(int minutes)
  {
    // 3 minutes at scale 1 gives 180 s.
    return Mathf.FloorToInt((minutes * 60) * m_params.timeScale);
  }

  public static int DelayedEstimate(float seconds)
  {
    // Rounds up and adds 5 s: 2.1 s becomes 8.
    return Mathf.CeilToInt(seconds) + 5;
  }

  void Awake()
  {
    m_params = DB.Globals.GlobalParams.instance.pushNotes;
    useTitles = m_params.useTitles;

    m_saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
    m_adsManager = DI.DependencyInjector.Resolve<Ads.AdsManager>();
    pushManager = UTNotifications.Manager.Instance;
    pushManager.OnNotificationsReceived += OnNotificationsReceived;

		bool success = pushManager.Initialize(true, 0, false);

    m_customNotes = new List<ICustomPushNote>()
    {
      new RefuelPushNote(this),

      // race specific
      new UpgradesPushNotes(this),

      // shop specific       
      new CashFreeAdsAvailablePushNote(this),
      new SpecialRacesAvailablePushNote(this),
      new TimedPushNotes(this),

			new ContainerFreeAvailablePushNote(this)
    };

    Reset();
	}

  void Start()
  {
    if (PurchaseService.instance.IsStoreOk()) 
    {
      OnPurchasesAvaliable(new Utils.CustomEvents.PurchasesNowAvailable());
    }
    else 
    {
      GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PurchasesNowAvailable>.EventHappened += OnPurchasesAvaliable;
    }

    saveData.NewSession();
  }

  void OnEnable()
  {
    SetCustomNotesEnabled(true);
  }

  void OnDisable()
  {
    SetCustomNotesEnabled(false);
  }

  void OnDestroy()
  {
    UpdateSheduledNotes();
  }

  void OnApplicationQuit()
  {
    UpdateSheduledNotes();
  }
 
  private void Reset()
  {
    pushManager.CancelAllNotifications();
    pushManager.HideAllNotifications();
    pushManager.SetBadge(0);
    badgeNumber = 1;
    m_receivedNotifications.Clear();
  }

  private void SetCustomNotesEnabled(bool on)
  {
    foreach(var note in m_customNotes)
    {
      note.SetEnabled(on);
    }
  }

  private void UpdateSheduledNotes()
  {
    // Nothing is rescheduled while a rewarded ad is active.
    if (m_adsManager.isRewardedAdActive)
    {
      return;
    }

    // Focus loss, pause, quit and destroy can arrive in the same frame; this check lets only the
    // first of them rebuild the schedule.
    if (m_lastUpdateFrame == Time.frameCount)
    {
      return;
    }

    m_lastUpdateFrame = Time.frameCount;

    // Reset cancels everything first, so each producer schedules onto an empty list.
    Reset();
    foreach (var note in m_customNotes)
    {
      note.UpdateState();
    }
  }

  private void SetFocus(bool focus)
  {
    if (focus)
    {
      Reset();
    }
    else
    {
      UpdateSheduledNotes();
    }
  }

  private void OnPurchasesAvaliable(Utils.CustomEvents.PurchasesNowAvailable ev)
  {
    // The special-offer producer joins the list only after purchases become available, and the
    // schedule is rebuilt at once.
    m_customNotes.Add(new SpecialOfferPushNote(this));
    UpdateSheduledNotes();
  }

  void OnApplicationFocus(bool focus)
  {
    SetFocus(focus);
  }

  void OnApplicationPause(bool pause)
  {
    SetFocus(!pause);
  }

  protected void OnNotificationsReceived(IList<UTNotifications.ReceivedNotification> receivedNotifications)
  {
    m_receivedNotifications.AddRange(receivedNotifications);
  }
}

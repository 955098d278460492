/*
 * Defines the local-notification producers that PushNotificationsManager runs whenever it
 * reschedules. Each producer implements ICustomPushNote: UpdateState reads current game state
 * (fuel, store timeouts, predicted offers, configured timed notes, car upgrades) and schedules
 * notes through the manager's pushManager, and SetEnabled lets a producer subscribe to game events
 * while the manager is enabled. The manager cancels all notifications before calling UpdateState,
 * so each producer only schedules what is pending right now. Delays are in seconds; some producers
 * scale them by the configured time scale and others pass raw timers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using SaveData;
using Utils.CustomEvents;
using Day = System.Int32;

public interface ICustomPushNote
{
  void UpdateState();
  void SetEnabled(bool on);

}

/// <summary>
/// Gives SetEnabled a no-op, so producers that need no event subscriptions only implement
/// UpdateState.
/// </summary>
public abstract class EmptyPushNote : ICustomPushNote
{
  public virtual void SetEnabled(bool on) { }
  public abstract void UpdateState();
}

public class RefuelPushNote : EmptyPushNote
{
  private FuelService m_fuelService;
  private PushNotificationsManager m_mgr;

  public RefuelPushNote(PushNotificationsManager mgr)
  {
    m_mgr = mgr;
  }


  public override void UpdateState()
  {
    // The fuel service is resolved lazily and retried on each call until it resolves, then kept.
    m_fuelService = m_fuelService ?? DI.DependencyInjector.Resolve<FuelService>();
    if (m_fuelService != null && !m_fuelService.isFuelFull)
    {
      // Remaining time is rounded up, so 12.3 s becomes a 13 s delay; nothing is scheduled while
      // fuel is full.
      int estimate = Mathf.CeilToInt((float)m_fuelService.remainingTimeToRestoreFuelToMax);
      m_mgr.pushManager.ScheduleNotification(
        PushNotificationIds.REFUEL,
        estimate,
        PushNotificationContent.refuelMessage
      );
    }
      
  } 
}

public abstract class BasicShopPushNote : EmptyPushNote
{
  private int m_nodeId;
  protected PushNotificationsManager m_mgr;

  protected BasicShopPushNote(PushNotificationsManager mgr, int nodeId)
  {
    m_mgr = mgr;
    m_nodeId = nodeId;
  }

  /// <summary>
  /// Template for store notes: subclasses supply availability, delay, text and title, and an
  /// estimate of zero or less, including the -1 meaning no timed item, schedules nothing.
  /// </summary>
  public override void UpdateState()
  {
    if (!isAvailable)
    {
      return;
    }

    var estimate = this.estimate;
    if (estimate > 0)
    {
      m_mgr.pushManager.ScheduleNotification(
        m_nodeId,
        estimate,
        message,
        title
      );   
    }
  }

  protected abstract string message { get; }
  protected abstract string title { get; }
  protected abstract bool isAvailable { get; }
  protected abstract int estimate { get; }
}

public class CashFreeAdsAvailablePushNote : BasicShopPushNote
{
  private SaveData.SaveDataProxy m_saveDataProxy;

  public CashFreeAdsAvailablePushNote(PushNotificationsManager mgr)
    : base(mgr, PushNotificationIds.CASH_FOR_FREE)
  {
    m_saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
  }

  protected override string message
  {
    get {
      return PushNotificationContent.adsAvailableMessage;
    }
  }

  protected override string title
  {
    get {
      return PushNotificationContent.adsAvailableTitle;
    }
  }

  protected override bool isAvailable
  {
    get {
      // The note is offered only once the save data marks the cash-for-free ad as watched.
      return m_saveDataProxy.Get<IapStoreSaveData>().cashForFreeHasBeenWatched;
    }
  }

  /// <summary>
  /// Among store items of the given type that have a timeout, picks the one with the most time left
  /// and returns that time: with timeouts of 30 and 90 it returns 90, and with no such item it
  /// returns -1.
  /// </summary>
  private static int GetLastEstimate(DB.Meta.StoreItemType itemType)
  {
    var model = DI.DependencyInjector.Resolve<DB.BaseModel>();

    var lastItem = model.FilteredAggregate<DB.Meta.StoreItemMetaMivatro>(
      item => item.HasTimeout() && item.itemType == itemType,
      (item1, item2) => item1.GetTimeoutLeft() > item2.GetTimeoutLeft() ? item1 : item2);

    if (lastItem == null)
    {
      return -1;
    }

    return lastItem.GetTimeoutLeft();
  }

  protected override int estimate
  {
    get {
      return GetLastEstimate(DB.Meta.StoreItemType.Reward);
    }
  }
}

public class ContainerFreeAvailablePushNote : EmptyPushNote
{
  private readonly PushNotificationsManager m_mgr;
  /// <summary>
  /// The timed container items are collected once at construction; later UpdateState calls only
  /// re-read their remaining timeouts.
  /// </summary>
  private readonly List<DB.Meta.StoreItemMetaMivatro> m_storeItemMetaGroms;

  public ContainerFreeAvailablePushNote(PushNotificationsManager mgr)
	{
		m_mgr = mgr;

    var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
    m_storeItemMetaGroms = model.QueryAll<DB.Meta.StoreItemMetaMivatro>().FindAll(
      target => target.itemType == DB.Meta.StoreItemType.Containers && target.HasTimeout());
	}

	public override void UpdateState()
	{
    foreach (var containerMetaMivatro in m_storeItemMetaGroms)
    {
      var estimate = containerMetaMivatro.GetTimeoutLeft();
      if (estimate > 0)
      {
        // Container timeouts are scaled by the configured time scale, unlike the refuel and
        // upgrade timers.
        estimate = PushNotificationsManager.SecToSecScaled(estimate);
        ScheduleOfferNotification(containerMetaMivatro, estimate);
      }
    }
	}

  private void ScheduleOfferNotification(
    DB.Meta.StoreItemMetaMivatro containerMetaMivatro, Int32 estimate)
  {
    // Each container item gets its own id, 200 plus its id modulo 100, so rescheduling replaces
    // its earlier note.
    var id = PushNotificationIds.MakeContainerFreeId(containerMetaMivatro.id);
    m_mgr.pushManager.ScheduleNotification(
      id, estimate, PushNotificationContent.containerFreeMessage);
  }
}

public class SpecialOfferPushNote : EmptyPushNote
{
  private PushNotificationsManager m_mgr;

  public SpecialOfferPushNote(PushNotificationsManager mgr)
  {
    m_mgr = mgr;
  }

  public override void UpdateState()
  {
    var offersPredictor = new Shop.SpecialOffers.SpecialOffersPredictor();
    var offers = offersPredictor.PredictFutureOffers();
    if (offers != null && offers.Count > 0)
    {
      // Notifications must arrive no ealier no instantSpecOffersNotesDelaySec
      // to create sence of omission some offers while exiting game.
      // Clients will see all offers in game
      var minEstimate = DB.Globals.GlobalParams.instance.pushNotes.instantSpecOffersNotesDelaySec;
      for (int i = 0; i < offers.Count; ++i)
      {
        var offer = offers[i];
        ScheduleOfferNotification(offer, minEstimate);
      }
    }
  }

  private void ScheduleOfferNotification(
    Shop.SpecialOffers.SpecialOfferEstimate offer, int minEstimate)
  {
    // With instantSpecOffersNotesDelaySec of 600, an offer due in 120 s fires at 600 s, while one
    // due in 900 s keeps 900 s.
    var estimate = Math.Max(minEstimate, offer.estimate);
    var id = PushNotificationIds.MakeSpecialOfferId(offer.item);
    var message = String.Format(
      PushNotificationContent.specialOfferMessage, offer.GetPushNotifyName());
    m_mgr.pushManager.ScheduleNotification(id, estimate, message, PushNotificationContent.specialOfferTitle);
  }
}

public class SpecialRacesAvailablePushNote : EmptyPushNote
{
  private PushNotificationsManager m_mgr;

  public SpecialRacesAvailablePushNote(PushNotificationsManager mgr)
  {
    m_mgr = mgr;
  }

  private static string MakeNoteMessage(DB.Meta.RaceType raceType)
  {
    return PushNotificationContent.MakeSpecialRaceMessage(raceType);
  }

  private static string MakeNoteTitle(DB.Meta.RaceType raceType)
  {
    return PushNotificationContent.MakeSpecialRaceTitle(raceType);
  }

  /// <summary>
  /// While enabled, each race start that counts as a special race records its type in the
  /// notification save data; UpdateState schedules nothing for this producer.
  /// </summary>
  private void OnRaceStarted(RaceStartedEvent e)
  {
    if (RaceContextData.IsLastRaceSpecial())
    {
      m_mgr.saveData.AddPlayedRaceType(RaceContextData.lastRaceType);
    }
  }

  public override void SetEnabled(bool on)
  {
    if (on)
    {
      GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStarted;
    }
    else
    {
      GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
    }
  }

  public override void UpdateState()
  {
  }
}

public class TimedPushNotes : EmptyPushNote
{
  private PushNotificationsManager m_mgr;

  public TimedPushNotes(PushNotificationsManager mgr)
  {
    m_mgr = mgr;
  }

  public override void UpdateState()
  {
    var notesMetaMivatro = DI.DependencyInjector.Resolve<DB.BaseModel>().
      QueryAll<DB.Meta.PushNoteMetaMivatro>().FindAll( note => note.IsValidTimeTriggeredLocalNote() );

    foreach (var note in notesMetaMivatro)
    {
      var estimate = PushNotificationsManager.MinToSecScaled(note.timeMinutes);

      // A repeat interval of zero or less gives a one-shot note; otherwise both the first fire and
      // the interval are converted from minutes to scaled seconds.
      if (note.repeatEveryMinutes <= 0)
      {
        m_mgr.pushManager.ScheduleNotification(note.id, estimate, note.SafeGetMessageString());
      }
      else
      {
        m_mgr.pushManager.ScheduleNotificationRepeating(
          note.id, estimate, PushNotificationsManager.MinToSecScaled(note.repeatEveryMinutes),
          note.SafeGetMessageString());
      }
    }
  }
}

public class UpgradesPushNotes : EmptyPushNote
{
  private DB.BaseModel m_model;
  private SaveData.SaveDataProxy m_saveData;
  private UpgradeService m_upgrades;
  private PushNotificationsManager m_mgr;

  public UpgradesPushNotes(PushNotificationsManager mgr)
  {
    m_mgr = mgr;
    m_model = DI.DependencyInjector.Resolve<DB.BaseModel>();
    m_saveData = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
    m_upgrades = DI.DependencyInjector.Resolve<UpgradeService>();
  }

  private string MakeUpgradeNoteMessage(int carId, DB.Meta.UpgradeName upgradeName, int upgradeLevel)
  {
    var car = m_model.GetById<DB.Meta.PlayerCarMetaMivatro>(carId);
    var message = String.Format(
      PushNotificationContent.upgradeMessage, 
      UpgradeUtils.GetUpgradeName(upgradeName), upgradeLevel, car.name
    );

    return message;
  }

	public override void UpdateState() {
    // Walks every in-process upgrade of each purchased and delivered car and schedules one note
    // per upgrade whose setup timer is still running, rounded up to whole seconds, under an id
    // derived from car, upgrade and level.
    m_saveData.Get<PlayerCarsSaveData>().ForEachPurchasedAndDeliveredCar(
      (car) => {
        int carId = car.id;
        var upgrades = m_upgrades.GetAllUpgrades(CarUpgradeState.InProcess, carId);
        foreach (var upgrade in upgrades) {
          var timeout = m_upgrades.GetSetupTimer(carId, upgrade.upgradeName, upgrade.upgradeLevel);
          if (timeout > 0f) {
            var message = MakeUpgradeNoteMessage(carId, upgrade.upgradeName, upgrade.upgradeLevel);
            var nodeId = PushNotificationIds.MakeCarUpgradeId(
              car.id, upgrade.upgradeName, upgrade.upgradeLevel
            );
            m_mgr.pushManager.ScheduleNotification(nodeId, Mathf.CeilToInt(timeout), message);
          }
        }
      }
    );
	} 
}

/*
 * Central table of notification ids, so scheduling the same event again reuses one id and replaces
 * the earlier note. Fixed ids cover single events, and helpers derive ids for offers, containers,
 * upgrades and race types from range bases.
 */
using UnityEngine;

public static class PushNotificationIds
{
  public const string PROFILE = null;

  public const int TEST_NOTE_ID             = 999;
  public const int REFUEL                   = 10;
  public const int CASH_FOR_FREE            = 20;
  public const int SPECIAL_RACE             = 40;
  public const int SPECIAL_XRACE            = 41;
  public const int SPECIAL_MONORACE         = 42;
  public const int SPECIAL_RANDOMRACE       = 43;
  public const int SPECIAL_OFFER_BASE_ID    = 100;
  public const int CONTAINERS_FOR_FREE_BASE_ID = 200;

  private const int CAR_UPGRADE_BASE_ID     = 100000;
      
	public static int MakeSpecialOfferId(DB.Meta.SpecialOfferMeta specialOffer) 
  {
    return MakeSpecialOfferId(specialOffer.shopItemId);
  }

  public static int MakeSpecialOfferId(DB.Meta.StoreItemMetaMivatro shopItem)
  {
    return MakeSpecialOfferId(shopItem.id);
  }

  private static int MakeSpecialOfferId(int id)
  {
    // For non-negative ids this keeps offers in 100..199: shop item 357 maps to 157, and items 57
    // and 157 share id 157.
    return SPECIAL_OFFER_BASE_ID + (id % SPECIAL_OFFER_BASE_ID);
  }

  public static int MakeContainerFreeId(int id)
  {
    // Uses the same modulo 100 with base 200, so item 357 maps to 257.
    return CONTAINERS_FOR_FREE_BASE_ID + (id % SPECIAL_OFFER_BASE_ID);
  }

  public static int MakeCarUpgradeId(int carId, DB.Meta.UpgradeName upgradeName, int upgradeLevel)
  {
    // Upgrade ids add the hash of car, upgrade and level to 100000.
    return CAR_UPGRADE_BASE_ID + HashedUpgrade.MakeUpgradeHash(carId, upgradeName, upgradeLevel);
  }

  public static int MakeSpecialRaceId(DB.Meta.RaceType raceType)
  {
    switch (raceType)
    {
      case DB.Meta.RaceType.XRace:
				return SPECIAL_XRACE;
      case DB.Meta.RaceType.MonoRace:
        return SPECIAL_MONORACE;
      case DB.Meta.RaceType.RandomRace:
        return SPECIAL_RANDOMRACE;

      default:
        return SPECIAL_RACE;
    }
  }
}

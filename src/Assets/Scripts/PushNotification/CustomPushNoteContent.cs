/// <summary>
/// Supplies localized notification texts by looking up LocDB keys on every property read, so each
/// scheduled note uses the language current at that moment. There are titles and messages for
/// upgrades, refuel, special offers, ads and containers, plus an empty title. The special race
/// helpers map XRace, MonoRace and RandomRace to their own keys and send any other type to a
/// generic title or an error text.
/// </summary>
public static class PushNotificationContent
{
    public const string LOC_KEY_DEFAULT_TITLE = "#locnot_default_title";
    public static string defaultTitle {
        get {
            return LocDB.Get(LOC_KEY_DEFAULT_TITLE);
        }
    }

    public static string emptyTitle {
        get {
            return string.Empty;
        }
    }

    public static string upgradeTitle {
        get {
            return LocDB.Get("#locnot_upgrade_title");
        }
    }

    /// <summary>
    /// Used as a format string that UpgradesPushNotes fills with upgrade name, level and car name,
    /// in that order.
    /// </summary>
    public static string upgradeMessage {
        get {
            return LocDB.Get("#locnot_upgrade_message");
        }
    }

    public static string refuelTitle {
        get {
            return LocDB.Get("#locnot_refuel_title");
        }
    }

    public static string refuelMessage {
        get {
            return LocDB.Get("#locnot_refuel_message");
        }
    }

    public static string specialOfferTitle {
        get {
            return LocDB.Get("#locnot_special_offer_title");
        }
    }

    /// <summary>
    /// Used as a format string that SpecialOfferPushNote fills with the offer's notification name.
    /// </summary>
    public static string specialOfferMessage {
        get {
            return LocDB.Get("#locnot_special_offer_ext_message");
        }
    }

    public static string adsAvailableTitle
    {
      get {
        return LocDB.Get("#locnot_ads_available_title");
      }
    }

    public static string adsAvailableMessage
    {
      get {
        return LocDB.Get("#locnot_ads_available_message");
      }
    }

    public static string containerFreeTitle
    {
      get {
        return LocDB.Get("#locnot_container_available_title");
      }
    }

    public static string containerFreeMessage
    {
      get {
        return LocDB.Get("#locnot_container_available_message");
      }
    }

    public static string MakeSpecialRaceTitle(DB.Meta.RaceType raceType)
    {
      switch (raceType)
      {
        case DB.Meta.RaceType.XRace:
          return LocDB.Get("#locnot_special_xrace_title");
        case DB.Meta.RaceType.MonoRace:
          return LocDB.Get("#locnot_special_monorace_title");
        case DB.Meta.RaceType.RandomRace:
          return LocDB.Get("#locnot_special_randomrace_title");
      }
      // Any other race type falls back to the generic special race title.
      return LocDB.Get("#locnot_special_race_title");
    }

    public static string MakeSpecialRaceMessage(DB.Meta.RaceType raceType)
    {
      var type = string.Empty;
      switch (raceType)
      {
        case DB.Meta.RaceType.XRace:
          type = LocDB.Get("#xrace");
          break;
        case DB.Meta.RaceType.RandomRace:
          type = LocDB.Get("#random_race");
          break;
        case DB.Meta.RaceType.MonoRace:
          type = LocDB.Get("#mono_race");
          break;
        default:
          // Unknown race types put the literal text "Error" into the message.
          type = "Error";
          break;
      }

			// The localized message is used as a format string filled with the localized race type
			// name.
			return string.Format(LocDB.Get("#locnot_special_race_message"), type);
    }
}

/*
 * Static helpers for UI code. They format times, money, ratings and counts as strings, and load
 * sprites and textures from Resources paths built from constant prefixes. They map levels to
 * colors and set text, sprites, alpha and active state on components, mostly skipping null
 * targets. A static constructor fills a cache of number strings for the integer conversions.
 * Localized text comes from LocDB tags, and a layout refresh can be put off to the next frame
 * through TimeController. The color tables are built when the type loads, using HexToColor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DB;
using DB.Meta;
using DI;
using Garage.UI.Common.BottomGarageRow;
using UnityEngine;
using UnityEngine.UI;
using UI;
using UI.Previews;
using Utils.Timers;

public static class UIUtils
{
    public interface IPreview
    {
        void UpdatePreview();
    }

    /// <summary>
    /// Resource path prefixes. Loaders append an icon name or a number to them, e.g.
    /// ResourcesPathRarityIcons plus 3 gives "UI/RarityIcons/rarity3".
    /// </summary>
    public const string ResourcesPathToGuiPrefabs = "Prefabs/UI/";
    public const string ResourcesPathToUpgradeCardsIcons = "UI/UpgradeCards/";
    public const string ResourcesPathToCharacters = "UI/Characters/";
    public const string ResourcesPathToMapTrophys = "UI/WorldMapIcons/trophy_";
    public const string ResourcesPathToMapPrizes = "UI/WorldMapIcons/prize_map_";
    public const string ResourcesPathToFullInfoPrizes = "UI/WorldMapIcons/prize_card_";
    public const string ResourcesPathToPrizeRarityBackground = "UI/WorldMapIcons/prize_bgr_";
    public const string ResourcesPathRarityIcons = "UI/RarityIcons/rarity";
    public const string ResourcesPathResultsDropBackgrounds = "UI/ResultsDropScreen/card_bgr_";
    public const string ResourcesPathResultsDropCards = "UI/ResultsDropScreen/cards2/";
    public const string ResourcesJobsIcons = "UI/WorldMapIcons/";
    private const string ResourcesBoosterIcons = "UI/WorldMapIcons/";

    /// <summary>
    /// Size of the cached number-string table. Values 0 through 399 are cached, and
    /// LAST_INTEGER_VALUE becomes "400+".
    /// </summary>
    private const int INTEGERS = 400;
    private static string LAST_INTEGER_VALUE = INTEGERS + "+";
    private static string[] s_zeroToThreeHundredInt;

    /// <summary>
    /// Colors for levels 1 to 5 only; a lookup for any other level returns transparent black.
    /// HexToColor ignores alpha digits, so all of these colors are opaque.
    /// </summary>
    private static readonly Dictionary<int, Color> s_levelToUpgradeNameColor = new Dictionary<int, Color>
    {
        {1, HexToColor("6c5e56")},
        {2, HexToColor("7e7e7e")},
        {3, HexToColor("0351cc")},
        {4, HexToColor("6d00ff")},
        {5, HexToColor("ffa800")},
    };

    private static readonly Dictionary<int, Color> s_levelToWorldMapNameColor = new Dictionary<int, Color>
    {
        {1, HexToColor("A28670FF")},
        {2, HexToColor("C4C7B1FF")},
        {3, HexToColor("7094E2FF")},
        {4, HexToColor("9037DDFF")},
        {5, HexToColor("D89A37FF")},
    };

    private static readonly Dictionary<int, Color> s_levelToShopItemNameColor = new Dictionary<int, Color>
    {
        {1, HexToColor("c1b6a9FF")},
        {2, HexToColor("cacdb6FF")},
        {3, HexToColor("6e95e7FF")},
        {4, HexToColor("a866ddFF")},
        {5, HexToColor("f5dd28FF")}
    };

    private static readonly Color enoughMoneyColor = HexToColor("ffffffFF");
    private static readonly Color notEnoughMoneyColor = HexToColor("aaaaaaFF");
    private static readonly Color interactibleColor = HexToColor("ffcc36FF");
    private static readonly Color notInteractibleColor = HexToColor("cdcdcdFF");
    private static readonly Color moneyIconEnabledColor = HexToColor("ffffffFF");
    
    /// <summary>
    /// Joined with ResourcesPathToGuiPrefabs at compile time, giving "Prefabs/UI/BottomButtons/".
    /// </summary>
    private const string ResourcesPathButtonsPrefabs = ResourcesPathToGuiPrefabs + "BottomButtons/";

    public const string RaceLevelName = "Race";
    public const string CurrentItemName = "CURRENT";
    public const string EquipItemName = "EQUIP";
    public const string GarageName = "GARAGE";
    public const string SelectTrackName = "SELECT TRACK";
    public const string ShopName = "SHOP";
    public const string SettingsName = "SETTINGS";
    public const string PauseName = "PAUSE";
    public const string SocialName = "SOCIAL";
    public const string RaceFinishName = "RACE FINISH";

    public const string PreviewCarIcon = "i_colour_body";
    public const string GoldCupIcon = "i_cup_1st";
    public const string SilverCupIcon = "i_cup_2nd";
    public const string BronzeCupIcon = "i_cup_3rd";

    public const string DigitalSteeringLeft = "DigitalSteeringLeft";
    public const string DigitalSteeringRight = "DigitalSteeringRight";
    public const string AnalogSteering = "AnalogSteering";
    public const string DigitalThrottle = "DigitalThrottle";
    public const string AnalogThrottle = "AnalogThrottle";
    public const string DigitalBrake = "DigitalBrake";
    public const string Handbrake = "Handbrake";
    public const string GearShiftUp = "GearShiftUp";
    public const string GearShiftDn = "GearShiftDn";

    public static readonly Color successColor = UIUtils.HexToColor("FFF200FF");
    public static readonly Color failColor = UIUtils.HexToColor("F40F12FF");
    public static readonly Color warningColor = UIUtils.HexToColor("FF6724FF");

    /// <summary>
    /// Localization tags whose text is a format string taking two numbers; FormatTimeWithLetters
    /// fills them.
    /// </summary>
    private const string FORMATTIME_DAY_HOUR   = "#formatTime_day_hour";
    private const string FORMATTIME_HOUR_MIN   = "#formatTime_hour_min";
    private const string FORMATTIME_MIN_SEC    = "#formatTime_min_sec";

    /// <summary>
    /// Runs once, before UIUtils is first used and after the static field initializers. It fills
    /// the cache read by IntToStringAvoidAlloc and IntToStringNonAlloc.
    /// </summary>
    static UIUtils()
    {
        s_zeroToThreeHundredInt = new string[INTEGERS];
        for(int i = 0; i < INTEGERS; i++)
        {
            s_zeroToThreeHundredInt[i] = i.ToString("D");
        }
    }

    /// <summary>
    /// Keeps the image's RGB and sets alpha to 0; a null image is ignored. Color is a struct, so a
    /// whole new value has to be assigned back.
    /// </summary>
    public static void ZeroImageAlpha(Image img)
    {
        if (img != null)
        {
            img.color = new Color(img.color.r, img.color.g, img.color.b, 0f);
        }
    }

    public static void ChangeAlpha(Image img, float alpha)
    {
        if (img != null)
        {
            img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
        }
    }

    public static void ChangeAlpha(TMPro.TextMeshProUGUI text, float alpha)
    {
        if (text != null)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
        }
    }

    /// <summary>
    /// The float overload truncates fractions of a second.
    /// </summary>
    public static string TimeToString(TimeSpan timeSpan, bool includeHours = true)
    {
        return TimeToString((float)timeSpan.TotalSeconds, includeHours);
    }

    /// <summary>
    /// Splits whole seconds into hours, minutes and seconds, and hours are not wrapped at 24. E.g.
    /// 3725 s gives 1 h, 2 min and 5 s, so "01:02:05". Without hours it gives "02:05": the hours
    /// are dropped, not folded into the minutes.
    /// </summary>
    public static string TimeToString(float timeSeconds, bool includeHours = true)
    {
        long totalSeconds = (long)timeSeconds;
        long seconds = totalSeconds % 60;
        totalSeconds = totalSeconds / 60;
        long minutes = totalSeconds % (60);
        totalSeconds = totalSeconds / 60;
        long hours = totalSeconds;

        return includeHours ? string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds) : string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>
    /// Minutes, seconds and milliseconds are each floored; e.g. 75.25 gives 1, 15 and 250, so
    /// "01:15.250". Null gives a dashed placeholder of the same width.
    /// </summary>
    public static string FormatTime(float? time)
    {
        if (time.HasValue)
        {
            int minutes = Mathf.FloorToInt(time.Value / 60);
            int seconds = Mathf.FloorToInt(time.Value - minutes * 60);
            int millis = Mathf.FloorToInt((time.Value - minutes * 60 - seconds) * 1000);
            return minutes.ToString("00") + ":" + seconds.ToString("00") + "." + millis.ToString("000");
        }

        return "--:--.---";
    }

    /// <summary>
    /// Picks the two largest units: days and hours above one day, hours and minutes above one hour,
    /// otherwise minutes and seconds. Both bounds are strict, so exactly 86400 s becomes 24 hours 0
    /// minutes and exactly 3600 s becomes 60 minutes 0 seconds.
    /// </summary>
    public static string FormatTimeWithLetters(int timeInSeconds)
    {
        if (timeInSeconds > 86400) //24 hours
        {
            int days = timeInSeconds / 86400;
            int hours = (timeInSeconds - days * 86400) / 3600;
            return string.Format(LocDB.Get(FORMATTIME_DAY_HOUR), days, hours);
        }

        if (timeInSeconds > 3600)
        {
            int hours = timeInSeconds / 3600;
            int minutes = (timeInSeconds - hours * 3600) / 60;
            return string.Format(LocDB.Get(FORMATTIME_HOUR_MIN), hours, minutes);
        }

        int minutesSum = timeInSeconds / 60;
        int secondsSum = timeInSeconds % 60;
        return string.Format(LocDB.Get(FORMATTIME_MIN_SEC), minutesSum, secondsSum);
    }

    /// <summary>
    /// Writes the last two decimal digits of each number into "00:00:00"; e.g. (125, 7, 30) gives
    /// "25:07:30".
    /// </summary>
    public static string FormatTime(int n0, int n1, int n2)
    {
        char[] time = new char[] { '0', '0', ':', '0', '0', ':', '0', '0' };
        time[0] = (char)(((n0 / 10) % 10) + '0');
        time[1] = (char)((n0 % 10) + '0');
        time[3] = (char)(((n1 / 10) % 10) + '0');
        time[4] = (char)((n1 % 10) + '0');
        time[6] = (char)(((n2 / 10) % 10) + '0');
        time[7] = (char)((n2 % 10) + '0');
        return new string(time);
    }

    /// <summary>
    /// The sign comes from time1 minus time2, and FormatTime formats the size of the gap; a zero
    /// gap shows "+". E.g. 61.5 and 60 give "+00:01.500". If either time is missing, the dashed
    /// placeholder comes back with no sign.
    /// </summary>
    public static string FormatSplit(float? time1, float? time2)
    {
        if (time1.HasValue && time2.HasValue)
        {
            float diff = time1.Value - time2.Value;
            return (diff >= 0 ? "+" : "-") + FormatTime(Mathf.Abs(diff));
        }

        return FormatTime(null);
    }

    /// <summary>
    /// TextMeshPro inline sprite tags that take the place of currency and resource placeholders.
    /// </summary>
    private const string GOLD_TAG = "<sprite name=\"gold\">";
    private const string SOFT_TAG = "<sprite name=\"soft\">";
    private const string VIP_TAG = "<sprite name=\"vip\">";
    private const string FUEL_TAG = "<sprite name=\"fuel\">";
    private const string EXP_TAG = "<sprite name=\"exp\">";

    /// <summary>
    /// Both spellings, "$name" and "{name}", become the same sprite tag for gold, soft, vip, fuel
    /// and exp. The string must not be null, since IndexOf is called on it.
    /// </summary>
    public static string ConvertTagsToTextIcons(this string str)
    {
        LocalReplace(ref str, "$gold", GOLD_TAG);
        LocalReplace(ref str, "{gold}", GOLD_TAG);

        LocalReplace(ref str, "$soft", SOFT_TAG);
        LocalReplace(ref str, "{soft}", SOFT_TAG);

        LocalReplace(ref str, "$vip", VIP_TAG);
        LocalReplace(ref str, "{vip}", VIP_TAG);

        LocalReplace(ref str, "$fuel", FUEL_TAG);
        LocalReplace(ref str, "{fuel}", FUEL_TAG);

        LocalReplace(ref str, "$exp", EXP_TAG);
        LocalReplace(ref str, "{exp}", EXP_TAG);
        return str;
    }

    /// <summary>
    /// Replaces every occurrence and reports whether any was found. The IndexOf check avoids
    /// building a new string when there is nothing to replace.
    /// </summary>
    private static bool LocalReplace(ref string str, string subString, string newString)
    {
        if (str.IndexOf(subString) != -1)
        {
            str = str.Replace(subString, newString);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Caps the seconds at 99 to fit two digits. The tenths digit is the first decimal digit minus
    /// one, floored at 0. E.g. 12.7 s gives 12, and 7 minus 1 is 6, so "12:6".
    /// </summary>
    public static string GetTimerValueFromSeconds(this float seconds)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
        double seconds_ = timeSpan.TotalSeconds;
        int mainTimeValue = seconds_ > 99 ? 99 : (int)seconds_;
        int additionTimeValue = Mathf.RoundToInt(((seconds * 10) % 10) - 1);
        additionTimeValue = additionTimeValue < 0 ? 0 : additionTimeValue;

        string time = FormatTime(mainTimeValue, additionTimeValue);
        return time;
    }

    /// <summary>
    /// Writes only the last two digits of totalSeconds and the last digit of tenthOfASecond into
    /// "00:0".
    /// </summary>
    public static string FormatTime(int totalSeconds, int tenthOfASecond)
    {
        char[] time = new char[] { '0', '0', ':', '0' };
        time[0] = (char)(((totalSeconds / 10) % 10) + '0');
        time[1] = (char)((totalSeconds % 10) + '0');
        time[3] = (char)((tenthOfASecond % 10) + '0');
        return new string(time);
    }

    /// <summary>
    /// Rounds up before clamping to 0..100, so 1 of 3 gives 34, not 33.
    /// </summary>
    public static int CalcPercent(int value, int maxValue)
    {
        return Mathf.Clamp(Mathf.CeilToInt((float)value / (float)maxValue * 100), 0, 100);
    }

    /// <summary>
    /// On screens taller than 768 pixels, first tries the "~2x" variant of path. Then it tries path
    /// itself, then fallback if one is given, and returns null if none loads.
    /// </summary>
    public static Texture2D LoadUITexture(string path, string fallback = null)
    {
        Texture2D texture = null;

        if (Screen.height > 768)
        {
            texture = Resources.Load(path + "~2x", typeof(Texture2D)) as Texture2D;
        }

        if (texture == null)
        {
            texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
        }

        if(texture == null && !string.IsNullOrEmpty(fallback))
        {
            texture = Resources.Load(fallback, typeof(Texture2D)) as Texture2D;
        }

        return texture;
    }

    /// <summary>
    /// Uses the same lookup order as LoadUITexture, but for sprites.
    /// </summary>
    public static Sprite LoadUISprite(string path, string fallback = null)
    {
        Sprite sprite = null;

        if (Screen.height > 768)
        {
            sprite = Resources.Load<Sprite>(path + "~2x");
        }

        if (sprite == null)
        {
            sprite = Resources.Load<Sprite>(path);
        }

        if (sprite == null && !string.IsNullOrEmpty(fallback))
        {
            sprite = Resources.Load<Sprite>(fallback);
        }
        
        return sprite;
    }
    
    /// <summary>
    /// An upgrade with no case in the switch gets an empty icon name, so only the folder prefix is
    /// passed to Resources.Load.
    /// </summary>
    public static Sprite LoadLockedUpgradeSprite(UpgradeName upgradeName)
    {
        string iconName = GetIconNameByUpgradeName(upgradeName);
        Sprite sprite = Resources.Load<Sprite>(ResourcesPathToUpgradeCardsIcons + iconName);

        return sprite;
    }

    public static Sprite LoadCharacterSprite(string avatar)
    {
        Sprite sprite = Resources.Load<Sprite>(ResourcesPathToCharacters + avatar);
        return sprite;
    }

    /// <summary>
    /// Maps each upgrade to its card icon file name under ResourcesPathToUpgradeCardsIcons.
    /// </summary>
    private static string GetIconNameByUpgradeName(UpgradeName upgradeName)
    {
        switch (upgradeName)
        {
            case UpgradeName.Turbo:
                return "engine1_0_turbo";
            case UpgradeName.Ecu:
                return "engine2_0_ecu";
            case UpgradeName.Crankshaft:
                return "engine3_0_crankshaft";
            case UpgradeName.PistonBlock:
                return "engine4_0_piston";
            case UpgradeName.Exhaust:
                return "engine5_0_exhaust";

            case UpgradeName.Packers:
                return "susp1_0_packers";
            case UpgradeName.AntiRoll:
                return "susp2_0_antiroll";
            case UpgradeName.Dampers:
                return "susp3_0_dampers";

            case UpgradeName.Clutch:
                return "transm1_0_clutch";
            case UpgradeName.Gearbox:
                return "transm2_0_gearbox";
            case UpgradeName.Differential:
                return "transm3_0_diff";

            case UpgradeName.Wheels:
                return "wheel1_0";

            case UpgradeName.Frame:
                return "frame_0";
            case UpgradeName.Hood:
                return "capot_0";
            case UpgradeName.Spoiler:
                return "spoiler_0";
            case UpgradeName.Bumper:
                return "bumper_0";

            default:
                return string.Empty;
        }
    }
    
    /// <summary>
    /// Checks owner itself first, then its children; owner must not be null.
    /// </summary>
    public static Image GetFirstAvailableImage(GameObject owner)
    {
        return owner.GetComponent<Image>() ?? owner.GetComponentInChildren<Image>();
    }

    public static Sprite GetFirstAvailableSprite(GameObject owner)
    {
        var image = GetFirstAvailableImage(owner);
        return image != null ? image.sprite : null;
    }
  
    /// <summary>
    /// boosterMeta must not be null.
    /// </summary>
    public static Sprite GetBoosterImageSprite(BoosterMetaMivatro boosterMeta)
    {
        return GetBoosterImageSprite(boosterMeta.type);
    }
  
    /// <summary>
    /// Both nitro recovery types share one icon; types without a case return null.
    /// </summary>
    public static Sprite GetBoosterImageSprite(DB.Enums.BoosterType boosterType)
    {
        switch (boosterType)
        {
            case DB.Enums.BoosterType.NitroRecovery:
            case DB.Enums.BoosterType.NitroRecovery2:
                return Resources.Load<Sprite>(ResourcesBoosterIcons + "booster_nitro");
            
            case DB.Enums.BoosterType.RPM:
                return Resources.Load<Sprite>(ResourcesBoosterIcons + "booster_power");
            
            default:
                return null;
        }
    }

    /// <summary>
    /// Rarity below 1 is raised to 1, so 0 loads "prize_bgr_1" under the prefix.
    /// </summary>
    public static Sprite GetPrizeRarityBackground(int rarity)
    {
        rarity = rarity < 1 ? 1 : rarity;

        Sprite sprite = Resources.Load<Sprite>(ResourcesPathToPrizeRarityBackground + rarity);

        return sprite;
    }

    /// <summary>
    /// When the level is missing, TryGetValue sets color to default(Color), which is transparent
    /// black. So levels outside 1..5 return transparent black.
    /// </summary>
    public static Color GetColorForUpgradeLevel(int upgradeLevel)
    {
        var color = Color.clear;
        s_levelToUpgradeNameColor.TryGetValue(upgradeLevel, out color);
        return color;
    }
    
    public static Color GetColorForShopItemByLevel(int level)
    {
        var color = Color.clear;
        s_levelToShopItemNameColor.TryGetValue(level, out color);
        return color;
    }
    
    public static Color GetColorForWorldmapName(int level)
    {
        var color = Color.clear;
        s_levelToWorldMapNameColor.TryGetValue(level, out color);
        return color;
    }

    /// <summary>
    /// Reads only the first six hex digits, as red, green and blue, and alpha is always 255; a
    /// trailing "FF" in the tables is never parsed. Fewer than six characters, or characters that
    /// are not hex, throw. The static color fields call this when the type loads, so such a literal
    /// would stop UIUtils from initializing.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 0xFF);
    }

    /// <summary>
    /// A null upgrade returns null; a missing icon falls back to the turbo card sprite.
    /// </summary>
    public static Sprite LoadUpgradeCardSprite(UpgradeMetaMivatro upgrade)
    {
        if (upgrade == null)
        {
            return null;
        }
        
        Sprite sprite = Resources.Load<Sprite>(ResourcesPathToUpgradeCardsIcons + upgrade.icon);

        sprite = sprite ?? Resources.Load<Sprite>("UI/UpgradeCards/engine1_0_turbo");
        return sprite;
    }

    /// <summary>
    /// Gets a provider from the CarPreviews service resolved through the dependency injector and
    /// binds it to image. It returns the provider so the caller can hold on to it.
    /// </summary>
    public static IPreviewImageProvider LoadCarPreviewImage(int carId, Image image, bool isPolice = false)
    {
        var previews = DependencyInjector.Resolve<CarPreviews>();
        IPreviewImageProvider provider = previews.ProvideCarPreviewImage(carId, isPolice);
        provider.Setup(image);

        return provider;
    }
    
    /// <summary>
    /// A null meta returns null without touching the image.
    /// </summary>
    public static IPreviewImageProvider LoadCarPreviewImage(PlayerCarMetaMivatro meta, Image image, bool isPolice = false)
    {
        if(meta == null)
        {
            return null;
        }

        return LoadCarPreviewImage(meta.id, image, isPolice);
    }

    /// <summary>
    /// Appends the level to the rarity icon prefix, e.g. 2 loads "UI/RarityIcons/rarity2".
    /// </summary>
    public static Sprite LoadRarityIconForLevel(int upgradeLevel)
    {
        Sprite sprite = Resources.Load<Sprite>(ResourcesPathRarityIcons + upgradeLevel);

        return sprite;
    }

    public static string MoneyToString(int money)
    {
        return money.FormatCash();
    }

    /// <summary>
    /// A number format based on the current culture, with a space as the group separator in groups
    /// of three. So 1234567 formatted with "N0" reads "1 234 567". Any other format type requested
    /// gets null.
    /// </summary>
    private class MoneyFormatProvider : IFormatProvider
    {
	    public object GetFormat(Type formatType)
        {
            if (formatType != typeof(NumberFormatInfo))
            {
                return null;
            }

            // Cloned so the copy can be edited without changing the current culture's own
            // settings.
            var numberFormat = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            numberFormat.NumberGroupSeparator = " ";
            numberFormat.NumberGroupSizes = new[] { 3 };
            return numberFormat;
        }
    }

    /// <summary>
    /// Only positive amounts gain a "+"; zero and negative amounts come back as MoneyToString gives
    /// them.
    /// </summary>
    public static string MoneyToSignedString(int money)
    {
        string moneyStr = MoneyToString(money);
        return (money > 0) ? "+" + moneyStr : moneyStr;
    }

    public static void LogNullReference(string methodName, string paramName)
    {
        Trace.LogError(string.Format("{0} ({1} == null)", methodName, paramName));
    }

    /// <summary>
    /// plusPrefix adds "+" whatever the sign of moneyValue.
    /// </summary>
    public static void SetMoneyText(TMPro.TextMeshProUGUI textMesh, int moneyValue, bool plusPrefix = false)
    {
        var text = (plusPrefix ? "+" : string.Empty) + MoneyToString(moneyValue);
        SetText(textMesh, text);
    }

    /// <summary>
    /// A null badge is ignored.
    /// </summary>
    public static void SetText(TextBadge textBadge, string value, bool logWarning = true)
    {
        if (textBadge != null)
        {
            textBadge.Set(value, true);
        }
    }

    /// <summary>
    /// A null textMesh is ignored, and a null value clears the text.
    /// </summary>
    public static void SetText(TMPro.TextMeshProUGUI textMesh, string value, bool logWarning = true)
    {
        if (textMesh != null)
        {
            textMesh.text = value ?? string.Empty;
        }
    }
    
    /// <summary>
    /// After setting the text, tells the ContentSizeFitter on the same object, if any, to recompute
    /// its width, either now or on the next frame.
    /// </summary>
    public static void SetTextWithContentSizeFitter(this TMPro.TextMeshProUGUI textMesh, string value, bool onNextFrame = false, bool logWarning = true)
    {
        SetText(textMesh, value, logWarning);

        if (textMesh != null)
        {
            ForceHorizontalLayoutForContentSizeFitterGroup(textMesh, onNextFrame);
        }
    }
    
    /// <summary>
    /// prefix goes in front of the TimeToString result.
    /// </summary>
    public static void SetTimerText(TMPro.TextMeshProUGUI textMesh, float timeSeconds, bool includeHours = true, string prefix = "")
    {
        string text = prefix + TimeToString(timeSeconds, includeHours);
        SetText(textMesh, text);
    }
    
    /// <summary>
    /// Looks up the localized string for tag once; unlike SetTextLocTag, it attaches no
    /// LocalizedTextMeshPro.
    /// </summary>
    public static void SetTextFromLocDB(TMPro.TextMeshProUGUI textMesh, string tag, bool logWarning = true)
    {
        SetText(textMesh, LocDB.Get(tag), logWarning);
    }

    /// <summary>
    /// Save tag to LocalizedTextMeshPro component.
    /// </summary>
    public static void SetTextLocTag(this TMPro.TextMeshProUGUI textMesh, string tag)
    {
        if (textMesh != null)
        {
            // Adds a LocalizedTextMeshPro if the text has none, then passes it the tag.
            var localized = textMesh.GetOrAddComponent<LocalizedTextMeshPro>();
            SetTextLocTag(localized, tag);
        }
    }

    /// <summary>
    /// Fetches the localized text for format and uses it as a format string, filling {0} with arg0.
    /// textMesh may be null, since SetText checks it.
    /// </summary>
    public static void SetTextLocTagFormat(this TMPro.TextMeshProUGUI textMesh, string format, object arg0)
    {
        var localized = LocDB.Get(format);
        var formatted = string.Format(localized, arg0);
        SetText(textMesh, formatted);
    }

    public static void SetTextLocTagFormat(this TMPro.TextMeshProUGUI textMesh, string format, object arg0, object arg1)
    {
        var localized = LocDB.Get(format);
        var formatted = string.Format(localized, arg0, arg1);
        SetText(textMesh, formatted);
    }

    public static void SetTextLocTag(LocalizedTextMeshPro textMesh, string tag)
    {
        if (textMesh != null)
        {
            textMesh.SetTag(tag);
        }
    }

    /// <summary>
    /// A null sprite leaves the image's current sprite in place.
    /// </summary>
    public static void SetSprite(Image image, Sprite sprite)
    {
        if (image != null && sprite != null)
        {
            image.sprite = sprite;
        }
    }

    /// <summary>
    /// mb must not be null, and nothing happens unless its GameObject has a ContentSizeFitter. With
    /// onNextFrame, the update runs one frame later in a coroutine started through TimeController.
    /// </summary>
    public static void ForceHorizontalLayoutForContentSizeFitterGroup(MonoBehaviour mb, bool onNextFrame = false)
    {
        ContentSizeFitter fitter = mb.GetComponent<ContentSizeFitter>();

        if (fitter != null)
        {
            if(!onNextFrame)
            {
                UpdateFitter(fitter);
            }
            else
            {
                TimeController.RunCoroutine(CoroutineUtilities.CallOnNextFrame(() => UpdateFitter(fitter)));
            }
        }
    }

    /// <summary>
    /// Recomputes the horizontal size, then marks the RectTransform so the layout system rebuilds
    /// it.
    /// </summary>
    static void UpdateFitter(ContentSizeFitter fitter)
    {
        fitter.SetLayoutHorizontal();
        LayoutRebuilder.MarkLayoutForRebuild(fitter.transform as RectTransform);
    }
    
    /// <summary>
    /// Floor gives the integer part, and the first decimal digit is rounded; e.g. 4.37 gives (4,
    /// 4).
    /// </summary>
    public static Tuple<int, int> GetIntegerAndFractionalPartsOfRating(float rating)
    {
        Tuple<int, int> tuple = new Tuple<int, int>();
        int integerPart = Mathf.FloorToInt(rating);
        int fractionalPart = Mathf.RoundToInt((rating * 10) % 10);

        tuple.first = integerPart;
        tuple.second = fractionalPart;

        return tuple;
    }

    /// <summary>
    /// The decimal part gets a leading comma, so 4.37 shows "4" and ",4". Both text fields must be
    /// non-null.
    /// </summary>
    public static void SetRatingPrettyText(TMPro.TextMeshProUGUI integerPart, TMPro.TextMeshProUGUI floatPart, float rating)
    {
        Tuple<int, int> tuple = GetIntegerAndFractionalPartsOfRating(rating);
        integerPart.text = tuple.first.ToString("D");
        floatPart.text = "," + tuple.second.ToString("D");
    }

    /// <summary>
    /// Unlike SetText, these color setters need a non-null argument.
    /// </summary>
    public static void SetMoneyColor(TMPro.TextMeshProUGUI textMesh, bool enough)
    {
        textMesh.color = enough ? enoughMoneyColor : notEnoughMoneyColor;
    }

    public static void SetInteractibleColor(TMPro.TextMeshProUGUI textMesh, bool on)
    {
        textMesh.color = on ? interactibleColor : notInteractibleColor;
    }

    public static void SetMoneyIconColor(Image icon, bool on)
    {
        icon.color = on ? moneyIconEnabledColor : Color.white;
    }

    public static void SetChapterName(TMPro.TextMeshProUGUI textMesh, int chapterOrder)
    {
        SetText(textMesh, string.Format("{0} {1}", LocDB.Get("#ui_chapter"), chapterOrder));
    }

    /// <summary>
    /// h holds whole minutes, m holds seconds and ms holds tenths of a second; e.g. 75.36 gives
    /// "1:15,3".
    /// </summary>
    public static string RaceTimeString(float sec)
    {
        int h = Mathf.FloorToInt(sec / 60.0f);
        int m = Mathf.FloorToInt(sec - (h * 60));
        int ms = Mathf.FloorToInt((sec - (h * 60) - m) * 10.0f);

        return string.Format("{0}:{1:D2},{2}", h, m, ms);
    }

    /// <summary>
    /// SetActive overloads for MonoBehaviour, GameObject and Transform check for null, so callers
    /// can pass unassigned references.
    /// </summary>
    public static void SetActive(this MonoBehaviour monoBehaviour, bool value)
    {
        if (monoBehaviour != null)
        {
            SetActive(monoBehaviour.gameObject, value);
        }
    }

    public static void SetActive(GameObject gameObject, bool value)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(value);
        }
    }

    public static void SetActive(this Transform transform, bool value)
    {
        if (transform != null)
        {
            SetActive(transform.gameObject, value);
        }
    }

    /// <summary>
    /// Splits at the thousands only once and pads the low part to three digits. So 12345 gives "12
    /// 345", 45 gives "045" and 1234567 gives "1234 567".
    /// </summary>
    public static string ToStringByThousands(this int value)
    {
        StringBuilder sb = new StringBuilder();
        int bigPart = value / 1000;
        int lowPart = value % 1000;

        if(bigPart > 0)
        {
            sb.Append(bigPart.ToString("D"));
            sb.Append(" ");
        }

        sb.Append(lowPart.ToString("D3"));

        return sb.ToString();
    }
    
    /// <summary>
    /// Values 0..399 reuse cached strings; other values are formatted normally.
    /// </summary>
    public static string IntToStringAvoidAlloc(this int value)
    {
        if (value >= 0 && value < INTEGERS)
        {
            return s_zeroToThreeHundredInt[value];
        }

        return value.ToString();
    }
    
    /// <summary>
    /// Values outside 0..399, including negatives, return "400+".
    /// </summary>
    public static string IntToStringNonAlloc(this int value)
    {
        if (value >= 0 && value < INTEGERS)
        {
            return s_zeroToThreeHundredInt[value];
        }

        return LAST_INTEGER_VALUE;
    }
    
    /// <summary>
    /// E.g. 3 gives "x 3".
    /// </summary>
    public static string TimesString(int value) 
    {
        return "x " + value;
    }
    
    public static int SetDropdownValue(Dropdown dropdown, int value)
    {
        return SetDropdownValue(dropdown, value.ToString());
    }
    
    /// <summary>
    /// Selects the first option whose text equals value. With no match, FindIndex gives -1, which
    /// is raised to 0, the first option. Returns the index it assigned.
    /// </summary>
    public static int SetDropdownValue(Dropdown dropdown, string value)
    {
        return dropdown.value = Mathf.Max(0, dropdown.options.FindIndex(o => o.text == value));
    }
}

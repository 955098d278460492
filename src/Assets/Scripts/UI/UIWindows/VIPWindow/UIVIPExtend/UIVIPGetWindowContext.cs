/*
 * Shows a popup announcing a granted VIP level. Show pushes the window onto the owner's stack,
 * rejects spec-race reasons paired with the plain Race type, and passes the data to Link. Link
 * fills the texts, picks the tier icon and plays a sound pitched by tier. Texts come from
 * localisation keys chosen by duration and by reason, and spec-race keys are built from the race
 * type plus a suffix.
 */
using System;
using DB;
using DB.Enums;
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIVIPGetWindowContext : BaseContext
{
    public TextMeshProUGUI whatGet;
    public TextMeshProUGUI whatFor;
    public Image icon;

    public Sprite bronzeSprite;
    public Sprite silverSprite;
    public Sprite goldSprite;

    /// <summary>
    /// Fetched from this same GameObject in Awake; Link sets its pitch and plays it, so the
    /// window's object needs an AudioSource.
    /// </summary>
    AudioSource audioSource;

    [Header("SoundParams")]
    public float bronzeSoundPitch = 0.8f;
    public float silverSoundPitch = 1.0f;
    public float goldSoundPitch = 1.2f;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public static void Show(ContextOwner owner, VIPLevelsMetaMivatro vipLevel, VIPReasonForAdding reason, int duration, int price, RaceType specRaceType = RaceType.Race)
    {
        UIVIPGetWindowContext vipWindow = owner.Push<UIVIPGetWindowContext>();

        //Invalid type check
        if (reason == VIPReasonForAdding.WinsSpecRaces || reason == VIPReasonForAdding.WinsSpecRacesFirstAttempt || reason == VIPReasonForAdding.WinsSpecRacesNoBoosters)
        {
            // Spec-race reasons build their key through GetLocKeyForSpecRaceWins, which throws for
            // plain Race, so this pairing returns before Link is reached.
            if (specRaceType == RaceType.Race)
            {
                Debug.LogError("Invalid SpecialRace(Race) Type for reason: " + reason);
                return;
            }
        }
        
        vipWindow.Link(vipLevel, reason, duration, price, specRaceType);
    }

    private void Link(VIPLevelsMetaMivatro vipLevel, VIPReasonForAdding reason, int duration, int price, RaceType specRaceType)
    {
        // A null level pops this window straight back off the stack instead of filling it.
        if (vipLevel == null)
        {
            Back();
            return;
        }

        whatGet.text = GetWhatLocalizedText(vipLevel, duration);

        string textForReasonLoc = GetForReasonLocalized(reason, specRaceType);
        // The price is formatted into the reason text after tags are converted to icons.
        // BuyForScores keeps the line hidden, and a price of 0 or less hides it for every reason.
        if (price > 0)
        {
            whatFor.text = string.Format(UIUtils.ConvertTagsToTextIcons(textForReasonLoc), price);
            UIUtils.SetActive(whatFor, (reason != VIPReasonForAdding.BuyForScores));
        }
        else
            UIUtils.SetActive(whatFor, false);

        // A level below the player's current one replaces the reason line with the activated-later
        // message and shows it, whatever the price or reason.
        if (vipLevel.id < VIPService.GetCurrentVIPLevel())
        {
            UIUtils.SetText(whatFor, string.Format(LocDB.Get("#vipActivatedLater") , VIPService.GetVIPLevelName(vipLevel, string.Empty)), true);
            UIUtils.SetActive(whatFor, true);
        }

        icon.sprite = VIPService.SelectByVIPLevel<Sprite>(vipLevel, bronzeSprite, silverSprite, goldSprite);
        audioSource.pitch = VIPService.SelectByVIPLevel<float>(vipLevel, bronzeSoundPitch, silverSoundPitch, goldSoundPitch);
        audioSource.Play();
    }

    private string GetWhatLocalizedText(VIPLevelsMetaMivatro vipLevel, int duration)
    {
        string days = duration.ToString();
        // Durations 1, 3, 7 and 30, and 0 for unlimited, map to their own keys; any other value,
        // such as 14, passes the plain string "14" to LocDB.Get.
        switch (duration)
        {
            case 1: days = "#vipYouGotFor1Days";
                break;
            case 3: days = "#vipYouGotFor3Days";
                break;
            case 7: days = "#vipYouGotFor7Days";
                break;
            case 30: days = "#vipYouGotFor30Days";
                break;
            case 0: days = "#vipYouGotForInfDays";
                break;
        }

        return string.Format(LocDB.Get(days), VIPService.GetVIPLevelName(vipLevel, string.Empty));
    }

    public static string GetForReasonLocalized(VIPReasonForAdding reason, RaceType raceType = RaceType.Race)
    {
        string loc = string.Empty;

        switch (reason)
        {
            case VIPReasonForAdding.BuyForScores:
                loc = "#vipReasonBuyForScores";
                break;
            case VIPReasonForAdding.BuyForHard:
                loc = "#vipReasonBuyForHard";
                break;
            case VIPReasonForAdding.ChaptersComplete:
                loc = "#vipReasonStagesComplete";
                break;
            case VIPReasonForAdding.FirstRealBuy:
                loc = "#vipReasonFirstRealBuy";
                break;
            case VIPReasonForAdding.WinsSpecRaces:
                loc = GetLocKeyForSpecRaceWins(raceType);
                break;
            case VIPReasonForAdding.WinsSpecRacesNoBoosters:
                // Suffixes extend the race key, e.g. WinsSpecRacesNoBoosters with MonoRace gives
                // "#vipReasonMonoRacesNoBoost".
                loc = GetLocKeyForSpecRaceWins(raceType) + "NoBoost";
                break;
            case VIPReasonForAdding.WinsSpecRacesFirstAttempt:
                loc = GetLocKeyForSpecRaceWins(raceType) + "FirstAttempt";
                break;
            case VIPReasonForAdding.BuyForReal:
                //There were no title for this type in design, but we can add in case of changes in future
                break;
            // Reasons not listed above throw rather than fall back to a key.
            default:
                throw new ArgumentOutOfRangeException("VIPReasonForAdding");
        }

        return LocDB.Get(loc);
    }

    /// <summary>
    /// Only XRace, MonoRace and RandomRace have keys; any other race type throws.
    /// </summary>
    private static string GetLocKeyForSpecRaceWins(RaceType raceType)
    {
        switch (raceType)
        {
            case RaceType.XRace:
                return "#vipReasonXRaces";
            case RaceType.MonoRace: 
                return "#vipReasonMonoRaces";
            case RaceType.RandomRace:
                return "#vipReasonRandomRaces";
        }
        throw new ArgumentOutOfRangeException("InvalidType: only special race type allowed");
    }
}

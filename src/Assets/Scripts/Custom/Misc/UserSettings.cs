/*
 * Keeps the player's game options as static properties backed by CryptoPlayerPrefs. Each property
 * reads its pref into a nullable static cache on first get, and writes back only when a setter
 * sees a changed value. Setters for options with a runtime effect then call a matching Apply hook
 * or raise an event, so listeners react at once. One scene instance registers itself in Start, and
 * Apply, run on start and on every scene load, re-runs the hooks two frames later in a coroutine
 * on that instance. A language change resets the speed unit to the locale's unit, and destroying
 * the instance saves the prefs.
 */
using CodeStage.AntiCheat.Storage;
using DB;
using DB.Enums;
using UnityEngine;
using UnityEngine.SceneManagement;
using SoundSystem;

[AddComponentMenu("Scripts/Custom/Misc/UserSettings")]
public class UserSettings : MonoBehaviour
{
    /// <summary>
    /// Stored as its int value under ID_TRAFFICMODE, so reordering the members changes what saved
    /// numbers mean; TrafficMed (1) is the default.
    /// </summary>
    public enum TrafficMode
    {
        TrafficLow,
        TrafficMed,
        TrafficHigh
    }

    /// <summary>
    /// Pref keys. Changing a string leaves earlier saved values unread, and the getters then fall
    /// back to their defaults.
    /// </summary>
    private const string ID_STEERINGASSISTENT = "SteeringAssistent";
    private const string ID_HANDBRAKE = "Handbrake";
    private const string ID_ANALOGTHROTTLE = "AnalogThrottle";
    private const string ID_AUTOSHIFT = "AutoShift";
    private const string ID_TILTHORIZON = "TiltHorizon";
    private const string ID_SHOWDEBUGINFO = "ShowDebugInfo";
    private const string ID_SHOWDEBUGFPS = "showDebugFPS";
    private const string ID_SPEEDUNIT = "SpeedUnit";
    private const string ID_MUSICVOLUME = "MusicVolume";
    private const string ID_SOUNDFXVOLUME = "SoundFXVolume";
    private const string ID_CAMERA_SETTINGS = "lastCameraSelected";
    private const string ID_TRAFFICMODE = "TrafficMode";
    private const string ID_ISCUSTOMMUSICENABLED = "isCustomMusicEnabled";
    private const string ID_LASTTHEMESELECTEDID = "lastThemeSelectedId";
    private const string ID_ISTRAFFICENABLED = "isTrafficEnabled";
    private const string ID_USECUSTOMBOXSCALING = "useCustomBoxScaling";
    private const string ID_CUSTOMBOXSCALINGVALUE = "customBoxScalingValue";

    /// <summary>
    /// Set in Start and used only to host ApplyCoroutine. While it is null Apply does nothing,
    /// though setters still call their own hooks directly.
    /// </summary>
    private static UserSettings m_instance;

    private static System.Nullable<int> m_lastTrackId;
    private static System.Nullable<int> m_nitroControlType;

    public static event System.Action autoShiftChangedEvent;

    public static event System.Action<SpeedUnit?> OnSpeedUnitChangedEvent;

    /// <summary>
    /// Unlike the other settings, this flag is never written to prefs.
    /// </summary>
    public static bool isReturningToTrackSetup { get; set; }
	
	/// <summary>
	/// Cached as 0 or 1 and on by default when no pref exists.
	/// </summary>
	public static bool steeringAssistent
	{
		get
		{
			if (!m_steeringAssistent.HasValue)
			{
				m_steeringAssistent = CryptoPlayerPrefs.GetInt(ID_STEERINGASSISTENT, 1);
			}

			return (m_steeringAssistent.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			// The lifted check also counts a never-loaded cache as a change, so the first
			// assignment always writes and runs the hook even if the stored pref already matches.
			// Later assignments of an equal value do nothing.
			if (!m_steeringAssistent.HasValue || m_steeringAssistent.Value != intValue)
			{
				m_steeringAssistent = intValue;
				CryptoPlayerPrefs.SetInt(ID_STEERINGASSISTENT, m_steeringAssistent.Value);
				ApplySteeringAssistent();
			}
		}
	}
	private static System.Nullable<int> m_steeringAssistent = null;

	/// <summary>
	/// Same lazy cache and change check as steeringAssistent, on by default, with ApplyHandbrake as
	/// its hook.
	/// </summary>
	public static bool handbrake
	{
		get
		{
			if (!m_handbrake.HasValue)
			{
				m_handbrake = CryptoPlayerPrefs.GetInt(ID_HANDBRAKE, 1);
			}

			return (m_handbrake.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			if (!m_handbrake.HasValue || m_handbrake.Value != intValue)
			{
				m_handbrake = intValue;
				CryptoPlayerPrefs.SetInt(ID_HANDBRAKE, m_handbrake.Value);
				ApplyHandbrake();
			}
		}
	}
	private static System.Nullable<int> m_handbrake = null;

	/// <summary>
	/// Off by default (0); changes run ApplyAnalogThrottle.
	/// </summary>
	public static bool analogThrottle
	{
		get
		{
			if (!m_analogThrottle.HasValue)
			{
				m_analogThrottle = CryptoPlayerPrefs.GetInt(ID_ANALOGTHROTTLE, 0);
			}

			return (m_analogThrottle.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			if (!m_analogThrottle.HasValue || m_analogThrottle.Value != intValue)
			{
				m_analogThrottle = intValue;
				CryptoPlayerPrefs.SetInt(ID_ANALOGTHROTTLE, m_analogThrottle.Value);
				ApplyAnalogThrottle();
			}
		}
	}
	private static System.Nullable<int> m_analogThrottle = null;

    /// <summary>
    /// On by default; a change raises autoShiftChangedEvent instead of calling an Apply hook.
    /// </summary>
    public static bool autoShift
    {
        get
        {
            if (!m_autoShift.HasValue)
            {
                m_autoShift = CryptoPlayerPrefs.GetInt(ID_AUTOSHIFT, 1);
            }

            return (m_autoShift.Value == 1);
        }
        set
        {
            int intValue = (value ? 1 : 0);
            if (!m_autoShift.HasValue || m_autoShift.Value != intValue)
            {
                m_autoShift = intValue;
                CryptoPlayerPrefs.SetInt(ID_AUTOSHIFT, m_autoShift.Value);
                autoShiftChangedEvent.Call();
            }
        }
    }
    private static System.Nullable<int> m_autoShift = null;
    
    /// <summary>
    /// On by default; a change calls ApplyTiltHorizon, which toggles the scene's TiltHorizon
    /// component right away.
    /// </summary>
    public static bool tiltHorizon
	{
		get
		{
			if (!m_tiltHorizon.HasValue)
			{
				m_tiltHorizon = CryptoPlayerPrefs.GetInt(ID_TILTHORIZON, 1);
			}

			return (m_tiltHorizon.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			if (!m_tiltHorizon.HasValue || m_tiltHorizon.Value != intValue)
			{
				m_tiltHorizon = intValue;
				CryptoPlayerPrefs.SetInt(ID_TILTHORIZON, m_tiltHorizon.Value);
				ApplyTiltHorizon();
			}
		}
	}
	private static System.Nullable<int> m_tiltHorizon = null;
	/// <summary>
	/// Off by default; it is only persisted with no hook or event, so readers must query it.
	/// </summary>
	public static bool showDebugInfo
	{
		get
		{
			if (!m_showDebugInfo.HasValue)
			{
				m_showDebugInfo = CryptoPlayerPrefs.GetInt(ID_SHOWDEBUGINFO, 0);
			}

			return (m_showDebugInfo.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			if (!m_showDebugInfo.HasValue || m_showDebugInfo.Value != intValue)
			{
				m_showDebugInfo = intValue;
				CryptoPlayerPrefs.SetInt(ID_SHOWDEBUGINFO, m_showDebugInfo.Value);
			}
		}
	}
	private static System.Nullable<int> m_showDebugInfo = null;

	/// <summary>
	/// Off by default; persisted with no hook or event, like showDebugInfo.
	/// </summary>
	public static bool showDebugFPS
	{
		get
		{
			if (!m_showDebugFPS.HasValue)
			{
				m_showDebugFPS = CryptoPlayerPrefs.GetInt(ID_SHOWDEBUGFPS, 0);
			}

			return (m_showDebugFPS.Value == 1);
		}
		set
		{
			int intValue = (value ? 1 : 0);
			if (!m_showDebugFPS.HasValue || m_showDebugFPS.Value != intValue)
			{
				m_showDebugFPS = intValue;
				CryptoPlayerPrefs.SetInt(ID_SHOWDEBUGFPS, m_showDebugFPS.Value);
			}
		}
	}
	private static System.Nullable<int> m_showDebugFPS = null;

	/// <summary>
	/// Both unit checks go through speedUnit and so trigger its first-time load.
	/// </summary>
	public static bool isSpeedKmh
	{
		get
		{
			return speedUnit == SpeedUnit.KMH;
		}
	}

	public static bool isSpeedMph
	{
		get
		{
			return speedUnit == SpeedUnit.MPH;
		}
	}

	/// <summary>
	/// Nullable in type, but the getter always returns a value: with no saved pref it uses the
	/// locale's unit from LocDB. Assigning null while the cache holds a value reaches .Value on
	/// null and throws InvalidOperationException.
	/// </summary>
	public static SpeedUnit? speedUnit
	{
		get
		{
			if (!m_speedUnit.HasValue)
			{
				m_speedUnit = (SpeedUnit)CryptoPlayerPrefs.GetInt(ID_SPEEDUNIT, (int)LocDB.Instance().GetCurrentSpeedUnit());
			}
			return m_speedUnit.Value;
		}
		set
		{
			// Also true while the cache is still null, so the first assignment always saves, runs
			// ApplySpeedUnit and raises OnSpeedUnitChangedEvent.
			if (m_speedUnit != value)
			{
				m_speedUnit = value;
				CryptoPlayerPrefs.SetInt(ID_SPEEDUNIT, (int)m_speedUnit.Value);
				ApplySpeedUnit();
				OnSpeedUnitChangedEvent.SafeCall(m_speedUnit.Value);
			}
		}
	}
	private static System.Nullable<SpeedUnit> m_speedUnit = null;

    /// <summary>
    /// Defaults to 0.8. The setter uses exact float equality, and each change is pushed to
    /// SoundManager through ApplyMusicVolume.
    /// </summary>
    public static float musicVolume
    {
        get
        {
            if (!m_musicVolume.HasValue)
            {
                m_musicVolume = CryptoPlayerPrefs.GetFloat(ID_MUSICVOLUME, 0.8f);
            }

            return m_musicVolume.Value;
        }
        set
        {
            if (m_musicVolume != value)
            {
                m_musicVolume = value;
                CryptoPlayerPrefs.SetFloat(ID_MUSICVOLUME, m_musicVolume.Value);
                ApplyMusicVolume();
            }
        }
    }
    private static System.Nullable<float> m_musicVolume = null;

	/// <summary>
	/// Defaults to 0.6; each change goes to SoundManager through ApplySoundFxVolume.
	/// </summary>
	public static float soundFXVolume
	{
		get
		{
			if (!m_soundFXVolume.HasValue)
			{
				m_soundFXVolume = CryptoPlayerPrefs.GetFloat(ID_SOUNDFXVOLUME, 0.6f);
			}

			return m_soundFXVolume.Value;
		}
		set
		{
			if (m_soundFXVolume != value)
			{
				m_soundFXVolume = value;
				CryptoPlayerPrefs.SetFloat(ID_SOUNDFXVOLUME, m_soundFXVolume.Value);
				ApplySoundFxVolume();
			}
		}
	}
	private static System.Nullable<float> m_soundFXVolume = null;

    private static System.Nullable<float> m_steeringSensitivity = null;

    private static System.Nullable<float> m_steeringLinearity = null;

    private static System.Nullable<float> m_autoBrake = null;

    private static System.Nullable<bool> m_tractionControl = null;

    /// <summary>
    /// Null means no camera is remembered. The getter loads only when the key exists, and setting
    /// null deletes the key rather than storing a number. While nothing is cached the getter checks
    /// HasKey again on every call.
    /// </summary>
    public static System.Nullable<int> lastCameraSelected
    {
        get
        {
            if (!m_lastCameraSelected.HasValue && CryptoPlayerPrefs.HasKey(ID_CAMERA_SETTINGS))
            {
                m_lastCameraSelected = CryptoPlayerPrefs.GetInt(ID_CAMERA_SETTINGS, 0);
            }
            return m_lastCameraSelected;
        }
        set
        {
            if (m_lastCameraSelected != value)
            {
                m_lastCameraSelected = value;
                if (m_lastCameraSelected.HasValue)
                {
                    CryptoPlayerPrefs.SetInt(ID_CAMERA_SETTINGS, m_lastCameraSelected.Value);
                }
                else
                {
                    CryptoPlayerPrefs.DeleteKey(ID_CAMERA_SETTINGS);
                }
            }
        }
    }
    private static System.Nullable<int> m_lastCameraSelected = null;

    /// <summary>
    /// Defaults to TrafficMed. A change is persisted with no hook or event.
    /// </summary>
    public static TrafficMode trafficMode
    {
        get
        {
            if (!m_trafficMode.HasValue)
                m_trafficMode = (TrafficMode)CryptoPlayerPrefs.GetInt(ID_TRAFFICMODE, (int)TrafficMode.TrafficMed);
            return m_trafficMode.Value;
        }
        set
        {
            if (m_trafficMode != value)
            {
                m_trafficMode = value;
                CryptoPlayerPrefs.SetInt(ID_TRAFFICMODE, (int)m_trafficMode.Value);
            }
        }
    }
    private static System.Nullable<TrafficMode> m_trafficMode = null;

    /// <summary>
    /// Off by default. A cache that has never been loaded compares as unequal, so the first set
    /// always writes.
    /// </summary>
    public static bool isCustomMusicEnabled
    {
        get
        {
            if (!m_isCustomMusicEnabled.HasValue)
                m_isCustomMusicEnabled = CryptoPlayerPrefs.GetInt(ID_ISCUSTOMMUSICENABLED, 0);
            return m_isCustomMusicEnabled.Value == 1;
        }
        set
        {
            int intValue = value ? 1 : 0;
            if (m_isCustomMusicEnabled != intValue)
            {
                m_isCustomMusicEnabled = intValue;
                CryptoPlayerPrefs.SetInt(ID_ISCUSTOMMUSICENABLED, intValue);
            }
        }
    }
    private static System.Nullable<int> m_isCustomMusicEnabled = null;

    /// <summary>
    /// Defaults to 0 when nothing is stored.
    /// </summary>
    public static int lastThemeSelectedId
    {
        get
        {
            if (!m_lastThemeSelectedId.HasValue)
                m_lastThemeSelectedId = CryptoPlayerPrefs.GetInt(ID_LASTTHEMESELECTEDID, (int)0);
            return m_lastThemeSelectedId.Value;
        }
        set
        {
            if (m_lastThemeSelectedId != value)
            {
                m_lastThemeSelectedId = value;
                CryptoPlayerPrefs.SetInt(ID_LASTTHEMESELECTEDID, (int)m_lastThemeSelectedId.Value);
            }
        }
    }
    private static System.Nullable<int> m_lastThemeSelectedId = null;

    /// <summary>
    /// Uses its own key, separate from trafficMode. Neither property reads the other, and it is on
    /// by default.
    /// </summary>
    public static bool isTrafficEnabled
    {
        get
        {
            if (!m_isTrafficEnabled.HasValue)
            {
                var value = CryptoPlayerPrefs.GetInt(ID_ISTRAFFICENABLED, 1);
                m_isTrafficEnabled = (value == 1);
            }
            return m_isTrafficEnabled.Value;
        }
        set
        {
            if (m_isTrafficEnabled != value)
            {
                var intVal = value ? 1 : 0;
                m_isTrafficEnabled = value;
                CryptoPlayerPrefs.SetInt(ID_ISTRAFFICENABLED, intVal);
            }
        }
    }
    private static System.Nullable<bool> m_isTrafficEnabled = null;

    /// <summary>
    /// Off by default. Its key is a static field declared below this property, but it is read only
    /// when the getter or setter runs, after static initialization.
    /// </summary>
    public static bool ignoreStageLock
    {
        get
        {
            if (!m_ignoreStageLock.HasValue)
            {
                int value = CryptoPlayerPrefs.GetInt(ID_IGNORESTAGELOCK, 0);
                m_ignoreStageLock = (value == 1);
            }
            return m_ignoreStageLock.Value;
        }
        set
        {
            if (m_ignoreStageLock != value)
            {
                var intVal = value ? 1 : 0;
                m_ignoreStageLock = value;
                CryptoPlayerPrefs.SetInt(ID_IGNORESTAGELOCK, intVal);
            }
        }
    }
    private static System.Nullable<bool> m_ignoreStageLock = null;
    static string ID_IGNORESTAGELOCK = "ignoreStageLock";

    /// <summary>
    /// Off by default. Nothing in this class ties it to customBoxScalingValue; callers read both.
    /// </summary>
    public static bool userCustomBoxScaling
    {
        get
        {
            if (!m_useCustomBoxScaling.HasValue)
            {
                int value = CryptoPlayerPrefs.GetInt(ID_USECUSTOMBOXSCALING, 0);
                m_useCustomBoxScaling = (value == 1);
            }
            return m_useCustomBoxScaling.Value;
        }
        set
        {
            if (m_useCustomBoxScaling != value)
            {
                var intVal = value ? 1 : 0;
                m_useCustomBoxScaling = value;
                CryptoPlayerPrefs.SetInt(ID_USECUSTOMBOXSCALING, intVal);
            }
        }
    }
    private static System.Nullable<bool> m_useCustomBoxScaling = null;

    /// <summary>
    /// Defaults to 1 when nothing is stored.
    /// </summary>
    public static float customBoxScalingValue
    {
        get
        {
            if (!m_customBoxScalingValue.HasValue)
            {
                m_customBoxScalingValue = CryptoPlayerPrefs.GetFloat(ID_CUSTOMBOXSCALINGVALUE, 1);
            }
            return m_customBoxScalingValue.Value;
        }
        set
        {
            if (m_customBoxScalingValue != value)
            {
                m_customBoxScalingValue = value;
                CryptoPlayerPrefs.SetFloat(ID_CUSTOMBOXSCALINGVALUE, value);
            }
        }
    }
    private static System.Nullable<float> m_customBoxScalingValue = null;

    /// <summary>
    /// m_instance must be set before the first Apply, or that call skips starting the coroutine.
    /// </summary>
    private void Start()
    {
        m_instance = this;
        SceneManager.sceneLoaded += OnLevelLoaded;
        Apply();

        LocDB.Instance().OnLanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Re-applies after every scene load, so hooks that look up scene objects, such as
    /// ApplyTiltHorizon, reach the new scene's objects.
    /// </summary>
    private void OnLevelLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        Apply();
    }

    /// <summary>
    /// Overwrites any saved speed unit with the new locale's unit. The setter fires its event only
    /// when the unit differs.
    /// </summary>
    private void OnLanguageChanged()
    {
        speedUnit = LocDB.Instance().GetCurrentSpeedUnit();
    }

    /// <summary>
    /// Flushes the pref writes made by the setters.
    /// </summary>
    private void OnDestroy()
    {
        CryptoPlayerPrefs.Save();
    }

    /// <summary>
    /// Waits two frames before running the hooks. Each hook reads its property, so any setting not
    /// yet loaded is loaded from prefs here.
    /// </summary>
    private static System.Collections.IEnumerator ApplyCoroutine()
    {
        yield return null;
        yield return null;

        ApplySteeringSensitivity();
        ApplySteeringLinearity();
        ApplySteeringAssistent();
        ApplyHandbrake();
        ApplyAnalogThrottle();
        ApplyTiltHorizon();

        ApplySpeedUnit();
        ApplyPowerSaving();
        ApplyShowMinimap();

        ApplyMusicVolume();
        ApplySoundFxVolume();
    }

    /// <summary>
    /// Static entry point. Each call starts a new coroutine, so calls in quick succession run the
    /// hooks more than once.
    /// </summary>
    public static void Apply()
    {
        if (m_instance != null)
            m_instance.StartCoroutine(ApplyCoroutine());
    }

    private static void ApplySteeringSensitivity()
    {
    }

    private static void ApplySteeringLinearity()
    {
    }

    private static void ApplySteeringAssistent()
    {
    }

    private static void ApplyHandbrake()
    {
    }

	private static void ApplyAnalogThrottle()
	{
	}

    private static void ApplyTiltHorizon()
    {
        // Finds only the first active TiltHorizon. With none in the scene nothing happens until
        // the next Apply after a scene load.
        var tileHorizon = FindObjectOfType(typeof(TiltHorizon)) as TiltHorizon;
        if (tileHorizon)
        {
            tileHorizon.enabled = tiltHorizon;
        }
    }

    private static void ApplySpeedUnit()
    {
    }

	private static void ApplyPowerSaving()
	{
        // Uses the frame rate configured in GlobalParams when that instance exists; otherwise it
        // uses 60 frames per second.
        Application.targetFrameRate = DB.Globals.GlobalParams.instance != null ? DB.Globals.GlobalParams.instance.general.targetFrameRate: 60;
	}

    private static void ApplyShowMinimap()
    {
    }

    private static void ApplyMusicVolume()
    {
        // Pushes the cached or lazily loaded value, for example 0.8 on a first run.
        SoundManager.SetMusicVolume(musicVolume);
    }

    private static void ApplySoundFxVolume()
    {
        SoundManager.SetSoundFxVolume(soundFXVolume);
    }

}

/*
 * Static front end for quality levels. Awake loads the database from Resources, detects a level
 * from the GPU and screen, chooses between the stored level and the detected one, and applies it.
 * Applying pushes values into Unity's QualitySettings and broadcasts the settings to subscribers
 * such as ImposterSystem. The chosen level and the auto flag are kept in CryptoPlayerPrefs and
 * saved on destroy. All state is static, so static calls that use the database need Awake to have
 * run. A remote editor client, when connected, is polled in Update and can push settings that
 * bypass levels.
 */
using System;
using PelvaLixInternalAnalytic;
using UnityEngine;

namespace Rendering
{
    public class QualityManager : MonoBehaviour
    {
        /// <summary>
        /// A missing key reads as -1, meaning no level has been stored yet.
        /// </summary>
        public const string QUALITY_SETTINGS_LEVEL_PREFS_KEY = "QualitySettingsLevel";
        /// <summary>
        /// Stored as 1 for auto and -1 for manual; a missing key counts as auto.
        /// </summary>
        public const string QUALITY_SETTINGS_AUTO_PREFS_KEY = "QualitySettingsAuto";

        private static QualityDatabase m_qualityDatabase;
        private static QualitySettings m_qualitySettings;
        private static QualityRemoteEditor.Client m_remoteEditorClient;

        private static event Action<QualitySettings> m_onQualityChange;

        public static int GetLevelsCount() => m_qualityDatabase.GetLevelsCount();
        public static int GetCurrentLevel() => CryptoPlayerPrefs.GetInt(QUALITY_SETTINGS_LEVEL_PREFS_KEY, -1);
        public static bool IsAutoDetection() => CryptoPlayerPrefs.GetInt(QUALITY_SETTINGS_AUTO_PREFS_KEY, 1) == 1;
        /// <summary>
        /// qualityInfo is set in Awake, so this is valid only after it.
        /// </summary>
        public static int GetAutodetectedLevel() => qualityInfo.detectedLevel;

        public static QualityInfo GetAutoDetectedQualityInfo()
        {
            string gpuName = SystemInfo.graphicsDeviceName;
            QualityInfo info = m_qualityDatabase.GetQualityInfo(gpuName, Screen.width, Screen.height);

            return info;
        }

        /// <summary>
        /// Static, so the analytics event goes out once per run even if Awake runs again on a new
        /// instance.
        /// </summary>
        private static bool sendAnalytics = true;
        static QualityInfo qualityInfo;

        private void Awake()
        {
            m_qualityDatabase = Resources.Load<QualityDatabase>("QualityDatabase");
            m_qualityDatabase.Init();

            int currentLevel = GetCurrentLevel();
            bool autoDetection = IsAutoDetection();

            qualityInfo = GetAutoDetectedQualityInfo();
            // A stored level wins only when auto detection is off; stored level 2 with the auto
            // flag 1 still uses the detected level.
            if (currentLevel == -1 || autoDetection)
            {
                autoDetection = true;
                currentLevel = qualityInfo.detectedLevel;
            }

            qualityInfo.autoDetection = autoDetection;
            qualityInfo.currentLevel = currentLevel;

            // force makes the level apply even when it equals the stored one, and it rewrites both
            // prefs.
            SetQualitySettingsLevel(currentLevel, true, autoDetection);
            if (sendAnalytics)
            {
                DI.DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>().SendQualitySettings(qualityInfo);
                sendAnalytics = false;
            }
            
            Debug.LogFormat("<b>{0}</b>", qualityInfo);
        }

        private void Update()
        {
            if (m_remoteEditorClient != null)
            {
                m_remoteEditorClient.RecieveUpdate();
            }
        }

        private void OnDestroy()
        {
            CryptoPlayerPrefs.Save();
        }

        public static void Subscribe(Action<QualitySettings> action, bool invokeImmediately = true)
        {
            m_onQualityChange += action;
            // A new subscriber gets the current settings at once when some have already been
            // applied.
            if (invokeImmediately && m_qualitySettings != null)
            {
                action(m_qualitySettings);
            }
        }

        public static void Unsubscribe(Action<QualitySettings> action)
        {
            m_onQualityChange -= action; 
        }

        public static void SetQualitySettingsLevel(int level, bool force, bool autoDetection = true)
        {
            // && binds tighter than ||, so force alone is enough; otherwise the level must differ
            // from the stored one and be valid. Level 1 with stored 1 and no force does nothing.
            if (force || level != GetCurrentLevel() && m_qualityDatabase.IsValidLevel(level))
            {
                SetQualitySettings(m_qualityDatabase.GetSettings(level));
                CryptoPlayerPrefs.SetInt(QUALITY_SETTINGS_LEVEL_PREFS_KEY, level);
                CryptoPlayerPrefs.SetInt(QUALITY_SETTINGS_AUTO_PREFS_KEY, autoDetection ? 1 : -1);
            }
        }

        /// <summary>
        /// Applies settings without touching prefs; the remote client uses this to apply settings
        /// that come from no level.
        /// </summary>
        internal static void SetQualitySettings(QualitySettings qualitySettings)
        {
            m_qualitySettings = qualitySettings;
            SetUnityQualitySettings(m_qualitySettings);

            // Subscribers are not called for null settings.
            if (m_onQualityChange != null && m_qualitySettings != null)
            {
                m_onQualityChange(m_qualitySettings);
            }
        }
        private static void SetUnityQualitySettings(QualitySettings qualitySettings)
        {
            // masterTextureLimit 0 keeps full-resolution textures, and each step up halves them.
            UnityEngine.QualitySettings.masterTextureLimit = qualitySettings.textureSize;

            UnityEngine.QualitySettings.vSyncCount = qualitySettings.vSyncCount;

            UnityEngine.QualitySettings.lodBias = qualitySettings.lodBias;
        }

        /// <summary>
        /// The database's factor for the current screen pixel count.
        /// </summary>
        public static float GetDevicePerformanceLevel()
        {
            return m_qualityDatabase.GetPerformanceFactorByPixels(Screen.width * Screen.height);
        }

        /// <summary>
        /// Replaces any earlier client reference; Update polls the new client every frame.
        /// </summary>
        public static void ConnectRemoteEditorClient(string ipAddress, int port)
        {
            m_remoteEditorClient = new QualityRemoteEditor.Client();
            m_remoteEditorClient.Start(ipAddress, port);
        }

        public static void DisconnectRemoteEditorClient()
        {
            m_remoteEditorClient.Stop();
            m_remoteEditorClient = null;
        }

        public static bool remoteEditorClientIsConnected => 
            m_remoteEditorClient != null && m_remoteEditorClient.isConnected;
    }
}

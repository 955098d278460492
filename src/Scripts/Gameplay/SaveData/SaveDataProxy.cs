/*
 * Unity component that builds the save-data stack on Awake. An ObscuredPrefs-backed serializer is
 * wrapped in a BatchedDataSerializer when one sits on the same GameObject. It feeds a
 * SaveDataManager that loads all save data at once. The manager is exposed through a static
 * instance and a static GetSaveData shortcut.
 */
using UnityEngine;
using Utils.Timers;

namespace SaveData
{
    public class SaveDataProxy : MonoBehaviour
    {
        [SerializeField]
        private string m_encryptionKey = "change me!";

        public static SaveDataProxy instance { get; private set; }
        public SaveDataManager saveDataManager { get; private set; }

        private void Awake()
        {
            // Init runs before the instance is registered, so all data is loaded by the time other
            // code reaches it through instance.
            Init();
            instance = this.InitInstance(instance);
        }

        private void OnDestroy()
        {
            instance = this.ReleaseInstance(instance);
        }

        public void Init()
        {
            ISaveDataSerializer serializer = GetSerializer();
            saveDataManager = new SaveDataManager(serializer);
            saveDataManager.LoadAllSavedData();
            // The version check is put off to the next frame rather than run inside Awake.
            StartCoroutine(CoroutineUtilities.CallOnNextFrame(saveDataManager.GameVersionCheck));
        }

        private ISaveDataSerializer GetSerializer()
        {
            var coreSerializer = new CryptoPlayerPrefsSerializer(m_encryptionKey);
            var batchedSerializer = GetComponent<BatchedDataSerializer>();
            if (batchedSerializer != null)
            {
                batchedSerializer.Init(coreSerializer);
                return batchedSerializer;
            }
            return coreSerializer;
        }

        public T Get<T>() where T : ISaveData
        {
            return saveDataManager.Get<T>();
        }

        public static T GetSaveData<T>() where T : ISaveData
        {
            if (instance != null)
            {
                return instance.Get<T>();
            }
            else
            {
                Trace.LogError("Null SaveDataProxy.instance!");
                // Logs and returns the default value, null for save-data classes, when no proxy
                // exists.
                return default(T);
            }
        }
    }
}

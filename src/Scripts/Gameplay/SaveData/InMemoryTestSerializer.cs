/*
 * Keeps save data in a dictionary keyed by runtime type instead of persistent storage, and exposes
 * a count of SaveType calls.
 */
using System.Collections.Generic;

namespace SaveData
{
    public class InMemoryTestSerializer : ISaveDataSerializer
    {
        private Dictionary<System.Type, ISaveData> m_localDictionary;

        public InMemoryTestSerializer()
        {
            m_localDictionary = new Dictionary<System.Type, ISaveData>();
        }

        public ISaveData LoadType(System.Type dataType)
        {
            if (m_localDictionary.ContainsKey(dataType))
            {
                // Returns the stored reference itself, so later changes to that object are visible
                // without another save.
                return m_localDictionary[dataType];
            }
            else
            {
                // Unknown types get a fresh instance on each call; it is not stored until SaveType
                // is called with it.
                return (ISaveData)System.Activator.CreateInstance(dataType);
            }
        }

        public void SaveType(ISaveData data)
        {
            ++saveTypeCalls;
            m_localDictionary[data.GetType()] = data;
        }

        public int saveTypeCalls { get; private set; }
    }
}

/*
 * Serializable police spawn rule: an offset, a distance (default 1000), a car count (default 1)
 * and a behaviour (default aggressive).
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class TrafficPoliceSpawnPoint
    {
        public float offset;
        public float distance = 1000f;
        public int policeCars = 1;
        public DB.Enums.CopBehaviourType behaviourType = DB.Enums.CopBehaviourType.Agressive;
    }
}

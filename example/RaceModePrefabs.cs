using UnityEngine;

namespace Example
{
    // What the race modes' prefabs hold beyond their serialized fields.
    public static class RaceModePrefabs
    {
        // A race point's effect (its m_prefab): the main particle system with its fade-out system inside.
        public static GameObject RacePoint(GameObject racePoint)
        {
            var effect = new GameObject("effect", typeof(ParticleSystem));
            new GameObject("fadeout", typeof(ParticleSystem)).transform.SetParent(effect.transform, false);
            effect.transform.SetParent(racePoint.transform.Find("m_prefab"), false);
            return racePoint;
        }
    }
}

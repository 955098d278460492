/*
 * Serializable police car visuals: vinyl data and a flashing-light object with a local position,
 * rotation and scale. Both parts are created by default, and the light starts 1.5 units up.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class VisualFlashingLightData
    {
        public GameObject reference;
        public Vector3 position = new Vector3(0f, 1.5f, 0f);
        public Vector3 rotation = Vector3.zero;
        public Vector3 scale = Vector3.one;
    }
        
    [Serializable]
    [CustomType]
    public class VisualPoliceCarData
    {
        public VisualVinylData vinylData = new VisualVinylData();

        public VisualFlashingLightData flashingLightData = new VisualFlashingLightData();
    }
}

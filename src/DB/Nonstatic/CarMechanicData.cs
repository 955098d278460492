/*
 * Serializable mechanic purchase state; the meta reference is not serialized.
 */
using System;

namespace DB.Meta.NonStatic
{
    [Serializable]
    public class CarMechanicData
    {
        [NonSerialized]
        public CarMechanicMetaMivatro meta;

        public int id;
        public bool isPurchased;
    }
}

/*
 * Serializable item entry with a name, a count and a chance weight; an empty name or a count of
 * zero or less marks it as empty.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class GenItem
    {
        public string name = string.Empty;
        public int count = 1;
        public int chance;

        public bool IsEmptyItem()
        {
            return string.IsNullOrEmpty(name) || count <= 0;
        }

        public override string ToString()
        {
            return string.Format("GenItem:name:'{0}', Count {1}, Chance {2}", name, count, chance);
        }
    }
}

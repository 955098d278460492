/*
 * Serializable list of item drops, with a text dump and a lookup for car parts.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropItems
    {
        public List<DropItem> items = new List<DropItem>();

        public bool isEmpty => items.IsNullOrEmtpy();

        public override string ToString()
        {
            string s = string.Empty;
            // Entries are joined as id[count] with no separator, so two items give something like
            // a[2]b[1].
            items.ForEach(item => s += string.Format("{0}[{1}]", item.stringId, item.count));
            return string.Format("DropItems[{0}]]: {1}", items.Count, s);
        }

        public DropItem FindFirstCarPart()
        {
            // Matches "car_part_" anywhere in the id, not only as a prefix. Returns the first
            // match in list order, or null when there is none.
            return items.Find(i => i.stringId.Contains("car_part_"));
        }
    }
}

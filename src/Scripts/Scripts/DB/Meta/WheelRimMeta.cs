/*
 * Wheel rim record keyed by id and car id, naming its prefab and default rim and spoke colors.
 */
using DB.Enums;
using ZalviRel;

namespace DB.Meta
{
    public class WheelRimMeta : IDBMeta, IDbItem
    {
        public int id { get; set; }

        public int carId { get; set; }

        public string prefab { get; set; }

        public XmlColor defaultRimColor { get; set; }
        public XmlColor defaultSpokeColor { get; set; }
    }
}

/*
 * Serializable coin amount stored as an XML attribute. Subtraction builds a new instance holding
 * the difference and leaves both operands unchanged.
 */
using System;
using System.Xml.Serialization;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropCoins
    {
        [XmlAttribute]
        public int amount;

        public static DropCoins operator- (DropCoins dropCoins1, DropCoins dropCoins2)
        {
            var res = new DropCoins();
            res.amount = dropCoins1.amount - dropCoins2.amount;
            return res;
        }
    }
}

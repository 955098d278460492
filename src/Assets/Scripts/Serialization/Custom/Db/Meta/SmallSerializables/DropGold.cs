/*
 * Serializable gold amount stored as an XML attribute. Subtraction creates a new instance with the
 * difference and modifies neither operand.
 */
using System;
using System.Xml.Serialization;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropGold
    {
        [XmlAttribute]
        public int amount;

        public static DropGold operator -(DropGold dropGold1, DropGold dropGold2)
        {
            var res = new DropGold();
            res.amount = dropGold1.amount - dropGold2.amount;
            return res;
        }
    }
}

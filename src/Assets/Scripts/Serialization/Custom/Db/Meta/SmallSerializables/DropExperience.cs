/*
 * Serializable experience amount stored as an XML attribute. Subtraction returns a new instance
 * with the difference, for example 30 minus 50 gives -20.
 */
using System.Xml.Serialization;
using ZalviRel;
using System;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropExperience
    {
        [XmlAttribute]
        public int amount;

        public static DropExperience operator-(DropExperience dropExp1, DropExperience dropExp2)
        {
            var res = new DropExperience();
            res.amount = dropExp1.amount - dropExp2.amount;
            return res;
        }
    }
}

/*
 * Serializable item drop identified by a string id, with a count that defaults to 1.
 */
using System;
using System.Xml.Serialization;
using ZalviRel;
using Gameplay;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropItem
    {
        public string stringId = string.Empty;
        public int count = 1;

        /// <summary>
        /// The drop is empty when the id is null or empty, or when the count is zero or negative,
        /// for example a valid id with count 0.
        /// </summary>
        public bool isEmpty => string.IsNullOrEmpty(stringId) || count <= 0;

        public override string ToString()
        {
            return string.Format("DropItem:stringId:'{0}', Count {1}", stringId, count);
        }
    }
}

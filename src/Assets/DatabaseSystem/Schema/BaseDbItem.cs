/*
 * Schema list of SchemaItem entries that can set the isGenerated flag of the entry at a given list
 * position.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ZalviRel
{
    [Serializable]
    public class SchemaList : BaseSchema<SchemaItem>
    {
        public void SetIsGenerated(int index, bool value)
        {
            m_database.ElementAt(index).isGenerated = value;
        }
    }
}

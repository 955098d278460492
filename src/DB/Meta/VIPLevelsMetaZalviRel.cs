/*
 * Serializable table type for VIPLevelsMetaMivatro records, deriving from BaseSchema with no added
 * members.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class VIPLevelsMetaZalviRel : BaseSchema<VIPLevelsMetaMivatro>
    {       
    }
}

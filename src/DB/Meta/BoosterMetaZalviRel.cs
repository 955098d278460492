/*
 * Serializable table type for BoosterMetaMivatro records, deriving from BaseSchema with no added
 * members.
 */
using System;
using ZalviRel;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class BoosterMetaZalviRel : BaseSchema<BoosterMetaMivatro>
    {       
    }
}

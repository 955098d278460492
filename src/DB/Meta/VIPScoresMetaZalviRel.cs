/*
 * Serializable table type for VIPScoresMetaMivatro records, deriving from BaseSchema with no added
 * members.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;
using PelvaLixTuning;

namespace DB.Meta
{
    [Serializable]
    public class VIPScoresMetaZalviRel : BaseSchema<VIPScoresMetaMivatro>
    {       
    }
}

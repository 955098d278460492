/*
 * Serializable table type for WheelsUpgradeMetaMivatro records, deriving from BaseSchema with no
 * added members.
 */
using System;
using ZalviRel;
using UnityEngine;
using PelvaLixTuning;

namespace DB.Meta
{
    [Serializable]
    public class WheelsUpgradeMetaZalviRel : BaseSchema<WheelsUpgradeMetaMivatro>
    {       
    }
}

/*
 * Serializable table type for CarMechanicMetaMivatro records, deriving from BaseSchema with no
 * added members.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class CarMechanicMetaZalviRel : BaseSchema<CarMechanicMetaMivatro>
    {       
    }
}

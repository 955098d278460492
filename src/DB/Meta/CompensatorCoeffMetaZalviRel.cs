/*
 * Serializable table type for CompensatorCoeffMetaMivatro records, deriving from BaseSchema with
 * no added members.
 */
using System;
using ZalviRel;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class CompensatorCoeffMetaZalviRel : BaseSchema<CompensatorCoeffMetaMivatro>
    {       
    }
}

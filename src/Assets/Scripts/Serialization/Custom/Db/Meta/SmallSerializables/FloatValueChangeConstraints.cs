/*
 * Float specialization of ValueChangeConstraints that adds no members.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class FloatValueChangeConstraints : ValueChangeConstraints<float>
    {
    }
}

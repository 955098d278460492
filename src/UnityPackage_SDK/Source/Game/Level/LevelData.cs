/*
 * Describes a level as serializable data: a seed, object category ranges, prefab entries, named
 * segment recipes and an ordered structure of segment instances with forward and reversed
 * distances. The XML attributes let XmlSerializer read and write it. The static helpers translate
 * a SegmentType into TrackItem turn and raise values, and convert between MirrorType and a pair of
 * mirror flags. Reverse rewrites the whole level in place for the opposite driving direction,
 * using the type map built once in the static constructor; applying it twice restores the original
 * data, because each map pair, each list reversal, the mirror toggle and the distance swap all
 * undo themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
public class LevelData
{
    public enum SegmentType
    {
        Direct,     // прямой интервал с нулевым уклоном.
        L1,         // поворот на 30 градусов налево, 50 метров.
        R1,         // направо
        L2,         // поворот на 60 градусов налево, 50 метров.
        R2,         // направо
        L3,         // поворот на 90 градусов налево, 50 метров.
        R3,         // направо
        U1,         // пандус вверх с уклоном 5,7 градусов.
        U2,         // пандус вверх с уклоном 11,3 градусов.
        D1,         // пандус вниз с уклоном 5,7 градусов.
        D2,         // пандус вниз с уклоном 11,3 градусов.
        Advanced,
        /// <summary>
        /// CL1 shares its value with Advanced, and the members after it count on from there, so
        /// Advanced and CL1 are the same value everywhere, including in the reverse map and the
        /// switch below.
        /// </summary>
        CL1 = Advanced,     // левый/правый поворот и выворот в обратную сторону
        CL2,     
        CR1,     
        CR2,     

        GL1,    // пологий левый поворот и выворот вправо
        GL2,
        GR1,
        GR2,

        EL1,    // сложный левый поворот с достижением 30 градусов (три выворота в разные стороны)
        EL2,    // здесь поворот на 90 абсолютных градусов
        ER1,
        ER2,

        IL1,    // обратный левый поворот
        IL2,    // в обратную сторону с поворотом на 90 абсолютных градусов
        IR1,
        IR2,

        UL1,    // пандус и поворот на 30
        UL2,    // пандус и поворот на 60
        UL3,    // пандус и поворот на 90
        UR1,
        UR2,
        UR3,

        ComplexSegment,
    }

    /// <summary>
    /// Only all-or-nothing mirroring is expressed; a single-axis mirror has no member.
    /// </summary>
    public enum MirrorType
    {
        None,
        Both
    }

    /// <summary>
    /// Maps each SegmentType to the type that replaces it when the track is driven the other way:
    /// left and right swap, up and down ramps swap, and Direct and ComplexSegment map to
    /// themselves.
    /// </summary>
    static readonly Dictionary<SegmentType, SegmentType> s_reversedSegmentTypes;

    static LevelData()
    {
        // Dictionary.Add throws on a repeated key, so each type appears once. Every defined enum
        // value has an entry, so the lookup in Reverse finds any defined value.
        var s = new Dictionary<SegmentType, SegmentType>();

        s.Add(SegmentType.Direct, SegmentType.Direct);

        s.Add(SegmentType.L1, SegmentType.R1);
        s.Add(SegmentType.R1, SegmentType.L1);
        s.Add(SegmentType.L2, SegmentType.R2);
        s.Add(SegmentType.R2, SegmentType.L2);
        s.Add(SegmentType.L3, SegmentType.R3);
        s.Add(SegmentType.R3, SegmentType.L3);

        s.Add(SegmentType.U1, SegmentType.D1);
        s.Add(SegmentType.U2, SegmentType.D2);
        s.Add(SegmentType.D1, SegmentType.U1);
        s.Add(SegmentType.D2, SegmentType.U2);


        // This Advanced key is CL1, paired with CR1.
        s.Add(SegmentType.Advanced, SegmentType.CR1);
        s.Add(SegmentType.CL2, SegmentType.CR2);
        s.Add(SegmentType.CR1, SegmentType.Advanced);
        s.Add(SegmentType.CR2, SegmentType.CL2);

        s.Add(SegmentType.GL1, SegmentType.GR1);
        s.Add(SegmentType.GL2, SegmentType.GR2);
        s.Add(SegmentType.GR1, SegmentType.GL1);
        s.Add(SegmentType.GR2, SegmentType.GL2);

        s.Add(SegmentType.EL1, SegmentType.ER1);
        s.Add(SegmentType.EL2, SegmentType.ER2);
        s.Add(SegmentType.ER1, SegmentType.EL1);
        s.Add(SegmentType.ER2, SegmentType.EL2);

        s.Add(SegmentType.IL1, SegmentType.IR1);
        s.Add(SegmentType.IL2, SegmentType.IR2);
        s.Add(SegmentType.IR1, SegmentType.IL1);
        s.Add(SegmentType.IR2, SegmentType.IL2);

        s.Add(SegmentType.UL1, SegmentType.UR1);
        s.Add(SegmentType.UL2, SegmentType.UR2);
        s.Add(SegmentType.UL3, SegmentType.UR3);
        s.Add(SegmentType.UR1, SegmentType.UL1);
        s.Add(SegmentType.UR2, SegmentType.UL2);
        s.Add(SegmentType.UR3, SegmentType.UL3);

        s.Add(SegmentType.ComplexSegment, SegmentType.ComplexSegment);

        s_reversedSegmentTypes = s;
    }

    [Serializable]
    public class LevelItem
    {
        public string name;
        public int prob;

        /// <summary>
        /// не используется
        /// </summary>
        public string filter1;

        /// <summary>
        /// не используется
        /// </summary>
        public string filter2;
    }

    [Serializable]
    public class PrefabData : LevelItem
    {
        /// <summary>
        /// One integer per turn or ramp SegmentType name, with none for Direct or ComplexSegment,
        /// plus DL and MirrorBoth; XmlSerializer matches them by field name.
        /// </summary>
        public int L1;
        public int R1;
        public int L2;
        public int R2;
        public int L3;
        public int R3;
        public int U1;
        public int D1;
        public int U2;
        public int D2;

        public int CL1;
        public int CL2;
        public int CR1;
        public int CR2;

        public int GL1;
        public int GL2;
        public int GR1;
        public int GR2;

        public int EL1;
        public int EL2;
        public int ER1;
        public int ER2;

        public int IL1;
        public int IL2;
        public int IR1;
        public int IR2;

        public int UL1;
        public int UL2;
        public int UL3;
        public int UR1;
        public int UR2;
        public int UR3;

        public int DL;
        public bool MirrorBoth;
    }

    [Serializable]
    public class SegmentItem
    {
        public string name;
        /// <summary>
        /// Reverse rewrites both type and mirror of every item.
        /// </summary>
        public SegmentType type;
        public MirrorType mirror;
        public int minrep;
        public int maxrep;
    }

    [Serializable]
    public class SegmentData : LevelItem
    {
        [XmlArray]
        public List<SegmentItem> items = new List<SegmentItem>();
    }

    [Serializable]
    public class SegmentInstance
    {
        public string name;
        /// <summary>
        /// Reverse swaps distance and reversedDistance, so after it distance holds what
        /// reversedDistance held.
        /// </summary>
        public int distance;
        public int reversedDistance; // для обратной трассы
    }

    [Serializable]
    public class ObjectCategoryData
    {
        public LevelObjectCategory.Category name; // category name
        public int enabledFrom;  // enabled when entering a segment
        public int enabledTo; // disabled when entering a segment
    }

    public string name;
    public int seed;
    /// <summary>
    /// XmlSerializer runs field initializers, so 2 stays when the XML omits this element.
    /// </summary>
    public int autoTiltAngleDeg = 2;
    public bool reversed;
    /// <summary>
    /// Lists start empty, so a new level or XML without the element does not leave a null list.
    /// </summary>
    [XmlArray]
    public List<ObjectCategoryData> categories = new List<ObjectCategoryData>();
    [XmlArray]
    public List<PrefabData> prefabs = new List<PrefabData>();
    [XmlArray]
    public List<SegmentData> segments = new List<SegmentData>();
    [XmlArray]
    public List<SegmentInstance> structure = new List<SegmentInstance>();

    public static void SegmentTypeToValues(SegmentType type, out TrackItem.TurnAngle angle, out TrackItem.TurnDirection direction, out TrackItem.RaiseAngle raise)
    {
        angle = TrackItem.TurnAngle.None;
        direction = TrackItem.TurnDirection.None;
        raise = TrackItem.RaiseAngle.None;

        switch (type)
        {
            case SegmentType.L1:
            // Advanced here also covers CL1.
            case SegmentType.Advanced:
            case SegmentType.GL1:
            case SegmentType.EL1:
            case SegmentType.IL1:
                angle = TrackItem.TurnAngle.Turn1;
                direction = TrackItem.TurnDirection.Left;
                break;
            case SegmentType.R1:
            case SegmentType.CR1:
            case SegmentType.GR1:
            case SegmentType.ER1:
            case SegmentType.IR1:
                angle = TrackItem.TurnAngle.Turn1;
                direction = TrackItem.TurnDirection.Right;
                break;
            case SegmentType.L2:
            case SegmentType.CL2:
            case SegmentType.GL2:
            case SegmentType.EL2:
            case SegmentType.IL2:
                angle = TrackItem.TurnAngle.Turn2;
                direction = TrackItem.TurnDirection.Left;
                break;
            case SegmentType.R2:
            case SegmentType.CR2:
            case SegmentType.GR2:
            case SegmentType.ER2:
            case SegmentType.IR2:
                angle = TrackItem.TurnAngle.Turn2;
                direction = TrackItem.TurnDirection.Right;
                break;
            case SegmentType.L3:
                angle = TrackItem.TurnAngle.Turn3;
                direction = TrackItem.TurnDirection.Left;
                break;
            case SegmentType.R3:
                angle = TrackItem.TurnAngle.Turn3;
                direction = TrackItem.TurnDirection.Right;
                break;
            case SegmentType.U1:
                raise = TrackItem.RaiseAngle.Raise1;
                break;
            case SegmentType.U2:
                raise = TrackItem.RaiseAngle.Raise2;
                break;
            case SegmentType.D1:
                raise = TrackItem.RaiseAngle.Lower1;
                break;
            case SegmentType.D2:
                raise = TrackItem.RaiseAngle.Lower2;
                break;
            case SegmentType.UL1:
                angle = TrackItem.TurnAngle.TurnA1;
                direction = TrackItem.TurnDirection.Left;
                raise = TrackItem.RaiseAngle.RaiseA1;
                break;
            case SegmentType.UL2:
                angle = TrackItem.TurnAngle.TurnA2;
                direction = TrackItem.TurnDirection.Left;
                raise = TrackItem.RaiseAngle.RaiseA2;
                break;
            case SegmentType.UL3:
                angle = TrackItem.TurnAngle.TurnA3;
                direction = TrackItem.TurnDirection.Left;
                raise = TrackItem.RaiseAngle.RaiseA3;
                break;
            case SegmentType.UR1:
                angle = TrackItem.TurnAngle.TurnA1;
                direction = TrackItem.TurnDirection.Right;
                raise = TrackItem.RaiseAngle.RaiseA1;
                break;
            case SegmentType.UR2:
                angle = TrackItem.TurnAngle.TurnA2;
                direction = TrackItem.TurnDirection.Right;
                raise = TrackItem.RaiseAngle.RaiseA2;
                break;
            case SegmentType.UR3:
                angle = TrackItem.TurnAngle.TurnA3;
                direction = TrackItem.TurnDirection.Right;
                raise = TrackItem.RaiseAngle.RaiseA3;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Both flags must be set to get Both; one flag alone gives None.
    /// </summary>
    public static MirrorType ValuesToMirrorType(bool mirrorX, bool mirrorZ)
    {
        if (mirrorX && mirrorZ)
        {
            return MirrorType.Both;
        }
        else
        {
            return MirrorType.None;
        }
    }

    public static void MirrorTypeToValues(MirrorType type, out bool mirrorX, out bool mirrorZ)
    {
        if (type == MirrorType.Both)
        {
            mirrorX = mirrorZ = true;
        }
        else
        {
            mirrorX = mirrorZ = false;
        }
    }

    /// <summary>
    /// Reverses the order of segments, prefabs and structure. Inside each segment it then reverses
    /// the item order, swaps every item's type through the reverse map and toggles its mirror
    /// between None and Both. Example: items [U1 None, L2 Both] become [R2 None, D1 Both].
    /// </summary>
    public void Reverse()
    {
        segments.Reverse();
        prefabs.Reverse();
        structure.Reverse();

        foreach (var segment in segments)
        {
            segment.items.Reverse();

            foreach (var item in segment.items)
            {
                // Throws KeyNotFoundException only for a value outside the enum, since every
                // defined value has a key.
                item.type = s_reversedSegmentTypes[item.type];
                item.mirror = item.mirror == MirrorType.Both ? MirrorType.None : MirrorType.Both;
            }
        }

        foreach (var instance in structure)
        {
            int dot = instance.distance;
            instance.distance = instance.reversedDistance;
            instance.reversedDistance = dot;
        }
    }
}

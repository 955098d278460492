/*
 * Maps NodeType values to .NET or UnityEngine types and type names. Values below 8 count as system
 * types and use TranslateToSystemType. Other values use TranslateToString, with the "UnityEngine."
 * prefix added so the type can be found by name. IsTableRectord decides whether a node's extType
 * names a database record class, using the same system-type test and type lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalviRel
{
    public static class NodeTypeInfo
    {
        public static bool IsSystemType(NodeType type)
        {
            // The test compares only the enum's integer value: 0 to 7 count as system types and
            // everything else uses the UnityEngine name mapping.
            return (int)type < 8;
        }
        
        public static bool IsSystemType(SchemaNodeData node)
        {
            return IsSystemType(node.key);
        }

        public static bool IsCustom(SchemaNodeData node)
        {
            return node.key == NodeType.customType;
        }
        
        public static Type ToStandardType(NodeType type)
        {
            if (IsSystemType(type))
            {
                return TranslateToSystemType(type);
            }

            // A non-system value such as spriteType is looked up by the name "UnityEngine.Sprite".
            return GenericUtils.GetTypeAtAnyPrice(TranslateToString(type, true));
        }
        
        public static bool IsTableRectord(SchemaNodeData node)
        {
            // Checks run in this order: system type, empty extType, enum or value type, CustomType
            // marker, then namespace prefix. Only the last check can return true.
            if (IsSystemType(node)) return false;

            if (string.IsNullOrEmpty(node.extType)) return false;

            Type type = GenericUtils.GetTypeAtAnyPrice(node.extType);
            // If extType does not resolve to a type, the enum and attribute checks are skipped and
            // only the namespace check decides.
            if ((type != null) && (type.IsEnum || type.IsValueType))
                return false;

            if (type != null)
            {
                // Passing false reads only attributes declared on this type, not those inherited
                // from base classes.
                var custTypeTTT = type.GetCustomAttributes(typeof(CustomType), false).FirstOrDefault() as CustomType;
                if (custTypeTTT != null)
                    return false; // не database-type, помечен аттрибутом custom
            }

            // IndexOf returning 0 means extType starts with the database namespace.
            return node.extType.IndexOf(DataPathHelper.DATABASE_CLASS_NAMESPACE) == 0;
        }
        
        public static List<string> GetTypeNameList()
        {
            // Gives one name per enum value, in Enum.GetValues order. For example, intType gives
            // "System.Int32" and colorType gives "UnityEngine.Color".
            return
                    Enum.GetValues(typeof(NodeType))
                       .OfType<NodeType>()
                       .ToList()
                       .Select(t => IsSystemType(t) ? TranslateToSystemType(t).FullName : TranslateToString(t, true))
                       .ToList();
        }
        
        public static Type TranslateToSystemType(NodeType type)
        {
            // Any value without a case below falls back to string, and that includes non-system
            // values.
            Type resultType = typeof(string);
            switch (type)
            {
                case NodeType.charType:
                    resultType = typeof(char);
                    break;
                case NodeType.byteType:
                    resultType = typeof(byte);
                    break;
                case NodeType.intType:
                    resultType = typeof(int);
                    break;
                case NodeType.floatType:
                    resultType = typeof(float);
                    break;
                case NodeType.doubleType:
                    resultType = typeof(double);
                    break;
                case NodeType.stringType:
                    resultType = typeof(string);
                    break;
                case NodeType.boolType:
                    resultType = typeof(bool);
                    break;
            }

            return resultType;
        }

        public static String TranslateToString(NodeType type, Boolean addNamespace = false)
        {
            // Any value without a case falls back to "Vector3". For example, customType or any
            // system value gives "Vector3".
            string value = "Vector3";
            switch (type)
            {
                case NodeType.vector2Type:
                    value = "Vector2";
                    break;
                case NodeType.vector3Type:
                    value = "Vector3";
                    break;
                case NodeType.vector4Type:
                    value = "Vector4";
                    break;
                case NodeType.colorType:
                    value = "Color";
                    break;
                case NodeType.gameObjectType:
                    value = "GameObject";
                    break;
                case NodeType.animationCurveType:
                    value = "AnimationCurve";
                    break;
                case NodeType.animationClipType:
                    value = "AnimationClip";
                    break;
                case NodeType.audioClipType:
                    value = "AudioClip";
                    break;
                case NodeType.boundsType:
                    value = "Bounds";
                    break;
                case NodeType.layerMaskType:
                    value = "LayerMask";
                    break;
                case NodeType.materialType:
                    value = "Material";
                    break;
                case NodeType.rectType:
                    value = "Rect";
                    break;
                case NodeType.spriteType:
                    value = "Sprite";
                    break;
                case NodeType.textureType:
                    value = "Texture";
                    break;
                case NodeType.texture2DType:
                    value = "Texture2D";
                    break;
            }
            // With the prefix, colorType gives "UnityEngine.Color", the full name used for type
            // lookup.
            return addNamespace ? "UnityEngine." + value : value;
        }
    }
}

/*
 * Value kinds for schema nodes; boolType is 6 and customType is pinned at 8, so 7 is unused and
 * vector2Type onward count up from 9.
 */
namespace ZalviRel
{
    public enum NodeType
    {
        charType,
        byteType,
        intType,
        floatType,
        doubleType,
        stringType,
        boolType,
        customType = 8,
        vector2Type,
        vector3Type,
        vector4Type,
        colorType,
        gameObjectType,
        animationCurveType,
        animationClipType,
        audioClipType,
        boundsType,
        layerMaskType,
        materialType,
        rectType,
        spriteType,
        textureType,
        texture2DType
    }
}

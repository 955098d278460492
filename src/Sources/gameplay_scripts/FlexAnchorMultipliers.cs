/// <summary>
/// Four float multipliers, for the minimum and maximum X and Y.
/// </summary>
public struct FlexAnchorMultipliers
{
    public float multMinX;
    public float multMinY;
    public float multMaxX;
    public float multMaxY;
}

/// <summary>
/// Four progress levels for collected car parts, from not required to full.
/// </summary>
public enum CarPartsProgressType
{
    NotRequired,
    LessThanHalf,
    MoreThanHalf,
    Full
}

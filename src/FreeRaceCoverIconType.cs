/// <summary>
/// Indexes FreeRaceUIUtils.paths: First selects element 0, Second element 1.
/// </summary>
public enum FreeRaceCoverIconType
{
    First = 0,
    Second = 1
}

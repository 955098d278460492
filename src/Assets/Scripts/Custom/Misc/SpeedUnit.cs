/// <summary>
/// Speed display unit: kilometres or miles per hour.
/// </summary>
public enum SpeedUnit
{
    KMH,
    MPH
}

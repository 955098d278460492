/// <summary>
/// Gives a maximum speed for a given distance value.
/// </summary>
public interface ISpeedMap
{
    float GetMaxSpeedAt(float distance);
}

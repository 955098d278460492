/// <summary>
/// Picks the refresh mode passed to IGarageNotifier.SetUpdateStateMode: UPDATE or MANUAL.
/// </summary>
public enum GarageNotifierUpdateStateMode
{
    UPDATE,
    MANUAL
}

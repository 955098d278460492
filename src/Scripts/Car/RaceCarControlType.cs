/// <summary>
/// Lists the ways a race car can be controlled in a race.
/// </summary>
public enum RaceCarControlType
{
    BrakeAndTurnOffControl,
    AsPlayer,
    AsRival,
    AsTraffic,
    AsCop,
    ForCutScene
}

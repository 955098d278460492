/// <summary>
/// Car upgrade states, declared as Locked, Unlocked, InProcess, Processed, Collected and Installed.
/// </summary>
public enum CarUpgradeState
{
    Locked,
    Unlocked,
    InProcess,
    Processed,
    Collected,
    Installed
}

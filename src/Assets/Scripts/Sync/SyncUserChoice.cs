/// <summary>
/// Choice among cancelling, the local side and the server side when syncing.
/// </summary>
public enum SyncUserChoice
{
    Cancel,
    Local,
    Server
}

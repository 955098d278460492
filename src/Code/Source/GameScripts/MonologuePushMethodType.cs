/// <summary>
/// Two monologue push methods, named Push and HideAllAndPush.
/// </summary>
public enum MonologuePushMethodType
{
    Push,
    HideAllAndPush
}

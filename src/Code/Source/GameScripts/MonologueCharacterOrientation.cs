/// <summary>
/// Left or right orientation for a monologue character.
/// </summary>
public enum MonologueCharacterOrientation
{
    Left,
    Right
}

/// <summary>
/// Enumerates app landscape types; RELEASE is the only value declared.
/// </summary>
public enum AppLandscapeType
{
	RELEASE
}

/// <summary>
/// Back button request for a screen: no preference, show or hide.
/// </summary>
public enum BackButtonDisplayMode
{
	DontCare,
	Show,
	Hide
}

/// <summary>
/// Kinds of car icon images, with None as the zero default.
/// </summary>
public enum CarIconType
{
	None = 0,
	Covers = 1,
	Preview = 2,
	Small = 3,
	Big = 4
}

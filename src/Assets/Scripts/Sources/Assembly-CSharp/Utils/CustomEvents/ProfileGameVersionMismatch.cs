/*
 * Event payload holding a profile version number for a version mismatch.
 */
namespace Utils.CustomEvents
{
	public struct ProfileGameVersionMismatch
	{
		public int profileVersion;
	}
}

/*
 * Tutor tip presets, named Bottom, Top and Custom1.
 */
namespace Tutors
{
	public enum TutorTipPreset
	{
		Bottom,
		Top,
		Custom1
	}
}

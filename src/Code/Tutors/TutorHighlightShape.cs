/*
 * Tutor highlight shapes: circle, small box, large box, or custom.
 */
namespace Tutors
{
	public enum TutorHighlightShape
	{
		Circle,
		SmallBox,
		LargeBox,
		Custom
	}
}

/*
 * Two tutor highlight methods, named Move and Parenting.
 */
namespace Tutors
{
	public enum TutorHighlightMethod
	{
		Move,
		Parenting
	}
}

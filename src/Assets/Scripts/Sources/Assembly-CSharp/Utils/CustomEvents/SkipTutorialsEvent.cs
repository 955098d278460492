/*
 * Event payload telling when tutorials are to be skipped.
 */
using Tutors;

namespace Utils.CustomEvents
{
	public struct SkipTutorialsEvent
	{
		public TutorialsSkipType when;
	}
}

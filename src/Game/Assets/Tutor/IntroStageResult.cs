/*
 * Results an intro stage can report, None being the zero default.
 */
namespace Tutors
{
    public enum IntroStageResult
    {
        None,
        Exit
    }
}

/*
 * Tutorial skip modes, with None as the zero default.
 */
namespace Tutors
{
    public enum TutorialsSkipType
    {
        None,
        First,
        Second
    }
}

/*
 * Declares an empty static class BugResponse in the Response namespace.
 */
namespace Response
{
    public static class BugResponse
    {
    }
}

// Stand-in for the ZalreVo logging library's Log: the project only names it in using aliases.
namespace ZalreVo
{
    public static class Log
    {
    }
}

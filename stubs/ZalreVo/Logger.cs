// Stand-in for the ZalreVo logging library's Logger: the project only names it in using aliases.
namespace ZalreVo
{
    public class Logger
    {
    }
}

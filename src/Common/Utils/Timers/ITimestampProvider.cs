/*
 * Abstracts any source of a double-precision timestamp.
 */
namespace Utils.Timers
{
    public interface ITimestampProvider
    {
        double Timestamp();
    }
}

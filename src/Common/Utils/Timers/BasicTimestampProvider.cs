/*
 * Gives the current UTC time as a double count of seconds since DateTime.MinValue.
 */
using System;

namespace Utils.Timers
{
    public class BasicTimestampProvider : ITimestampProvider
    {
        public double Timestamp()
        {
            return (DateTime.UtcNow - DateTime.MinValue).TotalSeconds;
        }
    }
}

// Stand-in for UTNotifications.TimeUtils (time unit helpers).
namespace UTNotifications
{
    public static class TimeUtils
    {
        public static int DaysToSeconds(int days)
        {
            return days * 24 * 60 * 60;
        }
    }
}

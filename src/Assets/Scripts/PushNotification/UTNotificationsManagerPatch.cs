/*
 * Extension methods on the UTNotifications Manager that cancel any note with the same id before
 * posting or scheduling, so each id holds one pending note, and that attach a badge number and the
 * default title.
 */
using System;
using UTNotifications;

public static class UTNotificationsManagerExt
{
  public static void CancelNotification(this Manager mgr, int id)
  {
    mgr.CancelNotification(id);   
  }

  public static void PostLocalNotification(this Manager mgr, int id, String message, String title = null)
  {
    CancelNotification(mgr, id);
		mgr.PostLocalNotification(FilterTitle(title), message, id, null, null, PushNotificationsManager.GetBadgeAndIncrement());
  }

  public static void ScheduleNotification(this Manager mgr, int id, int triggerInSeconds, String message, String title = null)
  {
    CancelNotification(mgr, id);
    mgr.ScheduleNotification(
      triggerInSeconds, FilterTitle(title), message, id, null, null, PushNotificationsManager.GetBadgeAndIncrement());
  }

  public static void ScheduleNotificationRepeating(this Manager mgr, int id, int firtsTriggerInSeconds, int intervalSeconds, String message, string title = null)
  {
    CancelNotification(mgr, id);
    mgr.ScheduleNotificationRepeating(
      firtsTriggerInSeconds, intervalSeconds, FilterTitle(title), message, id, null, null, PushNotificationsManager.badgeNumber);
  }

  public static String FilterTitle(String title)
  {
    // The passed title is ignored; every note uses the localized default title.
    return PushNotificationContent.defaultTitle;
  }
}

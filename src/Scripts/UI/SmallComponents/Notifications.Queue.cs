namespace Notifications.Queue
{
}

/*
 * Declares one operation that turns notifications on or off according to the flag it is given.
 */
namespace DailyWord
{
    public interface INotificationInterface
    {
        void EnableNotifications(bool Enable);
    }
}

/*
 * Watch hands over a report object that receives sleep, wake and time-change callbacks.
 */
namespace Zalsabex;

public interface ISystemNotification
{
    void Watch(ISystemNotificationReport report);
}

public interface ISystemNotificationReport
{
    void WillSleep();
    void DidWake();
    void TimeChanged();

}

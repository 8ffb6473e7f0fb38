/*
 * Default whose Watch does nothing, so nothing is ever reported to the given report.
 */
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class NoOpSystemNotificationBase : ISystemNotification
{
    public virtual void Watch(ISystemNotificationReport report) { }
}

/*
 * Reports the machine name with any domain part cut off, and leaves the OS version, platform and
 * NAS flag to subclasses.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class HostNameSystemInfoBase : ISystemInfo
{
    protected HostNameSystemInfoBase() { }

    public string MachineName
    {
        get
        {
            var name = Environment.MachineName;
            var indexOfPeriod = name.IndexOf('.');
            if (indexOfPeriod < 0)
                return name;
            // Everything from the first period on is dropped, so "build01.lan" becomes "build01".
            return name.Substring(0, indexOfPeriod);
        }
    }

    public abstract string OSVersion { get; }
    public abstract string Platform { get; }
    public abstract bool IsNas { get; }
}

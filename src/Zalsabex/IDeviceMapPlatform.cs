/*
 * Declares machine-info and user-info hooks that take a JSON dictionary, plus a GPU-reporting
 * flag.
 */
using Base;
using Zalsabex.ServiceProxies;

namespace Zalsabex
{
    public interface IDeviceMapPlatform
    {
        void AddMachineInfo(JDictionary myinfo);

        bool ReportsGpus { get; }

        void AddUser(JDictionary myinfo);
    }
}

/*
 * Reports the machine model for client analytics from the hw.model sysctl string.
 */
using Base;
using PlatformTools.Platform.Shared;
using OSXUtils;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacClientAnalyticsPlatform : ClientAnalyticsPlatformBase
    {
        public override string MachineModel
        {
            get { return HardwareInfo.GetSysctlString("hw.model"); }
        }
    }
}

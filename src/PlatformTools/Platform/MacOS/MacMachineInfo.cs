/*
 * Adds one CpuInfo entry built from sysctl values: brand string, core count, thread count and
 * 64-bit capability, with clock speed left unknown.
 */
using System.Collections.Generic;
using PlatformTools.Platform.Shared;
using Zalsabex;
using OSXUtils;
using System.Text.RegularExpressions;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacMachineInfo: MachineInfoBase
    {
        public override void AddCpuInfos(List<CpuInfo> list)
        {
            string name = HardwareInfo.GetSysctlString("machdep.cpu.brand_string");
            // Collapses each run of whitespace to a single space; for example, "Intel(R)
            // Core(TM)  i7" becomes "Intel(R) Core(TM) i7".
            name = Regex.Replace(name, @"\s+", " ");
            list.Add(new CpuInfo() {
                Description             = name,
                MaxClockSpeed           = null, // unknown
                NumberOfCores           = HardwareInfo.GetSysctlInt("machdep.cpu.core_count"),
                NumberOfLogicalProcessors = HardwareInfo.GetSysctlInt("machdep.cpu.thread_count"),
                Is64Bit                 = HardwareInfo.GetSysctlBool("hw.cpu64bit_capable")
            });
        }
    }
}

/*
 * Default machine info: it reports zero total RAM, and its CPU, GPU and screen adders leave the
 * given lists untouched unless overridden.
 */
using System.Collections.Generic;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class MachineInfoBase : IMachineInfo
{
    public virtual long TotalRamBytes => 0;

    public virtual void AddCpuInfos(List<CpuInfo> list) { }
    public virtual void AddGpuInfos(List<GpuInfo> list) { }
    public virtual void AddScreenInfos(IList<ScreenInfo> ret) { }
}

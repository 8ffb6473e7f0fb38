namespace Zalsabex;

using System.Collections.Generic;

/// <summary>
/// Platform hook for hardware facts; the Add methods append to a caller-owned list rather than
/// returning a new one.
/// </summary>
public interface IMachineInfo
{
    /// <summary>
    /// Total physical RAM on the machine in bytes.
    /// </summary>
    long TotalRamBytes { get; }

    /// <summary>
    /// Enumerate CPUs on the system.
    /// </summary>
    void AddCpuInfos(List<CpuInfo> list);

    /// <summary>
    /// Enumerate GPUs on the system.
    /// </summary>
    void AddGpuInfos(List<GpuInfo> list);

    /// <summary>
    /// Enumerate screens on the system.
    /// </summary>
    void AddScreenInfos(IList<ScreenInfo> ret);
}

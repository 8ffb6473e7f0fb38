/*
 * Supplies machine facts as read-only properties, with CPU, GPU and screen entries as JDictionary
 * sequences alongside RAM, OS, model, network and name values, and ReadDmi looks up a DMI value by
 * name.
 */
namespace Zalsabex.Client;

using System.Collections.Generic;
using Base;

/// <summary>
/// Source of information to populate AppLaunched cross-platform binding
/// </summary>
public interface IAppLaunchedSource
{
    IEnumerable<JDictionary> Cpus { get; }
    IEnumerable<JDictionary> Gpus { get; }
    IEnumerable<JDictionary> Screens { get; }
    long TotalRamBytes { get; }
    string OsBuild { get; }
    string MachineModel { get; }
    /// <summary>
    /// Nullable, unlike HasDmi, so a third state besides true and false can be returned.
    /// </summary>
    bool? LongPathsSupported { get; }
    bool HasDmi { get; }
    string ReadDmi(string name);
    IEnumerable<string> NonLoopbackIps { get; }
    string MachineName { get; }
}

/*
 * Declares platform-supplied GPU dictionaries, a machine model string and a nullable long-path
 * support flag.
 */
using System.Collections.Generic;
using Base;

namespace Zalsabex
{
    // $[CORE APP EXTERNALS]
    public interface IClientAnalyticsPlatform
    {
        IEnumerable<JDictionary> Gpus { get; }
        string MachineModel { get; }
        bool? LongPathsSupported { get; }
    }
}

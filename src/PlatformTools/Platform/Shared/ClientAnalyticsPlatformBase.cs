/*
 * Default analytics hooks for a platform: it lists no GPUs, and returns null for machine model and
 * long-path support until a subclass overrides them.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class ClientAnalyticsPlatformBase : IClientAnalyticsPlatform
{
    public virtual IEnumerable<JDictionary> Gpus => Enumerable.Empty<JDictionary>();
    public virtual string? MachineModel => null;
    public virtual bool? LongPathsSupported => null;
}

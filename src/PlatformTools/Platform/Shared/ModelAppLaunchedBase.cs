/*
 * Passes the source's MachineModel straight to the sink as machine_model, with no DMI reads and no
 * empty check, and adds no GPUs by default.
 */
using Base;
using Zalsabex;
using Zalsabex.Client;

namespace PlatformTools.Platform.Shared;

public abstract class ModelAppLaunchedBase : IAppLaunchedPlatform
{
    public virtual void AddGpus(IAppLaunchedSource src, IAppLaunchedSink sink)
    {
    }

    public virtual void AddMachineProperties(IAppLaunchedSource src, IAppLaunchedSink sink)
    {
        sink.SetString("machine_model", src.MachineModel);
    }
}

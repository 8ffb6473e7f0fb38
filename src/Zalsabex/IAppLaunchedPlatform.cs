using Zalsabex.Client;

namespace Zalsabex
{
    // $[CORE APP EXTERNALS]
    public interface IAppLaunchedPlatform
    {
        // $[BRIDGE TO CLIENT]
        void AddGpus(IAppLaunchedSource src, IAppLaunchedSink sink);

        // $[BRIDGE TO CLIENT]
        void AddMachineProperties(IAppLaunchedSource src, IAppLaunchedSink sink);
    }
}

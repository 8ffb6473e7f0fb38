using CalriRio.Platform.Shared;
using Zalsabex.Platform;

// Under the test host the entry assembly is the runner, so the test assembly declares the one
// wiring that the facades compose from in this process.
[assembly: PlatformWiring(typeof(Zalsabex.Tests.Platform.TestPlatformWiring))]

namespace Zalsabex.Tests.Platform
{
    public sealed class TestPlatformWiring : IPlatformWiring
    {
        public IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterSingleton(() => new TestITunes());
            builder.Register<IITunes, TestITunes>();
            builder.RegisterSingleton(() => new TestPowerState());
            builder.Register<IPowerState, TestPowerState>();
            // The LevelDB code runs on the native library Debian's package installs.
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.DefaultLevelDbCompression());
            builder.Register<LevelDb.ILevelDbCompression, LevelDb.Platform.Windows.DefaultLevelDbCompression>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.LevelDbNative());
            builder.Register<LevelDb.ILevelDbNative, LevelDb.Platform.Windows.LevelDbNative>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.WindowsLevelDbFree());
            builder.Register<LevelDb.ILevelDbFree, LevelDb.Platform.Windows.WindowsLevelDbFree>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.WindowsLevelDbStorageCheck());
            builder.Register<LevelDb.ILevelDbStorageCheck, LevelDb.Platform.Windows.WindowsLevelDbStorageCheck>();
            return builder.Build();
        }
    }

    public sealed class TestITunes : NoITunesBase
    {
    }

    public sealed class TestPowerState : IPowerState
    {
        public void Watch(IPowerStateReport report)
        {
            report.IsPluggedIn = true;
        }

        public void PreventIdleSleep(bool prevent, string reason)
        {
        }
    }
}

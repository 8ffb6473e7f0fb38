/*
 * Builds the Windows dependency container by pairing each platform interface with an
 * implementation type. CreateContainer creates one ContainerBuilder, makes forty pairs of
 * registrations and returns the result of Build. In every pair, RegisterSingleton gets a lambda
 * calling the concrete type's parameterless constructor, and the following Register maps an
 * interface to that same type. The imported namespaces supply the concrete types, grouped by
 * storage, process and app lifetime, file system, audio, network and device services.
 */
using Zalsabex.Platform;
using LevelDb;
using Zalsabex.AppEnvironmentPlatform.Windows;
using LevelDb.Platform.Windows;
using PlatformTools.Platform.Windows;
using Zalsabex.FileSystem.Platform.Windows;
using Zalsabex.LocalAudio.Platform.Windows;
using Zalsabex.Network.Platform.Windows;
using CalriRio.Platform.Windows;

namespace Zalsabex
{
	/// <summary>
	/// Has no fields, so successive CreateContainer calls share nothing held by this object.
	/// </summary>
	public sealed class PlatformWiring : IPlatformWiring
	{
		/// <summary>
		/// To add a platform service, add both calls of a pair: the RegisterSingleton factory for
		/// the concrete type and the Register line naming its interface, with the same concrete
		/// type in each.
		/// </summary>
		public IContainer CreateContainer()
		{
			var builder = new ContainerBuilder();
			// Storage engine services: compression, the native binding, freeing, and the storage
			// check.
			builder.RegisterSingleton(() => new DefaultLevelDbCompression());
			builder.Register<ILevelDbCompression, DefaultLevelDbCompression>();
			builder.RegisterSingleton(() => new LevelDbNative());
			builder.Register<ILevelDbNative, LevelDbNative>();
			builder.RegisterSingleton(() => new WindowsLevelDbFree());
			builder.Register<ILevelDbFree, WindowsLevelDbFree>();
			builder.RegisterSingleton(() => new WindowsLevelDbStorageCheck());
			builder.Register<ILevelDbStorageCheck, WindowsLevelDbStorageCheck>();
			// Process running, launch services and the update-lock probe.
			builder.RegisterSingleton(() => new ProcessExecute());
			builder.Register<ISupportProcessRunner, ProcessExecute>();
			builder.RegisterSingleton(() => new UnsupportedLaunchServices());
			builder.Register<ILaunchServices, UnsupportedLaunchServices>();
			builder.RegisterSingleton(() => new UnsupportedUpdateLockProbe());
			builder.Register<IUpdateLockProbe, UnsupportedUpdateLockProbe>();
			// Application lifetime and system services: launch tracking, the app lock, analytics,
			// support, device map, IPC, machine info, push commands, restart, notifications,
			// unhandled exceptions, environment, identity, exit, system info and update
			// installing.
			builder.RegisterSingleton(() => new WindowsAppLaunched());
			builder.Register<IAppLaunchedPlatform, WindowsAppLaunched>();
			builder.RegisterSingleton(() => new WindowsAppLock());
			builder.Register<IAppLock, WindowsAppLock>();
			builder.RegisterSingleton(() => new WindowsClientAnalyticsPlatform());
			builder.Register<IClientAnalyticsPlatform, WindowsClientAnalyticsPlatform>();
			builder.RegisterSingleton(() => new WindowsClientSupportPlatform());
			builder.Register<IClientSupportPlatform, WindowsClientSupportPlatform>();
			builder.RegisterSingleton(() => new WindowsDeviceMapPlatform());
			builder.Register<IDeviceMapPlatform, WindowsDeviceMapPlatform>();
			builder.RegisterSingleton(() => new WindowsIpc());
			builder.Register<IIpc, WindowsIpc>();
			builder.RegisterSingleton(() => new WindowsMachineInfo());
			builder.Register<IMachineInfo, WindowsMachineInfo>();
			builder.RegisterSingleton(() => new WindowsPushCommands());
			builder.Register<IProcessPushCommands, WindowsPushCommands>();
			builder.RegisterSingleton(() => new WindowsRestart());
			builder.Register<IRestart, WindowsRestart>();
			builder.RegisterSingleton(() => new WindowsVelneNiaRunner());
			builder.Register<IVelneNiaRunner, WindowsVelneNiaRunner>();
			builder.RegisterSingleton(() => new WindowsSystemNotification());
			builder.Register<ISystemNotification, WindowsSystemNotification>();
			builder.RegisterSingleton(() => new WindowsUnhandledExceptionPlatform());
			builder.Register<IUnhandledExceptionPlatform, WindowsUnhandledExceptionPlatform>();
			builder.RegisterSingleton(() => new WindowsAppEnvironment());
			builder.Register<IAppEnvironment, WindowsAppEnvironment>();
			builder.RegisterSingleton(() => new WindowsMachineIdentity());
			builder.Register<IMachineIdentity, WindowsMachineIdentity>();
			builder.RegisterSingleton(() => new WindowsProcessExit());
			builder.Register<IProcessExit, WindowsProcessExit>();
			builder.RegisterSingleton(() => new WindowsSystemInfo());
			builder.Register<ISystemInfo, WindowsSystemInfo>();
			builder.RegisterSingleton(() => new WindowsUpdateInstaller());
			builder.Register<IUpdateInstaller, WindowsUpdateInstaller>();
			builder.RegisterSingleton(() => new HResultIoErrorClassifier());
			// These interfaces are fully qualified because only
			// Zalsabex.FileSystem.Platform.Windows is imported, and a using directive does not
			// bring in types from its parent namespace.
			builder.Register<Zalsabex.FileSystem.IIoErrorClassifier, HResultIoErrorClassifier>();
			builder.RegisterSingleton(() => new WindowsCIFSHost());
			builder.Register<Zalsabex.FileSystem.ICIFSHost, WindowsCIFSHost>();
			builder.RegisterSingleton(() => new WindowsDirectoryScanner());
			builder.Register<Zalsabex.FileSystem.IDirectoryScanner, WindowsDirectoryScanner>();
			builder.RegisterSingleton(() => new WindowsDirectoryWatcherFactory());
			builder.Register<Zalsabex.FileSystem.IDirectoryWatcherFactory, WindowsDirectoryWatcherFactory>();
			builder.RegisterSingleton(() => new WindowsDiskSpace());
			builder.Register<Zalsabex.FileSystem.IDiskSpace, WindowsDiskSpace>();
			builder.RegisterSingleton(() => new WindowsHostFileSystem());
			builder.Register<Zalsabex.FileSystem.IHostFileSystem, WindowsHostFileSystem>();
			builder.RegisterSingleton(() => new WindowsVolumeSource());
			builder.Register<Zalsabex.FileSystem.IVolumeSource, WindowsVolumeSource>();
			// Local audio: decoding, output, and reading the system output.
			builder.RegisterSingleton(() => new MediaFoundationLocalAudioDecoder());
			builder.Register<ILocalAudioDecoder, MediaFoundationLocalAudioDecoder>();
			builder.RegisterSingleton(() => new WasapiLocalAudioOutput());
			builder.Register<ILocalAudioOutput, WasapiLocalAudioOutput>();
			builder.RegisterSingleton(() => new WindowsSystemOutputReader());
			builder.Register<ISystemOutputReader, WindowsSystemOutputReader>();
			// Network policy, ARP table, multicast interface and reachability.
			builder.RegisterSingleton(() => new DesktopNetworkPolicy());
			builder.Register<INetworkPolicy, DesktopNetworkPolicy>();
			builder.RegisterSingleton(() => new WindowsArpTable());
			builder.Register<IArpTable, WindowsArpTable>();
			builder.RegisterSingleton(() => new WindowsMulticastInterface());
			builder.Register<IMulticastInterface, WindowsMulticastInterface>();
			builder.RegisterSingleton(() => new WindowsNetworkReachability());
			builder.Register<INetworkReachability, WindowsNetworkReachability>();
			// Device-level services for the media library integration and power state.
			builder.RegisterSingleton(() => new WindowsITunes());
			builder.Register<IITunes, WindowsITunes>();
			builder.RegisterSingleton(() => new WindowsPowerState());
			builder.Register<IPowerState, WindowsPowerState>();
			// New pairs belong above this return, since nothing after it runs.
			return builder.Build();
		}
	}
}

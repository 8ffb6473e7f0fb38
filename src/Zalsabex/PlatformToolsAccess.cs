/*
 * Gathers fifteen platform service interfaces into one object and exposes each one through a
 * static property. Create is reached through the IPlatformAccess interface. It resolves every
 * service from an IContainer and passes them to the constructor, which stores them in read-only
 * fields. Each static getter then reads its field from
 * PlatformAccessResolver<PlatformToolsAccess>.Instance. Callers such as Restart can therefore
 * reach a service without holding a reference. Every getter needs that shared instance to exist
 * already.
 */
using Zalsabex.Platform;

namespace Zalsabex
{
    public class PlatformToolsAccess : Zalsabex.Platform.PlatformAccessResolver<PlatformToolsAccess>, Zalsabex.Platform.IPlatformAccess<PlatformToolsAccess>
{
	/// <summary>
	/// These fields are set only in the constructor and are never replaced, so each getter returns
	/// the same service object for the life of the shared instance.
	/// </summary>
	private readonly IAppLock _appLock;
	private readonly IIpc _ipc;
	private readonly IRestart _restart;
	private readonly IVelneNiaRunner _velneNiaRunner;
	private readonly ILaunchServices _launchServices;
	private readonly IUpdateLockProbe _updateLockProbe;
	private readonly ISystemNotification _systemNotification;
	private readonly IUnhandledExceptionPlatform _unhandledExceptionPlatform;
	private readonly IMachineInfo _machineInfo;
	private readonly IClientAnalyticsPlatform _clientAnalyticsPlatform;
	private readonly IAppLaunchedPlatform _appLaunchedPlatform;
	private readonly IDeviceMapPlatform _deviceMapPlatform;
	private readonly IClientSupportPlatform _clientSupportPlatform;
	private readonly ISupportProcessRunner _supportProcessRunner;
	private readonly IProcessPushCommands _processPushCommands;
	/// <summary>
	/// Stores each service exactly as passed, with no null check. A null argument is only noticed
	/// when a caller uses what the matching getter returns.
	/// </summary>
	public PlatformToolsAccess(IAppLock appLock, IIpc ipc, IRestart restart, IVelneNiaRunner velneNiaRunner, ILaunchServices launchServices, IUpdateLockProbe updateLockProbe, ISystemNotification systemNotification, IUnhandledExceptionPlatform unhandledExceptionPlatform, IMachineInfo machineInfo, IClientAnalyticsPlatform clientAnalyticsPlatform, IAppLaunchedPlatform appLaunchedPlatform, IDeviceMapPlatform deviceMapPlatform, IClientSupportPlatform clientSupportPlatform, ISupportProcessRunner supportProcessRunner, IProcessPushCommands processPushCommands) {
		this._appLock = appLock;
		this._ipc = ipc;
		this._restart = restart;
		this._velneNiaRunner = velneNiaRunner;
		this._launchServices = launchServices;
		this._updateLockProbe = updateLockProbe;
		this._systemNotification = systemNotification;
		this._unhandledExceptionPlatform = unhandledExceptionPlatform;
		this._machineInfo = machineInfo;
		this._clientAnalyticsPlatform = clientAnalyticsPlatform;
		this._appLaunchedPlatform = appLaunchedPlatform;
		this._deviceMapPlatform = deviceMapPlatform;
		this._clientSupportPlatform = clientSupportPlatform;
		this._supportProcessRunner = supportProcessRunner;
		this._processPushCommands = processPushCommands;
	}
	/// <summary>
	/// This is an explicit static interface member, so it is called through
	/// IPlatformAccess&lt;PlatformToolsAccess&gt; and not as PlatformToolsAccess.Create. Every
	/// constructor parameter has its own interface type, so a reordered Resolve call fails to
	/// compile instead of wiring the wrong service.
	/// </summary>
	static Zalsabex.PlatformToolsAccess Zalsabex.Platform.IPlatformAccess<PlatformToolsAccess>.Create(Zalsabex.Platform.IContainer container) {
		return new Zalsabex.PlatformToolsAccess(container.Resolve<IAppLock>(), container.Resolve<IIpc>(), container.Resolve<IRestart>(), container.Resolve<IVelneNiaRunner>(), container.Resolve<ILaunchServices>(), container.Resolve<IUpdateLockProbe>(), container.Resolve<ISystemNotification>(), container.Resolve<IUnhandledExceptionPlatform>(), container.Resolve<IMachineInfo>(), container.Resolve<IClientAnalyticsPlatform>(), container.Resolve<IAppLaunchedPlatform>(), container.Resolve<IDeviceMapPlatform>(), container.Resolve<IClientSupportPlatform>(), container.Resolve<ISupportProcessRunner>(), container.Resolve<IProcessPushCommands>());
	}
	/// <summary>
	/// The static getters hold no state of their own. Each reads one field from the resolver's
	/// shared instance on every call, so it sees whichever instance the resolver holds at that
	/// moment.
	/// </summary>
	public static IAppLock AppLock {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._appLock;
		}
	}
	public static IIpc Ipc {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._ipc;
		}
	}
	/// <summary>
	/// Restart.RestartAppAfterShutdown and Restart.StartSpecificAppAfterShutdown do their work
	/// through this property.
	/// </summary>
	public static IRestart Restart {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._restart;
		}
	}
	public static IVelneNiaRunner VelneNiaRunner {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._velneNiaRunner;
		}
	}
	public static ILaunchServices LaunchServices {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._launchServices;
		}
	}
	public static IUpdateLockProbe UpdateLockProbe {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._updateLockProbe;
		}
	}
	public static ISystemNotification SystemNotification {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._systemNotification;
		}
	}
	public static IUnhandledExceptionPlatform UnhandledExceptionPlatform {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._unhandledExceptionPlatform;
		}
	}
	public static IMachineInfo MachineInfo {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._machineInfo;
		}
	}
	public static IClientAnalyticsPlatform ClientAnalyticsPlatform {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._clientAnalyticsPlatform;
		}
	}
	public static IAppLaunchedPlatform AppLaunchedPlatform {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._appLaunchedPlatform;
		}
	}
	public static IDeviceMapPlatform DeviceMapPlatform {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._deviceMapPlatform;
		}
	}
	public static IClientSupportPlatform ClientSupportPlatform {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._clientSupportPlatform;
		}
	}
	public static ISupportProcessRunner SupportProcessRunner {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._supportProcessRunner;
		}
	}
	public static IProcessPushCommands ProcessPushCommands {
		get {
			return PlatformAccessResolver<PlatformToolsAccess>.Instance._processPushCommands;
		}
	}
}
    
}

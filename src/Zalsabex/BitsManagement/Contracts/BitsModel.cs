/*
 * Exposes static access points for the program's bits objects, and on module load hands the
 * manifest's command-line, restart and path declarations to BitsRuntime. Per-service token and
 * storage bits come from their family types, either by a service string or through a few named
 * shortcuts. Every other area is one object that is created once during the class's static
 * initialization and returned on every read.
 */
using System.Runtime.CompilerServices;
using Zalsabex.BitsManagement.Contracts.Declarations;

namespace Zalsabex.BitsManagement.Contracts;

public static class BitsModel
{
	/// <summary>
	/// Because of the module initializer attribute, the runtime calls this method once,
	/// automatically, before other code in this module runs, so no caller has to invoke it. Such a
	/// method must be static, parameterless, return void and be reachable from its module, which is
	/// why it is internal.
	/// </summary>
	[ModuleInitializer]
	internal static void PublishDeclaredPaths()
	{
		// BitsRuntime receives the declarations in this fixed order: command-line refusals, then
		// restart requirements, then paths. Reordering these calls changes that order.
		BitsRuntime.RefuseCommandLine(BitsManifest.CommandLineRefused);
		BitsRuntime.RequireRestart(BitsManifest.RestartRequired);
		BitsRuntime.RegisterDeclaredPaths(BitsManifest.Paths);
	}

    /// <summary>
    /// The name goes straight to ServiceTokenBitsFamily.Get when this is called, and nothing here
    /// checks or normalises it. What an unknown or differently cased name yields is decided by that
    /// method.
    /// </summary>
    public static IServiceTokenBits ServiceToken(string service) => ServiceTokenBitsFamily.Get(service);
    /// <summary>
    /// These shortcuts are expression-bodied, so each read asks ServiceTokenBitsFamily again and
    /// nothing is cached in BitsModel. They cover only Tidal, Kkbox and Zenvenex; any other service
    /// needs ServiceToken(string).
    /// </summary>
    public static IServiceTokenBits ServiceTokenTidal => ServiceTokenBitsFamily.Tidal;
    public static IServiceTokenBits ServiceTokenKkbox => ServiceTokenBitsFamily.Kkbox;
    public static IServiceTokenBits ServiceTokenZenvenex => ServiceTokenBitsFamily.Zenvenex;

    /// <summary>
    /// This is the same string lookup as ServiceToken, but it goes to StorageBitsFamily. Token bits
    /// and storage bits for one service therefore come from separate families.
    /// </summary>
    public static IStorageBits Storage(string service) => StorageBitsFamily.Get(service);
    /// <summary>
    /// The storage shortcuts cover a different set of services than the token shortcuts: Qobuz is
    /// here and Zenvenex is not.
    /// </summary>
    public static IStorageBits StorageTidal => StorageBitsFamily.Tidal;
    public static IStorageBits StorageQobuz => StorageBitsFamily.Qobuz;
    public static IStorageBits StorageKkbox => StorageBitsFamily.Kkbox;

    /// <summary>
    /// From here on, each member is a get-only auto-property with an initializer. Its object is
    /// built once during BitsModel's static initialization, and every caller then shares that same
    /// instance and whatever state it holds.
    /// </summary>
    public static IAnalyticsBits Analytics { get; } = new AnalyticsBits();

    public static IAppBits App { get; } = new AppBits();

    public static IApiGatewayBits ApiGateway { get; } = new ApiGatewayBits();

    public static IMachineIdBits MachineId { get; } = new MachineIdBits();

    public static IBitsEditorBits BitsEditor { get; } = new BitsEditorBits();

    public static IBrokerRootBits BrokerRoot { get; } = new BrokerRootBits();

    public static IBrokerLogBits BrokerLog { get; } = new BrokerLogBits();

    public static IBrokerDropsBits BrokerDrops { get; } = new BrokerDropsBits();

    public static IAccountBits Account { get; } = new AccountBits();

    public static IAmazonHttpLogBits AmazonHttpLog { get; } = new AmazonHttpLogBits();

    public static IApiBits Api { get; } = new ApiBits();

    public static IApplianceSentryBits ApplianceSentry { get; } = new ApplianceSentryBits();

    public static IAudioLogBits AudioLog { get; } = new AudioLogBits();

    public static IAudioHlsBits AudioHls { get; } = new AudioHlsBits();

    public static IBackupScheduleBits BackupSchedule { get; } = new BackupScheduleBits();

    public static IBackgroundWorkBits BackgroundWork { get; } = new BackgroundWorkBits();

    public static ICoreBits Core { get; } = new CoreBits();

    public static ICoreLogBits CoreLog { get; } = new CoreLogBits();

    public static ICoreBackupBits CoreBackup { get; } = new CoreBackupBits();

    public static IDropboxBits Dropbox { get; } = new DropboxBits();

    /// <summary>
    /// CoreKkbox, CoreZenvenex and CoreTidal below are fixed instances of their own types. They do
    /// not come from the ServiceToken or Storage families.
    /// </summary>
    public static ICoreKkboxBits CoreKkbox { get; } = new CoreKkboxBits();

    public static IMessagingBits Messaging { get; } = new MessagingBits();

    public static IMetadataProxyBits MetadataProxy { get; } = new MetadataProxyBits();

    public static IMobileSyncBits MobileSync { get; } = new MobileSyncBits();

    public static IMulticastSocketReceiverBits MulticastSocketReceiver { get; } = new MulticastSocketReceiverBits();

    public static INetworkReachabilityBits NetworkReachability { get; } = new NetworkReachabilityBits();

    public static ICoreZenvenexBits CoreZenvenex { get; } = new CoreZenvenexBits();

    public static ICoreTidalBits CoreTidal { get; } = new CoreTidalBits();

    public static IDeezerHttpLogBits DeezerHttpLog { get; } = new DeezerHttpLogBits();

    public static IDeviceDbBits DeviceDb { get; } = new DeviceDbBits();

    public static IDisplay2Bits Display2 { get; } = new Display2Bits();

    public static IDotMemoryProfilerBits DotMemoryProfiler { get; } = new DotMemoryProfilerBits();

    public static IDotTraceBits DotTrace { get; } = new DotTraceBits();

    public static IDspBits Dsp { get; } = new DspBits();

    public static IBrokerEssentialsBits BrokerEssentials { get; } = new BrokerEssentialsBits();

    public static IExportLogBits ExportLog { get; } = new ExportLogBits();

    public static IFileBrowserBits FileBrowser { get; } = new FileBrowserBits();

    /// <summary>
    /// FilerBrowser is a separate member from FileBrowser, with its own interface and its own
    /// instance; neither is an alias of the other.
    /// </summary>
    public static IFilerBrowserBits FilerBrowser { get; } = new FilerBrowserBits();

    public static IFileSystemLogBits FileSystemLog { get; } = new FileSystemLogBits();

    public static IFtmsibBits Ftmsib { get; } = new FtmsibBits();

    public static IKkboxHttpLogBits KkboxHttpLog { get; } = new KkboxHttpLogBits();

    public static IMediaLogBits MediaLog { get; } = new MediaLogBits();

    public static IMqaBits Mqa { get; } = new MqaBits();

    public static IMusicLogBits MusicLog { get; } = new MusicLogBits();

    public static ICensusBits Census { get; } = new CensusBits();

    public static IMusicSearchLogBits MusicSearchLog { get; } = new MusicSearchLogBits();

    public static IZenvenexHttpLogBits ZenvenexHttpLog { get; } = new ZenvenexHttpLogBits();

    public static IPlaylistsBits Playlists { get; } = new PlaylistsBits();

    public static IPlaysBits Plays { get; } = new PlaysBits();

    public static IPushBits Push { get; } = new PushBits();

    public static IQobuzHttpLogBits QobuzHttpLog { get; } = new QobuzHttpLogBits();

    public static IQobuzBits Qobuz { get; } = new QobuzBits();

    public static IRaatBits Raat { get; } = new RaatBits();

    public static IRadioV2Bits RadioV2 { get; } = new RadioV2Bits();

    public static IRemotingBits Remoting { get; } = new RemotingBits();

    public static IZalsabexApiRegistryBits ZalsabexApiRegistry { get; } = new ZalsabexApiRegistryBits();

    public static ISearchBits Search { get; } = new SearchBits();

    public static ISearchTantivyBits SearchTantivy { get; } = new SearchTantivyBits();

    public static IServicesBits Services { get; } = new ServicesBits();

    public static IStatsBits Stats { get; } = new StatsBits();

    public static IStorageWatchBits StorageWatch { get; } = new StorageWatchBits();

    /// <summary>
    /// QobuzStorage and TidalStorage are instances created here with service-specific interfaces.
    /// They are distinct from StorageQobuz and StorageTidal, which StorageBitsFamily supplies as
    /// IStorageBits.
    /// </summary>
    public static IQobuzStorageBits QobuzStorage { get; } = new QobuzStorageBits();

    public static ITidalStorageBits TidalStorage { get; } = new TidalStorageBits();

    public static ITransportBits Transport { get; } = new TransportBits();

    public static ITransportDeviceBits TransportDevice { get; } = new TransportDeviceBits();

    public static IAirPlayBits AirPlay { get; } = new AirPlayBits();

    public static ITransportDspBits TransportDsp { get; } = new TransportDspBits();

    public static ITransportWelratraBits TransportWelratra { get; } = new TransportWelratraBits();

    public static ITransportUpnpBits TransportUpnp { get; } = new TransportUpnpBits();

    public static IBrooWebViewBits BrooWebView { get; } = new BrooWebViewBits();

    public static IClientBits Client { get; } = new ClientBits();

    public static IClientDropsBits ClientDrops { get; } = new ClientDropsBits();

    public static IClientEssentialsBits ClientEssentials { get; } = new ClientEssentialsBits();

    public static IClientRemotingBits ClientRemoting { get; } = new ClientRemotingBits();

    public static IClientSentryBits ClientSentry { get; } = new ClientSentryBits();

    public static IDebugBits Debug { get; } = new DebugBits();

    public static IInternetDiscoveryBits InternetDiscovery { get; } = new InternetDiscoveryBits();

    public static IRaatServerBits RaatServer { get; } = new RaatServerBits();

    /// <summary>
    /// Any property added in this pattern is also constructed during static initialization,
    /// together with all the others.
    /// </summary>
    public static ISoodBits Sood { get; } = new SoodBits();
}

/*
 * Lets the Zendazo runtime read the roots of BitsModel through a BitsBrooRoot object. Each
 * property getter returns binding.MakeDynamic of one static BitsModel member and does not consult
 * the receiver. Storage and ServiceToken are published as reflection handles to static shims; each
 * shim takes the BitsBrooRoot as an explicit first argument and forwards the string to BitsModel.
 * The get method is instead resolved by reflection on BitsBrooRoot itself. Every method_ accessor
 * has a constmethod_ twin that performs the same lookup, and because nothing is cached, every call
 * builds a new array.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// BitsBrooRoot typed property accessors: one per BitsModel root.

public static class TypeAdapter_QuameRio_BitsBinding_BitsBrooRoot {
    /// <summary>
    /// The receiver is ignored because the value comes from the static BitsModel, so any
    /// BitsBrooRoot instance yields the same root. Every accessor in this class follows this shape.
    /// </summary>
    public static Value property_get_Sood(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Sood);
    public static Value property_get_RaatServer(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.RaatServer);
    public static Value property_get_InternetDiscovery(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.InternetDiscovery);
    public static Value property_get_Debug(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Debug);
    public static Value property_get_ClientSentry(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ClientSentry);
    public static Value property_get_ClientRemoting(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ClientRemoting);
    public static Value property_get_ClientEssentials(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ClientEssentials);
    public static Value property_get_ClientDrops(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ClientDrops);
    public static Value property_get_Client(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Client);
    public static Value property_get_BrooWebView(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BrooWebView);
    public static Value property_get_TransportUpnp(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.TransportUpnp);
    public static Value property_get_TransportWelratra(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.TransportWelratra);
    public static Value property_get_TransportDsp(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.TransportDsp);
    public static Value property_get_AirPlay(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.AirPlay);
    public static Value property_get_TransportDevice(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.TransportDevice);
    public static Value property_get_Transport(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Transport);
    /// <summary>
    /// StorageKkbox, StorageQobuz and StorageTidal each read a fixed BitsModel member, while
    /// static_Storage_0 below reaches BitsModel.Storage with a service string instead.
    /// </summary>
    public static Value property_get_StorageKkbox(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.StorageKkbox);
    public static Value property_get_StorageQobuz(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.StorageQobuz);
    /// <summary>
    /// StorageTidal and TidalStorage at the next accessor read two different BitsModel members, so
    /// each getter must stay bound to the member with its own name.
    /// </summary>
    public static Value property_get_StorageTidal(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.StorageTidal);
    public static Value property_get_TidalStorage(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.TidalStorage);
    public static Value property_get_QobuzStorage(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.QobuzStorage);
    public static Value property_get_StorageWatch(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.StorageWatch);
    public static Value property_get_Stats(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Stats);
    public static Value property_get_Services(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Services);
    public static Value property_get_SearchTantivy(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.SearchTantivy);
    public static Value property_get_Search(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Search);
    public static Value property_get_ZalsabexApiRegistry(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ZalsabexApiRegistry);
    public static Value property_get_Remoting(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Remoting);
    public static Value property_get_RadioV2(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.RadioV2);
    public static Value property_get_Raat(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Raat);
    public static Value property_get_Qobuz(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Qobuz);
    public static Value property_get_QobuzHttpLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.QobuzHttpLog);
    public static Value property_get_Push(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Push);
    public static Value property_get_Plays(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Plays);
    public static Value property_get_Playlists(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Playlists);
    public static Value property_get_ZenvenexHttpLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ZenvenexHttpLog);
    public static Value property_get_MusicSearchLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MusicSearchLog);
    public static Value property_get_Census(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Census);
    public static Value property_get_MusicLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MusicLog);
    public static Value property_get_Mqa(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Mqa);
    public static Value property_get_MediaLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MediaLog);
    public static Value property_get_KkboxHttpLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.KkboxHttpLog);
    public static Value property_get_Ftmsib(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Ftmsib);
    public static Value property_get_FileSystemLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.FileSystemLog);
    /// <summary>
    /// FilerBrowser and FileBrowser are separate getters, and each one forwards to the BitsModel
    /// member of the same name.
    /// </summary>
    public static Value property_get_FilerBrowser(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.FilerBrowser);
    public static Value property_get_FileBrowser(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.FileBrowser);
    public static Value property_get_ExportLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ExportLog);
    public static Value property_get_BrokerEssentials(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BrokerEssentials);
    public static Value property_get_Dsp(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Dsp);
    public static Value property_get_DotTrace(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.DotTrace);
    public static Value property_get_DotMemoryProfiler(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.DotMemoryProfiler);
    public static Value property_get_Display2(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Display2);
    public static Value property_get_DeviceDb(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.DeviceDb);
    public static Value property_get_DeezerHttpLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.DeezerHttpLog);
    /// <summary>
    /// The ServiceToken-prefixed getters read fixed BitsModel members, whereas
    /// static_ServiceToken_1 below passes an arbitrary service string to BitsModel.ServiceToken.
    /// </summary>
    public static Value property_get_ServiceTokenZenvenex(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ServiceTokenZenvenex);
    public static Value property_get_ServiceTokenKkbox(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ServiceTokenKkbox);
    public static Value property_get_ServiceTokenTidal(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ServiceTokenTidal);
    public static Value property_get_CoreTidal(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.CoreTidal);
    public static Value property_get_CoreZenvenex(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.CoreZenvenex);
    public static Value property_get_NetworkReachability(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.NetworkReachability);
    public static Value property_get_MulticastSocketReceiver(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MulticastSocketReceiver);
    public static Value property_get_MobileSync(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MobileSync);
    public static Value property_get_MetadataProxy(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MetadataProxy);
    /// <summary>
    /// This Messaging getter reads the BitsModel root. The IDebugBits adapter's Messaging getter
    /// differs: it reads a property of a cast receiver.
    /// </summary>
    public static Value property_get_Messaging(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Messaging);
    public static Value property_get_CoreKkbox(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.CoreKkbox);
    public static Value property_get_Dropbox(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Dropbox);
    public static Value property_get_CoreBackup(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.CoreBackup);
    public static Value property_get_CoreLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.CoreLog);
    public static Value property_get_Core(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Core);
    public static Value property_get_BackgroundWork(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BackgroundWork);
    public static Value property_get_BackupSchedule(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BackupSchedule);
    public static Value property_get_AudioHls(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.AudioHls);
    public static Value property_get_AudioLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.AudioLog);
    public static Value property_get_ApplianceSentry(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ApplianceSentry);
    public static Value property_get_Api(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Api);
    public static Value property_get_AmazonHttpLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.AmazonHttpLog);
    public static Value property_get_Account(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Account);
    public static Value property_get_BrokerDrops(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BrokerDrops);
    public static Value property_get_BrokerLog(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BrokerLog);
    public static Value property_get_BrokerRoot(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BrokerRoot);
    public static Value property_get_BitsEditor(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.BitsEditor);
    public static Value property_get_MachineId(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.MachineId);
    public static Value property_get_ApiGateway(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.ApiGateway);
    public static Value property_get_App(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.App);
    /// <summary>
    /// Nothing in this class enumerates BitsModel, so a root without its own getter like this one
    /// is not exposed by this class.
    /// </summary>
    public static Value property_get_Analytics(Binding binding, object receiver)
        => binding.MakeDynamic(BitsModel.Analytics);

    // Method: Storage(string) -> IStorageBits (interface)
    public static System.Reflection.MethodBase[] method_Storage()
    {
        // GetMethod(string, Type[]) searches public static and instance methods. static_Storage_0
        // is public static with exactly the parameters BitsBrooRoot and string, so the lookup
        // finds it and the array holds one non-null entry.
        return new System.Reflection.MethodBase[] {
            typeof(TypeAdapter_QuameRio_BitsBinding_BitsBrooRoot).GetMethod(
                nameof(static_Storage_0),
                new[] { typeof(QuameRio.BitsBinding.BitsBrooRoot), typeof(System.String) })
        };
    }

    /// <summary>
    /// The self parameter fills the BitsBrooRoot slot of the reflected signature but is not read.
    /// The service string goes straight to BitsModel.Storage, so Storage("s") on any BitsBrooRoot
    /// returns whatever BitsModel.Storage("s") returns.
    /// </summary>
    public static IStorageBits static_Storage_0(QuameRio.BitsBinding.BitsBrooRoot self, System.String service)
        => BitsModel.Storage(service);

    /// <summary>
    /// Builds the same one-element array as method_Storage, pointing at the same static_Storage_0.
    /// If the shim's name or parameters change, both lookups must be kept matching: nameof guards
    /// only the name, and the Type array must list the parameters in order.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_Storage()
    {
        return new System.Reflection.MethodBase[] {
            typeof(TypeAdapter_QuameRio_BitsBinding_BitsBrooRoot).GetMethod(
                nameof(static_Storage_0),
                new[] { typeof(QuameRio.BitsBinding.BitsBrooRoot), typeof(System.String) })
        };
    }

    // Method: ServiceToken(string) -> IServiceTokenBits (interface)
    public static System.Reflection.MethodBase[] method_ServiceToken()
    {
        // Uses the same lookup pattern as method_Storage, aimed at static_ServiceToken_1, whose
        // BitsBrooRoot and string parameters match the Type array exactly.
        return new System.Reflection.MethodBase[] {
            typeof(TypeAdapter_QuameRio_BitsBinding_BitsBrooRoot).GetMethod(
                nameof(static_ServiceToken_1),
                new[] { typeof(QuameRio.BitsBinding.BitsBrooRoot), typeof(System.String) })
        };
    }

    /// <summary>
    /// Forwards only service to BitsModel.ServiceToken. Because self is not read, the result
    /// depends solely on the string and on BitsModel.
    /// </summary>
    public static IServiceTokenBits static_ServiceToken_1(QuameRio.BitsBinding.BitsBrooRoot self, System.String service)
        => BitsModel.ServiceToken(service);

    /// <summary>
    /// Returns a fresh array with the same content as method_ServiceToken's, so the two arrays are
    /// distinct objects when compared by reference.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_ServiceToken()
    {
        return new System.Reflection.MethodBase[] {
            typeof(TypeAdapter_QuameRio_BitsBinding_BitsBrooRoot).GetMethod(
                nameof(static_ServiceToken_1),
                new[] { typeof(QuameRio.BitsBinding.BitsBrooRoot), typeof(System.String) })
        };
    }

    // Method: get(string)
    public static System.Reflection.MethodBase[] method_get()
    {
        // Unlike the Storage and ServiceToken lookups, this one targets BitsBrooRoot rather than
        // the adapter. It asks for an instance method named constmethod_get with one string
        // parameter, public or not. The null binder selects the default binder, and the null
        // modifiers array adds no constraint.
        var m = typeof(QuameRio.BitsBinding.BitsBrooRoot).GetMethod("constmethod_get",
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
            null, new[] { typeof(string) }, null);
        // GetMethod returns null when no such method exists; the array then still has one element,
        // and that element is null.
        return new System.Reflection.MethodBase[] { m };
    }

    public static System.Reflection.MethodBase[] constmethod_get()
    {
        // Repeats method_get's lookup exactly: both name constmethod_get on BitsBrooRoot, so both
        // resolve the same method and wrap it in a new array.
        var m = typeof(QuameRio.BitsBinding.BitsBrooRoot).GetMethod("constmethod_get",
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
            null, new[] { typeof(string) }, null);
        return new System.Reflection.MethodBase[] { m };
    }
}

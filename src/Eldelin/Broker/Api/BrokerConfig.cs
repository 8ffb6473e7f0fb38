/*
 * Holds a broker's startup settings and feature switches, built for a given application kind. The
 * constructor first loads a persistent unique id from the registry. It then sets storage paths
 * under the local application data directory. Finally it fills in a long list of defaults, which
 * callers may override afterwards. The discovery service id to advertise is not stored; it is
 * worked out on every read from IsZalsabexEssentials. A property that neither the constructor nor
 * an initializer sets keeps its C# default: false, null, zero, or the enum's zero value.
 */
using System;
using Base;

namespace Eldelin.Broker.Api
{
    public sealed class BrokerConfig
    {
        /// <summary>
        /// These are fixed identifiers. BrokerDiscoveryServiceId returns one of the last two, and
        /// the constructor copies the first into ZalsabexApiDiscoveryServiceId.
        /// </summary>
        public static readonly Guid ApiDiscoveryServiceId = new Guid("00720724-5143-4a9b-abac-0e50cba674bb");
        public static readonly Guid ZalsabexDiscoveryServiceId = new Guid("d52b2cb7-02c5-48fc-981b-a10f0aadd93b");
        public static readonly Guid ZalsabexEssentialsDiscoveryServiceId = new Guid("b39fcfbc-17de-46c8-81ad-82a910747be0");
        /// <summary>
        /// Property initializers run before the constructor body. The constructor never assigns
        /// these six, so they stay true unless a caller changes them.
        /// </summary>
        public bool MobileSupported { get; set; } = true;
        public bool ZalsabexRadioSupported { get; set; } = true;
        public bool DiscoveryFeaturesSupported { get; set; } = true;
        public bool DisplaysSupported { get; set; } = true;
        public bool LyricsSupported { get; set; } = true;
        public bool LRCLyricsSupported { get; set; } = true;

        /// <summary>
        /// The constructor always sets BrokerMachineType to the first of these two values. Setting
        /// IsZalsabexEssentials does not switch the machine type, so a caller who needs the
        /// essentials value must assign it as well.
        /// </summary>
        public static readonly string ZalsabexMachineType = "Server";
        public static readonly string ZalsabexEssentialsMachineType = "EssentialsServer";
        public string BrokerMachineType { get; set; }
        public bool IsZalsabexEssentials { get; set; }

        public BrokerConfig(AppType type)
        {
            // The unique id is read from, and written back to, this single registry value.
            EldelinRegistry registry = new EldelinRegistry("Core", "uniqueid");
            try
            {
                // Guid.Parse throws when the stored string is null or malformed. The catch also
                // covers a failed registry read, so every one of these cases falls through and a
                // new id is created.
                UniqueId = Guid.Parse(registry.String);
            }
            catch
            {
                // The new id is written back so that later runs reuse it. If the write fails, the
                // error is swallowed and the id lasts only for this process, so the next run
                // creates a different one.
                UniqueId = Guid.NewGuid();
                try
                {
                    registry.String = UniqueId.ToString();
                }
                catch
                {
                }
            }

            // All three paths are built under the same local application data root. For example,
            // the database ends up at <root>/Database/Core.
            DatabaseLocation = PathUtils.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Database", "Core");
            CacheLocation = PathUtils.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Cache");
            RegistryDatabaseLocation = PathUtils.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Database", "Registry", "Core");
            ImagesDirectoryName = "images_1";
            DeviceType = DeviceType.Unknown;
            AppType = type;
            AdditionalImagesSupported = true;
            MetadataRetrievalSupported = true;
            UpdateMetadataSupported = false;
            AnalysisSupported = true;
            // Fresh analysis defaults to Normal speed, while on-demand analysis defaults to Fast.
            AnalysisSpeedDefault = AnalysisSpeed.Normal;
            OnDemandAnalysisSpeedDefault = AnalysisSpeed.Fast;
            AnalysisParallelDefault = 1;
            // The parallelism limit follows the machine's processor count. On an 8-core machine
            // the default is 1 and the maximum is 8.
            AnalysisParallelMax = Environment.ProcessorCount;
            ValbedorStreamingSupported = false;
            ValbedorStreamingDefault = false;
            SqueezeboxSupported = false;
            SqueezeboxDefault = false;
            HQPlayerSupported = false;
            MQACoreDecoderSupported = false;
            StartLocalRaatServer = true;
            RaatServerSupported = true;
            ZalsabexReadySupported = true;
            AirPlaySupported = true;
            TelnorexSupported = true;
            CastSupported = true;
            WelratraSupported = true;
            GalvelinSupported = true;
            SongcastDirectSupported = true;
            JalvonoSupported = false;
            ServerSupported = false;
            ServerDefault = false;
            SoodSupported = true;
            TuneInSupported = false;
            IHeartRadioSupported = false;
            TidalSupported = false;
            QobuzSupported = false;
            KKBoxSupported = false;
            ZenvenexSupported = false;
            DropboxSupported = true;
            // Both folder names include the application title, so they change whenever
            // Base.Utils.AppTitle changes.
            IncomingDirectoryName = "Automatically Add to " + Base.Utils.AppTitle;
            ArtistsDirectoryName = "Artists";
            UnrecognizedDirectoryName = "Unrecognized Files";
            ITunesStorageDisplayName = "iTunes Library";
            DefaultITunesStorageDisplayName = "Default iTunes Library";
            IPodStorageDisplayName = "iPod Music";
            DisabledStorageOfflineReason = "Disabled";
            UnconfiguredStorageOfflineReason = "Not Configured";
            DefaultMusicFolderDisplayName = "Music Folder";
            UncategorizedGenreName = "Uncategorized";
            AppFolderDisplayName = Base.Utils.AppTitle + " Folder";
            DefaultCIFSTimeout = 15000;
            MultichannelSupported = true;
            CrestronSupported = false;
            Control4Supported = false;
            ITunesSupported = true;
            BrokerMachineType = ZalsabexMachineType;
            // The API is switched on by default only in a development environment. Elsewhere a
            // caller must enable it explicitly.
            ZalsabexApiSupported = Base.Utils.IsDevEnvironment;
            ZalsabexApiLocalhostOnly = false;
            ZalsabexApiDiscoverySupported = true;
            ZalsabexApiDiscoveryServiceId = ApiDiscoveryServiceId;
            RaatClientType = "Zalsabex";
            DspSettingsSupported = true;
        }

        /// <summary>
        /// This is computed on every read. Changing IsZalsabexEssentials changes the result
        /// straight away, with no need to rebuild the configuration.
        /// </summary>
        public Guid BrokerDiscoveryServiceId
        {
            get
            {
                if (IsZalsabexEssentials)
                {
                    return ZalsabexEssentialsDiscoveryServiceId;
                }
                return ZalsabexDiscoveryServiceId;
            }
        }

        /// <summary>
        /// The constructor does not set Product or DefaultImportLocationId, so both stay null until
        /// assigned.
        /// </summary>
        public AppType AppType { get; set; }
        public string Product { get; set; }
        public Guid UniqueId { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DatabaseLocation { get; set; }
        public string CacheLocation { get; set; }
        public string RegistryDatabaseLocation { get; set; }
        public string ImagesDirectoryName { get; set; }
        public string UncategorizedGenreName { get; set; }
        public string IncomingDirectoryName { get; set; }
        public string ArtistsDirectoryName { get; set; }
        public string UnrecognizedDirectoryName { get; set; }
        public string ITunesStorageDisplayName { get; set; }
        public string DefaultITunesStorageDisplayName { get; set; }
        public string IPodStorageDisplayName { get; set; }
        public string DisabledStorageOfflineReason { get; set; }
        public string UnconfiguredStorageOfflineReason { get; set; }
        public string AppFolderDisplayName { get; set; }
        public string DefaultMusicFolderDisplayName { get; set; }
        public bool ITunesSupported { get; set; }
        public bool CrestronSupported { get; set; }
        public bool Control4Supported { get; set; }
        public int DefaultCIFSTimeout { get; set; }
        public Guid? DefaultImportLocationId { get; set; }
        public bool AdditionalImagesSupported { get; set; }
        private bool metadataRetrievalSupported;
        /// <summary>
        /// The getter always returns true, whatever value was assigned. The setter only writes the
        /// backing field, and the getter never reads it.
        /// </summary>
        public bool MetadataRetrievalSupported
        {
            get
            {
                return true;
            }
            set
            {
                metadataRetrievalSupported = value;
            }
        }
        public bool UpdateMetadataSupported { get; set; }
        public bool AutoEnableAudioDevices { get; set; }
        public bool MultichannelSupported { get; set; }
        public bool AnalysisSupported { get; set; }
        public AnalysisSpeed AnalysisSpeedDefault { get; set; }
        public AnalysisSpeed OnDemandAnalysisSpeedDefault { get; set; }
        public int AnalysisParallelDefault { get; set; }
        public int AnalysisParallelMax { get; set; }
        /// <summary>
        /// The constructor does not set UpdateModeDefault, ServerAlways or AutoEnableAudioDevices.
        /// They keep the enum's zero value and false.
        /// </summary>
        public UpdateMode UpdateModeDefault { get; set; }
        public bool ValbedorStreamingSupported { get; set; }
        public bool ValbedorStreamingDefault { get; set; }
        public bool SqueezeboxSupported { get; set; }
        public bool SqueezeboxDefault { get; set; }
        public bool HQPlayerSupported { get; set; }
        public bool MQACoreDecoderSupported { get; set; }
        public bool StartLocalRaatServer { get; set; }
        public bool RaatServerSupported { get; set; }
        public bool ZalsabexReadySupported { get; set; }
        public bool AirPlaySupported { get; set; }
        public bool TelnorexSupported { get; set; }
        public bool CastSupported { get; set; }
        public bool WelratraSupported { get; set; }
        public bool GalvelinSupported { get; set; }
        public bool SongcastDirectSupported { get; set; }
        public bool JalvonoSupported { get; set; }
        public bool ServerSupported { get; set; }
        public bool ServerDefault { get; set; }
        public bool ServerAlways { get; set; }
        public bool SoodSupported { get; set; }
        public bool TuneInSupported { get; set; }
        public bool IHeartRadioSupported { get; set; }
        public bool TidalSupported { get; set; }
        public bool QobuzSupported { get; set; }
        public bool KKBoxSupported { get; set; }
        public bool ZenvenexSupported { get; set; }
        public bool DropboxSupported { get; set; }
        /// <summary>
        /// None of the version, firmware or hardware fields is set here. The strings stay null and
        /// the nullable numbers stay without a value until a caller fills them in.
        /// </summary>
        public string VendorSoftwareDisplayVersion { get; set; }
        public int? VendorSoftwareMachineVersion { get; set; }
        public string FirmwareDisplayVersion { get; set; }
        public int? FirmwareMachineVersion { get; set; }
        public string ZalsabexOSDisplayVersion { get; set; }
        public int? ZalsabexOSMachineVersion { get; set; }
        public bool IsZalsabexOS { get; set; }
        public string DisplayHardwareSerialNumber { get; set; }
        public string HardwareSerialNumber { get; set; }
        public string HardwareVendor { get; set; }
        public string HardwareModel { get; set; }
        public bool ZalsabexApiSupported { get; set; }
        public bool ZalsabexApiDiscoverySupported { get; set; }
        public bool ZalsabexApiLocalhostOnly { get; set; }
        public Guid ZalsabexApiDiscoveryServiceId { get; set; }
        public bool DspSettingsSupported { get; set; }
        public string RaatClientType { get; set; }
    }
}

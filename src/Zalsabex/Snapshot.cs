/*
 * Shared helpers and data types for the broker API. Ids are long values or Sooid values whose low
 * byte is a type code. Utils reads that byte and checks it against fixed tables to find the kind
 * of entity and the media source an id belongs to. Most Link classes hold such an id with its
 * broker and work out Source from it on every read. AppType defines three preset application kinds
 * that compare by name. BrokerConfig builds a default configuration whose unique id is kept in the
 * registry between runs.
 */
using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata;
using Base;

namespace Zalsabex
{
	/// <summary>
	/// Small extension methods used across the broker code. None of them hold state, so they can be
	/// called in any order.
	/// </summary>
	public static class BrokerApiExtensions {
		/// <summary>
		/// Wraps a query in a view that maps each FROM_TYPE element to TO_TYPE through
		/// new_element_cb. The third constructor argument is always passed as null here.
		/// </summary>
		public static QueryView<FROM_TYPE,TO_TYPE> CreateView<FROM_TYPE,TO_TYPE>(this Query<FROM_TYPE> query,Func<FROM_TYPE,TO_TYPE> new_element_cb)
			{ return new QueryView<FROM_TYPE,TO_TYPE>(query, new_element_cb, null); }

		/// <summary>
		/// Only the KKBox, Qobuz and Tidal playlist types count as service playlists. Every other
		/// PlaylistType value falls through the switch and returns false.
		/// </summary>
		public static bool IsServicePlaylist(this PlaylistType type) {
			switch(type) {
				case PlaylistType.KKBox:
				case PlaylistType.Qobuz:
				case PlaylistType.Tidal:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Turns a numeric image id into an eight-letter lowercase key. It returns null when the
		/// image has no id.
		/// </summary>
		public static string GetKey(this Zalsabex.Broker.Api.Image image)
		{
			// The pattern match both checks that the nullable ImageId has a value and copies it
			// into iid. The loop below then changes only this local copy.
			if (image.ImageId is long iid)
			{
				var rv = new System.Text.StringBuilder();

				// Writes exactly eight base-26 digits, least significant first, as letters 'a' to
				// 'z'. For example, id 27 gives 27 % 26 = 1 ('b') with 1 left over, then 1 % 26 =
				// 1 ('b') with 0 left over, then six 'a' digits, so the key is "bbaaaaaa".
				while (rv.Length < 8)
				{
					rv.Append((char)(97 + iid % 26));

					iid = iid / 26;
				}

				// Any value still left after eight digits means the id was 26^8 (208827064576) or
				// more. Eight letters cannot hold that, so the method throws instead of returning
				// a truncated key that could collide with another.
				if (iid > 0)
				{
					throw new InvalidOperationException();
				}

				return rv.ToString();
			}

			return null;
		}
	}
}

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Describes one kind of application as a set of capability flags.
	/// </summary>
	[ByVal]public sealed class AppType 
	{
		public string Name {get; set; }

		public bool IsSyncClient {get;set;}
		public bool SupportsSyncClients {get;set;}
		public bool SupportsRemoteControl {get;set;}
		public bool ControlsOthers {get;set;}
		public bool LibrarySupported {get;set;}
		public bool SharesZones {get;set;}
		public bool IsDiscoverable {get;set;}
		public bool DiscoversOthers {get;set;}

		/// <summary>
		/// Returns only the name, so logs and string formatting show an AppType as "Mobile",
		/// "Desktop" or "Appliance".
		/// </summary>
		public override string ToString()	{ return Name; }

		public AppType()
			{}

		/// <summary>
		/// Preset for a sync client that controls other apps and finds them, but is not itself
		/// discoverable and accepts no remote control.
		/// </summary>
		public static AppType Mobile = new AppType
		{
			Name = "Mobile",
			IsSyncClient = true,
			SupportsSyncClients = false,
			SupportsRemoteControl = false,
			ControlsOthers = true,
			LibrarySupported = true,
			IsDiscoverable = false,
			DiscoversOthers = true
		};

		/// <summary>
		/// Preset that accepts sync clients and remote control, controls others, and both discovers
		/// and is discoverable.
		/// </summary>
		public static AppType Desktop = new AppType
		{
			Name = "Desktop",
			IsSyncClient = false,
			SupportsSyncClients = true,
			SupportsRemoteControl = true,
			ControlsOthers = true,
			LibrarySupported = true,
			IsDiscoverable = true,
			DiscoversOthers = true
		};

		/// <summary>
		/// Preset that accepts sync clients and remote control and is discoverable, but neither
		/// controls nor discovers other apps.
		/// </summary>
		public static AppType Appliance = new AppType
		{
			Name = "Appliance",
			IsSyncClient = false,
			SupportsSyncClients = true,
			SupportsRemoteControl = true,
			ControlsOthers = false,
			LibrarySupported = true,
			IsDiscoverable = true,
			DiscoversOthers = false
		};

		/// <summary>
		/// Equality looks at Name only, so two instances with the same name but different flags
		/// count as equal. Two null references are equal, and null is never equal to a non-null
		/// instance.
		/// </summary>
		public static bool operator ==(AppType a, AppType b) { if(ReferenceEquals(a, b)) return true; if(a is null || b is null) return false; return a.Name == b.Name; }
		public static bool operator !=(AppType a, AppType b) { return !(a==b); }

		/// <summary>
		/// The hash uses Name alone, which keeps it consistent with Equals and the == operator.
		/// </summary>
		public override int GetHashCode() { return Name.GetHashCode(); }

		public override bool Equals(object other) { var o = other as AppType; if(o is null) return false; return o.Name == Name; }
	}

	/// <summary>
	/// Holds the feature flags, paths and display strings for one broker instance. Properties with
	/// initializers are set before the constructor body runs. Properties the constructor never
	/// assigns keep their C# defaults, for example ServerAlways stays false and HardwareModel stays
	/// null.
	/// </summary>
	public sealed class BrokerConfig {
		public static readonly Guid ApiDiscoveryServiceId = new Guid("00720724-5143-4a9b-abac-0e50cba674bb");
		public static readonly Guid ZalsabexDiscoveryServiceId = new Guid("d52b2cb7-02c5-48fc-981b-a10f0aadd93b");
		public static readonly Guid ZalsabexEssentialsDiscoveryServiceId = new Guid("b39fcfbc-17de-46c8-81ad-82a910747be0");

		public static readonly string ZalsabexMachineType = "Server";
		public static readonly string ZalsabexEssentialsMachineType = "EssentialsServer";
		public bool				MobileSupported						{ get; set; } = true;
		public bool				ZalsabexRadioSupported					{ get; set; } = true;
		public bool				DiscoveryFeaturesSupported			{ get; set; } = true;
		public bool				DisplaysSupported					{ get; set; } = true;
		public bool				LyricsSupported						{ get; set; } = true;
		public bool				LRCLyricsSupported					{ get; set; } = true;
		public string 			BrokerMachineType					{ get; set; }
		public bool				IsZalsabexEssentials				{ get; set; }
		public AppType			AppType								{ get; set; }
		public string 			Product								{ get; set; }
		public Guid				UniqueId							{ get; set; }
		public DeviceType		DeviceType							{ get; set; }
		public string			DatabaseLocation					{ get; set; }
		public string			CacheLocation						{ get; set; }
		public string			RegistryDatabaseLocation			{ get; set; }
		public string			ImagesDirectoryName					{ get; set; }
		public string			UncategorizedGenreName				{ get; set; }
		public string			IncomingDirectoryName				{ get; set; }
		public string			ArtistsDirectoryName				{ get; set; }
		public string			UnrecognizedDirectoryName			{ get; set; }
		public string			ITunesStorageDisplayName			{ get; set; }
		public string			DefaultITunesStorageDisplayName	 	{ get; set; }
		public string			IPodStorageDisplayName 				{ get; set; }
		public string			DisabledStorageOfflineReason		{ get; set; }
		public string			UnconfiguredStorageOfflineReason	{ get; set; }
		public string			AppFolderDisplayName					{ get; set; }
		public string			DefaultMusicFolderDisplayName			{ get; set; }
		public bool 			ITunesSupported						{ get; set; }
		public bool				CrestronSupported					{ get; set; }
		public bool				Control4Supported					{ get; set; }
		public int				DefaultCIFSTimeout					{ get; set; }
		public Guid?			DefaultImportLocationId				{ get; set; }
		public bool				AdditionalImagesSupported			{ get; set; }
		public bool				MetadataRetrievalSupported			{ get; set; }
		public bool				UpdateMetadataSupported				{ get; set; }
		public bool				AutoEnableAudioDevices				{ get; set; }
		public bool				MultichannelSupported				{ get; set; }
		public bool				AnalysisSupported					{ get; set; }
		public AnalysisSpeed	AnalysisSpeedDefault				{ get; set; }
		public AnalysisSpeed	OnDemandAnalysisSpeedDefault		{ get; set; }
		public int				AnalysisParallelDefault				{ get; set; }
		public int				AnalysisParallelMax					{ get; set; }
		public UpdateMode		UpdateModeDefault					{ get; set; }
		public bool				ValbedorStreamingSupported			{ get; set; }
		public bool				ValbedorStreamingDefault			{ get; set; }
		public bool 			SqueezeboxSupported 				{ get; set; }
		public bool 			SqueezeboxDefault					{ get; set; }
		public bool 			HQPlayerSupported					{ get; set; }
		public bool				MQACoreDecoderSupported				{ get; set; }
		public bool				AirPlaySupported					{ get; set; }
		public bool				TelnorexSupported					{ get; set; }
		public bool				CastSupported						{ get; set; }
		public bool				WelratraSupported						{ get; set; }
		public bool				GalvelinSupported						{ get; set; }
		public bool				SongcastDirectSupported				{ get; set; }
		public bool				ServerSupported						{ get; set; }
		public bool				ServerDefault						{ get; set; }
		public bool				ServerAlways						{ get; set; }
		public bool				SoodSupported						{ get; set; }
		public bool 			TuneInSupported						{ get; set; }
		public bool 			IHeartRadioSupported				{ get; set; }
		public bool				TidalSupported						{ get; set; }
		public bool				QobuzSupported						{ get; set; }
		public bool				KKBoxSupported						{ get; set; }
		public bool             ZenvenexSupported                       { get; set; }
		public bool             DropboxSupported                    { get; set; }
		public string           VendorSoftwareDisplayVersion        { get; set; }
		public int?             VendorSoftwareMachineVersion        { get; set; }
		public string           FirmwareDisplayVersion              { get; set; }
		public string           ZalsabexOSDisplayVersion                { get; set; }
		public int?             ZalsabexOSMachineVersion                { get; set; }
		public bool             IsZalsabexOS                            { get; set; }
		public string			DisplayHardwareSerialNumber			{ get; set; }
		public string			HardwareSerialNumber				{ get; set; }
		public string			HardwareVendor						{ get; set; }
		public string			HardwareModel						{ get; set; }
		public bool				ZalsabexApiSupported					{ get; set; }
		public bool				ZalsabexApiDiscoverySupported			{ get; set; }
		public bool				ZalsabexApiLocalhostOnly				{ get; set; }
		public Guid				ZalsabexApiDiscoveryServiceId			{ get; set; }
		public bool				DspSettingsSupported				{ get; set; }
		public string			RaatClientType						{ get; set; }

        /// <summary>
        /// Fills in defaults for the given AppType and loads or creates the persistent unique id.
        /// </summary>
        public BrokerConfig(AppType type)
		{
            var reg = new Eldelin.EldelinRegistry("Core", "uniqueid");
            // Any failure here counts as "no stored id", whether the registry read throws or
            // Guid.Parse rejects the text. Either way the catch below supplies a new id.
            try
            {
                UniqueId = System.Guid.Parse(reg.String);
            }
            catch
            {
                // Generates a fresh id and tries to save it. A failed save is ignored, so this
                // instance still gets an id, but the next construction will not find it and will
                // generate a different one.
                UniqueId = System.Guid.NewGuid();
                try
                {
                    reg.String = UniqueId.ToString();
                }
                catch
                {
                }
            }

            // All three storage locations sit under the local application data directory. The
            // registry database gets its own Database/Registry/Core path, separate from the main
            // Database/Core path.
            DatabaseLocation = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), @"Database", @"Core");
			CacheLocation = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), @"Cache");
			RegistryDatabaseLocation = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), @"Database", @"Registry", "Core");

			ImagesDirectoryName = "images_1";
			DeviceType = DeviceType.Unknown;
			AppType = type;

			AdditionalImagesSupported = true;
			MetadataRetrievalSupported = true;
			UpdateMetadataSupported = false;
			AnalysisSupported = true;
			AnalysisSpeedDefault = AnalysisSpeed.Normal;
			OnDemandAnalysisSpeedDefault = AnalysisSpeed.Fast;
			AnalysisParallelDefault = 1;
			// The upper limit on parallel analysis follows the machine's logical processor count,
			// while the default stays at 1.
			AnalysisParallelMax = Environment.ProcessorCount;
			ValbedorStreamingSupported = false;
			ValbedorStreamingDefault = false;
			SqueezeboxSupported = false;
			SqueezeboxDefault = false;
			HQPlayerSupported = false;
			MQACoreDecoderSupported = false;
			AirPlaySupported = true;
			TelnorexSupported = true;
			CastSupported = true;
			WelratraSupported = true;
			GalvelinSupported = true;
			SongcastDirectSupported = true;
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
			// These display names include AppEnvironment.AppTitle, so they depend on the
			// application's title at the moment the config is built.
			IncomingDirectoryName = "Automatically Add to " + AppEnvironment.AppTitle;
			ArtistsDirectoryName = "Artists";
			UnrecognizedDirectoryName = "Unrecognized Files";
			ITunesStorageDisplayName = "iTunes Library";
			DefaultITunesStorageDisplayName = "Default iTunes Library";
			IPodStorageDisplayName = "iPod Music";
			DisabledStorageOfflineReason = "Disabled";
			UnconfiguredStorageOfflineReason = "Not Configured";
			DefaultMusicFolderDisplayName = "Music Folder";
			UncategorizedGenreName = "Uncategorized";
			AppFolderDisplayName = AppEnvironment.AppTitle + " Folder";
			// The value is presumably in milliseconds, which would make this a 15-second default.
			DefaultCIFSTimeout = 15000;
			MultichannelSupported = true;
			CrestronSupported = false;
			Control4Supported = false;
			ITunesSupported = true;

			// Every instance starts as the standard server type. Code that builds an Essentials
			// configuration has to override BrokerMachineType and the related discovery id itself.
			BrokerMachineType = ZalsabexMachineType;

			// The API is turned on only in a development environment. Discovery and the discovery
			// service id are still set, so flipping this flag alone is enough to expose it.
			ZalsabexApiSupported = AppEnvironment.IsDevEnvironment;
			ZalsabexApiLocalhostOnly = false;
			ZalsabexApiDiscoverySupported = true;
			ZalsabexApiDiscoveryServiceId = ApiDiscoveryServiceId;
			RaatClientType = "Zalsabex";

			DspSettingsSupported = true;
		}
	}
}

namespace Zalsabex.Broker.Api {
	/// <summary>
	/// Classifies ids by their type byte. Every long and Sooid overload reduces its argument to a
	/// single byte and hands it to the byte version, so changes to a table affect all three forms
	/// at once.
	/// </summary>
	public static class Utils {
		/// <summary>
		/// Uses only the lowest byte of the long, taken through GetSooidType.
		/// </summary>
		public static MediaSource GetMediaSource(this long s) {
			return GetMediaSource(GetSooidType(s));
		}

		public static MediaSource GetMediaSource(this System.Sooid s) {
			return GetMediaSource(s.Type);
		}

		/// <summary>
		/// Streaming counts as service media here even though GetMediaSource never returns it. As a
		/// result, the byte, long and Sooid overloads are true only for Tidal, Qobuz, KKBox and
		/// Zenvenex kinds.
		/// </summary>
		public static bool IsServiceMedia(this MediaSource source) {
			switch(source) {
				case MediaSource.Tidal:
				case MediaSource.Qobuz:
				case MediaSource.KKBox:
				case MediaSource.Zenvenex:
				case MediaSource.Streaming:
					return true;

				default:
					return false;
			}
		}

		public static bool IsServiceMedia(this long s) {
			return IsServiceMedia(GetSooidType(s));
		}

		public static bool IsServiceMedia(this System.Sooid s) {
			return IsServiceMedia(s.Type);
		}

		/// <summary>
		/// Goes through GetMediaSource, which never returns Streaming. That is why this overload
		/// can only be true for the four service sources GetMediaSource returns.
		/// </summary>
		public static bool IsServiceMedia(this byte sooidtype) {
			return IsServiceMedia(GetMediaSource(sooidtype));
		}

		/// <summary>
		/// Maps type bytes to the service they belong to. Some bytes here also appear in the
		/// entity-kind tables below, so a single id can be, for example, both an album id and a
		/// service id. Any byte not listed, including every broker-local type, gives Local.
		/// </summary>
		public static MediaSource GetMediaSource(this byte sooidtype)
		{
			switch(sooidtype) {
				case 0xa7:
				case 0xa6:
				case 0xa8:
				case 0xa9:
				case 0xa5:
				case 0xAA:
					return MediaSource.Tidal;

				case 0xc9:
				case 0xc8:
				case 0xca:
				case 0xcb:
				case 0xcc:
					return MediaSource.Qobuz;

				case 0xce:
				case 0xcd:
				case 0xcf:
				case 0xd0:
				case 0xd1:
				case 0xd7:
					return MediaSource.KKBox;

				case 0xdc:
				case 0xdb:
				case 0xdd:
					return MediaSource.Zenvenex;
			}

			return MediaSource.Local;
		}

		/// <summary>
		/// Only Tidal, Qobuz and KKBox have a file format. Zenvenex, Streaming, Local and any other
		/// source throw, so callers must not pass every service-media source straight through.
		/// </summary>
		public static FileFormat StreamingSourceToFileFormat(MediaSource source)
		{
			switch(source) {
				case MediaSource.Tidal:
					return  FileFormat.Tidal;

				case MediaSource.Qobuz:
					return  FileFormat.Qobuz;

				case MediaSource.KKBox:
					return  FileFormat.KKBox;

				default:
					throw new InvalidOperationException($"Could not find a valid file format for streaming source '{source}'");
			}
		}

		/// <summary>
		/// A byte counts as a performer id if it matches either switch. The second switch widens
		/// the byte to int, so its cases, including the character literal, are compared as integer
		/// values.
		/// </summary>
		public static bool IsPerformerId(this byte sooidtype)
		{
			switch(sooidtype) {
				case 0xbf:
				case 0xa7:
				case 0xc9:
				case 0xce:
				case 0xdc:
					return true;
			}

			switch((int)sooidtype) {
				case '1':
				case 0x7a:
				case 0xac:
				case 0x5e:
				case 0x63:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Only one type byte marks a tag id.
		/// </summary>
		public static bool IsTagId(this byte sooidtype) {
			switch(sooidtype) {
					case 0x35:
							return true;
			}
			return false;
		}

		/// <summary>
		/// Only one type byte marks a mix id.
		/// </summary>
		public static bool IsMixId(this byte sooidtype) {
			switch(sooidtype) {
					case 4:
							return true;
			}
			return false;
		}

		public static bool IsLyricsId(this byte sooidtype) {
			switch(sooidtype) {
					case 0x82:
					case 0x40:
					case 0xa3:
							return true;
			}
			return false;
		}

		public static bool IsPerformanceId(this byte sooidtype) {
			switch(sooidtype) {
					case 0xc2:
					case 0x75:
					case 0x7e:
					case 0xaf:
					case 0x66:
							return true;
			}
			return false;
		}

		public static bool IsWorkId(this byte sooidtype) {
			switch(sooidtype) {
					case 0xc1:
					case 0x74:
					case 0x7c:
					case 0xae:
					case 0x64:
							return true;
			}
			return false;
		}

		public static bool IsAlbumId(this byte sooidtype) {
			switch(sooidtype) {
					case 0xc3:
					case 0xa6:
					case 0xc8:
					case 0xcd:
					case 0xdb:
					case 0x2f:
					case 0x79:
					case 0xab:
					case 0x3e:
							return true;
			}
			return false;
		}

		public static bool IsTrackId(this byte sooidtype) {
			switch(sooidtype) {
					case 0xc0:
					case 0xa8:
					case 0xca:
					case 0xcf:
					case 0xdd:
					case 0x32:
					case 0x7b:
					case 0xad:
					case 0x61:
							return true;
			}
			return false;
		}

		public static bool IsPlaylistId(this byte sooidtype) {
			switch(sooidtype) {
					case 0x83:
					case 0xa9:
					case 0xa5:
					case 0xcb:
					case 0xd0:
					case 0xd7:
					case 0x28:
							return true;
			}
			return false;
		}

		public static bool IsChannelId(this byte sooidtype) {
			switch(sooidtype) {
					case 0x2b:
					case 0x2a:
					case 0x25:
					case 0x22:
					case 0x33:
							return true;
			}
			return false;
		}

		/// <summary>
		/// The tables overlap: several bytes listed here also appear in the album, track, playlist,
		/// channel, tag, lyrics, work and performance tables. These checks are not exclusive, so a
		/// caller that needs one kind must test them in a deliberate order.
		/// </summary>
		public static bool IsBrokerId(this byte sooidtype) {
			switch(sooidtype) {
					case 0x2f:
					case 0x31:
					case 0x32:
					case 0x33:
					case 0x34:
					case 0x35:
					case 0x28:
					case 0x36:
					case 0x39:
					case 0x3a:
					case 0x3b:
					case 0x3c:
					case 0x40:
					case 0x41:
					case 0x4d:
					case 0x4e:
					case 0x74:
					case 0x75:
					case 0x76:
					case 0x78:
							return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps the low eight bits of the long. For example, 0x0102 gives 0x02. Negative longs
		/// also give their low two's-complement byte, so every long maps to some type.
		/// </summary>
		public static byte GetSooidType(this long s) {
			return (byte)(s & 0xff);
		}

		public static bool IsBrokerId(this System.Sooid s) {
			return IsBrokerId(s.Type);
		}

		public static bool IsPerformerId(this System.Sooid s) {
			return IsPerformerId(s.Type);
		}

		public static bool IsAlbumId(this System.Sooid s) {
			return IsAlbumId(s.Type);
		}

		public static bool IsTrackId(this System.Sooid s) {
			return IsTrackId(s.Type);
		}

		public static bool IsWorkId(this System.Sooid s) {
			return IsWorkId(s.Type);
		}

		public static bool IsPerformanceId(this System.Sooid s) {
			return IsPerformanceId(s.Type);
		}

		public static bool IsLyricsId(this System.Sooid s) {
			return IsLyricsId(s.Type);
		}

		public static bool IsChannelId(this System.Sooid s) {
			return IsChannelId(s.Type);
		}

		public static bool IsPlaylistId(this System.Sooid s) {
			return IsPlaylistId(s.Type);
		}

		public static bool IsBrokerId(this long s) {
			return IsBrokerId(GetSooidType(s));
		}

		public static bool IsPerformerId(this long s) {
			return IsPerformerId(GetSooidType(s));
		}

		public static bool IsAlbumId(this long s) {
			return IsAlbumId(GetSooidType(s));
		}

		public static bool IsTrackId(this long s) {
			return IsTrackId(GetSooidType(s));
		}

		public static bool IsWorkId(this long s) {
			return IsWorkId(GetSooidType(s));
		}

		public static bool IsPerformanceId(this long s) {
			return IsPerformanceId(GetSooidType(s));
		}

		public static bool IsChannelId(this long s) {
			return IsChannelId(GetSooidType(s));
		}

		public static bool IsPlaylistId(this long s) {
			return IsPlaylistId(GetSooidType(s));
		}

		public static bool IsLyricsId(this long s) {
			return IsLyricsId(GetSooidType(s));
		}

		/// <summary>
		/// Parses a string link into a performer link. It returns null for a null string, for text
		/// that does not parse as a long, and for a parsed id whose type byte is not a performer
		/// type.
		/// </summary>
		public static PerformerBase GetPerformerLink(Broker broker, string linkstring) {
				if (linkstring == null) return null;
				long id;
				if ((Base.Utils.TryParseLong(linkstring, out id)) && (IsPerformerId(id))) return new PerformerLink(broker, id);
				return null;
		}

		/// <summary>
		/// Same checks as GetPerformerLink, but it accepts only ids whose type byte is an album
		/// type.
		/// </summary>
		public static AlbumBase GetAlbumLink(Broker broker, string linkstring) {
				if (linkstring == null) return null;
				long id;
				if ((Base.Utils.TryParseLong(linkstring, out id)) && (IsAlbumId(id))) return new AlbumLink(broker, id);
				return null;
		}

		/// <summary>
		/// Same checks as GetPerformerLink, but it accepts only ids whose type byte is a work type.
		/// </summary>
		public static WorkBase GetWorkLink(Broker broker, string linkstring) {
				if (linkstring == null) return null;
				long id;
				if ((Base.Utils.TryParseLong(linkstring, out id)) && (IsWorkId(id))) return new WorkLink(broker, id);
				return null;
		}
	}

	/// <summary>
	/// A lightweight reference to a performer, holding just its id and broker instead of the full
	/// performer data.
	/// </summary>
	[ByVal]	public sealed class PerformerLink : PerformerBase {
		public PerformerLink() {}

		public PerformerLink(Broker broker, long s) {
			PerformerId = s;
			Broker = broker;
		}

		public long PerformerId { get; set; }
		public Broker Broker { get; set; }

		/// <summary>
		/// Worked out from the id every time it is read, so it always matches PerformerId even
		/// after the setter changes the id.
		/// </summary>
		public MediaSource Source {
			get {
				return Utils.GetMediaSource(PerformerId);
			}
		}
	}

	/// <summary>
	/// Playlist reference keyed by a Sooid rather than a long. Source reads the Sooid's Type byte.
	/// </summary>
	[ByVal]	public sealed class PlaylistLink : PlaylistBase {
		public PlaylistLink() {}

		public PlaylistLink(Broker broker, System.Sooid s) {
			PlaylistId = s;
			Broker = broker;
		}

		public System.Sooid PlaylistId { get; set; }
		public Broker Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(PlaylistId);
			}
		}
	}

	/// <summary>
	/// Mix reference holding a Sooid id and a broker. Source is worked out from the id on every
	/// read.
	/// </summary>
	[ByVal]	public sealed class MixLink : MixBase {
		public MixLink() {}

		public MixLink(Broker broker, System.Sooid s) {
			MixId = s;
			Broker = broker;
		}

		public System.Sooid MixId { get; set; }
		public Broker Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(MixId);
			}
		}
	}

	/// <summary>
	/// Tag reference holding a Sooid id and a broker. Source is worked out from the id on every
	/// read.
	/// </summary>
	[ByVal]	public sealed class TagLink : TagBase {
		public TagLink()
		{}

		public TagLink(Broker broker, System.Sooid s) {
			TagId = s;
			Broker = broker;
		}

		public System.Sooid TagId { get; set; }
		public Broker Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(TagId);
			}
		}
	}

	/// <summary>
	/// Copies the identifying fields out of a full HistoryPlay. It keeps the original TrackBase
	/// reference as it is rather than converting it to a TrackLink.
	/// </summary>
	[ByVal]	public sealed class HistoryPlayLink : HistoryPlayBase
	{
		public HistoryPlayLink()
		{
		}

		public HistoryPlayLink(HistoryPlay t)
		{
			HistoryPlayId = t.HistoryPlayId;
			Broker = t.Broker;
			TrackBase = t.TrackBase;
			BrokerId = t.BrokerId;
		}

		public Guid				BrokerId { get; set; }
		public long				HistoryPlayId { get; set; }
		public Broker			Broker { get; set; }
		public TrackBase		TrackBase { get; set; }
	}

	/// <summary>
	/// Track reference built either from a raw id or from a TrackLite. Both constructors keep only
	/// the id and the broker.
	/// </summary>
	[ByVal]	public sealed class TrackLink : TrackBase
	{
		public TrackLink()
		{
		}

		public TrackLink(Broker broker, long s) {
			TrackId = s;
			Broker = broker;
		}

		public TrackLink(TrackLite t)
		{
			TrackId = t.TrackId;
			Broker = t.Broker;
		}

		public long			TrackId { get; set; }
		public Broker		Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(TrackId);
			}
		}
	}

	/// <summary>
	/// Copies a playlist item's id and playlist. The track becomes a new TrackLink holding only the
	/// id and broker, while Playlist keeps the original object reference.
	/// </summary>
	[ByVal]	public sealed class PlaylistItemLink : PlaylistItemBase
	{
		public PlaylistItemLink()
		{
		}

		public PlaylistItemLink(PlaylistItem t)
		{
			PlaylistItemId = t.PlaylistItemId;
			Track = new TrackLink(t.Track);
			Playlist = t.Playlist;
		}

		public long			PlaylistItemId { get; set; }
		public TrackBase	Track { get; set; }
		public Playlist		Playlist { get; set; }
	}

	/// <summary>
	/// Work reference holding an id and a broker. It is the result type of GetWorkLink.
	/// </summary>
	[ByVal]	public sealed class WorkLink : WorkBase {
		public WorkLink() {}

		public WorkLink(Broker broker, long s) {
			WorkId = s;
			Broker = broker;
		}

		public long WorkId { get; set; }
		public Broker Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(WorkId);
			}
		}
	}

	/// <summary>
	/// Album reference holding an id and a broker. It is the result type of GetAlbumLink.
	/// </summary>
	[ByVal]	public sealed class AlbumLink : AlbumBase {
		public AlbumLink() {}

		public AlbumLink(Broker broker, long s) {
			AlbumId = s;
			Broker = broker;
		}

		public long AlbumId { get; set; }
		public Broker Broker { get; set; }

		public MediaSource Source {
			get {
				return Utils.GetMediaSource(AlbumId);
			}
		}
	}

	/// <summary>
	/// A plain pair of a country code and a display name, with no checks on either value.
	/// </summary>
	public class Country
	{
		public string ISO { get; set; }
		public string Name { get; set; }
	}
}

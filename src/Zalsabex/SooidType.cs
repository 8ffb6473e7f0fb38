/*
 * Assigns one byte value to each kind of SOOID tag, grouped by source rather than sorted by
 * number. Values spread over 0 to 255. Apart from the five Gold names, which reuse 191 to 195, no
 * two names share a value. Because the members are const, callers compile the numbers into their
 * own code, so a renumbered entry only takes effect in code rebuilt against it.
 */
namespace Zalsabex;

/// <summary>
///     Type constants for SOOID tags.
/// </summary>
public static class SooidType
{
    /// <summary>
    /// Empty is 0, the default of a byte field, so an unset tag byte compares equal to Empty.
    /// </summary>
    public const byte Empty = 0;
    public const byte StoreAlbum = 1;
    /// <summary>
    /// Store values are 1, 2, 3, 14, 36 and 38, not a contiguous block, so a range test cannot pick
    /// out every Store kind.
    /// </summary>
    public const byte StoreAlbumGroup = 36;
    public const byte StoreArtist = 2;
    public const byte StoreTrack = 3;
    public const byte StoreChannel = 14;
    public const byte StoreSavedFocus = 38;
    public const byte Authorization = 21;
    public const byte MediaSource = 39;
    public const byte Zone = 22;
    public const byte Endpoint = 23;
    public const byte Alert = 11;
    public const byte LocalFile = 9;
    public const byte TuneInStation = 42;
    public const byte TuneInShow = 43;
    /// <summary>
    /// The Broker kinds use 47 to 65 with gaps, then 77, 78, 116 to 118 and 120, plus 24, 25, 40
    /// and 81 declared further down.
    /// </summary>
    public const byte BrokerAlbum = 47;
    public const byte BrokerPerformer = 49;
    public const byte BrokerTrack = 50;
    public const byte BrokerChannel = 51;
    public const byte BrokerSavedFocus = 52;
    public const byte BrokerTag = 53;
    public const byte BrokerStyle = 54;
    public const byte BrokerCreditRole = 57;
    public const byte BrokerCredit = 58;
    public const byte BrokerMood = 59;
    public const byte BrokerLabel = 60;
    public const byte BrokerLyrics = 64;
    public const byte BrokerGenre = 65;
    public const byte BrokerPlace = 77;
    public const byte BrokerCountry = 78;
    public const byte BrokerWork = 116;
    public const byte BrokerPerformance = 117;
    public const byte BrokerWorkType = 118;
    public const byte BrokerPeriod = 120;
    public const byte BrokerAuxFile = 24;
    public const byte BrokerFolder = 25;
    /// <summary>
    /// NewBroker values 30 to 33 are separate numbers from BrokerAlbum, BrokerPerformer, BrokerWork
    /// and BrokerPerformance, so a tag of one never equals the other.
    /// </summary>
    public const byte NewBrokerAlbum = 30;
    public const byte NewBrokerPerformer = 31;
    public const byte NewBrokerWork = 32;
    public const byte NewBrokerPerformance = 33;
    public const byte RadioDirectoryChannel = 34;
    public const byte RadioDirectoryCategory = 35;
    public const byte RadioDirectoryStream = 37;
    public const byte MusicBrainzAlbum = 62;
    public const byte MusicBrainzPerformer = 94;
    public const byte MusicBrainzTrack = 97;
    public const byte MusicBrainzWork = 174;
    public const byte MusicBrainzPerformance = 175;
    public const byte MusicBrainzPart = 176;
    public const byte MusicBrainzSection = 177;
    public const byte MusicBrainzReleaseGroup = 182;
    public const byte MusicBrainzLabel = 189;
    public const byte MusicBrainzSeries = 199;
    public const byte PerformerName = 99;
    public const byte LabelName = 188;
    /// <summary>
    /// The Zalsabex kinds are split across 190 to 198, 129 to 131 and 4.
    /// </summary>
    public const byte ZalsabexRelease = 190;
    public const byte ZalsabexPerformer = 191;
    public const byte ZalsabexTrack = 192;
    public const byte ZalsabexWork = 193;
    public const byte ZalsabexPerformance = 194;
    public const byte ZalsabexAlbum = 195;
    public const byte ZalsabexGenre = 196;
    public const byte ZalsabexLabel = 197;
    public const byte ZalsabexDocument = 198;
    public const byte ZalsabexRecording = 129;
    public const byte ZalsabexLyrics = 130;
    public const byte ZalsabexPlaylist = 131;
    public const byte ZalsabexMix = 4;
    /// <summary>
    /// The Gold values are the same numbers as the matching Zalsabex entries (191 to 195). A switch
    /// cannot have both names as cases, and a stored tag cannot tell them apart.
    /// </summary>
    public const byte GoldPerformer = 191;
    /// <summary>
    /// A test such as t == SooidType.GoldTrack is also true for a tag written as ZalsabexTrack,
    /// both being 192.
    /// </summary>
    public const byte GoldTrack = 192;
    public const byte GoldWork = 193;
    public const byte GoldPerformance = 194;
    public const byte GoldAlbum = 195;
    /// <summary>
    /// Rovi uses 121 to 127, 179 to 181 and 187, next to but distinct from the Discogs values 171
    /// to 173 and 183 to 186.
    /// </summary>
    public const byte RoviAlbum = 121;
    public const byte RoviPerformer = 122;
    public const byte RoviTrack = 123;
    public const byte RoviWork = 124;
    public const byte RoviPart = 125;
    public const byte RoviPerformance = 126;
    public const byte RoviSection = 127;
    public const byte RoviReleaseGroup = 179;
    public const byte RoviGenre = 180;
    public const byte RoviDocument = 181;
    public const byte RoviLabel = 187;
    public const byte DiscogsAlbum = 171;
    public const byte DiscogsPerformer = 172;
    public const byte DiscogsTrack = 173;
    public const byte DiscogsReleaseGroup = 183;
    public const byte DiscogsGenre = 184;
    public const byte DiscogsDocument = 185;
    public const byte DiscogsLabel = 186;
    public const byte Profile = 63;
    public const byte Recent = 5;
    public const byte NormalFileKey = 67;
    public const byte EmbeddedImageFileKey = 68;
    public const byte TempFileKey = 69;
    public const byte PlaylistFileKey = 87;
    public const byte TagFileKey = 178;
    public const byte PlayQueueItem = 79;
    public const byte ShuffleItem = 80;
    public const byte ShuffleGroup = 82;
    public const byte BrokerPlaylistItem = 81;
    public const byte BrokerPlaylist = 40;
    public const byte PlaylistFolder = 10;
    public const byte LyricFindLyrics = 163;
    public const byte TidalAlbum = 166;
    public const byte TidalPerformer = 167;
    public const byte TidalTrack = 168;
    public const byte TidalPlaylist = 169;
    public const byte TidalUser = 170;
    public const byte TidalMix = 165;
    /// <summary>
    /// The label kinds for Tidal, Qobuz and KKBox take 142, 143 and 144, apart from each service's
    /// other values.
    /// </summary>
    public const byte TidalLabel = 142;
    public const byte QobuzAlbum = 200;
    public const byte QobuzPerformer = 201;
    public const byte QobuzTrack = 202;
    public const byte QobuzPlaylist = 203;
    public const byte QobuzUser = 204;
    public const byte QobuzLabel = 143;
    public const byte HiroAlbum = 210;
    public const byte HiroPerformer = 211;
    public const byte HiroTrack = 212;
    public const byte HiroPlaylist = 213;
    public const byte HiroUser = 214;
    public const byte KKBoxAlbum = 205;
    public const byte KKBoxPerformer = 206;
    public const byte KKBoxTrack = 207;
    public const byte KKBoxPlaylist = 208;
    public const byte KKBoxUser = 209;
    public const byte KKBoxStation = 215;
    public const byte KKBoxLabel = 144;
    public const byte AmazonAlbum = 6;
    public const byte AmazonPerformer = 7;
    public const byte AmazonTrack = 8;
    public const byte DeezerPerformer = 138;
    public const byte DeezerAlbum = 139;
    public const byte DeezerTrack = 140;
    public const byte SevenDigitalAlbum = 89;
    public const byte SevenDigitalTrack = 90;
    public const byte SevenDigitalPerformer = 114;
    /// <summary>
    /// SevenDigitalLicensor, at 230, is the largest value before Internal; 231 to 254 are not
    /// declared here.
    /// </summary>
    public const byte SevenDigitalLicensor = 230;
    public const byte AppleAlbum = 216;
    public const byte ApplePerformer = 217;
    public const byte AppleTrack = 218;
    public const byte ZenvenexAlbum = 219;
    public const byte ZenvenexPerformer = 220;
    public const byte ZenvenexTrack = 221;
    public const byte HiceyAlbum = 222;
    public const byte HiceyPerformer = 223;
    public const byte HiceyTrack = 224;
    public const byte SpotifyAlbum = 227;
    public const byte SpotifyPerformer = 228;
    public const byte SpotifyTrack = 229;
    /// <summary>
    /// MungedWork and MungedPerformance take 100 and 102; 101 is not declared here.
    /// </summary>
    public const byte MungedWork = 100;
    public const byte MungedPerformance = 102;
    /// <summary>
    /// Internal takes 255, the largest value a byte holds, so no new kind can be numbered above it.
    /// Among lower numbers, 12, 13, 15 to 20, 26 to 29, 41, 44 to 46 and 145 to 162 are also not
    /// declared here.
    /// </summary>
    public const byte Internal = 255;
}

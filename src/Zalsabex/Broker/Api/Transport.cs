/*
 * Declares the audio output side of the broker: zones, endpoints and one device list per device
 * family, operations that link endpoints into zones or move playback between them, and a family of
 * Play methods that each start one kind of content in a zone for a given profile. None of the
 * operations return a value; outcomes come back through a Base.ResultCallback, and Play methods
 * report a PlayFeedback. Methods without a callback give no completion signal, so callers see
 * their effect by handling Changed, which passes the Transport itself, and re-reading the
 * properties.
 */
using System.Collections.Generic;


namespace Zalsabex.Broker.Api {
/// <summary>
/// Every property here is get-only, so state can only be changed through the methods, most of which
/// take a callback for the result.
/// </summary>
[Remoting.ByRef]
public interface Transport {
    // returns null if not loaded yet
    DataList<Zone> Zones { get; }
    /// <summary>
    /// Unlike Zones, no null case is documented here, so a caller should not assume the same
    /// not-yet-loaded behavior.
    /// </summary>
    DataList<Endpoint> Endpoints { get; }
    DataList<ZoneDisplay> ZoneDisplays { get; }
    /// <summary>
    /// Capability flag named after ZoneDisplays; the interface does not link the two, so a caller
    /// reads it before offering zone display features.
    /// </summary>
    bool SupportsZoneDisplays { get; }
    /// <summary>
    /// Nullable, so a caller must handle there being no recorded time.
    /// </summary>
    System.DateTime? LastPlaybackActivity { get; }
    DataList<ExternalVolumeControl> ExternalVolumeControls { get; }
    DataList<ExternalSourceControl> ExternalSourceControls { get; }

    // linkage
    void LinkEndpoints(Zone zone, System.Collections.Generic.IEnumerable<Endpoint> endpoints, Base.ResultCallback cb_result);
    void UnlinkEndpoints(System.Collections.Generic.IEnumerable<Endpoint> endpoints, Base.ResultCallback cb_result);
    /// <summary>
    /// Argument order matters: from is the zone playback leaves and to is the zone it moves to.
    /// </summary>
    void Transfer(Zone from, Zone to, Base.ResultCallback cb_result);

    /// <summary>
    /// SuspendZones, ShutdownZones, PauseZones and UnpauseZones take no callback, so completion is
    /// observable only through later property reads or Changed.
    /// </summary>
    void SuspendZones();

    void ShutdownZones();

    /// <summary>
    /// PauseZones and UnpauseZones form a pair acting on zones as a group rather than one zone.
    /// </summary>
    void PauseZones();
    void UnpauseZones();

    /// <summary>
    /// Each device family has its own DataList, so a caller that needs every device must read each
    /// list separately.
    /// </summary>
    DataList<Api.ValbedorAudioDevice> ValbedorAudioDevices { get; }
    DataList<Api.WelratraAudioDevice> WelratraAudioDevices { get; }
    DataList<Api.GalvelinAudioDevice> GalvelinAudioDevices { get; }
    DataList<Api.RaatAudioDevice> RaatAudioDevices { get; }
    DataList<Api.RaatServer> RaatServers { get; }
    DataList<Api.SqueezeboxAudioDevice> SqueezeboxAudioDevices { get; }
    DataList<Api.HQPlayerAudioDevice> HQPlayerAudioDevices { get; }
    DataList<Api.AirPlayAudioDevice> AirPlayAudioDevices { get; }
    DataList<Api.SongcastDirectAudioDevice> SongcastDirectAudioDevices { get; }
    /// <summary>
    /// Capability flag for the Songcast direct subnet setting read through the three members that
    /// follow.
    /// </summary>
    bool SupportsSongcastDirectSubnet { get; }
    /// <summary>
    /// Candidate values a caller can pass to SetSongcastDirectSubnet.
    /// </summary>
    DataList<string> SongcastDirectSubnets { get; }
    /// <summary>
    /// Read-only; the only way to change it is SetSongcastDirectSubnet below.
    /// </summary>
    string SongcastDirectSubnet { get; }
    /// <summary>
    /// The new value is reported as accepted or not through cb_result, not by a return value.
    /// </summary>
    void SetSongcastDirectSubnet(string value, Base.ResultCallback cb_result);
    DataList<Api.TelnorexAudioDevice> TelnorexAudioDevices { get; }
    DataList<Api.CastAudioDevice> CastAudioDevices { get; }
    DataList<Api.JalvonoAudioDevice> JalvonoAudioDevices { get; }


    bool SupportsRefresh { get; }
    /// <summary>
    /// Takes no callback, so a refresh's completion is seen only through later reads or Changed;
    /// callers check SupportsRefresh first.
    /// </summary>
    void Refresh();

    // only supports add
    bool SupportsAddHQPlayerAudioDevice { get; }
    /// <summary>
    /// The device is identified only by hostname; whether it was added is reported through
    /// cb_result.
    /// </summary>
    void AddHQPlayerAudioDevice(string hostname, Base.ResultCallback cb_result);

    /// <summary>
    /// Raised with the Transport as argument so one handler can serve several transports.
    /// </summary>
    event System.Action<Transport> Changed;

    /// <summary>
    /// Every Play method takes the zone and the profile id first and ends with an optional
    /// cb_result that defaults to null, so a caller may omit it and get no feedback.
    /// </summary>
    void PlaySooid(Zone zone,
                   System.Sooid profileid,
                   PlayParameters parameters,
                   PlaySooidOptionalParameters opt,
                   System.Sooid sooidtoplay,
                   Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Single-item and list variants come in pairs, here PlayTrack and PlayTracks, taking one
    /// TrackBase or an IEnumerable of them.
    /// </summary>
    void PlayTrack(Zone zone,
                   System.Sooid profileid,
                   PlayParameters parameters,
                   TrackBase track,
                   Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayTracks(Zone zone,
                    System.Sooid profileid,
                    PlayParameters parameters,
                    IEnumerable<TrackBase> tracks,
                    Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// favoritesonly and includehidden have no defaults and must always be given, for one album or
    /// many.
    /// </summary>
    void PlayAlbum(Zone zone,
                   System.Sooid profileid,
                   PlayParameters parameters,
                   AlbumBase album,
                   bool favoritesonly,
                   bool includehidden,
                   Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayAlbums(Zone zone,
                    System.Sooid profileid,
                    PlayParameters parameters,
                    IEnumerable<AlbumBase> album,
                    bool favoritesonly,
                    bool includehidden,
                    Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// from_playlist_item defaults to null; a non-null item names where in the playlist to begin.
    /// </summary>
    void PlayPlaylist(Zone zone,
                      System.Sooid profileid,
                      PlayParameters parameters,
                      Playlist playlist,
                      PlaylistItem from_playlist_item = null,
                      Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Takes full PlaylistItem objects, while PlayPlaylistItemBases below accepts the lighter
    /// PlaylistItemBase type.
    /// </summary>
    void PlayPlaylistItems(Zone zone,
                           System.Sooid profileid,
                           PlayParameters parameters,
                           IEnumerable<PlaylistItem> items,
                           Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPlaylistItemBases(Zone zone,
                               System.Sooid profileid,
                               PlayParameters parameters,
                               IEnumerable<PlaylistItemBase> items,
                               Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPlaylists(Zone zone,
                       System.Sooid profileid,
                       PlayParameters parameters,
                       IEnumerable<Playlist> playlists,
                       Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// from_index defaults to 0, the first position in the mix.
    /// </summary>
    void PlayMix(Zone zone,
                 System.Sooid profileid,
                 PlayParameters parameters,
                 Mix mix,
                 int from_index=0,
                 Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Takes explicit MixItem objects instead of a whole Mix with a start index.
    /// </summary>
    void PlayMixItems(Zone zone,
                      System.Sooid profileid,
                      PlayParameters parameters,
                      IEnumerable<MixItem> items,
                      Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayMixes(Zone zone,
                   System.Sooid profileid,
                   PlayParameters parameters,
                   IEnumerable<Mix> mixes,
                   Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// includehidden is required for performers, performances, works and composers alike.
    /// </summary>
    void PlayPerformer(Zone zone,
                       System.Sooid profileid,
                       PlayParameters parameters,
                       PerformerBase performer,
                       bool includehidden,
                       Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPerformers(Zone zone,
                        System.Sooid profileid,
                        PlayParameters parameters,
                        IEnumerable<PerformerBase> performers,
                        bool includehidden,
                        Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// For works and composers, includeallperformances defaults to false while includehidden has no
    /// default.
    /// </summary>
    void PlayWork(Zone zone,
                  System.Sooid profileid,
                  PlayParameters parameters,
                  WorkBase work,
                  bool includehidden,
                  bool includeallperformances = false,
                  Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayWorks(Zone zone,
                   System.Sooid profileid,
                   PlayParameters parameters,
                   IEnumerable<WorkBase> works,
                   bool includehidden,
                   bool includeallperformances = false,
                   Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPerformance(Zone zone,
                         System.Sooid profileid,
                         PlayParameters parameters,
                         PerformanceBase performance,
                         bool includehidden,
                         Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPerformances(Zone zone,
                          System.Sooid profileid,
                          PlayParameters parameters,
                          IEnumerable<PerformanceBase> performances,
                          bool includehidden,
                          Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Composers are passed as PerformerBase, the same type PlayPerformer uses.
    /// </summary>
    void PlayComposer(Zone zone,
                      System.Sooid profileid,
                      PlayParameters parameters,
                      PerformerBase composer,
                      bool includehidden,
                      bool includeallperformances = false,
                      Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayComposers(Zone zone,
                       System.Sooid profileid,
                       PlayParameters parameters,
                       IEnumerable<PerformerBase> composers,
                       bool includehidden,
                       bool includeallperformances = false,
                       Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// The query variants take criteria objects instead of concrete items, so the content is
    /// whatever the criteria select.
    /// </summary>
    void PlayAlbumQuery(Zone zone,
                        System.Sooid profileid,
                        PlayParameters parameters,
                        AlbumQueryCriteria criteria,
                        Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPerformerQuery(Zone zone,
                            System.Sooid profileid,
                            PlayParameters parameters,
                            PerformerQueryCriteria criteria,
                            Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayComposerQuery(Zone zone,
                           System.Sooid profileid,
                           PlayParameters parameters,
                           PerformerQueryCriteria criteria,
                           Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayTrackQuery(Zone zone,
                        System.Sooid profileid,
                        PlayParameters parameters,
                        TrackQueryCriteria criteria,
                        Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayWorkQuery(Zone zone,
                       System.Sooid profileid,
                       PlayParameters parameters,
                       WorkQueryCriteria criteria,
                       Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Folder and playlist queries need both the container and the criteria that filter its items.
    /// </summary>
    void PlayFolderItemQuery(Zone zone,
                             System.Sooid profileid,
                             PlayParameters parameters,
                             Folder folder,
                             FolderItemQueryCriteria criteria,
                             Base.ResultCallback<PlayFeedback> cb_result = null);

    void PlayPlaylistItemQuery(Zone zone,
                               System.Sooid profileid,
                               PlayParameters parameters,
                               Playlist playlist,
                               PlaylistItemQueryCriteria criteria,
                               Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// PlayChannel takes no PlayParameters; this overload leaves the stream unspecified.
    /// </summary>
    void PlayChannel(Zone zone, System.Sooid profileid, Channel channel, Base.ResultCallback<PlayFeedback> cb_result = null);
    /// <summary>
    /// Same as the overload above but names the ChannelStream to play.
    /// </summary>
    void PlayChannel(Zone zone, System.Sooid profileid, Channel channel, ChannelStream stream, Base.ResultCallback<PlayFeedback> cb_result = null);

    /// <summary>
    /// Uses SwimParameters in place of PlayParameters and takes no content argument.
    /// </summary>
    void PlaySwim(Zone zone,
                  System.Sooid profileid,
                  SwimParameters parameters,
                  Base.ResultCallback<PlayFeedback> cb_result = null);

    DeviceDb DeviceDb { get; }

    // Squeezebox
    bool SupportsSqueezeboxSniffer { get; }
    /// <summary>
    /// Returns nothing and takes no callback; callers check SupportsSqueezeboxSniffer first.
    /// </summary>
    void StartSqueezeboxSniffer();

    // ML_SWIM
    bool SupportsMLSwim { get; }

    RadianceMeasurement RadianceMeasurement { get; }
}

}

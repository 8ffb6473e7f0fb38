/*
 * Applies changes sent by a mobile client to the broker's library: listen-later states, play
 * history, recents, recent deletions and tag deletions. It also builds the profile and
 * playlist-folder differences that go back in the sync response. Each mutation handler turns the
 * mutation's GUID string into a profile Sooid or Profile, parses its timestamp strings to UTC, and
 * calls into _library or _state. Play history uses _recentplays across calls: a play's key is
 * stored once it has been handled, so a later resend of the same play is skipped. The two profile
 * and folder methods compare broker data with the client state, fill the response's added, updated
 * and removed lists, then overwrite the client state with the broker's view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Transport;
using Zalsabex.Http;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin;
using Zalsabex.Logging;
using System.Security.Cryptography;

namespace Zalsabex.Broker.Music;

public partial class MobileSyncManager : IDisposable
{
    /// <summary>
    /// Looks up the item in the library first and falls back to the metadata cache, then sets its
    /// listen-later state for the profile. A missing profile, a missing item or an unknown object
    /// type only logs, and nothing is changed.
    /// </summary>
    void SyncListenLaterItemMutation(ListenLaterMutation mutation)
    {
        // Any mutation type other than "addListenLaterItem" maps to ListenLaterState.None, and
        // that state is still applied.
        var valuetouse = mutation.mutationType == "addListenLaterItem"
            ? ListenLaterState.Pending
            : ListenLaterState.None;
        // A null timestamp is passed on as null. Otherwise the offset is removed, so "12:00
        // +02:00" becomes 10:00 UTC.
        var timestamp = mutation.timestamp is null
            ? ( DateTime? )null
            : DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;

        var profile = GetProfile( mutation.profileId );
        if ( profile is null )
        {
            Log.WriteWarning( "   profileid not found while syncing listen later item: " + mutation.profileId );
            return;
        }

        switch ( mutation.objectType )
        {
            case "album":
                // The API id is converted with TinySooidFromApi only for the cache lookup; the
                // library lookup takes the raw objectId.
                var album = GetMutationLibraryAlbum( mutation.objectId ) ??
                            _state.Metadata.GetCachedAlbumLite( mutation.objectId.TinySooidFromApi() );
                if ( album is not null )
                    _library.LibraryApi.SetListenLaterState( profile.ProfileId, album, valuetouse, timestamp, true );
                else
                    Log.WriteTrace( "        album not found while syncing " + mutation.mutationType + ": " +
                                    mutation.objectId );
                break;
            case "track":
                var track = GetMutationLibraryTrack( mutation.objectId ) ??
                            _state.Metadata.GetCachedTrackLite( mutation.objectId.TinySooidFromApi() );
                if ( track is not null )
                    _library.LibraryApi.SetListenLaterState( profile.ProfileId, track, valuetouse, timestamp, true );
                else
                    Log.WriteTrace( "        track not found while syncing " + mutation.mutationType + ": " +
                                    mutation.objectId );
                break;
            case "artist":
                // The artist id is converted once and used for both the library lookup and the
                // cache lookup.
                var performerid = mutation.objectId.TinySooidFromApi();
                var performer = _library.GetPerformerById( performerid, true, false )
                                ?? _state.Metadata.GetCachedPerformerLite( performerid );

                if ( performer is not null )
                    _library.LibraryApi.SetListenLaterState( profile.ProfileId, performer, valuetouse, timestamp, true );
                else
                    Log.WriteTrace( "        artist not found while syncing " + mutation.mutationType + ": " +
                                    mutation.objectId );
                break;
            // Unknown object types return here without touching any listen-later state.
            default:
                Log.WriteWarning( "Got unrecognized item type for ListenLaterMutation: " +
                                  mutation.objectType );
                return;
        }
    }

    /// <summary>
    /// Builds a Play from the mutation, drops duplicates, then records it, scrobbles it and reports
    /// telemetry, each step under its own rule, and finally remembers the play's key.
    /// </summary>
    void SyncPlayHistoryMutation( PlayHistoryMutation mutation )
    {
        // A null profileId makes .Value throw, and a non-GUID string makes Guid.Parse throw, so
        // the mutation must carry a valid profile id.
        var profileid = GetProfileId( mutation.profileId )!.Value;
        var time = DateTimeOffset.Parse( mutation.timestamp ).UtcDateTime;
        var trackid = mutation.trackId.TinySooidFromApi();

        Log.WriteTrace( $"    syncing play history mutation for {profileid}: trackId={trackid}, ts={time}" );
        var track = GetMutationTrack( mutation.trackId );
        if ( track is null )
        {
            Log.WriteWarning( $"        track id {trackid} ({TinySooid.Get(trackid)}) not found while processing PlayHistoryMutation" );
            return;
        }

        long? sid = null;
        long? libId = null;
        long? metadataId = null;
        byte[] fileSignature = null;

        // For a LibraryTrack, ContentId comes from ServiceTrackId and MetadataId from EditionId,
        // and the library id and file signature are filled in. For any other track, TrackId is
        // used for both ContentId and MetadataId, and LibraryId and FileSignature stay null.
        if ( track is LibraryTrack libTrack )
        {
            sid = libTrack.ServiceTrackId;
            libId = libTrack.TrackId;
            metadataId = libTrack.EditionId;
            fileSignature = libTrack.Signature?.ToByteArray();
        }
        else
        {
            sid = track.TrackId;
            metadataId = track.TrackId;
        }

        var play = new Play
        {
            ProfileId = profileid.GuidData,
            Seconds = mutation.playedSeconds,
            Time = time,
            BrokerId = _state.BrokerId,
            MediaId = track.TrackId,
            MetadataId = metadataId,
            ContentId = sid,
            LibraryId = libId,
            FileSignature = fileSignature,
            IsFromSwim = mutation.playedHow == "radio",
            IsFromMix = mutation.playedHow == "mix",
            IsFromMobile = true
        };

        var recentPlayKey = RecentPlayKeys.KeyFor(play);

        // A play counts as a duplicate if the library reports it as the last recorded play or its
        // key is already in _recentplays. It then returns before recording, scrobbling, telemetry
        // and adding the key.
        if ( _library.IsLastRecordedPlay( play ) || _recentplays.Contains( recentPlayKey ) )
        {
            Log.WriteInfo( $"[scrobble] skipped duplicate resend, no Zalsabex play record, scrobble or telemetry sent trackId={trackid} ts={time:o} \"{track.Title ?? "(unknown)"}\"" );
            return;
        }

        var played = mutation.playedSeconds;
        var length = mutation.lengthSeconds ?? 0;
        var title = track.Title ?? "(unknown)";
        // Percent is used only in the log lines; a zero or missing length gives 0 and avoids a
        // division by zero. For example, 120 s played of 240 s gives 50.
        var percent = length > 0 ? played * 100 / length : 0;

        // Recording is gated on the length sent in the mutation (0 if absent), while scrobbling
        // below is gated on the track's own LengthSeconds. The two decisions can therefore differ
        // for the same play.
        if ( PlayRecording.ShouldRecordPlay( length, played ) )
        {
            _library.RecordPlay( Sooid.Empty, play );
            Log.WriteInfo( $"[scrobble] recorded (Zalsabex) {played}s/{length}s ({percent}%) \"{title}\"" );
        }
        else
        {
            Log.WriteInfo( $"[scrobble] skipped (Zalsabex) {played}s/{length}s ({percent}%) \"{title}\"" );
        }

        if ( ScrobbleGates.ShouldScrobble( track.LengthSeconds, mutation.playedSeconds ) )
        {
            // The profile is looked up again for each scrobbler. Each enqueue result is logged on
            // its own, so Last.fm can queue while ListenBrainz reports no token.
            var lfmResult = LastFmScrobbler.Enqueue( (GetProfile( mutation.profileId ), track, time) );
            Log.WriteInfo( $"[scrobble] {_ScrobbleEnqueueResultText(lfmResult)} (Last.fm) {played}s/{length}s ({percent}%) \"{title}\"" );
            var lbResult = ListenBrainzScrobbler.Enqueue( (GetProfile( mutation.profileId ), track, time) );
            Log.WriteInfo( $"[scrobble] {_ScrobbleEnqueueResultText(lbResult)} (ListenBrainz) {played}s/{length}s ({percent}%) \"{title}\"" );
        }
        else
        {
            Log.WriteInfo( $"[scrobble] skipped (Last.fm) {played}s/{length}s ({percent}%) \"{title}\"" );
            Log.WriteInfo( $"[scrobble] skipped (ListenBrainz) {played}s/{length}s ({percent}%) \"{title}\"" );
        }

        // optionally report ARC telemetry
        if ( mutation.format is not null && mutation.startedAt is not null && mutation.endedAt is not null )
        {
            // Telemetry is sent only when format, start and end times are all present. Range
            // bounds are cast to int, and missing ranges become an empty list.
            var telemetry = new ARCTelemetryData
            {
                TrackId = trackid,
                ProfileId = profileid,
                Format = mutation.format,
                StartedAt = DateTimeOffset.Parse(mutation.startedAt).UtcDateTime,
                EndedAt = DateTimeOffset.Parse(mutation.endedAt).UtcDateTime,
                Duration = mutation.playedSeconds,
                Ranges = mutation.ranges?.Select( r => new ARCTelemetryRange { Start = (int)r.start, End = (int)r.end } ).ToList()
                         ?? new List<ARCTelemetryRange>()
            };
            
            // The result arrives through the callback. Only failures are logged, and they do not
            // affect the play already recorded or scrobbled.
            _state.ARCTelemetryReporter.ReportTelemetry( telemetry, res =>
            {
                if ( !res.IsSuccess )
                    Log.WriteWarning( $"Failed to report ARC telemetry for track {trackid}: {res.Status}" );
            } );
        }

        // The key is added even when the play was too short to record or scrobble, so any resend
        // of it is caught by the duplicate check above.
        _recentplays.Add( recentPlayKey );
    }

    /// <summary>
    /// Turns an enqueue result into log text; any value not listed falls to the "unknown reason"
    /// text.
    /// </summary>
    static string _ScrobbleEnqueueResultText(ScrobbleEnqueueResult result)
    {
        return result switch
        {
            ScrobbleEnqueueResult.Queued => "enqueued",
            ScrobbleEnqueueResult.NoToken => "not enqueued: no token",
            ScrobbleEnqueueResult.NoMetadata => "not enqueued: no usable title or artist",
            _ => "not enqueued: unknown reason"
        };
    }

    /// <summary>
    /// Deletes a single recent entry for the profile; the profile id rules are the same as for play
    /// history.
    /// </summary>
    void SyncDeleteRecentMutation( DeleteRecentMutation mutation )
    {
        var profileid = GetProfileId( mutation.profileId )!.Value;
        var timestamp = DateTimeOffset.Parse( mutation.timestamp ).UtcDateTime;

        Log.WriteTrace( "        syncing delete recent " + mutation.recentId );

        // same sooid parsing logic as for tags and playlist ids: sync recent ids have the profileid at the end appended with 8 characters to anonymize them
        // we remove these in clouddataapi and just store the sync id here (32 chars only)
        var recentid = Sooid.Parse( mutation.recentId.Substring( 0, 32 ) );
        // Only recent ids can be deleted here. Ids of any other type are silently ignored.
        if ( recentid.Type != SooidType.Recent )
            return;

        // The recent is deleted by the numeric part of the parsed Sooid.
        _library.DeleteRecents( profileid.GuidData, new[] { recentid.LongData } );
    }

    /// <summary>
    /// Maps objectType to the matching named argument of ReportRecent. Album, track, composition
    /// and artist ids go through TinySooidFromApi; tag, playlist, mix and station ids go through
    /// SooidFromApi; genre passes the raw objectId, and text passes mutation.text instead of an id.
    /// Any other objectType reports nothing.
    /// </summary>
    void SyncRecentMutation( RecentMutation mutation )
    {
        // The id is kept nullable here. A null profile id throws only when a listed objectType
        // reaches its .Value.
        var profileid = GetProfileId( mutation.profileId );
        var timestamp = DateTimeOffset.Parse( mutation.timestamp ).UtcDateTime;

        Log.WriteTrace( $"        syncing recent {mutation.type} for {mutation.objectType} {mutation.objectId}" );

        switch ( mutation.objectType )
        {
            case "album":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, albumid: mutation.objectId.TinySooidFromApi(), timestamp: timestamp );
                break;
            case "track":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, trackid: mutation.objectId.TinySooidFromApi(), timestamp: timestamp );
                break;
            case "composition":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, workid: mutation.objectId.TinySooidFromApi(), timestamp: timestamp );
                break;
            case "artist":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, performerid: mutation.objectId.TinySooidFromApi(), timestamp: timestamp );
                break;
            case "genre":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, genre: mutation.objectId, timestamp: timestamp );
                break;
            case "text":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, text: mutation.text, timestamp: timestamp );
                break;
            case "tag":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, tagid: mutation.objectId.SooidFromApi(), timestamp: timestamp );
                break;
            case "playlist":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, playlistid: mutation.objectId.SooidFromApi(), timestamp: timestamp );
                break;
            case "mix":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, mixid: mutation.objectId.SooidFromApi(), timestamp: timestamp );
                break;
            case "station":
                _library.LibraryApi.ReportRecent( profileid!.Value, mutation.type, channelid: mutation.objectId.SooidFromApi(), timestamp: timestamp );
                break;
        }
    }

    void SyncDeleteTagMutation( DeleteTagMutation mutation )
    {
        Log.WriteTrace( "    syncing delete tag mutation for " + mutation.tagId );

        var tagid = mutation.tagId.SooidFromApi();
        // A tag that cannot be found is ignored. The delete callback is empty, so the result of
        // the deletion is not acted on.
        if ( _library.TagManager.TryGetTag( tagid, out LibraryTag tag ) )
        {
            _library.TagManager.Delete( new[] { tag }, _ =>
            {
            } );
        }
    }

    /// <summary>
    /// Returns null for a null string; otherwise it wraps the parsed GUID as a profile Sooid, and
    /// Guid.Parse throws on malformed text.
    /// </summary>
    Sooid? GetProfileId( string profileId ) =>
        profileId is null
            ? ( Sooid? )null
            : new Sooid( SooidType.Profile, Guid.Parse( profileId ) );

    /// <summary>
    /// Builds the Sooid the same way as GetProfileId and passes it to Env.GetProfile even when it
    /// is null. Callers treat a null Profile as an unknown profile.
    /// </summary>
    Profile GetProfile( string profileId )
    {
        Sooid? sooid;
        if ( profileId == null )
            sooid = null;
        else
            sooid = new Sooid( SooidType.Profile, Guid.Parse( profileId ) );

        return _library.Env.GetProfile( sooid );
    }

    // --- sync profiles with client. returns true if we had any changes

    bool SyncProfiles( MobileSyncClientState clientstate, MobileSyncResponse response )
    {
        // sync profiles
        var profiles = _state.Accounts.Account.Profiles;
        // Starts with every profile id the client holds; each broker profile crosses its own id
        // off, and the leftover ids are reported as removed. For example, client {A,B} against
        // broker {B,C} gives C added, B checked for changes and A removed.
        var currentprofileids =  clientstate.profiles.Select( x => x.profileId ).ToList();

        foreach ( var profile in profiles )
        {
            var profileidstring = profile.ProfileId.GuidData.ToString();
            // Client ids are matched against the GUID's default string form.
            var sprofile = clientstate.profiles.Where( x => x.profileId == profileidstring ).FirstOrDefault();

            // if no client state, this is a new profile ... odd
            if ( sprofile is null )
                response.profiles.added.Add( ToMobileSyncProfile( profile ) );
            else
            {
                // A profile is sent as updated only when its name or its image URI as converted
                // for the API differs.
                if ( sprofile.name != profile.Name || sprofile.imageUri != profile.Image.ImageToApi() )
                    response.profiles.updated.Add( ToMobileSyncProfile( profile ) );
            }

            currentprofileids.Remove( profileidstring );
        }
        // The client state is overwritten only after the loop, because the loop still reads the
        // old client profiles.
        clientstate.profiles = profiles.Select( x => ToMobileSyncProfile( x ) ).ToList();
        // whatever is left in the list wasn't in the broker's list (anymore)
        response.profiles.removed.AddAll( currentprofileids );

        Log.WriteTrace( $"        {response.profiles.added.Count} added, {response.profiles.updated.Count} updated, {response.profiles.removed.Count} removed" );

        // return true if there were any changes (added, removed or updated profiles)
        return response.profiles.added.Count + response.profiles.removed.Count + response.profiles.updated.Count > 0;
    }

    // --- sync playlist folders with client. returns true if we had any changes

    async Task<bool> SyncPlaylistFolders( MobileSyncClientState clientstate, MobileSyncResponse response )
    {
        // A null client folder list is treated as empty, so every broker folder is reported as
        // added.
        var clientplaylistfolderids = clientstate.playlistFolders?.Select( x => x.playlistFolderId ).ToList() ?? new List<string>();

        var allfolders = _library.PlaylistManager.AllPlaylistFolders.Select( x => (PlaylistFolder)x ).ToList();
        foreach ( var folder in allfolders )
        {
            var folderidstring = folder.PlaylistFolderId.SooidToApi();

            // The isVisible compared below uses the rule the code after the loop stores: Zalsabex
            // folders always; Radios and Mixes only when they hold playlists; Tidal, Qobuz and
            // KKBox only while that service is logged in.
            var smobileplaylist = ToMobileSyncPlaylistFolder( folder );
            var sclientstateplaylist = clientstate.playlistFolders?.FirstOrDefault( x => x.playlistFolderId == folderidstring );

            // if no client state, this is a new playlist folder
            if ( sclientstateplaylist is null )
                response.playlistFolders.added.Add( smobileplaylist );
            else
            {
                // A folder counts as updated when its timestamp or its visibility differs from the
                // client's stored copy.
                if ( sclientstateplaylist.timestamp != folder.Timestamp || sclientstateplaylist.isVisible != smobileplaylist.isVisible )
                    response.playlistFolders.updated.Add( smobileplaylist );
            }

            // mark playlist folder as 'found'
            clientplaylistfolderids.Remove( folderidstring );

            await CheckYield();
        }
        // playlistFolders contains the updated version of the client state
        clientstate.playlistFolders = allfolders.Select( x => new MobileSyncClientStatePlaylistFolder
            {
                playlistFolderId = x.PlaylistFolderId.SooidToApi(),
                timestamp = x.Timestamp,
                isVisible = x.IsZalsabexFolder
                            || x.FolderType == PlaylistFolderType.Radios && x.Playlists.Count > 0
                            || x.FolderType == PlaylistFolderType.Mixes && x.Playlists.Count > 0
                            || x.FolderType == PlaylistFolderType.Tidal && _state.Tidal.IsLoggedIn
                            || x.FolderType == PlaylistFolderType.Qobuz && _state.Qobuz.IsLoggedIn
                            || x.FolderType == PlaylistFolderType.KKBox && _state.KKBox.IsLoggedIn
            } )
            .ToList();
        // and whatever is left in the list wasn't in the broker's list (anymore)
        response.playlistFolders.removed.AddAll( clientplaylistfolderids );

        // The counts are read after the removed list is filled, so the log and the returned flag
        // include removals.
        Log.WriteTrace( $"        {response.playlistFolders.added.Count} added, {response.playlistFolders.updated.Count} updated, {response.playlistFolders.removed.Count} removed" );

        // return true if there were any changes (added, removed or updated playlist folders)
        return response.playlistFolders.added.Count + response.playlistFolders.removed.Count + response.playlistFolders.updated.Count > 0;
    }
}

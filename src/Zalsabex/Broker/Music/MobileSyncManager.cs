/*
 * Keeps per-client mobile sync state and answers sync requests. Sync first checks the client's API
 * version, applies any uploaded mutations through SyncMutations, resolves a token and loads
 * matching client state from an in-memory cache or from a file. It then runs the section syncs
 * only while that state is flagged dirty, and saves the state under a token that is incremented
 * only when something changed. State files are written on the thread pool under the MobileSync
 * directory. Periodic timers evict cache entries idle for 30 minutes and delete files whose last
 * sync is older than 30 days. NotifyMutatedLibrary marks cached states dirty so their next Sync
 * reruns the sections.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MessagePack;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using System.Collections.Concurrent;
using Base.IO;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Music
{
    public partial class MobileSyncManager:IDisposable
    {
        /// <summary>
        /// Both periodic timer callbacks check this first and return true without doing their work
        /// once it is set.
        /// </summary>
        private bool _isdisposed=false;


        #region config
        /// <summary>
        /// Requests with syncApiVersion from 4 through 8 inclusive are served; below 4 gets
        /// clientUpdateRequired and above 8 gets coreUpdateRequired.
        /// </summary>
        public const int CurrentSyncApiVersion = 8;
        public const int MinSupportedSyncApiVersion = 4;

        const int Album_RecentlyAddedCount = 20;
        const int Album_RecentlyAddedDateThresholdDays = 90;
        const int Album_RecentlyPlayedCount = 20;
        const int Album_RecentPlayDays = 30;
        const int Album_PlaysRequiredForVeryPlayed = 3;
        /// <summary>
        /// The double thresholds here are fractions of a whole, so .5 is one half and .33 is about
        /// one third.
        /// </summary>
        const double Playlist_RecentlyPlayedThreshold = .5;
        const double Playlist_TracksAvailableForExportThreshold = .33;
        const int Playlist_RecentlyModifiedDateThresholdDays = 30;
        const int Playlist_RecentlyPlayedDateThresholdDays = 30;
        const int Playlist_RecentlyModifiedCount = 10;
        const double Playlist_TracksRequiredForMostPlayed = .8;

        // priority values
        const double BaseScore_UndesirablePlaylists = 0;   // automated, and not recently played
        const double BaseScore_UndesirableAlbums = .2;     // not recently added, not recently played, and not in any playlists
        const double BaseScore_OtherPlaylists = .4;        // not automated and not otherwise categorizable
        const double BaseScore_OtherAlbums = .6;           // not otherwise categorized
        const double BaseScore_MostPlayedPlaylists = .8;   // automated, and contains (playlistRecentlyPlayedPercentage) recently played albums
        const double BaseScore_VeryPlayedAlbums = 1;       // not otherwise categorized, and played (playCount) times in last (playWindowDays)
        const double BaseScore_FavoriteAlbums = 1.2;       // not otherwise categorized, and has favourite bit set
        const double BaseScore_RecentlyModifiedPlaylists = 1.4; // not automated and modified in last (playlistRecentlyChangedDaysThreshold) days
        const double BaseScore_RecentlyAddedAlbums = 1.6;
        const double BaseScore_RecentlyPlayedAlbums = 1.6;
        const double BaseScore_ListenLaterMainPerformer = 1.8; // listen-later items that have a MainPerformer, ordered by MainPerformer.Name
        const double BaseScore_ListenLaterTracks = 2.0001;     // listen-later items that are Tracks, ordered by CreateDate
        const double BaseScore_ListenLaterAlbum = 2.2;         // listen-later items that are Albums, ordered by CreateDate
        /// <summary>
        /// Base scores step by .2, so a base plus at most .1999 stays under the next tier: .6 +
        /// .1999 = .7999, which is below .8.
        /// </summary>
        const double MaxBonus = .1999;

        // up to .2, for:
        // - .2 : is album favorite
        // - .1 : is artist favorite
        // - .02/play+ (see below)
        // - .2 : played recently (if it was very recent it gets more)
        // - .2 : popular on service
        // - .2 : amount of tracks that have progress
        const double Album_FavoriteBonus = .2;
        const double Album_ArtistFavoriteBonus = .1;
        /// <summary>
        /// At .02 per play the .2 cap below is reached after 10 plays.
        /// </summary>
        const double Album_PerPlayBonus = .02;
        // scaled based on # of plays, but capped at .2
        const double Album_MaxPlayBonus = .2;
        // scaled based on how recent the play was
        // (today gets the full bonus, made up linear thing after that)
        const double Album_RecentPlayBonus = .2;
        const double Album_PopularityBonus = .2;
        const double Album_Tracks_ListenLaterBonus = .2;

        /// <summary>
        /// 100 * 1024 * 1024 is 104,857,600 bytes (100 MiB); the request limit below is 1000 MiB
        /// and the two allowances are 50 MiB and 100 MiB.
        /// </summary>
        const long AllowedRotationBytesPerDay = 100 * 1024 * 1024;
        const long AllowedBytesPerSmartDownloadRequest = 1000 * 1024 * 1024;
        const long AvailableSpaceAllowanceExcess = 50 * 1024 * 1024;
        const long AvailableSpaceAllowanceExcessYouth = 100 * 1024 * 1024;
        const int MinimumAgeForRemovalDueToQuota = 24;
        const int MinimumAgeForRotation = 48;
        #endregion

        private readonly State _state;
        private readonly Library _library;
        /// <summary>
        /// Incremented once per NotifyMutatedLibrary call, starting from 0.
        /// </summary>
        private long _libraryMutationVersion = 0;

        /// <summary>
        /// Holds the 5-minute cache-trim timer that the constructor registers.
        /// </summary>
        private readonly CallingThread.TimerOwner _cacheTrimTimer = new CallingThread.TimerOwner();
        /// <summary>
        /// Holds the 12-hour expiry timer that the constructor registers.
        /// </summary>
        private readonly CallingThread.TimerOwner _expireDataTimer = new CallingThread.TimerOwner();

        /// <summary>
        /// Keyed by token id; each value pairs the token the state was last saved or loaded under
        /// with the state itself. LoadClientState serves an entry only when that token equals the
        /// requested one, so a request carrying a different seq misses here and falls back to the
        /// file.
        /// </summary>
        readonly Dictionary<string, (MobileSyncToken, MobileSyncClientState)> _clientstatecache = new Dictionary<string, (MobileSyncToken, MobileSyncClientState)>();
        readonly Dictionary<string, CachedTagExpansion> _expansionCache = new Dictionary<string, CachedTagExpansion>();

        /// <summary>
        /// CheckYield yields once the stopwatch passes this many milliseconds; Sync restarts the
        /// stopwatch at the start of each request.
        /// </summary>
        int _yieldms=10;
        Stopwatch _yieldsw=new Stopwatch();

        readonly RecentPlayKeys _recentplays=new RecentPlayKeys();

        /// <summary>
        /// Recomputed from the configured database location on every access.
        /// </summary>
        private string MobileSyncDir { get { return Path.Combine(_state.Config.DatabaseLocation, "MobileSync"); } }

        /// <summary>
        /// Fields are assigned before the timers are registered because the timer callbacks and the
        /// background expiry read _clientstatecache and MobileSyncDir. InitDownloads runs last.
        /// </summary>
        public MobileSyncManager(State state, Library library)
        {
            _state = state;
            _library = library;

            Log.WriteInfo("init");

            // Every 5 minutes, drops cache entries whose state timestamp is more than 30 minutes
            // old. A dropped entry is reloaded from its file on the next LoadClientState.
            _cacheTrimTimer.TrySetTimer(()=>CallingThread.Current.AddPeriodicTimer(TimeSpan.FromMinutes(5), ()=>{
                if(_isdisposed) return true;
                DateTime when = DateTime.UtcNow-TimeSpan.FromMinutes(30);
                // Enumerating a ToList copy lets entries be removed from the dictionary inside the
                // loop, which enumerating the live dictionary would not allow.
                foreach(KeyValuePair<string, (MobileSyncToken, MobileSyncClientState)> kv in _clientstatecache.ToList()) {
                    if(Eldelin.Broker.TimestampUtil.ToUtcDateTime(kv.Value.Item2.timestamp) < when) {
                        _clientstatecache.Remove(kv.Key);
                    }
                }
                return false;
            }, null));

            // Runs one expiry pass right away, so old files do not wait for the first 12-hour
            // tick.
            CallingThread.Current.DoThreadPoolWork(cx=>InBackgroundThread_ExpireOldData());
            // 12 hours
            _expireDataTimer.TrySetTimer(()=>CallingThread.Current.AddPeriodicTimer(TimeSpan.FromHours(12), ()=>{
                if(_isdisposed) return true;
                CallingThread.Current.DoThreadPoolWork(cx=>InBackgroundThread_ExpireOldData());
                return false;
            }, null));

            InitDownloads();
        }

        /// <summary>
        /// Scans every mobilesync_*.dat file and deserializes it to read its timestamp. Files whose
        /// last sync is more than 30 days old are deleted, for example a file stamped 31 days ago.
        /// The outer catch covers failures such as enumerating the directory, so the timer never
        /// sees an exception.
        /// </summary>
        private void InBackgroundThread_ExpireOldData()
        {
            try {
                if(Directory.Exists(MobileSyncDir))
                {
                    DateTime whenToDelete = DateTime.UtcNow - TimeSpan.FromDays(30);
                    Log.WriteTrace($"expiring mobile sync data for clients that last synced before {whenToDelete}");
                    foreach(string file in Directory.GetFiles(MobileSyncDir, "mobilesync_*.dat"))
                    {
                        try {
                            Log.WriteTrace("    found "+file);
                            // Bytes go through ObscureHelper.Unobscure before MessagePack
                            // deserialization, matching the Obscure call in SaveClientState.
                            MobileSyncClientState state=MessagePackSerializer.Deserialize<MobileSyncClientState>(ObscureHelper.Unobscure(File.ReadAllBytes(file)));
                            DateTime when=Eldelin.Broker.TimestampUtil.ToUtcDateTime(state.timestamp);
                            Log.WriteTrace($"    deserialized, timestamp={when}");
                            if(when < whenToDelete)
                            {
                                Log.WriteTrace($"    last sync was before {whenToDelete}, deleting {file}");
                                File.Delete(file);
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.WriteWarning($"    while processing {file}: {ex}");
                            // A file that cannot be read or deserialized is deleted as well; a
                            // failure to delete it is ignored and the scan moves on.
                            try { File.Delete(file); }
                            catch { }
                        }
                    }
                }
            }
            catch(Exception ex) {
                Log.WriteWarning($"while expiring old mobile sync data: {ex}");
            }
        }

        /// <summary>
        /// Returns the cached state when the cached token equals the requested one. Otherwise it
        /// reads the file named by TokenFilePath and caches the result under this token. A missing
        /// file or a failed read or deserialize returns null, and Sync then starts that client from
        /// scratch with reset set.
        /// </summary>
        private MobileSyncClientState LoadClientState(MobileSyncToken token)
        {
            if(_clientstatecache.TryGetValue(token.Id, out (MobileSyncToken, MobileSyncClientState) cachedclientstate)
                    && cachedclientstate.Item1.Equals(token))
            {
                return cachedclientstate.Item2;
            }

            string file = TokenFilePath(token);
            if(File.Exists(file))
            {
                try {
                    Log.WriteTrace("    loading client state");
                    byte[] bytes = File.ReadAllBytes(file);
                    Log.WriteTrace($"        loaded {bytes.Length} bytes");
                    MobileSyncClientState state = MessagePackSerializer.Deserialize<MobileSyncClientState>(ObscureHelper.Unobscure(bytes));
                    Log.WriteTrace($"        deserialized");
                    _clientstatecache[token.Id] = (token, state);
                    return state;
                }
                catch(Exception ex) {
                    // Only the message is logged; the file is left in place and the caller gets
                    // null.
                    Log.WriteWarning("failed to load mobile sync state "+file+": "+ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes this client's files whose seq is lower than the token's seq, along with its
        /// files that have no seq. With token seq 5, a file with seq 3 is deleted and files with
        /// seq 5 or 6 are kept. A token without a Seq deletes nothing.
        /// </summary>
        void CleanUpDataOlderThan(MobileSyncToken token)
        {
            if(null == token.Seq) return;
            Log.WriteTrace($"cleaning up files that predate {token}");
            // delete all data for this client that is covered by the provided token; it is not needed any more
            if(Directory.Exists(MobileSyncDir))
            {
                // The glob is a prefix match, so files of other ids that begin with this Id are
                // also returned. The idpart check below skips those.
                foreach(string file in Directory.GetFiles(MobileSyncDir, "mobilesync_" + token.Id + "*.dat"))
                {
                    string filename=Path.GetFileName(file);

                    // The no-seq pattern is tried first; only when it fails is the pattern with a
                    // seq group tried.
                    var matchNoSeqFileName = MobileSyncNoSeqFileNameRegex.Match(filename);
                    string idpart=null;
                    int? seqPart=null;
                    if(matchNoSeqFileName.Success)
                    {
                        idpart=matchNoSeqFileName.Groups[1].Value;
                    }
                    else
                    {
                        var matchFileName=MobileSyncFileNameRegex.Match(filename);
                        if(MobileSyncFileNameRegex.Match(filename).Success)
                        {
                            idpart=matchFileName.Groups[1].Value;
                            // Group 2 holds the seq digits and is parsed to an int for the
                            // comparison below.
                            seqPart=Base.Utils.ParseInt(matchFileName.Groups[2].Value);
                        }
                    }

                    // Also skips names that matched neither pattern, since idpart is still null
                    // there.
                    if(idpart != token.Id)
                    {
                        continue;
                    }

                    // A name without a seq# leaves seqPart null and is deleted; a name matching
                    // neither regex has no idpart and was skipped above.
                    if(null == seqPart)
                    {
                        // don't know sequence number, delete
                        Log.WriteTrace($"  deleted {file} (no seq#)");
                        File.Delete(file);
                    }
                    // delete from MobileSyncDir if seq# is lower than given token 
                    else if(token.Seq.Value > seqPart.Value)
                    {
                        Log.WriteTrace($"  deleted {file} ({token.Seq.Value} > {seqPart.Value})");
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Token id "abc" with seq 7 gives MobileSync/mobilesync_abc_7.dat; without a seq it gives
        /// MobileSync/mobilesync_abc.dat. CleanUpDataOlderThan parses these same two shapes.
        /// </summary>
        string TokenFilePath(MobileSyncToken token)
        {
            return token.Seq.HasValue
                ? Path.Combine(MobileSyncDir, "mobilesync_"+token.Id+"_"+token.Seq.ToString()+".dat")
                : Path.Combine(MobileSyncDir, "mobilesync_"+token.Id+".dat");
        }

        /// <summary>
        /// The cache entry is updated at once, so a LoadClientState with this token hits the cache
        /// even before the file write on the thread pool has finished.
        /// </summary>
        void SaveClientState(MobileSyncToken token, MobileSyncClientState state)
        {
            _clientstatecache[token.Id]=(token, state);

            // if downloads were changed we need to put a serialized version of them into the client state
            if (state.DownloadsDirty)
            {
                // Clearing the flag means later saves reuse the existing downloads array until
                // DownloadsDirty is set again.
                state.DownloadsDirty = false;
                // The downloads array is rebuilt from the DownloadsById values so that it is
                // included when the state is serialized.
                state.downloads = state.DownloadsById.Values.ToArray();
            }
            // do the save at a later time to not bother arc
            CallingThread.Current.DoThreadPoolWork(cx=>{
                string file = TokenFilePath(token);
                try {
                    if(!Directory.Exists(MobileSyncDir)) Directory.CreateDirectory(MobileSyncDir);
                    byte[] bytes = ObscureHelper.Obscure(MessagePackSerializer.Serialize<MobileSyncClientState>(state));
                    // The bytes are written to a .tmp name first and AtomicFile.Publish then moves
                    // them to the name that TokenFilePath and LoadClientState use.
                    File.WriteAllBytes(file+".tmp", bytes);
                    AtomicFile.Publish(file+".tmp", file);
                }
                catch(Exception ex)
                {
                    // A failed save is only logged; the cache entry set above still holds the
                    // state for this process.
                    Log.WriteWarning("failed to save mobile sync state "+file+": "+ex.Message);
                }
            });
        }

        /// <summary>
        /// Only states currently in the cache are flagged. A state that was evicted or exists only
        /// on disk keeps the libraryIsDirty value it was saved with.
        /// </summary>
        public void NotifyMutatedLibrary()
        {
            _libraryMutationVersion++;

            foreach(var clientstate in _clientstatecache.Values) {
                clientstate.Item2.libraryIsDirty=true;
            }
        }

        /// <summary>
        /// Yields only when more than 10 ms have passed since the last restart, so calling it in
        /// every loop iteration costs little between yields.
        /// </summary>
        async Task CheckYield()
        {
            if(_yieldsw.ElapsedMilliseconds>_yieldms) {
                await Task.Yield();
                _yieldsw.Restart();
            }
        }

        // pure predicates for the cover-delivery gate + one-shot resync
        internal static bool CoversDeliverable(bool coversEnabled, bool clientRendersCovers)
        {
            return coversEnabled && clientRendersCovers;
        }

        /// <summary>
        /// True only while covers can be delivered and this state has not yet recorded a cover
        /// resync. Sync sets coverImagesResynced after delivery, so the reset happens once per
        /// state.
        /// </summary>
        internal static bool ShouldForceCoverResync(bool coversEnabled, bool clientRendersCovers, MobileSyncClientState state)
        {
            return CoversDeliverable(coversEnabled, clientRendersCovers) && !state.coverImagesResynced;
        }

        /// <summary>
        /// Order matters: the version gate comes first, then mutations, then the token. Files older
        /// than the token are cleaned before the state is loaded. The timestamp is refreshed only
        /// after the previous one has been read into when. Any exception yields an unexpectedError
        /// status with no token, but mutations already applied stay applied.
        /// </summary>
        public async Task<MobileSyncResponse> Sync(MobileSyncRequest req)
        {
            try {
                if(Log.IsDebugEnabled) Log.WriteDebug("sync request from ARC: "+MessagePackSerializer.SerializeToJson<MobileSyncRequest>(req));

                Stopwatch sw=Stopwatch.StartNew();
                Log.WriteTrace($"sync, request token={req.token}, apiversion={req.syncApiVersion}, thread={Environment.CurrentManagedThreadId}");

                if(req.syncApiVersion<MinSupportedSyncApiVersion) {
                    Log.WriteTrace($"    client update required: clientvers={req.syncApiVersion} < currentvers={MinSupportedSyncApiVersion}");
                    return new MobileSyncResponse()
                    {
                        status="clientUpdateRequired",
                    };
                }
                else if(req.syncApiVersion>CurrentSyncApiVersion) {
                    Log.WriteTrace($"    core update required: clientvers={req.syncApiVersion} > currentvers={CurrentSyncApiVersion}");
                    return new MobileSyncResponse()
                    {
                        status="coreUpdateRequired",
                    };
                }

                MobileSyncResponse response=new MobileSyncResponse();

                _yieldsw.Restart();

                // Mutations are applied before the token is parsed, and SyncMutations receives the
                // raw token string, which is null on a client's first sync.
                if(req.mutations?.Count>0) {
                    await SyncMutations(req.mutations, req.token);
                    await Task.Delay(1);
                }

                MobileSyncToken token;
                if(req.token!=null) {
                    token=MobileSyncToken.Parse(req.token);
                } else {
                    // A request without a token gets a new one, and the lookup below then finds no
                    // state for it.
                    token=MobileSyncToken.New();
                }

                bool changed=false;

                bool shouldReset=false;
                // A token stamped with any other process version, older or newer, forces a reset.
                // shouldReset then skips loading the saved state entirely.
                if(token.SyncProcessVersion!=9) {
                    Log.WriteTrace($"    tokenversion={token.SyncProcessVersion} != currentversion=9, resetting");
                    response.reset=shouldReset=true;
                    changed=true;
                }

                CleanUpDataOlderThan(token);
                // On reset, null is passed along so that a stale cached or saved state is never
                // loaded.
                MobileSyncClientState clientstate=shouldReset?null:LoadClientState(token);

                // one-shot forced full resync for cover-capable clients when the
                // owner has turned covers on since this cache was built. Without
                // this, steady-state clients would keep their stale thumb_url=''
                // populated under the old flag (silent icon-cache poisoning).
                if(clientstate!=null
                    && ShouldForceCoverResync(Playlist.CoverImagesEnabled, req.clientRendersPlaylistCoverImages, clientstate))
                {
                    Log.WriteTrace("    cover-capable client with covers enabled, forcing one-time resync");
                    response.reset=shouldReset=true;
                    changed=true;
                    // Clearing the state sends the code through the from-scratch branch below, so
                    // every section is rebuilt for the client.
                    clientstate=null;
                }

                DateTime when;
                if(clientstate==null) {
                    // no previous state - let's start from scratch
                    response.reset=true;
                    Log.WriteTrace("    no clientstate for this token, starting from scratch");
                    clientstate=new MobileSyncClientState();
                    // DateTime.MinValue is passed to SyncMarkersAndMetadataObjects for a fresh
                    // state, in place of a previous sync time.
                    when=DateTime.MinValue;
                } else {
                    // The previous sync time is read before the timestamp is overwritten below.
                    when=Eldelin.Broker.TimestampUtil.ToUtcDateTime(clientstate.timestamp);
                }

                if(CoversDeliverable(Playlist.CoverImagesEnabled, req.clientRendersPlaylistCoverImages))
                {
                    // Set now, so the next sync of this state does not force another cover resync.
                    clientstate.coverImagesResynced=true;
                }

                // This timestamp is what the 30-minute cache trim and the 30-day file expiry
                // compare against.
                clientstate.timestamp = Eldelin.Broker.TimestampUtil.Get();

                string uiLanguage = req.uiLanguage;
                // Compared against the language stored by the previous sync; the new value is
                // stored only after all sections have run.
                bool languageChanged=uiLanguage!=clientstate.uiLanguage;

                Log.WriteTrace("    syncing profiles...");
                // Listen-later sync needs both the library API and the client to support it.
                bool enable_listen_later_sync = _library.LibraryApi.SupportsListenLater && req.supportsListenLater;
                // Profiles are synced on every request, whether or not the library is dirty.
                changed|=SyncProfiles(clientstate, response);

                if(clientstate.libraryIsDirty)
                {
                    Log.WriteTrace("    syncing markers+metadata...");
                    bool _chg=await SyncMarkersAndMetadataObjects(when, clientstate, response);
                    changed|=_chg;
                    Log.WriteTrace("    syncing album ratings...");
                    _chg=await SyncAlbumRatings(clientstate, response);
                    changed|=_chg;
                    // only do folders if the playlist backend provides parameters.
                    if (_library.PlaylistManager.SupportsPlaylistParameters){
                        Log.WriteTrace("    syncing playlist folders...");
                        _chg=await SyncPlaylistFolders(clientstate, response);
                        changed|=_chg;
                    }
                    Log.WriteTrace("    syncing playlists...");
                    _chg=await SyncPlaylists(clientstate, req, response);
                    changed|=_chg;
                    Log.WriteTrace("    syncing tags...");
                    _chg=await SyncTags(clientstate, response, uiLanguage, languageChanged);
                    changed|=_chg;
                    Log.WriteTrace("    syncing recents...");
                    changed|=SyncRecents(clientstate, response, uiLanguage, languageChanged, req.supportsShows);

                    if (enable_listen_later_sync)
                    {
                        Log.WriteTrace("     syncing listen later...");
                        _chg = await SyncListenLaterItems(clientstate, req, response);
                        changed |= _chg;
                    }

                    if(req.supportsLocations) {
                        Log.WriteTrace("    syncing locations...");
                        changed|=SyncLocations(clientstate, response);
                    }


                    // True when at least one library album supports download.
                    response.hasDownloadableAlbums = _library.Albums.Any(x => x.IsDownloadSupported);

                    // Cleared only after every section has run; the partial check below can set it
                    // again.
                    clientstate.libraryIsDirty=false;
                } else {
                    Log.WriteTrace("    skipping markers+metadata...");
                    Log.WriteTrace("    skipping album ratings...");
                    Log.WriteTrace("    skipping playlists...");
                    Log.WriteTrace("    skipping tags...");
                    if (enable_listen_later_sync)
                    {
                        Log.WriteTrace("    skipping listen later...");
                    }
                }

                if(response.isPartial) {
                    // A partial response keeps the state dirty, so the next sync runs the sections
                    // again even if the library did not change.
                    clientstate.libraryIsDirty=true;
                }

                // Unchanged syncs return the same token string, so the client keeps its seq and
                // file name. The state is still saved below, which records the new timestamp.
                MobileSyncToken newToken=changed?token.Increment():token;
                if(changed) {
                    Log.WriteTrace($"    synced changes, incrementing {token} to {newToken}");
                } else {
                    Log.WriteTrace($"    synced no changes, leaving {token} as-is");
                }

                clientstate.uiLanguage=uiLanguage;
                SaveClientState(newToken, clientstate);
                response.token=newToken.ToString();

                // The response is serialized to JSON here only to log its length.
                Log.WriteTrace($"    sync completed in {sw.ElapsedMilliseconds}ms, response is {MessagePackSerializer.SerializeToJson<MobileSyncResponse>(response).Length} bytes");

                if(Log.IsDebugEnabled) Log.WriteDebug("sync response to ARC: "+MessagePackSerializer.SerializeToJson<MobileSyncResponse>(response));
                return response;
            }
            catch(Exception ex)
            {
                Log.WriteError($"    unexpected error (thread={Environment.CurrentManagedThreadId}): {ex}");
                return new MobileSyncResponse()
                {
                    status="unexpectedError",
                };
            }
        }

        // helpers
        private LibraryAlbum GetMutationLibraryAlbum(string albumIdString)
        {
            // The same soid is tried as a library album id first and then as a service id; the
            // result is null when neither lookup finds it.
            long soid = albumIdString.TinySooidFromApi();
            LibraryAlbum libalbum = _library.GetAlbumById(soid, quiet: true);
            libalbum = libalbum ?? _library.GetAlbumByServiceId(soid);
            return libalbum;
        }

        private LibraryTrack GetMutationLibraryTrack(string trackIdString)
        {
            // Same two-step lookup as for albums: library track id first, then service id.
            long soid = trackIdString.TinySooidFromApi();
            LibraryTrack trLibTrack = _library.GetTrackById(soid, quiet: true);
            trLibTrack = trLibTrack ?? _library.GetTrackByServiceId(soid);
            return trLibTrack;
        }

        private TrackLite GetMutationTrack(string trackIdString)
        {
            long soid = trackIdString.TinySooidFromApi();
            // Adds a third fallback through GetTrackLite when neither the library id nor the
            // service id finds a track.
            TrackLite tlSearchRes = _library.GetTrackById(soid, quiet: true);
            TrackLite trackLite = tlSearchRes;
            trackLite = trackLite ?? _library.GetTrackByServiceId(soid);
            trackLite = trackLite ?? _library.GetTrackLite(soid);
            return trackLite;
        }

        /// <summary>
        /// Applies mutations in the order the client sent them, calling CheckYield after each one.
        /// Only the download mutations catch their own errors. An exception from any other handler
        /// stops the remaining mutations and propagates to Sync, which answers with
        /// unexpectedError.
        /// </summary>
        async public Task SyncMutations(IList<IDictionary<object, object>> mutations, string token)
        {
            Log.WriteTrace("    syncing mutations...");
            foreach(IDictionary<object, object> mutDict in mutations)
            {
                // Reading mutationType through the indexer throws when the key is absent. A value
                // that is not a string becomes null under the as cast and falls through to
                // default.
                object mt=mutDict["mutationType"];
                switch(mt as string)
                {
                case "addMarker":
                    await SyncMarkerMutation(MobileSyncMessagePackAdapterDeserialize<MarkerMutation>(mutDict), MobileSyncManager.MarkerOperation.Add);
                    break;

                case "removeMarker":
                    await SyncMarkerMutation(MobileSyncMessagePackAdapterDeserialize<MarkerMutation>(mutDict), MobileSyncManager.MarkerOperation.Remove);
                    break;

                case "albumRating":
                    SyncAlbumRatingMutation(MobileSyncMessagePackAdapterDeserialize<AlbumRatingMutation>(mutDict));
                    break;

                case "createPlaylist":
                    await SyncCreatePlaylistMutation(MobileSyncMessagePackAdapterDeserialize<CreatePlaylistMutation>(mutDict));
                    break;

                case "editPlaylist":
                    await SyncEditPlaylistMutation(MobileSyncMessagePackAdapterDeserialize<EditPlaylistMutation>(mutDict));
                    break;

                case "deletePlaylist":
                    SyncDeletePlaylistMutation(MobileSyncMessagePackAdapterDeserialize<DeletePlaylistMutation>(mutDict));
                    break;

                case "createPlaylistFolder":
                    SyncCreatePlaylistFolderMutation(MobileSyncMessagePackAdapterDeserialize<CreatePlaylistFolderMutation>(mutDict));
                    break;

                case "editPlaylistFolder":
                    SyncEditPlaylistFolderMutation(MobileSyncMessagePackAdapterDeserialize<EditPlaylistFolderMutation>(mutDict));
                    break;

                case "deletePlaylistFolder":
                    SyncDeletePlaylistFolderMutation(MobileSyncMessagePackAdapterDeserialize<DeletePlaylistFolderMutation>(mutDict));
                    break;

                case "favoriteFolder":
                    SyncFavoriteFolderMutation(MobileSyncMessagePackAdapterDeserialize<FavoriteFolderMutation>(mutDict));
                    break;

                case "banFolder":
                    SyncBanFolderMutation(MobileSyncMessagePackAdapterDeserialize<BanFolderMutation>(mutDict));
                    break;

                case "createTag":
                    SyncCreateTagMutation(MobileSyncMessagePackAdapterDeserialize<CreateTagMutation>(mutDict));
                    break;

                case "editTag":
                    SyncEditTagMutation(MobileSyncMessagePackAdapterDeserialize<EditTagMutation>(mutDict));
                    break;

                case "deleteTag":
                    SyncDeleteTagMutation(MobileSyncMessagePackAdapterDeserialize<DeleteTagMutation>(mutDict));
                    break;

                case "recent":
                    SyncRecentMutation(MobileSyncMessagePackAdapterDeserialize<RecentMutation>(mutDict));
                    break;

                case "deleteRecent":
                    SyncDeleteRecentMutation(MobileSyncMessagePackAdapterDeserialize<DeleteRecentMutation>(mutDict));
                    break;

                case "playHistory":
                    SyncPlayHistoryMutation(MobileSyncMessagePackAdapterDeserialize<PlayHistoryMutation>(mutDict));
                    break;

                case "addListenLaterItem":
                    SyncListenLaterItemMutation(MobileSyncMessagePackAdapterDeserialize<ListenLaterMutation>(mutDict));
                    break;

                // Both the add and the remove listen-later types are routed to the same
                // SyncListenLaterItemMutation call.
                case "removeListenLaterItem":
                    SyncListenLaterItemMutation(MobileSyncMessagePackAdapterDeserialize<ListenLaterMutation>(mutDict));
                    break;

                case "downloadRemoved":
                    try{
                        // The raw request token is passed on here, so it can be null on a client's
                        // first sync.
                        SyncDownloadRemovedMutation(token, MobileSyncMessagePackAdapterDeserialize<DownloadRemovedMutation>(mutDict));
                    } catch(Exception ex) {
                        Log.WriteError($"  skipping {mt} mutation after error: {ex}");
                    }
                    break;

                case "downloadCompleted":
                    try{
                        SyncDownloadCompletedMutation(token, MobileSyncMessagePackAdapterDeserialize<DownloadCompletedMutation>(mutDict));
                    } catch(Exception ex) {
                        Log.WriteError($"  skipping {mt} mutation after error: {ex}");
                    }
                    break;

                default:
                    // Unknown types are logged and skipped, and the loop continues with the next
                    // mutation.
                    Log.WriteWarning($"while syncing mutations: unknown mutation {mt}");
                    break;
                }

                await CheckYield();
            }
        }
    }
}

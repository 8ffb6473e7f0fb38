/*
 * Runs a radio-style playback session over a music library. The constructor restores the
 * already-played, thumbs-up and thumbs-down track id sets from saved state, queues at most one
 * preplay track, and builds a seed list from every criterion set in the media spec. Interface
 * calls are posted to the shared object's thread. Each request for items first drains the preplay
 * queue, then fills a candidate pool from seed tracks that pass the pick rules. Every change to
 * the sets is published as a saved-state message through the Persist event, and the constructor
 * accepts that same message back to resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using Base;
using Zalsabex.Broker.Api;

using M = Zalsabex.Media;
using Messaging;

namespace Zalsabex.Broker.Music.Radio;

public class RadioShuffleSession : SharedObject<RadioShuffleSession,MediaThread>, ISwimSession, IDisposable
{
    /// <summary>
    /// Each new session increments the static counter and uses the result as a log tag, so traces
    /// from concurrent sessions can be told apart.
    /// </summary>
    readonly Logger Log = new Logger(null,"radiodebug",Bits.Gate("zalsabex.broker.radiodebug"),new[]{"radio",(++__sessionid).ToString()});
    
    readonly Library                    _library;  
    readonly Sooid                      _profileid;
    readonly SwimMediaSpec              _spec;
    readonly Sooid                      _zoneid;

    SwimDescription                     _description;                 
    HashSet<long>                       _thumbsup;
    HashSet<long>                       _thumbsdown;
    HashSet<long>                       _alreadyswam;
    bool                                _did_preplay;
    /// <summary>
    /// Track ids to hand out before any pool pick. The constructor fills it with at most one id.
    /// </summary>
    Queue<long>                         _preplay = new Queue<long>();

    /// <summary>
    /// Kept on the instance so a later call can reuse it. `_GetNextItems` replaces it the first
    /// time it refreshes the pool during a call.
    /// </summary>
    CandidatePool<Api.TrackLite>           _pool;    

    /// <summary>
    /// Every track the spec's seeds yield. It is rebuilt by `_Compute` whenever the thumbs sets
    /// change.
    /// </summary>
    List<Api.TrackLite>                 _limit_to_seed_tracks;
        
    public RadioShuffleSession( Sooid zoneid, Library library, Sooid profileid, IMessage? state, SwimMediaSpec spec )
    {
        Log.WriteTrace("create session");
     
        _profileid = profileid;
        _library = library;
        _spec = spec;
        _zoneid = zoneid;

        _description = RadioUtils.MakeDescription(library, spec);
   
        // Saved state restores all three id sets and the preplay flag. Any other message, or null,
        // starts the session empty.
        if (state is TransportDb.SwimState s){
            _alreadyswam = s.AlreadySwamTrackIds.ToSet();
            _thumbsup = s.ThumbsUpTrackIds.ToSet();
            _thumbsdown = s.ThumbsDownTrackIds.ToSet();
            _did_preplay = s.DidPreplay ?? false;

        }
        else
        {
            _alreadyswam = new HashSet<long>();
            _thumbsup = new HashSet<long>();
            _thumbsdown = new HashSet<long>();
            _did_preplay = false;
        }

        // The flag is set even when no preplay track is found, and it is saved with the state. A
        // session restored from that state therefore never preplays again.
        if (spec.PreplayTrackFromSeed && !_did_preplay)
        {
            _did_preplay = true;
            var t = RadioUtils.GetPreplayTrack(spec, library, profileid);
            if (t != null)
            {
                _preplay.Enqueue(t.TrackId);
            }
        }

        _Compute();
    }

    void _Compute()
    {
        _limit_to_seed_tracks = _GetLimitToSeedTracks();
    }

    /// <summary>
    /// Banned content is allowed only as a fallback. If no seed track qualifies without it, the
    /// list is rebuilt with banned items allowed, so a seed made only of banned material still
    /// plays.
    /// </summary>
    List<TrackLite> _GetLimitToSeedTracks()
    {
        var tracks = _GetLimitToSeedTracks(false);
        if (tracks.Count > 0)
            return tracks;        
        return _GetLimitToSeedTracks(true);
    }
    
    /// <summary>
    /// Appends tracks for each criterion in turn. Nothing is de-duplicated across criteria, so a
    /// track matched by two seeds appears twice in the result.
    /// </summary>
    List<TrackLite> _GetLimitToSeedTracks( bool allowbanned )
    {
        var r = new List<TrackLite>();

        if (_spec.PerformerIds.Count > 0)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var pid in _spec.PerformerIds)
            {
                var performer = _library.GetPerformerById(pid);
                if (RadioUtils.CanPlayPerformer(performer, _profileid, allowbanned))
                {
                    performers.Add(performer);
                }
            }
            // If the chosen performers have no main or credited tracks, their credited albums'
            // tracks are used instead.
            var tracks = RadioUtils.GetMainAndCreditTracks( _library, performers, _profileid, allowbanned ).ToList();
            if (tracks.Count == 0)
            {
                var albumtracks = RadioUtils.GetCreditAlbumTracks(_library, performers, _profileid, allowbanned).ToList();
                r.AddRange(albumtracks.Cast<TrackLite>());
            }
            else{
                r.AddRange(tracks.Cast<TrackLite>());
            }
        }
        
        if (_spec.ComposerIds.Count > 0)
        {
            var composers = new List<LibraryPerformer>();
            foreach (var pid in _spec.ComposerIds)
            {
                var composer = _library.GetPerformerById(pid);
                if (composer != null && composer.HasReferences)
                {
                    composers.Add(composer);                    
                }
            }
            var works = new List<LibraryWork>();
            foreach (var c in composers){                
                works.AddRange(c.Works);
            }
            // The works from all composers are sorted before their playback tracks are gathered.
            works.Sort();
            var tracks = RadioUtils.GetPlaybackTracks(_profileid,works,allowbanned);
            r.AddRange(tracks.Cast<TrackLite>());
        }

        if (_spec.AlbumCriteria != null)
        {
            var albums = new List<LibraryAlbum>();
            foreach( var album in _spec.PerformAlbumQuery(_library,_profileid))
            {
                if (album != null && album.HasReferences)
                    albums.Add(album);
            }
            r.AddRange(RadioUtils.GetPlaybackTracks(_profileid, albums, allowbanned));
        }

        if (_spec.PerformerCriteria != null)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var performer in _spec.PerformPerformerQuery(_library,_profileid)){
                if (RadioUtils.CanPlayPerformer(performer, _profileid,allowbanned)){
                    performers.Add(performer);
                }
            }
            r.AddRange(RadioUtils.GetMainAndCreditTracks(_library, performers, _profileid, allowbanned));
        }

        // Walks composer, then work, then performance, then track. Each level is skipped when it
        // is null or has no references.
        if (_spec.ComposerCriteria != null)
        {
            foreach (var composer in _spec.PerformComposerQuery(_library,_profileid))
            {
                if (composer != null && composer.HasReferences)                 
                {
                    foreach (var work in composer.Works)
                    {
                        if (work != null && work.HasReferences)
                        {
                            foreach (var performance in work.Performances)
                            {
                                if (performance != null && performance.HasReferences)
                                {
                                    foreach (var track in performance.Tracks)
                                    {
                                        if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
                                        {
                                            r.Add(track);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        if (_spec.TrackCriteria != null)
        {
            foreach (var track in _spec.PerformTrackQuery(_library, _profileid))
            {
                if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
                {
                    r.Add(track);
                }
            }
        }

        if (_spec.WorkCriteria != null)
        {
            foreach (var work in _spec.PerformWorkQuery(_library, _profileid))
            {
                if (RadioUtils.CanPlayWork(work, _profileid, allowbanned))
                {
                    // Only the work's best performance contributes tracks. Other performances are
                    // ignored.
                    var perf = work.BestPerformance;
                    if (perf != null && perf.HasReferences)
                    {
                        foreach (var track in perf.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
                            {
                                r.Add(track);
                            }
                        }
                    }
                }
            }
        }

        if (_spec.Genres.Count > 0)
        {
            foreach (var genrename in _spec.Genres)
            {
                LibraryGenre genre;
                if (_library.TryGetGenre(genrename, out genre))
                {
                    // A genre with albums uses those albums only. A genre's performers are
                    // consulted only when it has no albums.
                    if (genre.HasAlbums)
                    {
                        List<LibraryAlbum> albums = new List<LibraryAlbum>();
                        foreach (var album in genre.Albums)
                        {
                            if (album != null && album.HasReferences)
                            {
                                albums.Add(album);
                            }
                        }
                        var tracks = RadioUtils.GetPlaybackTracks(_profileid, albums,allowbanned);
                        r.AddRange(tracks);
                    }
                    else if (genre.HasPerformers)
                    {
                        foreach (var performer in genre.Performers)
                        {
                            // This album lookup does not receive `allowbanned`. The flag applies
                            // only to the later track step.
                            var albums = RadioUtils.GetMainOrCreditAlbums(_library, performer, _profileid);
                            var tracks = RadioUtils.GetPlaybackTracks(_profileid, albums,allowbanned);
                            r.AddRange(tracks);
                        }
                    }
                }
            }
        }

        if (_spec.Labels.Count > 0)
        {
            var labels_hashset = new HashSet<string>(_spec.Labels);
            List<LibraryAlbum> aa = new List<LibraryAlbum>();
            foreach (var album in _library.Albums){
                foreach (var label in album.Labels)
                {
                    // The `break` adds an album once even when several of its labels match.
                    if (labels_hashset.Contains(label.Name))
                    {
                        aa.Add(album);
                        break;
                    }
                }
            }
            var tt = RadioUtils.GetPlaybackTracks(_profileid, aa, allowbanned);
            r.AddRange(tt);
        }

        if (_spec.Tags.Count > 0){
            foreach (var tag in _spec.Tags)
            {
                var t = _library.GetTag(tag);                                        
                if (t != null)
                {
                    r.AddRange(_GetTagSwimTracks(t, allowbanned));
                }                
            }
        }
        return r;
    }

    HashSet<TrackLite> _GetTagSwimTracks(LibraryTag tag, bool allowbanned)
    {        
        var aggset = new HashSet<TrackLite>();

        var swimtracks = new HashSet<TrackLite>();
        var bouncetags = new HashSet<LibraryTag>();
        // `AllowDupes` is false and the caller's `allowbanned` is passed through. The profile is
        // looked up and cast to `Profile` on every call.
        TagAccumulateSwimParameters p = new TagAccumulateSwimParameters{
            Profile = (Profile)_library.State.Accounts.GetProfile(_profileid),
            AllowDupes = false,
            AllowBanned = allowbanned,
        };
        tag.AccumulateSwimTracks(_library, p, swimtracks, bouncetags);

        foreach (var t in swimtracks)
        {            
            aggset.Add(t);
        }

        return aggset;
    }

    /// <summary>
    /// A track is pickable only if it has not already been played and has no thumbs-down. Outside
    /// performance mode, a track that belongs to a performance must also be that performance's
    /// first track. This way a multi-track performance enters the pool once, through its opening
    /// track.
    /// </summary>
    private bool CanPick(Api.TrackLite track, bool perfmode = false)
    {
        if (_alreadyswam.Contains(track.TrackId))
            return false;

        if (_thumbsdown.Contains(track.TrackId))
            return false;

        var libtrack = track as LibraryTrack;
        if (!perfmode && libtrack != null && libtrack.Performance != null)
        {
            if (libtrack.Performance.Tracks.First != libtrack)
                return false;
        }

        return RadioUtils.CanPlayTrack(_library, track, _profileid);
    }

    /// <summary>
    /// Expands a picked track into a session item. A track with a performance becomes every track
    /// of that performance that passes `CanPick` in performance mode. For example, first movement A
    /// of a performance A, B, C, where B is thumbs-down, yields the item [A, C]. Every added id is
    /// marked as already played.
    /// </summary>
    private SwimSessionItem MakeItem(Api.TrackLite track)
    {
        var item = new SwimSessionItem();
        var libtrack = track as LibraryTrack;
        if (libtrack != null && libtrack.Performance != null)
        {
            if (libtrack.Performance.Tracks.Count > 0)
            {
                foreach (var lt in libtrack.Performance.Tracks)
                {
                    if (CanPick(lt,true))
                    {                        
                        item.Add(lt);
                        _alreadyswam.Add(lt.TrackId);
                    }
                }
            }
            else
            {
                item.Add(track);
                _alreadyswam.Add(track.TrackId);
            }
        }
        else
        {
            item.Add(track);
            _alreadyswam.Add(track.TrackId);
        }

        return item;
    }

    /// <summary>
    /// Returns up to `nitems` items through `cb_result`. Preplay ids are consumed first. After
    /// that, one pass over the pool fills the rest and ends the loop, so a request can return fewer
    /// items than asked for.
    /// </summary>
    private void _GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
    {       
        var sw = Stopwatch.StartNew();

        List<SwimSessionItem> picked = new List<SwimSessionItem>();
        
        
        // Tracks the client flushed from its queue are unmarked so they can be picked again.
        foreach (var flushed_trackid in flushed_trackids)
        {
            _alreadyswam.Remove(flushed_trackid);
        }

        CandidatePool<Api.TrackLite> pool = null;

        // On the first refresh in a call, `pool` is null and a fresh pool is created from the
        // library's total track count. A later refresh in the same call clears and refills that
        // same pool from the seeds that currently pass `CanPick`.
        void RefreshPool()
        {
            if (pool == null)
            {
                _pool = new CandidatePool<Api.TrackLite>(_library.AllTracksCount);
            }
            pool = _pool;
            pool.Clear();
            foreach (var track in _limit_to_seed_tracks.Where(x => CanPick(x,false)))
            {                
                pool.Add(track);
            }            
        }

        while (picked.Count < nitems)
        {               
            if (_preplay.Count > 0){
                var preplayid = _preplay.Dequeue();
                var track = _library.GetTrackById(preplayid);
                // A preplay id that no longer resolves to a library track, or no longer passes
                // `CanPick`, is dropped and the loop continues.
                if (track != null && CanPick(track, false))
                {
                    picked.Add(MakeItem(track));     
                }
            } 
            else
            {
                if (pool == null)
                    RefreshPool();

                // An exhausted pool means every seed has been played. The played set is cleared so
                // the rotation starts over. If the pool is still empty after that, nothing is
                // pickable, and the partial result is returned without saving state.
                if (pool.Count == 0)
                {
                    _alreadyswam.Clear();
                    RefreshPool();
                    if (pool.Count == 0)
                    {
                        cb_result(picked);
                        return;
                    }
                }

                // For example, with `nitems` 5, one preplay item already picked and 3 tracks in
                // the pool, n is min(4, 3) = 3.
                var n = Math.Min(nitems - picked.Count, pool.Count);
                for (; n > 0; n--)
                {
                    Api.TrackLite track;
                    if (!pool.TryPick(out track))
                        break;
                    
                    // The track is removed from the pool so the same pass cannot pick it again.
                    pool.Remove(track);                
                    picked.Add(MakeItem(track));                    
                }

                break;
            }

        }

        _SaveState();

        Log.WriteTrace("done in {0}ms", sw.ElapsedMilliseconds);

        Log.WriteTrace("get next items nitems={0} flushed_trackids={1}", 
            nitems,
            String.Join(",",flushed_trackids.Select(x=>x.ToString()))
        );
        
        foreach (var item in picked)
        {            
            // An item with more than one track came from a performance, so its work's composers
            // and title are logged before its tracks.
            if (item.Count > 1)
            {
                var works = item[0].Performance.Work;
                Log.WriteTrace("  Performance of {0} - {1}", String.Join(" / ",works.Composers.Select(x=>x.Name)),works.Title);
                foreach (var track in item)
                {
                    Log.WriteTrace("    Track {0} - {1}", track.Album.PerformedBy, track.Title);
                }
            }
            else
            {
                foreach (var track in item)
                {
                    Log.WriteTrace("    Track {0} - {1}", track.Album.PerformedBy, track.Title);
                }
            }
        }

        Log.WriteTrace("done in {0}ms", sw.ElapsedMilliseconds);

        cb_result(picked);
    }

    private void _ThumbsDown(IList<long> trackids)
    {
        Log.WriteTrace("thumbs up {0} tracks " , String.Join(",",trackids.Select(x=>x.ToString())));
        
        bool modified = false;
        foreach (var trackid in trackids)
        {
            var track = _library.GetTrackLite(trackid);
            if (track != null)
            {
                Log.WriteTrace("    {0} - {1}",track.Album.PerformedBy,track.Title);
                // `Add` is evaluated before `||`, so every id is added even after `modified` is
                // already true. For ids [5, 5], the first add sets `modified` and the second add
                // does nothing.
                modified = _thumbsdown.Add(trackid) || modified; 
            }            
        }
        // Only a real change triggers the sequence: save state, rebuild the seed list, then
        // publish the new description and the change event.
        if (modified)
        {
            _SaveState();
            _Compute();
            WriteBarrier();
            _description = RadioUtils.MakeDescription(_library, _spec);
            OnChanged(); 
        }
    }

    private void _ThumbsUp(IList<long> trackids, bool value)
    {
        // A false value is ignored. Ids are only ever added to the thumbs-up set, never removed.
        if (!value)
            return;
        Log.WriteTrace("thumbs up {0} tracks " , String.Join(",",trackids.Select(x=>x.ToString())));

        bool modified = false;
        foreach (var trackid in trackids)
        {
            var track = _library.GetTrackLite(trackid);
            if (track != null)
            {
                Log.WriteTrace("    {0} - {1}",track.Album.PerformedBy,track.Title);
                modified = _thumbsup.Add(trackid) || modified;
            }
        }
        if (modified)
        {
            _SaveState();
            _Compute();
            WriteBarrier();
            _description = RadioUtils.MakeDescription(_library, _spec);
            OnChanged(); 
        }
    }

    private void _NotifyPicked(IList<long> trackids)
    {
        Log.WriteTrace("notify picked {0} tracks" , String.Join(",",trackids.Select(x=>x.ToString())));

        foreach (var trackid in trackids)
        {   
            // Ids are marked as played even when the library no longer resolves them. Only the log
            // line depends on the lookup.
            _alreadyswam.Add(trackid);            
            var track = _library.GetTrackLite(trackid);
            if (track != null){
                Log.WriteTrace("    {0} - {1}",track.Album.PerformedBy,track.Title);
            }
        }
        
        _SaveState();       
    }

    private static Event<Action<ISwimSession>> ChangedEvent = new Event<Action<ISwimSession>>();

    private static Event<Action<ISwimSession,IMessage>> PersistEvent = new Event<Action<ISwimSession,IMessage>>();

    public void Dispose()
    {
        Log.WriteTrace("dispose session");
    }

    /// <summary>
    /// `MemberwiseClone` is shallow, so the copy shares the id sets, the preplay queue and the pool
    /// with this instance.
    /// </summary>
    protected override RadioShuffleSession Copy()
    {
        return (RadioShuffleSession)MemberwiseClone();
    }

    public string? DebugId => null;

    bool ISwimSession.SupportsGetLog => false;

    void ISwimSession.GetLog(ResultCallback<string> cb_log)
    {
        cb_log(Status.NotSupported);
    }

    void ISwimSession.ThumbsUp(IList<long> trackids, bool value)
    {
        // The work is posted to the shared object's thread rather than run on the caller's thread.
        Post(clientcx =>
        {
            _ThumbsUp(trackids, value);                        
        });
    }

    void ISwimSession.ThumbsDown(IList<long> trackids)
    {
        Post(clientcx =>
        {
            _ThumbsDown(trackids);
        });
    }

    /// <summary>
    /// Handled exactly like thumbs down: the tracks are excluded from all later picks.
    /// </summary>
    void ISwimSession.PickAnother(IList<long> trackids)
    {
        Post(clientcx =>
        {
            _ThumbsDown(trackids);
        });
    }

    void ISwimSession.NotifyPicked(IList<long> trackids)
    {
        Post(clientcx =>
        {
            _NotifyPicked(trackids);
        });
    }

    void ISwimSession.GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
    {
        Post(clientcx => {
            // The result is posted back through the caller's context, so `cb_result` runs there,
            // not on the session's thread.
            _GetNextItems(nitems, flushed_trackids, result => {
                clientcx.Post(() => {                    
                    cb_result(result);
                });
            });   
        });
    }   

    /// <summary>
    /// Read through the shared-object accessor, since `_description` is replaced after thumbs
    /// changes.
    /// </summary>
    SwimDescription ISwimSession.Description => Read(self => self._description);

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<ISwimSession> Changed
    {
        add    { AddHandler   (ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }   

    
    /// <summary>
    /// Snapshots the three sets and the preplay flag into the same message type the constructor
    /// restores from. The snapshot is then handed to every Persist handler.
    /// </summary>
    internal void _SaveState()
    {
        var state = new TransportDb.SwimState
        {
            AlreadySwamTrackIds = _alreadyswam.ToList(),
            ThumbsUpTrackIds = _thumbsup.ToList(),
            ThumbsDownTrackIds = _thumbsdown.ToList(),
            DidPreplay = _did_preplay,
        };

        FireEvent(PersistEvent, h => h(this,state));
    }

    public string? SwimType => null;
    public string? SwimStatus => null;
    public bool SupportsFeedback => false;
    
    /// <summary>
    /// Accepts and ignores feedback, consistent with `SupportsFeedback` being false.
    /// </summary>
    public void Feedback(IList<long> trackids, string feedback)
    {
    }

    public event Action<ISwimSession,IMessage> Persist
    {
        add    { AddHandler   (PersistEvent, value); }
        remove { RemoveHandler(PersistEvent, value); }
    }      

    static long __sessionid;
}

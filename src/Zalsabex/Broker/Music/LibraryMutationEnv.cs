/*
 * Collects changes to the in-memory music library during one loading pass and applies them all at
 * once in Finish. Callers queue track and auxfile ids to load or retain, retain and release
 * library objects by reference count, and mark objects dirty with flags. Each Dirty call takes the
 * object out of the library index and puts it on a per-type dirty list. Finish loads the queued
 * records, runs clumping and compute, merges equivalent works, performs the delayed releases,
 * spreads compute-dirtiness to related objects, computes and re-indexes the dirty objects, and
 * notifies queries. Its finally block resets the pass state so the same instance can serve the
 * next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Zalsabex;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Transport;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Environement of one single main thread music library loader.
    /// Lives for the scope of one loading operation and holds stuff like the dirty list.
    /// </summary>
    public class LibraryMutationEnv
    {
        #region --[ Local Types ]-------------------------------------------------------------------
        /// <summary>
        /// Per-work record kept while merging works. Work is the work whose performances may be
        /// moved. IsClassWinner is set when that work won its own merge group while naming several
        /// real composers, and such a claim is never resolved. Candidates holds the group winners
        /// the work could be merged into.
        /// </summary>
        private class MergeClaim
        {
            public LibraryWork Work;
            public bool IsClassWinner;
            /// <summary>
            /// _MergeWorkGroup adds a winner here only if it is not already present, so the same
            /// group winner is not listed twice when several dirty merge keys reach the same work.
            /// </summary>
            public List<LibraryWork> Candidates = new List<LibraryWork>();
        }
        #endregion

        #region --[ Fields ]------------------------------------------------------------------------
        /// <summary>Reference to the library to perform the mutation (sync).</summary>
        public readonly Library Library;

        /// <summary>
        /// Raised by one each time an object enters a dirty list, which happens only when its flags
        /// are None at the time of the Dirty call. Finish reads it as a cheap test for pending work
        /// and resets it to zero in its finally block.
        /// </summary>
        private int                       _dirtycount                = 0;
        /// <summary>
        /// Timestamp cache for the current pass. Now fills it on first use and Finish clears it, so
        /// every caller in one pass sees the same time.
        /// </summary>
        private DateTime?                 _now                       = null;
        /// <summary>
        /// Objects whose Release was asked for. Their reference count is only lowered in Finish,
        /// after loading, retaining and merging. Example: an object with a count of 1 that is
        /// released and then retained in the same pass goes to 2 at once and back to 1 in Finish,
        /// so it never reaches zero in between.
        /// </summary>
        private List<LibraryObject>       _delayrelease              = new List<Music.LibraryObject>();
        /// <summary>
        /// One list per object type, holding the objects dirtied in this pass. The Dirty overloads
        /// add an object only when its flags are None, so repeated dirtying of an object that
        /// already has flags adds no second entry. Finish walks these lists to compute and
        /// re-index, then clears them.
        /// </summary>
        private List<LibraryTrack>        _dirtytracks               = new List<LibraryTrack>();
        private List<LibraryAlbum>        _dirtyalbums               = new List<LibraryAlbum>();
        private List<LibraryPerformer>    _dirtyperformers           = new List<LibraryPerformer>();
        private List<LibraryPerformance>  _dirtyperformances         = new List<LibraryPerformance>();
        private List<LibraryWork>         _dirtyworks                = new List<LibraryWork>();
        private List<LibraryTag>          _dirtytags                 = new List<LibraryTag>();
        private List<LibraryGenre>        _dirtygenres               = new List<LibraryGenre>();
        private List<LibraryLabel>        _dirtylabels               = new List<LibraryLabel>();
        private List<LibraryCountry>      _dirtycountries            = new List<LibraryCountry>();
        private List<LibraryPeriod>       _dirtyperiods              = new List<LibraryPeriod>();
        private List<LibraryForm>         _dirtyforms                = new List<LibraryForm>();
        private List<LibraryPlace>        _dirtyplaces               = new List<LibraryPlace>();
        private List<LibraryCreditRole>   _dirtycreditroles          = new List<LibraryCreditRole>();
        private List<LibraryAuxFile>      _dirtyauxfiles             = new List<LibraryAuxFile>();
        private List<LibraryFolder>       _dirtyfolders              = new List<LibraryFolder>();
        /// <summary>
        /// Objects dirtied with isnew set. After indexing, Finish notifies the query manager about
        /// each of them. An object can appear more than once if it is dirtied as new several times
        /// with new flags each time.
        /// </summary>
        private List<LibraryObject>       _new                       = new List<LibraryObject>();
        /// <summary>
        /// Ids queued by the Queue methods. Being sets, they keep each id once however often it is
        /// queued. Load ids are read from the database and go through clumping and compute in
        /// Finish. Retain ids are looked up afterwards and retained.
        /// </summary>
        private HashSet<long>             _pending_track_loads       = new HashSet<long>();
        private HashSet<long>             _pending_track_retains     = new HashSet<long>();
        private HashSet<long>             _pending_auxfile_loads     = new HashSet<long>();
        private HashSet<long>             _pending_auxfile_retains   = new HashSet<long>();
        /// <summary>
        /// Switch for verbose work-merge logging, read with a default of false. It is read once per
        /// merge group and once when resolving claims.
        /// </summary>
        private static readonly Zalsabex.BitsManagement.Bit __bit_work_merge_debug = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.work_merge_debug");

        /// <summary>
        /// Maps the full text of a stack trace to the number of track Dirty calls made from it. It
        /// is filled only while the topN bit is above zero. Finish logs the most frequent entries
        /// and then clears the map.
        /// </summary>
        private Dictionary<string, int>   _dirty_track_traces = new Dictionary<string, int>();
        /// <summary>
        /// The minimum number of dirty tracks a pass needs before Finish dumps the collected stack
        /// traces. Its default is 0.
        /// </summary>
        private Zalsabex.BitsManagement.Bit   _bit_dirty_track_traces_minimum = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.dirty_track_traces_minimum_required");
        /// <summary>
        /// How many of the most frequent traces Finish logs. A value of 0, the default, also turns
        /// off trace recording in Dirty(track).
        /// </summary>
        private Zalsabex.BitsManagement.Bit   _bit_dirty_track_traces_topN = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.dirty_track_traces_topN");

        /// <summary>
        /// Object ids whose performer mappings must be refreshed. Finish decides by id kind whether
        /// each id names a track, performance, performer, album or work, and calls
        /// UpdatePerformerMappings on that object.
        /// </summary>
        private HashSet<long>                    _dirty_performer_mappings      = new HashSet<long>();
        /// <summary>
        /// Object ids whose work mappings must be refreshed. Finish acts only on ids that are
        /// performance ids and ignores all others.
        /// </summary>
        private HashSet<long>                    _dirty_work_mappings           = new HashSet<long>();
        /// <summary>
        /// Merge keys whose works must be regrouped and merged in Finish. Each key is expanded into
        /// every work reachable from it through keys with the same composer.
        /// </summary>
        private HashSet<WorkMergeKey>            _dirty_work_merge              = new HashSet<WorkMergeKey>();
        
        /// <summary>
        /// Import counters summed by UpdateImportStatus. If any of them is non-zero, Finish's
        /// finally block reports them to the background import status and then sets all of them
        /// back to zero.
        /// </summary>
        private int                              _import_addeditems             = 0;
        private int                              _import_removeditems           = 0;
        private int                              _import_identifieditems        = 0;
        private int                              _import_importeditems          = 0;

        private int                              _current_tracks_count;
        private int                              _current_albums_count;
        private int                              _current_performers_count;
        private int                              _current_works_count;
        private int                              _current_performances_count;
        private int                              _current_tags_count;
        private int                              _current_genres_count;
        private int                              _current_labels_count;
        private int                              _current_countries_count;
        private int                              _current_periods_count;
        private int                              _current_forms_count;
        private int                              _current_places_count;
        private int                              _current_creditroles_count;
        private int                              _current_auxfiles_count;
        private int                              _current_folders_count;

        private bool                             _trace_dirties_ended = true;

        /// <summary>
        /// Makes Finish run a full pass even when nothing is queued or dirty. It is reset after
        /// every pass.
        /// </summary>
        private bool _forcedirty;

        /// <summary>
        /// Set when Finish creates a LibraryTrack for a loaded record that the library did not hold
        /// yet. It is cleared in Finish's finally block.
        /// </summary>
        private bool _didimport = false;
        #endregion

        #region --[ Methods ]-----------------------------------------------------------------------
        /// <summary>Constructor.</summary>
        public LibraryMutationEnv( Library library )
        {
            Library = library;
        }

        /// <summary>
        /// Only sets the flag. The pass it forces runs at the next Finish.
        /// </summary>
        public void ForceDirty()
        {
            _forcedirty = true;
        }

        /// <summary>
        /// Only records the ids; nothing is read until Finish. Ids already queued are kept once.
        /// </summary>
        public void QueueLoadTracks(IEnumerable<long> trackids)
        {
            _pending_track_loads.AddAll(trackids);
        }

        /// <summary>
        /// Queued ids are retained in Finish after loading. Finish refuses ids whose track is
        /// deleted and logs a warning for ids with no track.
        /// </summary>
        public void QueueRetainTracks(IEnumerable<long> trackids)
        {
            _pending_track_retains.AddAll(trackids);
        }

        public void QueueLoadAuxFiles(IEnumerable<long> auxfileids)
        {
            _pending_auxfile_loads.AddAll(auxfileids);
        }

        public void QueueRetainAuxFiles(IEnumerable<long> auxfileids)
        {
            _pending_auxfile_retains.AddAll(auxfileids);
        }

        /// <summary>
        /// Reads RealTime.UtcNow on first access and returns that same value until Finish clears
        /// the cache. This keeps every timestamp written within one pass equal.
        /// </summary>
        public DateTime Now
        {
            get
            {
                if (_now == null) _now = RealTime.UtcNow;
                return _now.Value;
            }
        }

        /// <summary>
        /// Raises the reference count. On the change from 0 to 1 it calls OnAlive, and adds
        /// performers, albums, tracks and works to the index as new objects. The other types are
        /// not added to the index here.
        /// </summary>
        void _Retain( LibraryObject obj )
        {
            ++obj.RefCount;
            if (obj.RefCount == 1)
            {
                obj.OnAlive(this);

                    // Only these four types are indexed on first retain. Genres, tags and the
                    // other lookup types reach the index only through Finish's re-add step.
                    if (obj is LibraryPerformer)
                        Library.Index.AddNewPerformer((LibraryPerformer)obj);
                    else if (obj is LibraryAlbum)
                        Library.Index.AddNewAlbum((LibraryAlbum)obj);
                    else if (obj is LibraryTrack)
                        Library.Index.AddNewTrack((LibraryTrack)obj);
                    else if (obj is LibraryWork)
                        Library.Index.AddNewWork((LibraryWork)obj);
            }
        }

        /// <summary>
        /// Lowers the count and calls OnDead when it reaches zero. Releasing an object whose count
        /// is already zero takes it to -1, skips OnDead and throws InvalidOperationException.
        /// Finish calls this only from its delayed-release step.
        /// </summary>
        public void _Release( LibraryObject obj )
        {
            --obj.RefCount;
            if (obj.RefCount == 0)
                obj.OnDead( this );
            if (obj.RefCount < 0)
                throw new InvalidOperationException("invalid release of " + obj);
        }

        /// <summary>Retain a track.</summary>
        public void Retain( LibraryTrack track )
        {
            // Dirty runs before _Retain, so this test sees the count before it is raised. An
            // object held by no one yet is dirtied for Load so its data is loaded and it is
            // re-indexed; an object already held is only marked with For_Refcount.
            if (track.RefCount == 0)
                Dirty( track, false, DirtyFlag.Load );
            else
                Dirty( track, false, DirtyFlag.For_Refcount );
            _Retain( track );
        }

        /// <summary>Release a track. Deleting happens later.</summary>
        public void Release( LibraryTrack track )
        {
            // The count is not lowered here. The track waits on the delayed-release list until
            // Finish, so a Retain later in the same pass still finds it alive.
            Dirty( track, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( track );
        }

        /// <summary>Retain an album.</summary>
        public void Retain( LibraryAlbum album )
        {
            // If the Load flags include Load_Discrete bits, the album overload of Dirty also
            // dirties every track of the album for Query_Discrete.
            if (album.RefCount == 0)
                Dirty( album, false, DirtyFlag.Load );
            else
                Dirty( album, false, DirtyFlag.For_Refcount );
            _Retain( album );
        }

        /// <summary>Release an album. Deleting happens later.</summary>
        public void Release( LibraryAlbum album )
        {
            Dirty( album, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( album );
        }

        /// <summary>Retain a performer.</summary>
        public void Retain( LibraryPerformer performer )
        {
            // With Load_Discrete bits newly set, the performer overload of Dirty cascades to its
            // main albums, their tracks and its works.
            if (performer.RefCount == 0)
                Dirty( performer, false, DirtyFlag.Load );
            else
                Dirty( performer, false, DirtyFlag.For_Refcount );
            _Retain( performer );
        }

        /// <summary>Release a performer. Deleting happens later.</summary>
        public void Release( LibraryPerformer performer )
        {
            Dirty( performer, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( performer );
        }

        /// <summary>Retain a work.</summary>
        public void Retain( LibraryWork work )
        {
            if (work.RefCount == 0)
                Dirty( work, false, DirtyFlag.Load );
            else
                Dirty( work, false, DirtyFlag.For_Refcount );
            _Retain( work );
        }

        /// <summary>Release a work. Deleting happens later.</summary>
        public void Release( LibraryWork work )
        {
            Dirty( work, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( work );
        }

        /// <summary>Retain a performance.</summary>
        public void Retain( LibraryPerformance performance )
        {
            if (performance.RefCount == 0)
                Dirty( performance, false, DirtyFlag.Load );
            else
                Dirty( performance, false, DirtyFlag.For_Refcount );
            _Retain( performance );
        }

        /// <summary>Release a performance. Deleting happens later.</summary>
        public void Release( LibraryPerformance performance )
        {
            Dirty( performance, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( performance );
        }

        /// <summary>Retain a genre.</summary>
        public void Retain( LibraryGenre genre )
        {
            if (genre.RefCount == 0)
                Dirty( genre, false, DirtyFlag.Load );
            else
                Dirty( genre, false, DirtyFlag.For_Refcount );
            _Retain( genre );
        }

        /// <summary>Release a genre. Deleting happens later.</summary>
        public void Release( LibraryGenre genre )
        {
            Dirty( genre, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( genre );
        }

        /// <summary>Retain a tag.</summary>
        public void Retain( LibraryTag tag )
        {
            // Dirtying a tag for Query_Discrete also tells the query manager about the tag's
            // per-profile details for each profile of the signed-in account.
            if (tag.RefCount == 0)
                Dirty( tag, false, DirtyFlag.Load );
            else
                Dirty( tag, false, DirtyFlag.For_Refcount );
            _Retain( tag );
        }

        /// <summary>Release a tag. Deleting happens later.</summary>
        public void Release( LibraryTag tag )
        {
            Dirty( tag, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( tag );
        }

        /// <summary>Retain a place.</summary>
        public void Retain( LibraryPlace place )
        {
            if (place.RefCount == 0)
                Dirty( place, false, DirtyFlag.Load );
            else
                Dirty( place, false, DirtyFlag.For_Refcount );
            _Retain( place );
        }

        /// <summary>Release a place. Deleting happens later.</summary>
        public void Release( LibraryPlace place )
        {
            Dirty( place, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( place );
        }

        /// <summary>Retain a country.</summary>
        public void Retain( LibraryCountry country )
        {
            if (country.RefCount == 0)
                Dirty( country, false, DirtyFlag.Load );
            else
                Dirty( country, false, DirtyFlag.For_Refcount );
            _Retain( country );
        }

        /// <summary>Release a country. Deleting happens later.</summary>
        public void Release( LibraryCountry country )
        {
            Dirty( country, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( country );
        }

        /// <summary>Retain a period.</summary>
        public void Retain( LibraryPeriod period )
        {
            if (period.RefCount == 0)
                Dirty( period, false, DirtyFlag.Load );
            else
                Dirty( period, false, DirtyFlag.For_Refcount );
            _Retain( period );
        }

        /// <summary>Release a period. Deleting happens later.</summary>
        public void Release( LibraryPeriod period )
        {
            Dirty( period, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( period );
        }

        /// <summary>Retain a form.</summary>
        public void Retain( LibraryForm form )
        {
            if (form.RefCount == 0)
                Dirty( form, false, DirtyFlag.Load );
            else
                Dirty( form, false, DirtyFlag.For_Refcount );
            _Retain( form );
        }

        /// <summary>Release a form. Deleting happens later.</summary>
        public void Release( LibraryForm form )
        {
            Dirty( form, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( form );
        }

        /// <summary>Retain a (record) label.</summary>
        public void Retain( LibraryLabel label )
        {
            if (label.RefCount == 0)
                Dirty( label, false, DirtyFlag.Load );
            else
                Dirty( label, false, DirtyFlag.For_Refcount );
            _Retain( label );
        }

        /// <summary>Release a (record) label. Deleting happens later.</summary>
        public void Release( LibraryLabel label )
        {
            Dirty( label, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( label );
        }

        /// <summary>Retain an auxfile.</summary>
        public void Retain( LibraryAuxFile auxfile )
        {
            // Finish calls this for every queued auxfile retain whose auxfile exists and is not
            // deleted.
            if (auxfile.RefCount == 0)
                Dirty( auxfile, false, DirtyFlag.Load );
            else
                Dirty( auxfile, false, DirtyFlag.For_Refcount );
            _Retain( auxfile );
        }

        /// <summary>Release an auxfile. Deleting happens later.</summary>
        public void Release( LibraryAuxFile auxfile )
        {
            // Finish calls this for each deleted auxfile record that the library still holds.
            Dirty( auxfile, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( auxfile );
        }

        /// <summary>Retain a folder.</summary>
        public void Retain( LibraryFolder folder )
        {
            if (folder.RefCount == 0)
                Dirty( folder, false, DirtyFlag.Load );
            else
                Dirty( folder, false, DirtyFlag.For_Refcount );
            _Retain( folder );
        }

        /// <summary>Release a folder. Deleting happens later.</summary>
        public void Release( LibraryFolder folder )
        {
            Dirty( folder, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( folder );
        }

        /// <summary>Retain a credit role.</summary>
        public void Retain( LibraryCreditRole creditrole )
        {
            if (creditrole.RefCount == 0)
                Dirty( creditrole, false, DirtyFlag.Load );
            else
                Dirty( creditrole, false, DirtyFlag.For_Refcount );
            _Retain( creditrole );
        }

        /// <summary>Release a credit role. Deleting happens later.</summary>
        public void Release( LibraryCreditRole creditrole )
        {
            Dirty( creditrole, false, DirtyFlag.For_Refcount );
            _delayrelease.Add( creditrole );
        }


        /// <summary>
        /// The set ignores duplicate ids. The id kind is worked out only in Finish.
        /// </summary>
        public void DirtyPerformerMappings(long objectid)
        {
            _dirty_performer_mappings.Add(objectid);
        }

        /// <summary>
        /// Only performance ids have any effect in Finish; other kinds of ids are kept but never
        /// acted upon.
        /// </summary>
        public void DirtyWorkMappings(long objectid)
        {
            _dirty_work_mappings.Add(objectid);
        }

        /// <summary>
        /// Finish expands each key into its reachable works and merges them in groups. A key that
        /// is already queued is not added again.
        /// </summary>
        public void DirtyWorkMerge(WorkMergeKey mk)
        {
            _dirty_work_merge.Add(mk);
        }

        /// <summary>
        /// True while a post-reconcile scope is open. Dirtying tracks is suppressed
        /// while this is set; disposing the scope clears it.
        /// </summary>
        public bool InPostReconcile { get; private set; }

        /// <summary>
        /// Sets the flag and returns a scope whose Dispose clears it, meant for a using statement.
        /// Scopes do not nest: disposing any scope clears the flag even while an outer scope is
        /// still open.
        /// </summary>
        internal PostReconcileScope BeginPostReconcile()
        {
            InPostReconcile = true;
            return new PostReconcileScope(this);
        }

        /// <summary>
        /// A readonly struct, so opening a scope allocates nothing on the heap. It only holds the
        /// environment whose flag it clears.
        /// </summary>
        internal readonly struct PostReconcileScope : IDisposable
        {
            private readonly LibraryMutationEnv _env;

            internal PostReconcileScope(LibraryMutationEnv env) => _env = env;

            public void Dispose() => _env.InPostReconcile = false;
        }

        /// <summary>Dirty a track.</summary>
        public bool Dirty( LibraryTrack track, bool isnew=false, DirtyFlag flags = DirtyFlag.Load )
        {
            // While a post-reconcile scope is open, every track dirty is dropped and returns
            // false. This check comes before the null check, the trace recording and any flag
            // change.
            if (InPostReconcile)
            {
                return false;
            }

            // Traces are recorded before the null check, so null calls are counted too. The stack
            // trace text is the dictionary key, so calls from identical call paths share one
            // counter.
            if (_bit_dirty_track_traces_topN.GetInt(0) > 0)
            {
                var st = new System.Diagnostics.StackTrace();
                int occurrences_listed;
                _dirty_track_traces[st.ToString()] = _dirty_track_traces.TryGetValue(st.ToString(), out occurrences_listed) ? occurrences_listed + 1 : 1;
            }

            if (track == null) return false;

            // di holds only the asked-for flags the track does not yet carry. Example: if the
            // track already has Compute and the call asks for Compute, di is None and the call
            // returns false with no side effects.
            var di = flags & ~track.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            // The track enters the dirty list only when it carried no flags at all. A later call
            // that adds more flags only widens the flags already stored.
            if (track.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtytracks.Add( track );
            }
            track.DirtyFlags |= di;

            // A new track is put on the new list and, if Query_Discrete bits were just added, put
            // into the index right away. An existing track is announced to the query manager and
            // removed from the index for the new flags; Finish adds it back with all its collected
            // flags.
            if (isnew)
            {
                _new.Add( track );
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.Index.AddNewTrack( track );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( track );
                Library.Index.RemoveTrack( track, di );
            }
             // True means at least one new flag was added. Callers such as the cascades in the
             // album and performer overloads ignore the result.
             return true;
        }

        /// <summary>Dirty an album.</summary>
        public bool Dirty(LibraryAlbum album, bool isnew = false, DirtyFlag flags = DirtyFlag.Load)
        {
            // Unlike the track overload, this overload does not check the post-reconcile scope, so
            // albums can still be dirtied while a scope is open.
            if (album == null) return false;

            var di = flags & ~album.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (album.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyalbums.Add( album );
            }
            album.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( album );
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.Index.AddNewAlbum( album );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( album );
                // The index removal uses only the newly added flags, so flags set by earlier calls
                // in this pass do not cause a second removal.
                Library.Index.RemoveAlbum( album, di );

                // When the album's load-relevant flags are new, each of its tracks is dirtied for
                // Query_Discrete, so their query entries are refreshed together with the album.
                // These track calls still honour the post-reconcile scope.
                if ((di & DirtyFlag.Load_Discrete) != 0)
                {
                    foreach (var item in album.Tracks)
                        Dirty( item, false, DirtyFlag.Query_Discrete );
                }
    }
            return true;
        }

        /// <summary>Dirty a performer.</summary>
        public bool Dirty(LibraryPerformer performer, bool isnew = false, DirtyFlag flags = DirtyFlag.Load)
        {
            if (performer == null) return false;

            var di = flags & ~performer.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (performer.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyperformers.Add( performer );
            }
            performer.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( performer );
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.Index.AddNewPerformer( performer );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( performer );
                Library.Index.RemovePerformer( performer, di );

                if ((di & DirtyFlag.Load_Discrete) != 0)
                {
                    // A performer's Load_Discrete change reaches its main albums, the tracks of
                    // those albums, and its works, each dirtied for Query_Discrete. Works by this
                    // performer in any other role are not reached here.
                    foreach (var item in performer.MainAlbums)
                    {
                        Dirty( item, false, DirtyFlag.Query_Discrete );
                        foreach (var subitem in item.Tracks)
                            Dirty( subitem, false, DirtyFlag.Query_Discrete );
                    }
                    foreach (var item in performer.Works)
                        Dirty( item, false, DirtyFlag.Query_Discrete );
                }
            }
            return true;
        }

        /// <summary>Dirty a work.</summary>
        public bool Dirty(LibraryWork work, bool isnew = false, DirtyFlag flags = DirtyFlag.Load)
        {
            if (work == null) return false;

            var di = flags & ~work.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (work.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyworks.Add( work );
            }
            work.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( work );
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.Index.AddNewWork( work );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( work );
                Library.Index.RemoveWork( work, di );
            }
            return true;
        }

        /// <summary>Dirty a performance.</summary>
        public bool Dirty( LibraryPerformance performance, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            // Performances are never indexed as new here. A new performance only goes on the new
            // list, and Finish adds it to the index if it still has references.
            if (performance == null) return false;

            var di = flags & ~performance.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (performance.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyperformances.Add( performance );
            }
            performance.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( performance );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( performance );
                Library.Index.RemovePerformance( performance, di );
            }
            return true;
        }

        /// <summary>Dirty a tag.</summary>
        public bool Dirty( LibraryTag tag, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (tag == null) return false;

            var di = flags & ~tag.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (tag.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtytags.Add( tag );
            }
            tag.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( tag );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                {
                    Library.QueryManager.NotifyBeginUpdate( tag );
                    // Besides the tag itself, the tag's details for each profile of the signed-in
                    // account are announced to the query manager. With no account, only the tag is
                    // announced.
                    if (Library.State.Accounts.Account != null)
                        foreach (var account in Library.State.Accounts.Account.Profiles)
                            Library.QueryManager.NotifyBeginUpdate( tag.GetDetails( Library, account ) );
                }
                Library.Index.RemoveTag( tag, di );
            }
            return true;
        }

        /// <summary>Dirty a genre.</summary>
        public bool Dirty( LibraryGenre genre, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (genre == null) return false;

            var di = flags & ~genre.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (genre.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtygenres.Add( genre );
            }
            genre.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( genre );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( genre );
                Library.Index.RemoveGenre( genre, di );
            }
            return true;
        }

        /// <summary>Dirty a label.</summary>
        public bool Dirty( LibraryLabel label, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (label == null) return false;

            var di = flags & ~label.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (label.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtylabels.Add( label );
            }
            label.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( label );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( label );
                Library.Index.RemoveLabel( label, di );
            }
            return true;
        }

        /// <summary>Dirty a place.</summary>
        public bool Dirty( LibraryPlace place, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (place == null) return false;

            var di = flags & ~place.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (place.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyplaces.Add( place );
            }
            place.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( place );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( place );
                Library.Index.RemovePlace( place, di );
            }
            return true;
        }


        /// <summary>Dirty a form.</summary>
        public bool Dirty( LibraryForm form, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (form == null) return false;

            var di = flags & ~form.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (form.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyforms.Add( form );
            }
            form.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( form );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( form );
                Library.Index.RemoveForm( form, di );
            }

            if (form.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyforms.Add( form );
            }
            return true;
        }

        /// <summary>Dirty a country.</summary>
        public bool Dirty( LibraryCountry country, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (country == null) return false;

            var di = flags & ~country.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (country.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtycountries.Add( country );
            }
            country.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( country );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( country );
                Library.Index.RemoveCountry( country, di );
            }
            return true;
        }

        /// <summary>Dirty a period.</summary>
        public bool Dirty( LibraryPeriod period, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (period == null) return false;

            var di = flags & ~period.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (period.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyperiods.Add( period );
            }
            period.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( period );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( period );
                Library.Index.RemovePeriod( period, di );
            }
            return true;
        }

        /// <summary>Dirty an creditrole.</summary>
        public bool Dirty( LibraryCreditRole creditrole, bool isnew = false, DirtyFlag flags = DirtyFlag.Load )
        {
            if (creditrole == null) return false;

            var di = flags & ~creditrole.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (creditrole.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtycreditroles.Add( creditrole );
            }
            creditrole.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( creditrole );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( creditrole );
                Library.Index.RemoveCreditRole( creditrole, di );
            }
            return true;
        }

        /// <summary>Dirty an auxfile.</summary>
        public bool Dirty(LibraryAuxFile auxfile, bool isnew = false, DirtyFlag flags = DirtyFlag.Load)
        {
            if (auxfile == null) return false;

            var di = flags & ~auxfile.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (auxfile.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyauxfiles.Add( auxfile );
            }
            auxfile.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( auxfile );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( auxfile );
                Library.Index.RemoveAuxFile( auxfile, di );
            }
            return true;
        }

        /// <summary>Dirty a folder.</summary>
        public bool Dirty(LibraryFolder folder, bool isnew = false, DirtyFlag flags = DirtyFlag.Load)
        {
            if (folder == null) return false;

            var di = flags & ~folder.DirtyFlags;

            if (di == DirtyFlag.None) return false;

            if (folder.DirtyFlags == DirtyFlag.None)
            {
                ++_dirtycount;
                _dirtyfolders.Add( folder );
            }
            folder.DirtyFlags |= di;

            if (isnew)
            {
                _new.Add( folder );
            }
            else
            {
                if ((di & DirtyFlag.Query_Discrete) != 0)
                    Library.QueryManager.NotifyBeginUpdate( folder );
                Library.Index.RemoveFolder( folder, di );
            }
            return true;
        }

        public void TraceDirties(string prefix, bool end=false)
        {
        }

        /// <summary>
        /// Returns null when no id is given, when no account is signed in, or when no profile of
        /// the account has the given ProfileId. Otherwise it returns the first matching profile.
        /// </summary>
        public Profile GetProfile( Sooid? profileid )
        {
            if (profileid != null)
            {
                var account = Library.State.Accounts.Account;
                if (account == null)
                    return null;
                return (Profile)account.Profiles.FirstOrDefault( x => x.ProfileId == profileid.Value );
            }
            return null;
        }

        /// <summary>
        /// A missing argument adds zero. Example: calling UpdateImportStatus(addeditems: 3) and
        /// then UpdateImportStatus(addeditems: 2, removeditems: 1) leaves added at 5 and removed at
        /// 1 until Finish reports and clears them.
        /// </summary>
        public void UpdateImportStatus( int? addeditems = null, int? removeditems = null, int? importeditems = null, int? identifieditems = null )
        {
            _import_addeditems      += addeditems.GetValueOrDefault();
            _import_removeditems    += removeditems.GetValueOrDefault();
            _import_importeditems   += importeditems.GetValueOrDefault();
            _import_identifieditems += identifieditems.GetValueOrDefault();
        }

        public bool DidImport
        {
            get { return _didimport; }
        }
        // Count the real (non-unknown) composers of a work.
        private static int _MergeKeyComposerCount(LibraryWork work)
        {
            // Example: a work whose composers are the unknown composer, A and B gives 2. Both the
            // election and the claim logic treat any count above 1 as several composers.
            int count = 0;
            foreach (var composer in work.Composers)
            {
                if (!composer.IsUnknownComposer)
                    count++;
            }
            return count;
        }

        // Chain-expand the works reachable from a merge key, following the other merge keys of each reached work that
        // share the same composer. The caller splits the result by work ordering.
        private void _GatherWorksByMergeKey(WorkMergeKey mk, HashSet<WorkMergeKey> visited, HashSet<LibraryWork> values)
        {
            // The visited set is shared by every dirty key that Finish handles in one pass. A key
            // already expanded from an earlier dirty key is therefore skipped, and its second
            // appearance yields an empty set of works.
            if (visited.Add(mk))
            {
                // Every work filed under this key is collected. values.Add stops a work already
                // collected from being expanded twice.
                foreach (var w in Library._works_by_mergekey.GetValues(mk))
                {
                    if (values.Add(w))
                    {
                        foreach (var mk2 in w.MergeKeys)
                        {
                            // Only keys with the same composer as the current key are followed, so
                            // a chain never crosses from one composer to another.
                            if (mk2.Composer == mk.Composer)
                            {
                                _GatherWorksByMergeKey(mk2, visited, values);
                            }
                        }
                    }
                }
            }
        }

        // Split one reachable component into groups by the ordinal found in each work's title. Fewer than two
        // distinct ordinals leave the component whole.
        private void _PartitionWorksForMerge(HashSet<LibraryWork> works, List<List<LibraryWork>> into)
        {
            // A component of zero or one work is passed on as a single group. An empty component
            // gives an empty group, which _MergeWorkGroup handles without doing anything.
            if (works.Count < 2)
            {
                into.Add(works.ToList());
                return;
            }

            // A SortedDictionary yields its groups in ascending ordinal order, so Keys.First()
            // below is the lowest ordinal found.
            var byOrdinal = new SortedDictionary<int, List<LibraryWork>>();
            var unclassified = new List<LibraryWork>();

            int ord;
            foreach (var w in works)
            {
                // Titles from which no ordinal can be read are set aside and placed after all
                // ordinal groups are known.
                if (!KeyNameHelper.TryGetWorkOrdinal(w.Title, out ord))
                {
                    unclassified.Add(w);
                    continue;
                }

                List<LibraryWork> group;
                if (!byOrdinal.TryGetValue(ord, out group))
                {
                    byOrdinal[ord] = group = new List<LibraryWork>();
                }
                group.Add(w);
            }

            // Single ordinal: nothing to split on.
            if (byOrdinal.Count < 2)
            {
                // With one ordinal or none, the whole component stays together, including the
                // titles that have no ordinal.
                into.Add(works.ToList());
                return;
            }

            // An unclassified title with a tonality signature joins the unique ordinal that uses that signature.
            // Otherwise it falls back to the lowest ordinal.
            foreach (var w in unclassified)
            {
                var sig = KeyNameHelper.WorkTonalityKey(w.Title);
                int target = -1;
                bool ambiguous = false;

                // An empty tonality signature matches nothing, so that work goes to the lowest
                // ordinal.
                if (sig.Length > 0)
                {
                    foreach (var kv in byOrdinal)
                    {
                        bool matches = false;
                        foreach (var other in kv.Value)
                        {
                            if (KeyNameHelper.WorkTonalityKey(other.Title) == sig)
                            {
                                matches = true;
                                break;
                            }
                        }

                        // Example: the ordinals are 1 and 2, and the work's signature matches a
                        // title only in group 2, so it joins group 2. If titles in both groups
                        // match, the search stops as ambiguous and the work joins group 1.
                        if (matches)
                        {
                            if (target >= 0)
                            {
                                ambiguous = true;
                                break;
                            }
                            target = kv.Key;
                        }
                    }
                }

                // The target is used only when exactly one ordinal group matched. Both the
                // no-match case and the ambiguous case fall back to the lowest ordinal.
                int dest = (!ambiguous && target >= 0) ? target : byOrdinal.Keys.First();
                byOrdinal[dest].Add(w);
            }

            foreach (var kv in byOrdinal)
            {
                into.Add(kv.Value);
            }
        }

        // A work that can still auto-merge while naming more than one real composer carries an untrusted composer list.
        private static bool _HasUntrustedComposerList(LibraryWork work)
        {
            // Works that cannot auto-merge are never counted as untrusted here, whatever their
            // composer count.
            return work.CanAutoMerge && _MergeKeyComposerCount(work) > 1;
        }

        // A work with an id mapping sorts before one without. Otherwise the lower mapped id wins, with the raw work id
        // as the fallback.
        private static bool _IsLowerWorkId(
            LibraryWork candidate,
            Sooid? candidateid,
            LibraryWork best,
            Sooid? bestid)
        {
            // When only one of the two has a mapped id, that one wins. Example: a mapped candidate
            // against an unmapped best returns true, and an unmapped candidate against a mapped
            // best returns false.
            if (candidateid.HasValue != bestid.HasValue)
            {
                return candidateid.HasValue;
            }

            // When both have mapped ids, they are compared with the Sooid ordering. The raw WorkId
            // is used only when neither has a mapped id.
            if (candidateid.HasValue)
            {
                return candidateid.Value.CompareTo(bestid.Value) < 0;
            }

            return candidate.WorkId < best.WorkId;
        }

        // Ranking: a trusted composer list beats an untrusted one, then higher merge quality, and ties fall back to the
        // lower work id.
        private static bool _IsBetterMergeCandidate(
            LibraryWork candidate,
            Sooid? candidateid,
            LibraryWork best,
            Sooid? bestid)
        {
            bool candUntrusted = _HasUntrustedComposerList(candidate);
            bool bestUntrusted = _HasUntrustedComposerList(best);

            // When exactly one of the two is untrusted, the candidate wins only if the current
            // best is the untrusted one.
            if (candUntrusted != bestUntrusted)
            {
                return bestUntrusted;
            }

            // Example: two trusted works with MergeQuality 3 and 5 elect the quality-5 work. Equal
            // qualities fall through to the id ordering.
            if (candidate.MergeQuality != best.MergeQuality)
            {
                return candidate.MergeQuality > best.MergeQuality;
            }

            return _IsLowerWorkId(candidate, candidateid, best, bestid);
        }

        private static string _SooidForLog(long id)
        {
            // Used for log output only. An id without a TinySooid mapping is printed as a fixed
            // placeholder text.
            return TinySooid.TryGet(id)?.ToString() ?? "<no tinysooid mapping>";
        }

        // Mapped id of a work, used for logging and for id ordering.
        private static Sooid? _SooidForOrder(LibraryWork work)
        {
            // A WorkId of zero is not looked up, so such a work is treated as unmapped in the id
            // ordering.
            return work.WorkId != 0 ? TinySooid.TryGet(work.WorkId) : null;
        }

        /// <summary>
        /// Returns the existing claim for the work, or creates one, stores it and returns it, so
        /// every caller that touches the same work shares one record.
        /// </summary>
        private static MergeClaim _ClaimFor(Dictionary<LibraryWork, MergeClaim> claims, LibraryWork work)
        {
            MergeClaim claim;
            if (!claims.TryGetValue(work, out claim))
            {
                claim = new MergeClaim { Work = work };
                claims[work] = claim;
            }
            return claim;
        }

        // Distance between the normalized merge keys of two work titles, scaled to 0..1000. A nameless work ranks
        // worst.
        private static int _TitleDistance(LibraryWork work, LibraryWork classwinner)
        {
            // A null merge key is treated as empty. An empty key on either side returns the
            // maximum of 1000, so such candidates lose to any candidate with a real distance.
            string k = KeyNameHelper.DefaultWorkMergeKey(work.Title, null) ?? "";
            string c = KeyNameHelper.DefaultWorkMergeKey(classwinner.Title, null) ?? "";
            if (k.Length == 0 || c.Length == 0)
            {
                return 1000;
            }

            if (k == c)
            {
                return 0;
            }

            // Example: the keys "abcd" and "abed" have a Levenshtein distance of 1 and a longer
            // length of 4, so the result is 1 * 1000 / 4 = 250.
            int dist = FuzzyStringCompare.levenshtein_distance(k, c);

            // Normalize to 0..1000 by the longer title length so long and short titles are compared on the same
            // relative-change scale rather than by absolute character count.
            int len = System.Math.Max(k.Length, c.Length);
            // The product is computed in long, so a long title times 1000 cannot overflow int
            // before the division.
            return (int)System.Math.Min(1000L, dist * 1000L / len);
        }

        // Title distance is the primary claim criterion; work-id is only the total-order tie-breaker among candidates at
        // exactly the same distance.
        private static bool _IsBetterClaim(
            LibraryWork candidate,
            Sooid? candidateid,
            int candidatedistance,
            LibraryWork best,
            Sooid? bestid,
            int bestdistance)
        {
            // Example: candidates at distances 40 and 120 settle on the one at 40. The work id
            // decides only when both distances are the same.
            if (candidatedistance != bestdistance)
            {
                return candidatedistance < bestdistance;
            }

            return _IsLowerWorkId(candidate, candidateid, best, bestid);
        }

        // Reconcile one merge group: elect the best work, then move the performances of mergeable single-composer works
        // onto it. Mergeable works with several composers only record a deferred claim on the winner.
        private void _MergeWorkGroup(List<LibraryWork> mergegroup, Dictionary<LibraryWork, MergeClaim> claims)
        {
            // Logging is limited to groups with at least two works, because smaller groups have
            // nothing to merge.
            bool debug = mergegroup.Count > 1 && __bit_work_merge_debug.GetBool(false);

            LibraryWork bestwork = null;
            Sooid? bestid = null;

            if (debug) Debug.WriteInfo("---[ work equiv class ]-------------------------");

            // The election is a single scan. The first work becomes the first best, and each later
            // work replaces it only when _IsBetterMergeCandidate says it is strictly better.
            foreach (var v in mergegroup)
            {
                var vid = _SooidForOrder(v);
                if (debug)
                {
                    Debug.WriteInfo("{0} (quality {1})", v, v.MergeQuality);
                }

                if (bestwork == null || _IsBetterMergeCandidate(v, vid, bestwork, bestid))
                {
                    bestwork = v;
                    bestid = vid;
                }
            }

            if (debug)
            {
                Debug.WriteInfo("--");
            }

            // A winner with several composers is marked so that its own claim is never resolved away.
            if (bestwork != null && mergegroup.Count > 1 && _MergeKeyComposerCount(bestwork) > 1)
            {
                _ClaimFor(claims, bestwork).IsClassWinner = true;
            }

            // For every other work: works that cannot auto-merge keep their performances;
            // mergeable works with several composers only record this winner as a candidate;
            // mergeable single-composer works have their performances moved to the winner at once.
            foreach (var v in mergegroup)
            {
                if (v == bestwork)
                {
                    if (debug)
                    {
                        Debug.WriteInfo("skipping bestwork {0} ({1})", v, _SooidForLog(v.WorkId));
                    }

                    continue;
                }

                if (!v.CanAutoMerge)
                {
                    if (debug)
                    {
                        Debug.WriteInfo("skipping nonmerge work {0} ({1})", v, _SooidForLog(v.WorkId));
                        foreach (long l in v.SourceIds)
                        {
                            Debug.WriteInfo("    sid {0} ({1})", l, _SooidForLog(l));
                        }
                    }

                    continue;
                }

                // Deferring these works lets a work reached from several merge groups be settled
                // once, against all the group winners it was offered.
                if (_MergeKeyComposerCount(v) > 1)
                {
                    // Several composers: record the winner as a candidate and settle later by title distance.
                    var claim = _ClaimFor(claims, v);
                    if (!claim.Candidates.Contains(bestwork))
                    {
                        claim.Candidates.Add(bestwork);
                    }

                    if (debug)
                    {
                        Debug.WriteInfo("deferring claim on {0} ({1}) by {2}", v, _SooidForLog(v.WorkId), bestwork);
                    }
                }
                else
                {
                    if (debug)
                    {
                        Debug.WriteInfo("walking performances");
                    }
                    PTST.Start("walking performances");
                    // Every performance filed under the losing work is moved with
                    // SetWorkFromMerge, which is passed this environment.
                    foreach (var p in Library._performances_by_work.GetValues(v))
                    {
                        if (debug)
                        {
                            Debug.WriteInfo("got a performance");
                        }

                        // Performances already pointing at the winner are left alone.
                        if (p.Work != bestwork)
                        {
                            if (debug)
                            {
                                Debug.WriteInfo("merging perf from work {0} => {1}", p.Work, bestwork);
                            }

                            p.SetWorkFromMerge(this, bestwork);
                        }
                    }
                    PTST.End("walking performances");
                }
            }
        }

        // Apply deferred claims only after all active merge classes have been observed. Each claim goes to the
        // candidate with the closest title; exactly-tied distances use the lower work id as the stable fallback.
        private void _ResolveMergeClaims(Dictionary<LibraryWork, MergeClaim> claims)
        {
            // Runs once per Finish, after every dirty merge key has been grouped, so each claim
            // sees the winners of all groups that reached its work.
            if (claims.Count == 0)
            {
                return;
            }

            bool debug = __bit_work_merge_debug.GetBool(false);

            PTST.Start("resolving merge claims");
            foreach (var claim in claims.Values)
            {
                // A work that won its own group keeps its performances, even if it also lost in
                // another group and holds candidates from there.
                if (claim.IsClassWinner)
                {
                    continue;
                }

                LibraryWork bestCandidate = null;
                Sooid? bestCandidateId = null;
                int bestDistance = 0;

                foreach (var candidate in claim.Candidates)
                {
                    int distance = _TitleDistance(claim.Work, candidate);
                    var candidateId = _SooidForOrder(candidate);

                    if (bestCandidate == null || _IsBetterClaim(candidate, candidateId, distance, bestCandidate, bestCandidateId, bestDistance))
                    {
                        bestCandidate = candidate;
                        bestCandidateId = candidateId;
                        bestDistance = distance;
                    }
                }

                // A claim with an empty candidate list moves nothing.
                if (bestCandidate == null)
                {
                    continue;
                }

                if (debug)
                    Debug.WriteInfo("claim on {0} ({1}) settled to {2} at distance {3} of {4} candidates", claim.Work, _SooidForLog(claim.Work.WorkId), bestCandidate, bestDistance, claim.Candidates.Count);

                // All performances of the claimed work go to the chosen candidate, except those
                // that already point at it.
                foreach (var perf in Library._performances_by_work.GetValues(claim.Work))
                {
                    if (perf.Work != bestCandidate)
                    {
                        perf.SetWorkFromMerge(this, bestCandidate);
                    }
                }
            }
            PTST.End("resolving merge claims");
        }

        /// <summary>
        /// Finish API calls. True if there was 'work to do' or had work to do,
        /// false no cache missed or no other dirty stuff (data mutations).
        /// </summary>
        public bool Finish()
        {
            // The full pass runs only when something is pending. Otherwise Finish returns false
            // and leaves all state, including the cached time, untouched. When it does run, the
            // finally block resets state even if a step throws, and the exception then propagates.
            if (_forcedirty ||
                _pending_track_retains.Count > 0 || _pending_track_loads.Count > 0 ||
                _pending_auxfile_retains.Count > 0 || _pending_auxfile_loads.Count > 0 ||
                _dirtycount > 0 ||
                _dirty_performer_mappings.Count    > 0 ||
                _dirty_work_mappings.Count         > 0 ||
                _dirty_work_merge.Count            > 0)
            {
                try
                {
                    // The dirty-object summary is built before any work is done, and tags are left
                    // out because no tag count is passed yet.
                    Debug.WriteTrace( "[library] starting cleanup with {1}, {0} tracks to retain, {2} auxfiles to retain",
                                      _pending_track_retains.Count, GetDirtyObjectsLogString(), _pending_auxfile_retains.Count );

                    // The trace dump needs at least the minimum number of dirty tracks and a topN
                    // above zero. The traces are cleared only when the dump happens, so below the
                    // minimum they carry over into later passes.
                    if (_dirtytracks.Count >= _bit_dirty_track_traces_minimum.GetInt(0) && _bit_dirty_track_traces_topN.GetInt(0) > 0) {
                        int limit = _bit_dirty_track_traces_topN.GetInt(0);
                        var sortedtraces = _dirty_track_traces.OrderByDescending(x => x.Value).Take(limit).ToList();
                        Eldelin.Debug.WriteTrace($"[library] top {limit} track dirty stacktraces of total {_dirty_track_traces.Count}:"); 
                        foreach (var pair in sortedtraces) {
                            Eldelin.Debug.WriteTrace($"[library]   {pair.Value} instances {pair.Key}"); 
                        }
                        _dirty_track_traces.Clear();
                    }
                
                    // Each id is routed by its kind to a track, performance, performer, album or
                    // work. Ids whose object cannot be found are skipped without a warning.
                    foreach (var item in _dirty_performer_mappings)
                    {
                        if (Zalsabex.Broker.Api.Utils.IsTrackId(item))
                        {
                            var trackitem = Library.GetTrackById(item, false, false);
                            if (trackitem != null)
                                trackitem.UpdatePerformerMappings(this);
                        }
                        else if (Zalsabex.Broker.Api.Utils.IsPerformanceId(item))
                        {
                            var perfitem = Library.GetPerformanceById(item, false);
                            if (perfitem != null)
                                perfitem.UpdatePerformerMappings(this);
                        }
                        else if (Zalsabex.Broker.Api.Utils.IsPerformerId(item))
                        {
                            // Performers are looked up unmapped and quietly; the unmapped lookup
                            // never creates a performer.
                            var perfitem = Library._GetPerformerByIdUnmapped(item, quiet: true);
                            if (perfitem != null)
                                perfitem.UpdatePerformerMappings(this);
                        }
                        else if (Zalsabex.Broker.Api.Utils.IsAlbumId(item))
                        {
                            var album = Library.GetAlbumById(item, false, false);
                            if (album != null)
                                album.UpdatePerformerMappings(this);
                        }
                        else if (Zalsabex.Broker.Api.Utils.IsWorkId(item))
                        {
                            var work = Library.GetWorkById(item, false, false);
                            if (work != null)
                                work.UpdatePerformerMappings(this);
                        }
                    }

                    // Only performance ids are handled here; ids of other kinds in this set are
                    // passed over.
                    foreach (var item in _dirty_work_mappings)
                    {
                        if (Zalsabex.Broker.Api.Utils.IsPerformanceId(item))
                        {
                            var perfitem = Library.GetPerformanceById(item, false);
                            if (perfitem != null)
                                perfitem.UpdateWorkMappings(this);
                        }
                    }

                    // Command-line switches for development, and they act only during the initial
                    // load. forceloadfailure throws at this point, and slowload sleeps 1000 * 60
                    // milliseconds, which is one minute.
                    if (Library.IsInitialLoad && CommandLine.Get("forceloadfailure") != null)
                    {
                        throw new Exception("forced load failure (dev)");
                    }

                    if (Library.IsInitialLoad && CommandLine.Get("slowload") != null)
                    {
                        System.Threading.Thread.Sleep(1000 * 60);
                    }

                    // 1. Load/unload the track data
               
                    var deleted_tracks = new List<TrackLiteData>();
                    // Lists for this pass. Deleted records go to both the deleted list and the
                    // live dictionary, so they still pass through the object-loading step, where
                    // they load into existing objects but create no new ones.
                    var deleted_auxfiles = new List<AuxFileLiteData>();
                    var dirty_tracks_to_clump = new List<TrackLiteData>();
                    var dirty_auxfiles_to_clump = new List<AuxFileLiteData>();
                    var live_trackdata = new Dictionary<long,TrackLiteData>();
                    var live_auxfiledata = new Dictionary<long,AuxFileLiteData>();
                    var compute_tracks_to = new List<TrackLiteData>();

                    int dirty_tracks_to_clump_count = 0;
                    int dirty_auxfiles_to_clump_count = 0;
                    int compute_tracks_to_count = 0;

                    DateTime dbts = Eldelin.Debug.StartTime;
                    bool preclumping = Eldelin.Debug.StartTime_Ticks < dbts.Ticks;

                    PTST.Start("process pending loads");

                    if (_pending_track_loads.Count > 0 || _pending_auxfile_loads.Count > 0)
                    {
                        PTST.Start("load track data");
                        foreach (long item in _pending_track_loads)
                        {
                            if (preclumping && Eldelin.Utils.Random.Next(2) == 0)
                                continue;
                            TrackLiteData record;
                            // Records are read from Library.Database by id. An id with no record
                            // only logs a warning and is left out of every later step of this
                            // pass.
                            if (Library.Database.TryGetValue(item, out record))
                            {
                                if (record.IsDeleted)
                                    deleted_tracks.Add(record);
                                live_trackdata[item] = record;
                            }
                            else
                            {
                                Debug.WriteWarning("[library] failed to load trackid {0} ({1}) in LibraryMutationEnv.Finish()", item, _SooidForLog(item));
                            }
                        }
                        PTST.End("load track data");

                        PTST.Start("load auxfile data");
                        foreach (long item in _pending_auxfile_loads)
                        {
                            AuxFileLiteData record;
                            if (Library.Database.TryGetValue(item, out record))
                            {
                                if (record.IsDeleted)
                                    deleted_auxfiles.Add(record);
                                live_auxfiledata[item] = record;
                            }
                            else
                            {
                                Debug.WriteWarning("[library] failed to load auxfileid {0} ({1}) in LibraryMutationEnv.Finish()", item, TinySooid.Get(item));
                            }
                        }
                        PTST.End("load auxfile data");

                        PTST.Start("load auxfile objects");
                        // Auxfile objects are loaded before clumping. An existing object loads the
                        // new record, and an unknown id creates an object only when its record is
                        // not deleted.
                        foreach (KeyValuePair<long,AuxFileLiteData> item in live_auxfiledata)
                        {
                            long key = item.Key;
                            AuxFileLiteData record = item.Value;
                            LibraryAuxFile info;
                            if (Library._auxfiles.TryGetValue( key, out info ))
                            {
                                info.Load( this, record );
                            }
                            else if (!record.IsDeleted)
                            {
                                info = new LibraryAuxFile( this, record );
                            }
                        }
                        PTST.End("load auxfile objects");

                        PTST.Start("find clumping work");
                        foreach (var record in live_trackdata.Values)
                        {
                            // Records that are not deleted and whose ClumpingVersion is not 77
                            // must be clumped again. OnUpgrading is signalled once for each such
                            // record.
                            if (record.ClumpingVersion != 77 && !record.IsDeleted)
                            {
                                Library.OnUpgrading();
                                dirty_tracks_to_clump.Add(record);
                                ++dirty_tracks_to_clump_count;
                            }
                        }
                        foreach (var record in live_auxfiledata.Values)
                        {
                            if (record.ClumpingVersion != 77 && !record.IsDeleted)
                            {
                                Library.OnUpgrading();
                                dirty_auxfiles_to_clump.Add(record);
                                ++dirty_auxfiles_to_clump_count;
                            }
                        }
                        PTST.End("find clumping work");

                        // 3. Clump. (Get all the stuff in place to try to make good and sure that the objects have same
                        // ids on each uninterupted install per user for sake of playlists)
                        if ((dirty_tracks_to_clump.Count + dirty_auxfiles_to_clump.Count + deleted_tracks.Count + deleted_auxfiles.Count) > 0)
                        {
                            var tracks_to_clump = new List<ClumpingTrack>();
                            var auxfiles_to_clump = new List<ClumpingAuxFile>();

                            PTST.Start("clumping");

                            // Any deleted track or auxfile record marks the storage manager as
                            // holding deleted tracks.
                            if ((deleted_tracks.Count + deleted_auxfiles.Count) > 0)
                                Library.StorageManager.LibraryHasDeletedTracks = true;

                            var added_tracks_to_clump = new Dictionary<long,ClumpingTrack>();
                            var added_auxfiles_to_clump = new Dictionary<long,ClumpingAuxFile>();
                            var invalidation_keys = new HashSet<SHA1Hash>();
                            var invalidation_keys2 = new HashSet<SHA1Hash>();

                            // 1. add all the tracks we know we're updated or deleted 
                            PTST.Start("building invalidated tracks list");
                            // Each changed or deleted track is entered once. If the same id
                            // appears again, for example in both lists, the existing entry is only
                            // marked as requiring clumping. The primary invalidation keys of each
                            // new entry are collected.
                            foreach (var item in dirty_tracks_to_clump.Concat(deleted_tracks))
                            {
                                ClumpingTrack cltrack;
                                if (added_tracks_to_clump.TryGetValue(item.TrackId, out cltrack))
                                {
                                    cltrack.ClumpingRequired = true;
                                    continue;
                                }
                                tracks_to_clump.Add(added_tracks_to_clump[item.TrackId] = new ClumpingTrack(item.TrackId, item, true));
                                invalidation_keys.AddAll(item.PrimaryClumpingInvalidationKeys);
                            }

                            // 2. add all the auxfiles we know we're updated or deleted 
                            foreach (var item in dirty_auxfiles_to_clump.Concat(deleted_auxfiles))
                            {
                                ClumpingAuxFile cltrack;
                                if (added_auxfiles_to_clump.TryGetValue(item.AuxFileId, out cltrack))
                                {
                                    cltrack.ClumpingRequired = true;
                                    continue;
                                }
                                auxfiles_to_clump.Add(added_auxfiles_to_clump[item.AuxFileId] = new ClumpingAuxFile(item.AuxFileId, item, true));
                                invalidation_keys.AddAll(item.ClumpingInvalidationKeys);
                            }

                            // 3. find all the tracks that might need requeueing because they are to be clumped with an updated or tracks or auxfiles 

                            foreach (var key in invalidation_keys)
                            {
                                foreach (var item in Library._clumping_invalidation_primary.GetValues(key))
                                {
                                    if (added_tracks_to_clump.ContainsKey(item.TrackId)) continue;
                                    tracks_to_clump.Add(added_tracks_to_clump[item.TrackId] = new ClumpingTrack(item.TrackId, item, false));
                                }
                                foreach (var item in Library._clumping_invalidation_auxfiles.GetValues(key))
                                {
                                    if (added_auxfiles_to_clump.ContainsKey(item.AuxFileId)) continue;
                                    auxfiles_to_clump.Add(added_auxfiles_to_clump[item.AuxFileId] = new ClumpingAuxFile(item.AuxFileId, item, false));
                                }
                            }

                            // 4. clear some data now because it might be encressing memory on preceeding articles
                            if ((dirty_tracks_to_clump.Count + dirty_auxfiles_to_clump.Count) > 0)
                            {
                                // The changed-record lists are no longer needed, so their entries
                                // are cleared to drop references to the records. During the
                                // initial load a garbage collection is forced as well.
                                for (int ctr=0; ctr < dirty_tracks_to_clump.Count; ctr++)
                                    dirty_tracks_to_clump[ctr] = null;
                                dirty_tracks_to_clump = null;
                                for (int ctr=0; ctr < dirty_auxfiles_to_clump.Count; ctr++)
                                    dirty_auxfiles_to_clump[ctr] = null;
                                dirty_auxfiles_to_clump.Clear();
                                dirty_auxfiles_to_clump = null;

                                if (Library.IsInitialLoad)
                                    System.GC.Collect();
                            }

                            // 5. find all tracks nearby any of the source+destination tracks
                            foreach (var item in tracks_to_clump.ToList())
                                invalidation_keys2.AddAll(item.SecondaryClumpingInvalidationKeys);
                            foreach (var item in auxfiles_to_clump.ToList())
                            {
                                invalidation_keys2.AddAll(item.ClumpingInvalidationKeys);
                            }
                            foreach (var key in invalidation_keys2)
                            {
                                foreach (var item in Library._clumping_invalidation_secondary.GetValues(key))
                                {
                                    if (added_tracks_to_clump.ContainsKey(item.TrackId)) continue;
                                    tracks_to_clump.Add(added_tracks_to_clump[item.TrackId] = new ClumpingTrack(item.TrackId, item, false));
                                }
                                foreach (var item in Library._clumping_invalidation_auxfiles.GetValues(key))
                                {
                                    if (added_auxfiles_to_clump.ContainsKey(item.AuxFileId)) continue;
                                    auxfiles_to_clump.Add(added_auxfiles_to_clump[item.AuxFileId] = new ClumpingAuxFile(item.AuxFileId, item, false));
                                }
                            }

                            PTST.End("building invalidated tracks list");

                            PTST.Start("do the real clumping work");
                            // Deleted entries are dropped only now, after their keys have pulled
                            // in their neighbours. The neighbours are reclumped; the deleted
                            // records themselves are not.
                            tracks_to_clump.RemoveAll( x => x.IsDeleted );
                            auxfiles_to_clump.RemoveAll( x => x.IsDeleted );
                            if ((tracks_to_clump.Count + auxfiles_to_clump.Count) > 0)
                            {
                                // The live data dictionaries are passed along with the lists,
                                // presumably so clumping can use the freshly loaded records.
                                Library.PerformClumping( tracks_to_clump, live_trackdata, auxfiles_to_clump, live_auxfiledata );

                                // clear the trash again
                                for (int ctr=0; ctr < tracks_to_clump.Count; ctr++)
                                    tracks_to_clump[ctr] = null;
                                tracks_to_clump = null;
                                for (int ctr=0; ctr < auxfiles_to_clump.Count; ctr++)
                                    auxfiles_to_clump[ctr] = null;
                                auxfiles_to_clump = null;

                                if (Library.IsInitialLoad)
                                    System.GC.Collect();
                            }
                            PTST.End("do the real clumping work");

                            PTST.End("clumping");
                        }

                        PTST.Start("finding Compute work");
                        // now queue any that still needs work
                        // Files that have not been clumped, are deleted or
                        // are in formats we can't compute, don't get here.
                        foreach (var item in live_trackdata)
                        {
                            var record = item.Value;
                            var hash = record.EffectiveComputeHash;
                            if (hash != null && hash.Value == record.ComputeHash && record.EffectiveComputeVersion == 35)
                                continue;

                            // A version of 0 is queued without signalling an upgrade. Any version
                            // other than 0 and 35 also calls OnUpgrading. Example: version 34 is
                            // queued and signals an upgrade; version 0 is queued only.
                            if (record.EffectiveComputeVersion != 0 && record.EffectiveComputeVersion != 35)
                                Library.OnUpgrading();
                            compute_tracks_to.Add(record);
                            ++compute_tracks_to_count;
                        }
                        PTST.End("finding Compute work");

                        if (compute_tracks_to.Count > 0)
                        {
                            PTST.Start("Compute");
                            Library.Compute(compute_tracks_to, live_trackdata);
                            PTST.End("Compute");
                        }

                        PTST.Start("clearing compute tracks list");
                        // The compute list is cleared entry by entry to drop its references, and
                        // during the initial load a garbage collection is forced.
                        if (compute_tracks_to.Count > 0)
                        {
                            for (int ctr=0; ctr < compute_tracks_to.Count; ctr++)
                                compute_tracks_to[ctr] = null;
                            compute_tracks_to = null;
                            if (Library.IsInitialLoad)
                                System.GC.Collect();
                        }
                        PTST.End("clearing compute tracks list");

                        // 6.0. update the refs... we have 'finished' the clump/compute stage
                        PTST.Start("load track data");
                        // Only after clumping and compute are the records loaded into track
                        // objects. An existing track reloads, a new record that is not deleted
                        // creates a track and marks the pass as an import, and a deleted record
                        // with no track is skipped.
                        foreach (KeyValuePair<long,TrackLiteData> item in live_trackdata)
                        {
                            long key = item.Key;
                            TrackLiteData record = item.Value;
                            LibraryTrack info;
                            if (Library._tracks.TryGetValue( key, out info ))
                            {
                                info.Load( this, record );
                            }
                            else if (!record.IsDeleted)
                            {
                                info = new LibraryTrack( this, record );
                                _didimport = true;
                            }
                        }
                        PTST.End("load track data");
                        PTST.Start("release deleted tracks");

                        //6.1. release the deleted tracks
                        foreach (var item in deleted_tracks)
                        {
                            LibraryTrack trackref;
                            if (Library._tracks.TryGetValue( item.TrackId, out trackref ))
                            {
                                Release(trackref);
                            }
                            else
                            {
                                Debug.WriteWarning("failed to unref deleted track " + item.TrackId);
                            }
                        }

                        PTST.End("release deleted tracks");

                        PTST.Start("release deleted auxfiles");
                        //6.1. release the deleted auxfiles
                        foreach (var item in deleted_auxfiles)
                        {
                            LibraryAuxFile af;
                            if (Library._auxfiles.TryGetValue(item.AuxFileId, out af))
                            {
                                Release(af);
                            }
                            else
                            {
                                Debug.WriteWarning("failed to unref deleted auxfile " + item.AuxFileId);
                            }
                        }
                        PTST.End("release deleted auxfiles");
                    }
                    PTST.End("process pending loads");

                    //--------------------
                    //
                    // And now retain those tracks...
                    //
                    //--------------------
                    if (_pending_track_retains.Count > 0)
                    {
                        PTST.Start("process pending track retains");
                        // Retains run after loading, so tracks created in this pass can be
                        // retained. Deleted tracks are refused and missing ids only logged. The
                        // Dirty after Retain adds Load flags only where Retain did not already set
                        // them.
                        foreach (var item in _pending_track_retains)
                        {
                            LibraryTrack trackref;
                            if (Library._tracks.TryGetValue( item, out trackref ))
                            {
                                if (trackref.IsDeleted)
                                {
                                    Debug.WriteWarning("[music/library] refusing to retain deleted track {0}", item);
                                }
                                else
                                {
                                    Retain( trackref );
                                    Dirty( trackref );
                                }
                            }
                            else
                            {
                                Debug.WriteWarning("[music/library] failed to retain missing track {0}", item);
                            }
                        }
                        PTST.End("process pending track retains");
                    }

                    if (_pending_auxfile_retains.Count > 0)
                    {
                        PTST.Start("process pending auxfile retains");
                        foreach (var item in _pending_auxfile_retains)
                        {
                            LibraryAuxFile auxfileref;
                            if (Library._auxfiles.TryGetValue(item, out auxfileref))
                            {
                                if (auxfileref.IsDeleted)
                                {
                                    Debug.WriteWarning("[music/library] refusing to retain deleted auxfile {0}", item);
                                }
                                else
                                {
                                    Retain( auxfileref );
                                    Dirty( auxfileref );
                                }
                            }
                            else
                            {
                                Debug.WriteWarning("[music/library] failed to retain missing auxfile {0}", item);
                            }
                        }
                        PTST.End("process pending auxfile retains");
                    }

                    //--------------------
                    //
                    // merge works
                    //
                    //--------------------

                    PTST.Start("work merging");

                    // spare_wms is the visited set shared by all dirty keys. Each key expands only
                    // merge keys that no earlier key has reached; reachable_works and
                    // comin_classes are reused for every key.
                    var spare_wms = new HashSet<WorkMergeKey>();
                    var reachable_works = new HashSet<LibraryWork>();
                    var comin_classes = new List<List<LibraryWork>>();

                    // Cross-ordinal applicability is deliberately collected without immediate writes: several dirty merge
                    // keys may describe the same disagreement, so election belongs after all active classes are visible.
                    var claims = new Dictionary<LibraryWork, MergeClaim>();

                    // Each dirty key yields one reachable component. The component is split by
                    // ordinal, and each part is merged on its own, with claims collected across
                    // every part and every key.
                    foreach (var mk in _dirty_work_merge)
                    {
                        reachable_works.Clear();

                        // Chain-expand the reachable works. The partition below splits this single component by
                        // TryGetWorkOrdinal so distinct ordinals of one family are not collapsed by one chain-merge.
                        _GatherWorksByMergeKey( mk, spare_wms, reachable_works );

                        comin_classes.Clear();
                        _PartitionWorksForMerge( reachable_works, comin_classes );

                        foreach (var mergegroup in comin_classes)
                        {
                            _MergeWorkGroup( mergegroup, claims );
                        }
                    }

                    // Deferred claims are settled once, after all dirty keys have been handled.
                    _ResolveMergeClaims( claims );

                    PTST.End("work merging");

                    //--------------------
                    //
                    // release objects we requested to not immedately collect
                    //
                    //--------------------

                    PTST.Start("delayrelease");

                    // Items are processed from a copy of the list. If releases made while
                    // processing add new entries, the loop runs again until the list is empty.
                    while (_delayrelease.Count > 0)
                    {
                        // The switch is read on every round with a default of true. While it is
                        // on, any delayed release marks the storage manager as holding deleted
                        // tracks.
                        if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.set_deleted_tracks_if_delayrelease").GetBool(true)) {
                            Library.StorageManager.LibraryHasDeletedTracks = true;
                        }

                        var copy = _delayrelease.ToArray();
                        _delayrelease.Clear();

                        foreach (var item in copy)
                        {
                            // An object whose last reference is about to go is first dirtied
                            // through its own Dirty method, and then released.
                            if (item.RefCount == 1)
                                item.Dirty( this );
                            _Release(item);
                        }
                    }
                    PTST.End("delayrelease");

                    //--------------------
                    //
                    // need to dirty dependent channel values..
                    //
                    //--------------------
                    PTST.Start("dirty nearby stuff");
                    // Deleted dirty tracks are kept in a list because they are used twice: here to
                    // find performers to re-check for duplicates, and later for the transport
                    // notice.
                    var deleted_dirty_tracks = _dirtytracks.Where( x => x.IsDeleted ).ToList();
                    var update_perfs = new HashSet<LibraryPerformer>();

                    foreach (var item in deleted_dirty_tracks)
                    {
                        foreach (var subitem in item.Album.MainPerformers)
                        {
                            update_perfs.Add( subitem );
                        }
                    }

                    foreach (var item in _dirtyalbums.ToList())
                    {
                        foreach (var subitem in item.MainPerformers)
                        {
                            update_perfs.Add( subitem );
                        }

                        // Albums whose user-set duplicate relation points at this album are
                        // dirtied for Compute, so they recompute after it changes.
                        foreach (var subitem in Library.GetInverseUserIsDuplicateOf(item.AlbumId))
                            Dirty( subitem, false, DirtyFlag.Compute );
                    }

                    PTST.Start("finddups performers");
                    foreach (var item in update_perfs)
                    {
                        // Each performer gathered from deleted tracks and dirty albums looks again
                        // for duplicates in this environment.
                        item.FindDuplicates(this);
                    }
                    PTST.End("finddups performers");

                    PTST.Start("update dups");
                    // Iterates over a copy because the update methods receive this environment and
                    // may dirty more albums.
                    foreach (var item in _dirtyalbums.ToList())
                    {
                        item.UpdateUserDuplicateOf(this);

                        // NOTE: basically, since albums no longer track duplicatability, a delete of a dependant results in the album no longer being marked + should
                        // be updated, even though no 'real' dependency still exists.
                        if (!item.HasReferences)
                        {
                            item.SetIsDuplicateOf(this, null);
                        }
                    }
                    PTST.End("update dups");

                    // mark the channel lists dependent on the dirty-tracks and associated performers
                    PTST.Start("dirty nearby tracks");
                    // The compute cascade runs in a fixed order: tracks to their albums and
                    // performances, then performances to works, then works to composers, then
                    // albums to main performers. Because each step runs after the step that feeds
                    // it, a change on a track can reach a composer in the same pass.
                    foreach (var item in _dirtytracks.ToList())
                    {
                        if ((item.DirtyFlags & DirtyFlag.Compute) != 0)
                        {
                            Dirty( item.Album, false, DirtyFlag.Compute );

                            if (item.Performance != null)
                                Dirty( item.Performance, false, DirtyFlag.Compute );
                        }
                    }
                    PTST.End("dirty nearby tracks");
                    PTST.Start("dirty nearby performances");
                    foreach (var item in _dirtyperformances)
                    {

                        if ((item.DirtyFlags & DirtyFlag.Compute) != 0)
                        {
                            Dirty( item.Work, false, DirtyFlag.Compute );
                        }
                    }
                    PTST.End("dirty nearby performances");

                    // mark the channel lists dependent on the dirty-works and associated performers
                    // Hack: Enumerate a copy because we may change the base list.
                    PTST.Start("dirty nearby works");
                    // Only works with Compute flags pass it on, to every composer including the
                    // unknown one.
                    foreach (var item in _dirtyworks.ToList())
                    {
                        if ((item.DirtyFlags & DirtyFlag.Compute) != 0)
                        {
                            foreach (var subitem in item.Composers)
                                Dirty( subitem, false, DirtyFlag.Compute );
                        }
                    }
                    PTST.End("dirty nearby works");

                    // mark the channel lists dependent on the dirty-albums and associated performers
                    // Hack: Enumerate a copy because we may change the base list.
                    PTST.Start("dirty nearby albums");
                    foreach (var item in _dirtyalbums.ToList())
                    {
                        if ((item.DirtyFlags & DirtyFlag.Compute) != 0)
                        {
                            foreach (var subitem in item.MainPerformers)
                                Dirty( subitem, false, DirtyFlag.Compute );
                        }
                    }
                    PTST.End("dirty nearby albums");
                    PTST.End("dirty nearby stuff");

                    //--------------------
                    //
                    // Notify Any track-specific hooks about loaded/unloaded tracks
                    //
                    // This is a hack so that the various hooks that need to clear
                    // listeners for tracks that are now deleted do not have to
                    // know about the track update loop and do all the work.
                    //
                    //--------------------

                    PTST.Start("notify track loads and unloads");

                    // Only deleted tracks that were dirtied in this pass are reported. The call is
                    // skipped when the library state has no transport.
                    if (deleted_dirty_tracks.Count > 0)
                    {
                        Library.State.Transport?.NotifyTracksDeleted(
                            deleted_dirty_tracks.Select(x => new TransportTrackKey(x)));
                    }

                    PTST.End("notify track loads and unloads");


                    // -------------------
                    //
                    // Perform compute on the dirty track,performer,work,album,performance and gnere objects...
                    //
                    //  --------------------


                    List<LibraryObject> changed = new List<LibraryObject>();
                    HashSet<LibraryTag> cleanedtags = new HashSet<LibraryTag>();

                    // Tag compute loops until no new tags are dirtied, because computing one tag
                    // may dirty others. Every dirtied tag lands in cleanedtags, even those without
                    // Compute_Discrete bits, since _dirtytags is empty by the time tags are
                    // re-indexed.
                    PTST.Run("compute tags",
                        () =>
                        {
                            while (_dirtytags.Count > 0)
                            {
                                var dirties = _dirtytags.ToList();
                                _dirtytags.Clear();
                                foreach (var item in dirties)
                                {
                                    if ((item.DirtyFlags & DirtyFlag.Compute_Discrete) != 0)
                                    {
                                        item.OnCompute(this);
                                        changed.Add(item);
                                    }

                                    cleanedtags.Add(item);
                                }
                            }
                        });

                    // Computes each object that has Compute_Discrete bits and records it as
                    // changed. Objects without those bits are only re-indexed later.
                    void _dirty_compute_helper<T>(IEnumerable<T> dirties) where T : LibraryObject
                    {
                        foreach (var item in dirties)
                        {
                            if ((item.DirtyFlags & DirtyFlag.Compute_Discrete) != 0)
                            {
                                item.OnCompute(this);
                                changed.Add(item);
                            }
                        }
                    }

                    // Types are computed in a fixed order: tags, tracks, albums, performances,
                    // works, performers, genres, folders. Labels, countries, periods, forms,
                    // places, credit roles and auxfiles are not computed; they are only
                    // re-indexed.
                    PTST.Run("compute tracks", () =>
                    {
                        _dirty_compute_helper(_dirtytracks);
                    });

                    PTST.Run("compute albums", () =>
                    {
                        _dirty_compute_helper(_dirtyalbums);
                    });

                    PTST.Run("compute performances", () =>
                    {
                        _dirty_compute_helper(_dirtyperformances);
                    });

                    PTST.Run("compute works", () =>
                    {
                        _dirty_compute_helper(_dirtyworks);
                    });

                    PTST.Run("compute performers", () =>
                    {
                        _dirty_compute_helper(_dirtyperformers);
                    });

                    PTST.Run("compute genres", () =>
                    {
                        _dirty_compute_helper(_dirtygenres);
                    });

                    PTST.Run("compute folders", () =>
                    {
                        // Folders are computed from the deepest first, so a folder is computed
                        // after the folders below it.
                        _dirty_compute_helper(_dirtyfolders.OrderByDescending(x => x.Depth));
                    });

                    // -------------------
                    //
                    // Run the sort queue before batch `Index.Add`, which emits sorted lists.
                    //
                    //  --------------------
                    PTST.Start("flush deferred sort");
                    // The index's pending sort work runs before the batch adds below, so the lists
                    // they produce are already sorted.
                    Library.Index.FlushPending(_dirtytracks, _dirtyalbums, _dirtyperformers, _dirtyworks);
                    PTST.End("flush deferred sort");

                    PTST.Start("update in-memory indices");

                    PTST.Start("update in-memory tracks");
                    // A dirty object goes back into the index only while it is still referenced,
                    // and with the full set of flags it gathered in this pass. Unreferenced
                    // objects stay out, since Dirty removed them. The flags are then set to
                    // For_Refcount for every object either way.
                    foreach (var item in _dirtytracks)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddTrack( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory tracks");

                    PTST.Start("update in-memory albums");
                    foreach (var item in _dirtyalbums)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddAlbum( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory albums");

                    PTST.Start("update in-memory performers");
                    foreach (var item in _dirtyperformers)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddPerformer( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory performers");

                    PTST.Start("update in-memory works");
                    foreach (var item in _dirtyworks)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddWork( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory works");

                    PTST.Start("update in-memory performances");
                    foreach (var item in _dirtyperformances)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddPerformance( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory performances");

                    PTST.Start("update in-memory genres");
                    foreach (var item in _dirtygenres)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddGenre( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory genres");

                    PTST.Start("update in-memory folders");
                    foreach (var item in _dirtyfolders)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddFolder( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory folders");

                    PTST.Start("update in-memory tags");
                    // Tags are re-indexed from cleanedtags because the compute loop emptied
                    // _dirtytags.
                    foreach (var item in cleanedtags)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddTag( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory tags");

                    PTST.Start("update in-memory labels");
                    foreach (var item in _dirtylabels)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddLabel( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory labels");

                    PTST.Start("update in-memory countries");
                    foreach (var item in _dirtycountries)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddCountry( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory countries");

                    PTST.Start("update in-memory periods");
                    foreach (var item in _dirtyperiods)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddPeriod( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory periods");

                    PTST.Start("update in-memory forms");
                    foreach (var item in _dirtyforms)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddForm( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory forms");

                    PTST.Start("update in-memory places");
                    foreach (var item in _dirtyplaces)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddPlace( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory places");

                    PTST.Start("update in-memory creditroles");
                    foreach (var item in _dirtycreditroles)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddCreditRole( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory creditroles");

                    PTST.Start("update in-memory auxfiles");
                    foreach (var item in _dirtyauxfiles)
                    {
                        if (item.HasReferences)
                        {
                            Library.Index.AddAuxFile( item, item.DirtyFlags );
                        }
                        item.DirtyFlags = DirtyFlag.For_Refcount;
                    }
                    PTST.End("update in-memory auxfiles");

                    PTST.End("update in-memory indices");

                    PTST.Start("firing changed");
                    // Change events fire only after every index has been updated, so handlers see
                    // the new state.
                    foreach (var changeditem in changed)
                    {
                        changeditem.OnChanged();
                    }
                    PTST.End("firing changed");

                    //--------------------
                    //
                    // Notify the relevant queryies about new stuff..
                    //
                    //--------------------

                    PTST.Start("update queries");

                    // New objects are announced to the query manager after indexing. New tags also
                    // announce their per-profile details for each profile of the signed-in
                    // account.
                    foreach (var item in _new)
                    {
                        Library.QueryManager.NotifyBeginUpdate( item );

                        var tagitem = item as LibraryTag;
                        if (tagitem != null && Library.State.Accounts.Account != null)
                        {
                            // Each tag's per-profile details are notified too. Like GetProfile,
                            // this skips the details when no account is signed in.
                            foreach (var account in Library.State.Accounts.Account.Profiles)
                                Library.QueryManager.NotifyBeginUpdate( tagitem.GetDetails( Library, account ) );
                        }
                    }
                    PTST.End("update queries");

                    // The closing summary shows the dirty tags through the cleanedtags count,
                    // since the tag list is empty by now.
                    Eldelin.Debug.WriteTrace("[library] finished with {4}{1} clumping tracks, {9} clumping auxfiles {5} compute tracks, {0} deleted tracks, {2} tracks to (re)load, {3} tracks to retain, {7} auxfiles to (re)load, {8} auxfiles to retain, and {6} changed objects",
                        deleted_tracks.Count /* 0 */,
                        dirty_tracks_to_clump_count /* 1 */,
                        live_trackdata.Count /* 2 */,
                        _pending_track_retains.Count /* 3 */,
                        GetDirtyObjectsLogString(cleanedtags.Count) /* 4*/,
                        compute_tracks_to_count /* 5 */,
                        changed.Count /* 6 */,
                        live_auxfiledata.Count /* 7 */,
                        _pending_auxfile_retains.Count /* 8 */,
                        dirty_auxfiles_to_clump_count /* 9 */ );
                }
                finally
                {
                    // Import counts are reported even if a step above threw, and only when at
                    // least one of them is non-zero.
                    if (_import_addeditems != 0 || _import_removeditems != 0 || _import_identifieditems != 0 || _import_importeditems != 0)
                        Library.State.BackgroundWork.Import.Update( _import_addeditems, _import_removeditems, _import_importeditems, _import_identifieditems );
                    _forcedirty = false;
                    _didimport = false;
                    _import_addeditems = 0;
                    _import_removeditems = 0;
                    _import_identifieditems = 0;
                    _import_importeditems = 0;
                    // Every list and set is cleared and sized to 1024 entries, so memory from a
                    // large batch is given back while small passes do not have to grow from zero.
                    int newcapacity = 1024;

                    _dirty_performer_mappings.Clear();
                    _dirty_performer_mappings.TrimExcess(newcapacity);
                    _dirty_work_mappings.Clear();
                    _dirty_work_mappings.TrimExcess(newcapacity);
                    _dirty_work_merge.Clear();
                    _dirty_work_merge.TrimExcess(newcapacity);
                    _dirtytracks.Clear(); _dirtytracks.Capacity = newcapacity;
                    _dirtyalbums.Clear(); _dirtyalbums.Capacity = newcapacity;
                    _dirtyperformers.Clear(); _dirtyperformers.Capacity = newcapacity;
                    _dirtyworks.Clear(); _dirtyworks.Capacity = newcapacity;
                    _dirtyperformances.Clear(); _dirtyperformances.Capacity = newcapacity;
                    _dirtytags.Clear(); _dirtytags.Capacity = newcapacity;
                    _dirtygenres.Clear(); _dirtygenres.Capacity = newcapacity;
                    _dirtylabels.Clear(); _dirtylabels.Capacity = newcapacity;
                    _dirtycountries.Clear(); _dirtycountries.Capacity = newcapacity;
                    _dirtyperiods.Clear(); _dirtyperiods.Capacity = newcapacity;
                    _dirtyforms.Clear(); _dirtyforms.Capacity = newcapacity;
                    _dirtyplaces.Clear(); _dirtyplaces.Capacity = newcapacity;
                    _dirtycreditroles.Clear(); _dirtycreditroles.Capacity = newcapacity;
                    _dirtyauxfiles.Clear(); _dirtyauxfiles.Capacity = newcapacity;
                    _dirtyfolders.Clear(); _dirtyfolders.Capacity = newcapacity;
                    _pending_track_loads.Clear(); _pending_track_loads.TrimExcess(newcapacity);
                    _pending_track_retains.Clear(); _pending_track_retains.TrimExcess(newcapacity);
                    _pending_auxfile_loads.Clear(); _pending_auxfile_loads.TrimExcess(newcapacity);
                    _pending_auxfile_retains.Clear(); _pending_auxfile_retains.TrimExcess(newcapacity);
                    _new.Clear();
                    _dirtycount = 0;
                    _delayrelease.Clear();
                    // The cached time is dropped, so the next pass reads the clock again.
                    _now = null;
                }
                // Reached only when the pass did not throw. True means a pass ran, even if every
                // step found nothing to do.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists only the types with entries, in a fixed order. Example: 3 dirty tracks and 1 dirty
        /// album give "3 dirty tracks 1 dirty albums ". Tags appear only when a count is passed in,
        /// which Finish does only in its closing summary.
        /// </summary>
        private string GetDirtyObjectsLogString(int? cleanedtags_count = null) {
            var sb = new System.Text.StringBuilder();
            if (_dirtytracks.Count > 0) sb.AppendFormat("{0} dirty tracks ", _dirtytracks.Count);
            if (_dirtyalbums.Count > 0) sb.AppendFormat("{0} dirty albums ", _dirtyalbums.Count);
            if (_dirtyperformers.Count > 0) sb.AppendFormat("{0} dirty performers ", _dirtyperformers.Count);
            if (_dirtyworks.Count > 0) sb.AppendFormat("{0} dirty works ", _dirtyworks.Count);
            if (_dirtyperformances.Count > 0) sb.AppendFormat("{0} dirty performances ", _dirtyperformances.Count);
            if (_dirtygenres.Count > 0) sb.AppendFormat("{0} dirty genres ", _dirtygenres.Count);
            if (cleanedtags_count != null && cleanedtags_count > 0) sb.AppendFormat("{0} dirty tags ", cleanedtags_count);
            if (_dirtyauxfiles.Count > 0) sb.AppendFormat("{0} dirty auxfiles ", _dirtyauxfiles.Count);
            if (_dirtycountries.Count > 0) sb.AppendFormat("{0} dirty countries ", _dirtycountries.Count);
            if (_dirtyperiods.Count > 0) sb.AppendFormat("{0} dirty periods ", _dirtyperiods.Count);
            if (_dirtyforms.Count > 0) sb.AppendFormat("{0} dirty forms ", _dirtyforms.Count);
            if (_dirtyplaces.Count > 0) sb.AppendFormat("{0} dirty places ", _dirtyplaces.Count);
            if (_dirtycreditroles.Count > 0) sb.AppendFormat("{0} dirty creditroles ", _dirtycreditroles.Count);
            if (_dirtylabels.Count > 0) sb.AppendFormat("{0} dirty labels ", _dirtylabels.Count);
            if (_dirtyfolders.Count > 0) sb.AppendFormat("{0} dirty folders ", _dirtyfolders.Count);
            return sb.ToString();
        }
        #endregion
    }
}

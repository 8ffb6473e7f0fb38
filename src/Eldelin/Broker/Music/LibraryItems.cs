/*
 * Defines four kinds of tag item, each pointing a tag at one work, performer-as-performer,
 * performer-as-composer or genre. Each item keeps the persistent identifier from its database row,
 * a numeric id or a genre string. Refresh resolves that identifier against the library and moves
 * the tag's association from the old object to the new one. The resolved object then drives
 * availability, the Accepts* membership checks, text filtering, and the gathering of images and
 * playable "swim" tracks. Genre items can also produce a RealizedLibraryTagGenreItem, a
 * browser-facing wrapper that is cached through a weak reference and forwards its state back to
 * the tag item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using Base;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;
using Zalsabex.FileSystem;
using CalriRio;
using CalriRio.PlatformTools;
using Zalsabex.Messages;
using Zalsabex.Audio.UPnP;
using Zalsabex.Storage.Core;
using System.Xml.Serialization;


namespace Eldelin.Broker.Music
{
//=====================================================================================
    internal class LibraryTagWorkItem : LibraryTagItem<LibraryTagWorkItem>
    {
        /// <summary>
        /// Only the numeric id is taken from the database row here; _work is not set by this
        /// constructor and is filled in by Refresh.
        /// </summary>
        public LibraryTagWorkItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item) : base(env, tag, item)
        {
            _workid = item.TinyItemId.Value;
        }
        /// <summary>
        /// _workid is the lasting identity used by Key and MatchesImp, while _work is the resolved
        /// object and is null whenever the library lookup finds nothing.
        /// </summary>
        private long                _workid;
        private LibraryWork     _work;
        /// <summary>
        /// A new key is built on every read from the item type and the stored id. Its contents
        /// therefore do not depend on whether the work has been resolved.
        /// </summary>
        public override TagItemKey Key
        {
            get
            {
                TagItemKey res = new TagItemKey();
                res.Type = Type;
                res.TinyItemId = _workid;
                return res;
            }
        }

        /// <summary>
        /// Matching compares ids only, so an item whose work has vanished from the library still
        /// matches its own database row.
        /// </summary>
        public override bool MatchesImp(MusicDb.TagItem item)
        {
            if (item.TinyItemId.Value!=_workid)     return false;
            return true;
        }

        /// <summary>
        /// Reverses the association made in Refresh, then clears the reference so a later Destroy
        /// or Refresh will not disassociate the same work a second time.
        /// </summary>
        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_work != null)
                _work.Disassociate(env, tag);
            _work = null;
        }

        /// <summary>
        /// Resolves the id again and acts only when the result differs from the held work. The tag
        /// is detached from the old work before it is attached to the new one, so each work's tag
        /// links follow this item. Example: held work A, lookup now returns null: A.Disassociate
        /// runs, _work becomes null and IsAvailable turns false.
        /// </summary>
        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            LibraryWork work = env.Library.GetWorkById(_workid,false,false);
            if (work != _work)
            {
                // WriteBarrier runs only on the change path, before any field is modified.
                WriteBarrier(false);
                if (_work != null)
                    _work.Disassociate(env,tag);
                _work = work;
                if (_work != null)
                    _work.Associate(env,tag);
            }
        }

        /// <summary>
        /// Images go into a set shared across the tags being walked, so an image reached through
        /// several tags is kept once.
        /// </summary>
        public override void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag>  visited)
        {
            foreach (var im in _work.Images)
            {
                images.Add(im);
            }
        }

        /// <summary>
        /// Tracks come only from the work's BestPerformance, not from every performance. The work
        /// must be available and playable for the profile, and each track is then checked on its
        /// own with the dupes and banned flags.
        /// </summary>
        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Api.TrackLite> tracks, HashSet<LibraryTag>  visited)
        {
            if (!IsAvailable)
                return;
            if (!RadioUtils.CanPlayWork(_work, ps.ProfileId, ps.AllowBanned))
            {
                return;
            }
            
            foreach(LibraryTrack track in _work.BestPerformance.Tracks)
            {
                if (!RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes,  ps.AllowBanned))
                    continue;
                tracks.Add(track);
            }
        }

        /// <summary>
        /// A work that resolves but reports no references counts as unavailable, the same as an
        /// unresolved one.
        /// </summary>
        public override bool IsAvailable
        {
            get { return _work != null && _work.HasReferences; }
        }
        
        public override Api.WorkLite Work
        {
            get { return Read(self => self._work); }
        }

        /// <summary>
        /// An unresolved work never matches; otherwise the work object is handed to the shared
        /// key-text matcher.
        /// </summary>
        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            if (_work==null)    return false;
            return LibraryUtils.MatchKeyTextFilter(keytextfilter,_work, env);
        }

        /// <summary>
        /// Each Accepts* method answers whether an object belongs to this tag's subject; for a work
        /// item only the identical work object passes.
        /// </summary>
        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            return _work == work;
        }

        /// <summary>
        /// Tracks with no performance are rejected. Any other track passes when its performance
        /// belongs to this exact work.
        /// </summary>
        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
        {
            return track.Performance != null && track.Performance.Work==_work;
        }

        /// <summary>
        /// Returns true on the first track whose performance is this work. Tracks without a
        /// performance are skipped, so an empty album or one with no performances yields false.
        /// </summary>
        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            foreach (LibraryTrack atrack in album.Tracks)
            {
                if (atrack.Performance == null)
                    continue;
                if (atrack.Performance.Work == _work)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Searches every credit on every track of every performance of this work. Only the
        /// performing roles Performer, Ensemble, Orchestra and Chorus count. Example: a performer
        /// credited only as Composer on each track is never accepted here; that case is covered by
        /// AcceptsComposer.
        /// </summary>
        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            foreach (LibraryPerformance performance in _work.Performances)
            {
                foreach (LibraryTrack track in performance.Tracks)
                {
                    foreach (var credit in track.Credits)
                    {
                        if (credit.Performer == performer)
                        {
                            if (credit.Type == Api.CreditType.Performer ||
                                credit.Type == Api.CreditType.Ensemble ||
                                credit.Type == Api.CreditType.Orchestra ||
                                credit.Type == Api.CreditType.Chorus
                                )
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Composer membership is decided only by the work's Composers collection; track credits
        /// are not consulted.
        /// </summary>
        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return _work.Composers.Contains(performer);
        }

        /// <summary>
        /// string.Format writes a null argument as an empty string, so an unresolved item prints as
        /// "LibraryTagWorkItem[]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("LibraryTagWorkItem[{0}]",_work);
        }
    }

//=====================================================================================
    internal class LibraryTagPerformerItem : LibraryTagItem<LibraryTagPerformerItem>
    {
        /// <summary>
        /// As with work items, only the numeric performer id is captured; _performer is set by
        /// Refresh.
        /// </summary>
        public LibraryTagPerformerItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item) : base(env, tag, item)
        {
            _performerid = item.TinyItemId.Value;
        }
        private long                _performerid;
        private LibraryPerformer     _performer;

        public override TagItemKey Key
        {
            get
            {
                TagItemKey res = new TagItemKey();
                res.Type = Type;
                res.TinyItemId = _performerid;
                return res;
            }
        }

        public override bool MatchesImp(MusicDb.TagItem item)
        {
            if (item.TinyItemId.Value!=_performerid)    return false;
            return true;
        }

        /// <summary>
        /// Uses the performer-specific association calls. LibraryTagComposerItem uses the composer
        /// variants, which keep a person's performer tags and composer tags as separate links on
        /// the same LibraryPerformer.
        /// </summary>
        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_performer != null)
                _performer.DisassociatePerformer(env, tag);
            _performer = null;
        }

        /// <summary>
        /// Same resolve-and-swap pattern as the work item, but resolved through GetPerformerById
        /// and the performer-specific Associate/Disassociate pair.
        /// </summary>
        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            LibraryPerformer performer = env.Library.GetPerformerById(_performerid,false,false);
            if (performer != _performer)
            {
                WriteBarrier(false);
                if (_performer != null)
                    _performer.DisassociatePerformer(env, tag);
                _performer = performer;
                if (_performer != null)
                    _performer.AssociatePerformer(env, tag);
            }
        }

        /// <summary>
        /// A work is accepted when this performer holds a performing-role credit on any track of
        /// any of its performances. The search stops at the first hit, and its cost grows with
        /// performances times tracks times credits.
        /// </summary>
        public override bool AcceptsWork(List<LibraryTag>  visited, LibraryWork work)
        {
            foreach(var performance in work.Performances)
            {
                foreach(var track in performance.Tracks)
                {
                    foreach(var credit in track.Credits)
                    {
                        if (credit.Performer == _performer)
                        {
                            if (credit.Type == Api.CreditType.Performer ||
                                credit.Type == Api.CreditType.Ensemble ||
                                credit.Type == Api.CreditType.Orchestra ||
                                credit.Type == Api.CreditType.Chorus
                                )
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the track's own credits are checked, using the same four performing roles as
        /// AcceptsWork.
        /// </summary>
        public override bool AcceptsTrack(List<LibraryTag>  visited, LibraryTrack track)
        {
            foreach (var credit in track.Credits)
            {
                if (credit.Performer == _performer)
                {
                    if (credit.Type == Api.CreditType.Performer ||
                        credit.Type == Api.CreditType.Ensemble ||
                        credit.Type == Api.CreditType.Orchestra ||
                        credit.Type == Api.CreditType.Chorus
                        )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in three stages, each able to return early: main performers first, then
        /// album-level credits, then each track's credits. The two credit stages accept Performer,
        /// Ensemble and Orchestra, so a Chorus credit alone does not place an album under this tag,
        /// unlike in AcceptsWork and AcceptsTrack.
        /// </summary>
        public override bool AcceptsAlbum(List<LibraryTag>  visited, LibraryAlbum album)
        {
            foreach(var performer in album.MainPerformers)
            {
                if (performer==_performer)
                    return true;
            }

            foreach(var credit in album.Credits)
            {
                if (credit.Performer == _performer)
                {
                    if (credit.Type == Api.CreditType.Performer ||
                        credit.Type == Api.CreditType.Ensemble ||
                        credit.Type == Api.CreditType.Orchestra
                        )
                        return true;
                }
            }

            foreach(var track in album.Tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Performer == _performer)
                    {
                        if (credit.Type == Api.CreditType.Performer ||
                            credit.Type == Api.CreditType.Ensemble ||
                            credit.Type == Api.CreditType.Orchestra
                            )
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only the identical resolved performer object.
        /// </summary>
        public override bool AcceptsPerformer(List<LibraryTag>  visited, LibraryPerformer performer)
        {
            return _performer == performer;
        }

        /// <summary>
        /// The given composer is accepted when this performer holds a performing credit on any
        /// track of any of that composer's works, that is, when the performer has played something
        /// the composer wrote.
        /// </summary>
        public override bool AcceptsComposer(List<LibraryTag>  visited, LibraryPerformer performer)
        {
            foreach(var work in performer.Works)
            {
                foreach(var performance in work.Performances)
                {
                    foreach(var track in performance.Tracks)
                    {
                        foreach(var credit in track.Credits)
                        {
                            if (credit.Performer==_performer)
                            {
                                if (credit.Type == Api.CreditType.Performer ||
                                    credit.Type == Api.CreditType.Ensemble ||
                                    credit.Type == Api.CreditType.Orchestra ||
                                    credit.Type == Api.CreditType.Chorus
                                    )
                                    return true;
                            }
                        }
                    }
                }                
            }
            return false;
        }

        /// <summary>
        /// Requires both a resolved performer and HasReferences.
        /// </summary>
        public override bool IsAvailable
        {
            get { return  ( _performer != null) && _performer.HasReferences; }
        }

        public override Api.PerformerLite Performer
        {
            get { return Read(self => self._performer); }
        }

        public override string ToString()
        {
            return string.Format("LibraryTagPerformerItem[{0}]",_performer);
        }

        /// <summary>
        /// Gathers tracks only from the performer's main albums, after checking that the performer
        /// itself may be played for the profile.
        /// </summary>
        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Api.TrackLite> tracks, HashSet<LibraryTag>  visited)
        {
            if (!IsAvailable)
                return;
            if (!RadioUtils.CanPlayPerformer(_performer, ps.ProfileId, ps.AllowBanned))
            {
                return;
            }
            
            foreach(LibraryAlbum album in _performer.MainAlbums)
            {
                // Each album is wrapped in a one-element array so GetPlaybackTracks applies its
                // per-album selection to albums one at a time.
                foreach(LibraryTrack lt in RadioUtils.GetPlaybackTracks(ps.ProfileId, new [] {album},  ps.AllowBanned))
                {
                    tracks.Add(lt);
                }
            }
        }

        /// <summary>
        /// Adds the single Photo value when the performer has counted photos or a legacy image.
        /// </summary>
        public override void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag>  visited)
        {
            if ((_performer.PhotoCount>0) || (_performer.HasLegacyImage))
                images.Add(_performer.Photo);
        }

        /// <summary>
        /// An unresolved performer never matches the filter.
        /// </summary>
        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            if (_performer==null)   return false;
            return LibraryUtils.MatchKeyTextFilter(keytextfilter,_performer, env);
        }
    }

//=====================================================================================
    internal class LibraryTagComposerItem : LibraryTagItem<LibraryTagComposerItem>
    {
        /// <summary>
        /// The composer is a LibraryPerformer looked up by numeric id; only the id is stored here.
        /// </summary>
        public LibraryTagComposerItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item) : base(env, tag, item)
        {
            _composerid = item.TinyItemId.Value;
        }
        private long                _composerid;
        private LibraryPerformer     _composer;

        public override TagItemKey Key
        {
            get
            {
                TagItemKey res = new TagItemKey();
                res.Type = Type;
                res.TinyItemId = _composerid;
                return res;
            }
        }

        public override bool MatchesImp(MusicDb.TagItem item)
        {
            if (item.TinyItemId.Value!=_composerid) 
                return false;
            return true;
        }

        /// <summary>
        /// Uses the composer-specific disassociation, keeping this link apart from any
        /// performer-tag link on the same person.
        /// </summary>
        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_composer != null)
                _composer.DisassociateComposer(env, tag);
            _composer = null;
        }

        /// <summary>
        /// Same lookup as the performer item, GetPerformerById, but the association is recorded
        /// through the composer pair of calls.
        /// </summary>
        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            LibraryPerformer performer = env.Library.GetPerformerById(_composerid,false,false);
            if (performer != _composer)
            {
                WriteBarrier(false);
                if (_composer != null)
                    _composer.DisassociateComposer(env, tag);
                _composer = performer;
                if (_composer != null)
                    _composer.AssociateComposer(env, tag);
            }
        }
        
        /// <summary>
        /// Only PhotoCount is tested here; the legacy-image case accepted by the performer item is
        /// not considered.
        /// </summary>
        public override void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag>  visited)
        {
            if (_composer.PhotoCount>0)
                images.Add(_composer.Photo);
        }

        /// <summary>
        /// Walks every work of the composer and every performance of each work, not only the best
        /// performance. At each level it skips null, unreferenced or unplayable entries, then
        /// filters each track with CanPlayTrack.
        /// </summary>
        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Api.TrackLite> tracks, HashSet<LibraryTag>  visited)
        {
            if (!IsAvailable)
                return;
            
            if (!RadioUtils.CanPlayPerformer(_composer, ps.ProfileId, ps.AllowBanned))
                return;

            foreach(var work in _composer.Works)
            {
                if (work == null)
                    continue;
                if(!work.HasReferences)
                    continue;
                if (!RadioUtils.CanPlayWork(work, ps.ProfileId, ps.AllowBanned))
                    continue;
                foreach(var performance in work.Performances)
                {
                    if (performance == null)
                        continue;
                    if (!performance.HasReferences)
                        continue;

                    foreach(LibraryTrack track in performance.Tracks)
                    {
                        if (!RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes,  ps.AllowBanned))
                            continue;
                        tracks.Add(track);
                    }
                }
            }
        }

        public override bool IsAvailable
        {
            get { return _composer != null && _composer.HasReferences; }
        }

        public override Api.PerformerLite Composer
        {
            get { return Read(self => self._composer); }
        }
        
        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            if (_composer==null)   return false;
            return LibraryUtils.MatchKeyTextFilter(keytextfilter,_composer, env);
        }

        /// <summary>
        /// A work belongs to this composer when the resolved composer is in the work's Composers
        /// collection.
        /// </summary>
        public override bool AcceptsWork(List<LibraryTag>  visited, LibraryWork work)
        {
            return work.Composers.Contains(_composer);
        }

        /// <summary>
        /// A track passes on either of two routes: a Composer credit for this person on the track
        /// itself, or this person among the composers of the work the track performs.
        /// </summary>
        public override bool AcceptsTrack(List<LibraryTag>  visited, LibraryTrack track)
        {
            foreach(var credit in track.Credits)
            {
                if (credit.Type == Api.CreditType.Composer && credit.Performer == _composer)
                    return true;
            }

            if (track.Performance != null)
            {
                foreach(var composer in track.Performance.Work.Composers)
                {
                    if (composer == _composer)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Album-level Composer credits are checked first. Then, for each track, the work's
        /// composers and the track's own Composer credits are checked, stopping at the first match.
        /// </summary>
        public override bool AcceptsAlbum(List<LibraryTag>  visited, LibraryAlbum album)
        {
            foreach(var credit in album.Credits)
            {
                if (credit.Performer == _composer && credit.Type == Api.CreditType.Composer)
                    return true;
            }

            foreach(var track in album.Tracks)
            {
                if (track.Performance != null)
                {
                    foreach(var composer in track.Performance.Work.Composers)
                    {
                        if (composer == _composer)
                            return true;
                    }
                }
                foreach(var credit in track.Credits)
                {
                    if (credit.Performer == _composer && credit.Type == Api.CreditType.Composer)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A performer is accepted when they hold a performing credit on any track of any of this
        /// composer's works.
        /// </summary>
        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            foreach(var work in _composer.Works)
            {
                foreach(var performance in work.Performances)
                {
                    foreach(var track in performance.Tracks)
                    {
                        foreach(var credit in track.Credits)
                        {
                            if (credit.Performer==performer)
                            {
                                if (credit.Type == Api.CreditType.Performer ||
                                    credit.Type == Api.CreditType.Ensemble ||
                                    credit.Type == Api.CreditType.Orchestra ||
                                    credit.Type == Api.CreditType.Chorus
                                    )
                                    return true;
                            }
                        }
                    }
                }                
            }
            return false;
        }

        /// <summary>
        /// Accepts only the identical resolved composer object.
        /// </summary>
        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return performer == _composer;
        }

        public override string ToString()
        {
            return string.Format("LibraryTagComposerItem[{0}]",_composer);
        }
    }

//=====================================================================================
    internal class LibraryTagGenreItem : LibraryTagItem<LibraryTagGenreItem>
    {
        /// <summary>
        /// Genres are keyed by a string taken from the row's Genre field rather than a numeric id.
        /// </summary>
        public LibraryTagGenreItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item) : base(env, tag, item)
        {
            _genreid = item.Genre;
        }
        private string               _genreid;
        private LibraryGenre         _genre;

        /// <summary>
        /// Holds the realized wrapper weakly. Once no caller keeps it, the collector may reclaim it
        /// and the next Realize builds a fresh one.
        /// </summary>
        private WeakReference        _browsergenre;

        /// <summary>
        /// The key carries GenreId and leaves TinyItemId unset, unlike the other three item kinds.
        /// </summary>
        public override TagItemKey Key
        {
            get
            {
                TagItemKey res = new TagItemKey();
                res.Type = Type;
                res.GenreId = _genreid;
                return res;
            }
        }

        public override bool MatchesImp(MusicDb.TagItem item)
        {
            if (item.Genre != _genreid)
                return false;
            return true;
        }

        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_genre != null)
                _genre.Disassociate(env, tag);
            _genre = null;
        }

        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            // The lookup is by the stored genre string; a null result leaves the item unresolved
            // and unavailable.
            LibraryGenre genre = env.Library.GetGenre(_genreid);
            if (genre != _genre)
            {
                WriteBarrier(false);
                if (_genre != null)
                    _genre.Disassociate(env, tag);
                _genre = genre;
                if (_genre != null)
                    _genre.Associate(env, tag);
            }
        }

        /// <summary>
        /// Collects the main image of every album in the genre, skipping albums that have none.
        /// </summary>
        public override void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag>  visited)
        {
            foreach(var album in _genre.Albums)
            {
                if (album.MainImage != null)
                {
                    images.Add(album.MainImage);
                }
            }
        }

        /// <summary>
        /// Runs in two passes. The first collects albums into a set and takes playback tracks from
        /// them. The second walks the works of each playable performer in the genre, using the same
        /// work, performance and track filters as the composer item.
        /// </summary>
        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Api.TrackLite> tracks, HashSet<LibraryTag>  visited)
        {
            if (!IsAvailable)
                return;
            
            // A set is used so that an album reached both directly from the genre and through a
            // performer's main albums is only passed to GetPlaybackTracks once.
            HashSet<LibraryAlbum> albums = new HashSet<LibraryAlbum>();
            // The genre's own albums are added without the performer playability check that guards
            // the albums added in the loop below.
            albums.AddAll(_genre.Albums);
            foreach(var performer in _genre.Performers)
            {
                if (RadioUtils.CanPlayPerformer(performer, ps.ProfileId, ps.AllowBanned))
                {
                    albums.AddAll(performer.MainAlbums);
                }
            }
            foreach(LibraryTrack lt in RadioUtils.GetPlaybackTracks(ps.ProfileId,  albums, ps.AllowBanned))
            {
                tracks.Add(lt);
            }
            foreach(var performer in _genre.Performers)
            {
                if (!RadioUtils.CanPlayPerformer(performer, ps.ProfileId, ps.AllowBanned))
                    continue;
                foreach(var work in performer.Works)
                {
                    if (work == null)
                        continue;
                    if(!work.HasReferences)
                        continue;
                    if (!RadioUtils.CanPlayWork(work, ps.ProfileId, ps.AllowBanned))
                        continue;
                    foreach(var performance in work.Performances)
                    {
                        if (performance == null)
                            continue;
                        if (!performance.HasReferences)
                            continue;

                        foreach(LibraryTrack track in performance.Tracks)
                        {
                            if (!RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes,  ps.AllowBanned))
                                continue;
                            tracks.Add(track);
                        }
                    }
                }
            }
        }

        public override bool IsAvailable
        {
            get { return _genre != null && _genre.HasReferences; }
        }
        
        /// <summary>
        /// Exposes the resolved genre, which is null before resolution or when the library has no
        /// such genre.
        /// </summary>
        public LibraryGenre LibraryGenre
        {
            get { return _genre; }
        }
        
        /// <summary>
        /// The match key holds the filter key of the stored genre name and, when it differs, the
        /// filter key of its localized name for env.Language, joined by '|'. A regex can therefore
        /// match either form. Example: when the localized name equals the stored name, only one key
        /// is present.
        /// </summary>
        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            if (_genre==null)   return false;
            var sbFilterKey = new StringBuilder();
            sbFilterKey.Append(KeyNameHelper.DefaultFilterKey(_genre.Name, true));
            string localized = LocalizationDict.Instance.LookupLocalizedGenre(env.Language,_genre.Name); 
            if (localized!=_genre.Name)
                sbFilterKey.Append($"|{KeyNameHelper.DefaultFilterKey(localized, true)}");
            return LibraryUtils.MatchKeyTextFilter(keytextfilter,sbFilterKey.ToString());
        }

        /// <summary>
        /// Returns the cached wrapper if it is still alive. Otherwise it builds a browser genre
        /// with default GetGenreParameters and the current profile, wraps it, and caches it weakly.
        /// A live cached wrapper is returned as is, whatever profile is passed on this call.
        /// </summary>
        public override RealizedLibraryTagItem Realize(Library library, Api.Profile profile)
        {
            RealizedLibraryTagGenreItem genre = null;
            if (_browsergenre != null)
                genre = _browsergenre.Target as RealizedLibraryTagGenreItem;
            if (genre != null)
                return genre;

            Api.GetGenreParameters ps = new Api.GetGenreParameters();
            LibraryBrowserGenre bg = new LibraryBrowserGenre(library, ps, _genre);
            genre = new RealizedLibraryTagGenreItem(this, _genre, bg, profile);

            _browsergenre = new WeakReference(genre);
            return genre;
        }

        /// <summary>
        /// Yields zero or one element: the cached wrapper only while it is still alive. Unlike
        /// Realize, it never creates one.
        /// </summary>
        public override IEnumerable<Api.TagItem> GetRealized()
        {
            RealizedLibraryTagGenreItem  genre = null;
            if (_browsergenre != null)
                genre = _browsergenre.Target as RealizedLibraryTagGenreItem;
            if (genre != null)
                yield return genre;
        }

        /// <summary>
        /// A work is in the genre when any of its composers is listed in the genre; tracks and
        /// albums of the work are not examined.
        /// </summary>
        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            foreach(var performer in work.Composers)
            {
                if (performer.Genres.Contains(_genre))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A track's genre is taken from its album; the track itself carries no genre here.
        /// </summary>
        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
        {
            return track.Album.Genres.Contains(_genre);
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            return album.Genres.Contains(_genre);
        }

        /// <summary>
        /// Performers and composers are tested the same way, by the person's own genre list.
        /// </summary>
        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return performer.Genres.Contains(_genre);
        }

        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return performer.Genres.Contains(_genre);
        }

        public override string ToString()
        {
            return string.Format("LibraryTagGenreItem[{0}]",_genre);
        }
    }

//=====================================================================================
    public class RealizedLibraryTagGenreItem : RealizedLibraryTagItem, Api.TagItem
    {
        /// <summary>
        /// _item is the tag item this wrapper forwards to, _genre is the browser view returned from
        /// Genre, and _librarygenre is the resolved genre current when the wrapper was built.
        /// </summary>
        private readonly LibraryTagGenreItem _item;
        private readonly Api.BrowserGenre _genre;
        internal readonly Api.Profile _profile;
        private readonly LibraryGenre _librarygenre;

        public LibraryGenre LibraryGenre
        {
            get { return _librarygenre; }
        }

        /// <summary>
        /// The constructor stores the values it is given without doing any lookups; Realize
        /// supplies them.
        /// </summary>
        internal RealizedLibraryTagGenreItem(LibraryTagGenreItem item, LibraryGenre librarygenre, Api.BrowserGenre genre, Api.Profile profile)
        {
            _item = item;
            _genre  = genre;
            _profile = profile;
            _librarygenre = librarygenre;
        }

        /// <summary>
        /// Delegates to the tag item, so a realized genre filters exactly like its unrealized item,
        /// localized name included.
        /// </summary>
        public bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            return _item.MatchesTextFilter(keytextfilter, env);
        }

        /// <summary>
        /// These state properties are read through to the tag item on each access, so they follow
        /// later Refresh calls rather than being snapshotted at construction.
        /// </summary>
        public bool IsAvailable { get { return _item.IsAvailable; } }
        public MusicDb.TagItemType Type { get { return _item.Type; } }
        public long Ordinal { get { return _item.Ordinal; } }
        public LibraryTag Owner { get { return _item.Owner; } }
        public DateTime AddedTimestamp { get { return _item.AddedTimestamp; } }

        /// <summary>
        /// Among the subject properties, only Genre returns a value, so consumers of Api.TagItem
        /// can tell a genre item by which property is set.
        /// </summary>
        public Api.AlbumLite Album { get { return null; } }
        public Api.TrackLite Track { get { return null; } }
        public Api.PerformerLite Performer { get { return null; } }
        public Api.PerformerLite Composer { get { return null; } }
        public Api.WorkLite Work { get { return null; } }
        public Api.Playlist Playlist { get { return null; } }
        public Api.BrowserGenre Genre { get { return _genre; } }
        public Api.Tag Tag { get { return null; } }
    }
}

/*
 * A smart tag holds no item list. Loading turns the stored criteria text into one typed criteria
 * object for albums, tracks, works or performers. Every question is then answered by building a
 * focus query from those criteria with a library and a profile id. Load sets only one branch of
 * the criteria, so the if-else chains below run that branch alone. The alive, dead and compute
 * passes have nothing to do, as no query results are kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;

    /// <summary>
    /// A tag that holds what its stored criteria select: albums, tracks, works or performers,
    /// evaluated with the library's focus queries for the tag's profile. Composer criteria are
    /// stored under the performer type (LibraryTagManager.Create), so they load as performer
    /// criteria.
    /// </summary>
    public class LibrarySmartTag : LibraryTag<LibrarySmartTag>
    {
        /// <summary>
        /// Set only by _LoadForType. The Accepts methods query this library, while the Accumulate
        /// methods use the library passed to them.
        /// </summary>
        Library _library;
        SmartTagCriteria _criteria;

        public LibrarySmartTag(LibraryTagManager manager, LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
            : base(manager, env, data, useritems)
        {
        }

        public SmartTagCriteria Criteria
        {
            get { return Read(self => self._criteria); }
        }

        public override bool IsAvailable
        {
            // Available only when loading produced criteria. A row with no criteria text, no smart
            // type, or a type outside the four cases leaves this false.
            get { return !IsDeleted && _criteria != null; }
        }

        Sooid _ProfileId
        {
            get { return Profile == null ? default(Sooid) : Profile.ProfileId; }
        }

        protected override void _LoadForType(LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
        {
            _library = env.Library;
            // Cleared first so that a reload with missing or unusable criteria drops the criteria
            // of the earlier load.
            _criteria = null;
            if (data.SmartCriteria == null || !data.SmartType.HasValue)
                return;

            // There is no default case: an unlisted SmartType value leaves _criteria null, which
            // makes the tag unavailable and every query below a no-op.
            switch (data.SmartType.Value)
            {
            case MusicDb.SmartTagType.SmartAlbum:
                _criteria = new SmartTagCriteria { AlbumCriteria = AlbumQueryCriteriaSerializer.Deserialize(_library, data.SmartCriteria) };
                break;
            case MusicDb.SmartTagType.SmartTrack:
                _criteria = new SmartTagCriteria { TrackCriteria = TrackQueryCriteriaSerializer.Deserialize(_library, data.SmartCriteria) };
                break;
            case MusicDb.SmartTagType.SmartWork:
                _criteria = new SmartTagCriteria { WorkCriteria = WorkQueryCriteriaSerializer.Deserialize(_library, data.SmartCriteria) };
                break;
            case MusicDb.SmartTagType.SmartPerformer:
                _criteria = new SmartTagCriteria { PerformerCriteria = PerformerQueryCriteriaSerializer.Deserialize(_library, data.SmartCriteria) };
                break;
            }
        }

        protected override void _OnAliveForType(LibraryMutationEnv env)
        {
        }

        protected override void _OnDeadForType(LibraryMutationEnv env)
        {
        }

        protected override void _OnComputeForType(LibraryMutationEnv env)
        {
        }

        protected override LibraryTagDetails _GetDetailsForType(Library library, Profile profile)
        {
            return new LibrarySmartTagDetails(library, profile, this);
        }

        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<TrackLite> tracks, HashSet<LibraryTag> visited)
        {
            // Returns before marking visited when there are no criteria, so an unusable tag never
            // enters the set.
            if (_criteria == null || !visited.Add(this))
                return;

            if (_criteria.AlbumCriteria != null)
            {
                // The query matches albums with the tag's own profile id, but GetPlaybackTracks
                // filters their tracks with the swim's ps.ProfileId. AllowDupes is not passed on
                // this path or on the performer path, only on the track and work paths.
                foreach (var track in RadioUtils.GetPlaybackTracks(ps.ProfileId, new LibraryAlbumFocusQuery(library, _ProfileId, _criteria.AlbumCriteria).Perform(), ps.AllowBanned))
                    tracks.Add((TrackLite)track);
            }
            else if (_criteria.TrackCriteria != null)
            {
                // Each matching track is checked on its own with CanPlayTrack, including the
                // duplicate and ban rules of the swim.
                foreach (var track in new LibraryTrackFocusQuery(library, _ProfileId, _criteria.TrackCriteria).Perform())
                    if (RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned))
                        tracks.Add(track);
            }
            else if (_criteria.WorkCriteria != null)
            {
                // A work must pass CanPlayWork, and then only the tracks of its BestPerformance
                // are considered, each checked with CanPlayTrack.
                foreach (var work in new LibraryWorkFocusQuery(library, _ProfileId, _criteria.WorkCriteria).Perform())
                    if (RadioUtils.CanPlayWork(work, ps.ProfileId, ps.AllowBanned))
                        foreach (var track in work.BestPerformance.Tracks)
                            if (RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned))
                                tracks.Add(track);
            }
            else if (_criteria.PerformerCriteria != null)
            {
                // Only a performer's MainAlbums are expanded, one album at a time, through the
                // same playback filter as the album path.
                foreach (var performer in new LibraryPerformerFocusQuery(library, _ProfileId, _criteria.PerformerCriteria).Perform())
                    if (RadioUtils.CanPlayPerformer(performer, ps.ProfileId, ps.AllowBanned))
                        foreach (var album in performer.MainAlbums)
                            foreach (var track in RadioUtils.GetPlaybackTracks(ps.ProfileId, new LibraryAlbum[] { album }, ps.AllowBanned))
                                tracks.Add((TrackLite)track);
            }
        }

        public override void AccumulateImages(Library library, Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
        {
            if (_criteria == null || !visited.Add(this))
                return;

            // The caller's profile decides the query when one is given; otherwise the tag's own
            // profile is used, and with neither the default Sooid is passed.
            var profileid = profile == null ? _ProfileId : profile.ProfileId;
            if (_criteria.AlbumCriteria != null)
            {
                // Albums without a MainImage add nothing; the set keeps one entry for images it
                // considers equal.
                foreach (var album in new LibraryAlbumFocusQuery(library, profileid, _criteria.AlbumCriteria).Perform())
                    if (album.MainImage != null)
                        images.Add((Api.Image)album.MainImage);
            }
            else if (_criteria.TrackCriteria != null)
            {
                // The ?. operator skips tracks with no album as well as albums with no main image.
                foreach (var track in new LibraryTrackFocusQuery(library, profileid, _criteria.TrackCriteria).Perform())
                    if (track.Album?.MainImage != null)
                        images.Add((Api.Image)track.Album.MainImage);
            }
            else if (_criteria.WorkCriteria != null)
            {
                foreach (var work in new LibraryWorkFocusQuery(library, profileid, _criteria.WorkCriteria).Perform())
                    foreach (Api.Image image in work.Images)
                        images.Add(image);
            }
            else if (_criteria.PerformerCriteria != null)
            {
                // A performer adds its Photo only when it has at least one photo or a legacy
                // image.
                foreach (var performer in new LibraryPerformerFocusQuery(library, profileid, _criteria.PerformerCriteria).Perform())
                    if (performer.PhotoCount > 0 || performer.HasLegacyImage)
                        images.Add(performer.Photo);
            }
        }

        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            // Each Accepts method is false whenever the criteria are for another type, so a tag
            // with album criteria accepts no track, work or performer. visited is not read here.
            return _criteria?.WorkCriteria != null && new LibraryWorkFocusQuery(_library, _ProfileId, _criteria.WorkCriteria).Accepts(work);
        }

        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
        {
            return _criteria?.TrackCriteria != null && new LibraryTrackFocusQuery(_library, _ProfileId, _criteria.TrackCriteria).Accepts(track);
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            return _criteria?.AlbumCriteria != null && new LibraryAlbumFocusQuery(_library, _ProfileId, _criteria.AlbumCriteria).Accepts(album);
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return _criteria?.PerformerCriteria != null && new LibraryPerformerFocusQuery(_library, _ProfileId, _criteria.PerformerCriteria).Accepts(performer);
        }

        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            // Composers are judged by the performer criteria, matching how composer criteria are
            // stored.
            return AcceptsPerformer(visited, performer);
        }
    }
}

/*
 * Turns a client library edit into database overlays and writes them in two phases. The first
 * phase walks the edit's genres, albums, performers, works, performances and tracks. It builds one
 * overlay per entity: a clone of the stored overlay, a fresh overlay for a created id, or a fresh
 * overlay carrying the existing id. Each field edit is then copied in through the Edit* helpers.
 * Genre overlays are written at once and the rest are staged in lists. The second phase points the
 * tracks of edited albums at their album, then writes albums, tracks, performers, works and
 * performances in that order and reports the outcome through cb_result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MusicDb;
using Base;
using DalriVik.Instrumentation;
using System.Net.NetworkInformation;
using Zalsabex.Search.Utils;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Audio.Radio;
using Zalsabex.Core.OrderedCache;
using Zalsabex.ServiceProxy.MelveTro.Proxy;
using Zalsabex.Tidal;
using Eldelin.Broker.Api;
using Eldelin.Broker.Paging;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;
using Eldelin.Msg.MetadataService2;
using Eldelin.Support;
using msc = Eldelin.Msg.Common;
using ms = Eldelin.Msg.Media;
using rc = Eldelin.Broker.Api.ResultCallback;

namespace Eldelin.Broker.Music {
    public partial class LibraryApi
    {
        public partial class EditState
        {
            /// <summary>
            /// Applies edit and reports through cb_result: InvalidArgument when validation of a
            /// created album, performer, work or performance fails, UnexpectedError with the
            /// exception text when anything throws, and Success after every staged overlay has been
            /// written. The field edit objects inside edit are mutated along the way (ClearEdits
            /// flags, ImportDate values, a dropped genre parent), so edit is not left as it was
            /// passed in.
            /// </summary>
            internal void _FinishEdit(Zalsabex.Broker.Api.LibraryEdit edit, Base.ResultCallback cb_result)
            {
                // One try covers both phases, so a throw from any lookup, helper or library write
                // lands in the catch below. Writes already made before the throw are not undone
                // here.
                try {
                    // Staging lists for the write phase, one per entity kind. Nothing in them is
                    // written until every edit in the request has been turned into an overlay and,
                    // for creates, validated.
                    var askipped_edits = new List<MusicDb.AlbumOverlay>();
                    var tskipped_edits = new List<MusicDb.TrackOverlay>();
                    var wskipped_edits = new List<MusicDb.WorkOverlay>();
                    var pskipped_edits = new List<MusicDb.PerformerOverlay>();
                    var pfskipped_edits = new List<MusicDb.PerformanceOverlay>();

                    // Ids of every album touched by the edit, created or existing. The set removes
                    // duplicates, so each album's tracks are re-pointed once in the pass after the
                    // track loop.
                    var album_ids_for_which_to_update_tracks = new HashSet<long>();

                    // Genres are gathered separately because they go to the genre hierarchy in one
                    // call rather than through the staged write phase.
                    var genre_overlays = new List<MusicDb.GenreOverlay>();

                    foreach (var e_genre in edit.Genres)
                    {
                        MusicDb.GenreOverlay db_overlay;
                        // A genre whose new parent has its own name would point at itself.
                        // Clearing EditValue and ClearBaseValue drops only the parent change; the
                        // Description edit for the same genre still goes through below.
                        if (e_genre.Parent.EditValue != null && e_genre.Parent.EditValue.Name == e_genre.Genre) {
                            // in this case, we only ignore the editvalue. we still persist the genre lacking an edit.
                            e_genre.Parent.EditValue = null;
                            e_genre.Parent.ClearBaseValue = null;
                            Debug.WriteWarning("[music/edit] client tried to edit genre to be its own parent. Ignoring");
                        }
                        // Genre overlays are keyed by the genre name itself, and a new overlay for
                        // that name is started when none is stored yet. Unlike the other entity
                        // kinds, a found genre overlay is edited as returned, without a clone.
                        if (!_library.Database.TryGetValue(e_genre.Genre, out db_overlay)) {
                            db_overlay = new MusicDb.GenreOverlay{ Genre = e_genre.Genre };
                        }

                        // ClearMetadataEdits becomes per-field ClearEdits flags here, ahead of the
                        // Edit* calls that take these same field objects, so one request flag
                        // clears the edits of every field listed. The same pattern recurs for each
                        // entity kind below.
                        if (e_genre.ClearMetadataEdits){
                            e_genre.Parent.ClearEdits = true;
                            e_genre.Description.ClearEdits = true;
                        }
                        // The parent is stored by name, and a null edit value becomes a null
                        // parent.
                        EditOptionalRef(e_genre.Parent,(bool? value) => db_overlay.ClearBaseParent = value , value => db_overlay.Parent = value == null ? null : value.Name);
                        EditOptionalRef(e_genre.Description,(bool? value) => db_overlay.ClearBaseDescription = value , value => db_overlay.Description = value);

                        genre_overlays.Add(db_overlay);
                    }
                    // The hierarchy call is skipped when the request held no genres. Genre edits
                    // are applied here, before any album, performer, work or performance is
                    // validated, so a later validation failure still leaves them written.
                    if (genre_overlays.Count > 0)
                    {
                        _library.GenreHierarchy.EditGenres(genre_overlays);
                    }
                    foreach (var e_album in edit.Albums) {
                        MusicDb.AlbumOverlay album_overlay;
                        // There are three starting points. An id that _IsCreate reports as a
                        // create gets a new overlay whose id comes from _GetRealSooidForEdit. An
                        // existing id with no stored overlay gets a new one for that id. A stored
                        // overlay is cloned and then edited.
                        if (_IsCreate(e_album.AlbumId)) {
                            album_overlay = new MusicDb.AlbumOverlay { AlbumId = _GetRealSooidForEdit(e_album.AlbumId) };
                        } else if (!_library.Database.TryGetValue(TinySooid.Get(e_album.AlbumId), out album_overlay, true)) {
                            album_overlay = new MusicDb.AlbumOverlay { AlbumId = TinySooid.Get(e_album.AlbumId) };
                        } else {
                            // Clone it, so we don't clobber the "base **" fields via the db lookup
                            album_overlay = (MusicDb.AlbumOverlay) album_overlay.Clone();
                        }

                        // MetadataAlbumId, Images, IsUserHidden, DuplicateOf and
                        // PerformanceGrouping are not in this list, so a ClearMetadataEdits
                        // request leaves their ClearEdits flags as the client sent them.
                        if (e_album.ClearMetadataEdits)
                        {
                            e_album.Title.ClearEdits = true;
                            e_album.Version.ClearEdits = true;
                            e_album.PerformedBy.ClearEdits = true;
                            e_album.ReleaseDate.ClearEdits = true;
                            e_album.OriginalReleaseDate.ClearEdits = true;
                            e_album.RecordingStartDate.ClearEdits = true;
                            e_album.RecordingEndDate.ClearEdits = true;
                            e_album.MainPerformers.ClearEdits = true;
                            e_album.Credits.ClearEdits = true;
                            e_album.ContainsExplicitContent.ClearEdits = true;
                            e_album.IsCompilation.ClearEdits = true;
                            e_album.IsLive.ClearEdits = true;
                            e_album.IsBootleg.ClearEdits = true;
                            e_album.IsPick.ClearEdits = true;
                            e_album.Type.ClearEdits = true;
                            e_album.Rating.ClearEdits = true;
                            e_album.Genres.ClearEdits = true;
                            e_album.Labels.ClearEdits = true;
                            e_album.ProductCode.ClearEdits = true;
                            e_album.MainImage.ClearEdits = true;
                            e_album.Relationships.ClearEdits = true;
                            e_album.Country.ClearEdits = true;
                            e_album.CatalogNumber.ClearEdits = true;
                        }

                        // sooid
                        EditOptionalVal(e_album.MetadataAlbumId, (bool? value) => album_overlay.ClearBaseMetadataAlbumId = value, value=> album_overlay.MetadataAlbumId = TinySooid.Get(value));

                        // Required fields take only a value setter and a prefer-local setter, with
                        // no clear-base setter.
                        EditRequiredRef(e_album.Title, value => album_overlay.Title = value, (bool? value) => album_overlay.PreferLocalTitle = value);
                        EditRequiredRef(e_album.PerformedBy, value => album_overlay.PerformedBy = value, (bool? value) => album_overlay.PreferLocalPerformedBy = value);

                        // Optional references take a clear-base setter, a value setter and, for
                        // some fields, a prefer-local setter. Date values are wrapped in
                        // msc.DateTime, and a null value stays null.
                        EditOptionalRef(e_album.ReleaseDate, (bool? value) => album_overlay.ClearBaseReleaseDate = value, value => album_overlay.ReleaseDate = value == null ? null : new msc.DateTime(value), (bool? value) => album_overlay.PreferLocalReleaseDate = value);
                        EditOptionalRef(e_album.OriginalReleaseDate, (bool? value) => album_overlay.ClearBaseOriginalReleaseDate = value, value => album_overlay.OriginalReleaseDate = value == null ? null : new msc.DateTime(value), (bool? value) => album_overlay.PreferLocalOriginalReleaseDate = value);
                        EditOptionalRef(e_album.RecordingStartDate, (bool? value) => album_overlay.ClearBaseRecordingStartDate = value, value => album_overlay.RecordingStartDate = value == null ? null : new msc.DateTime(value));
                        EditOptionalRef(e_album.RecordingEndDate, (bool? value) => album_overlay.ClearBaseRecordingEndDate = value, value => album_overlay.RecordingEndDate = value == null ? null : new msc.DateTime(value));

                        // Performer and plain lists pass the overlay's own add and remove
                        // collections, so the helpers fill those collections directly. Null is
                        // passed where the field has no prefer-local flag.
                        EditPerformerList(e_album.MainPerformers, (bool? value) => album_overlay.ClearBaseMainPerformerIds = value, album_overlay.AddMainPerformerIds,
                                          album_overlay.RemoveMainPerformerIds, null);

                        EditList(e_album.Credits, (bool? value) => album_overlay.ClearBaseCredits = value, album_overlay.AddCredits, album_overlay.RemoveCredits, null);

                        EditOptionalVal(e_album.ContainsExplicitContent, (bool? value) => album_overlay.ClearBaseContainsExplicitContent = value, value => album_overlay.ContainsExplicitContent = value);
                        EditOptionalVal(e_album.IsCompilation, (bool? value) => album_overlay.ClearBaseIsCompilation = value, value => album_overlay.IsCompilation = value);

                        EditOptionalVal(e_album.IsLive, (bool? value) => album_overlay.ClearBaseIsLive = value, value => album_overlay.IsLive = value);
                        EditOptionalVal(e_album.IsBootleg, (bool? value) => album_overlay.ClearBaseIsBootleg = value, value => album_overlay.IsBootleg = value);
                        EditOptionalVal(e_album.IsPick, (bool? value) => album_overlay.ClearBaseIsPick = value, value => album_overlay.IsPick = value);

                        // Type goes through ToMETAMSG before it is stored on the overlay.
                        EditOptionalVal(e_album.Type, (bool? value) => album_overlay.ClearBaseType = value, value => album_overlay.Type = value.ToMETAMSG());
                        EditOptionalVal(e_album.Rating, (bool? value) => album_overlay.ClearBaseRating = value, value => album_overlay.Rating = value);

                        EditList(e_album.Genres, (bool? value) => album_overlay.ClearBaseGenres = value, album_overlay.AddGenres, album_overlay.RemoveGenres, null);
                        EditList(e_album.Labels, (bool? value) => album_overlay.ClearBaseLabels = value, album_overlay.AddLabels, album_overlay.RemoveLabels, (bool? value) => album_overlay.PreferLocalLabels = value);

                        EditList(e_album.Images, (bool? value) => album_overlay.ClearBaseImageIds = value, album_overlay.AddImageIds, album_overlay.RemoveImageIds, null);
                        // MainImage is the only album field with a fifth argument, a setter for
                        // ClearBasePreferLocalMainImage. The edited value is cast to Image and
                        // only its ImageId is kept, or null when the value is null.
                        EditOptionalRef(e_album.MainImage, (bool? value) => album_overlay.ClearBaseMainImageId = value,
                                        value => album_overlay.MainImageId = value == null ? (long?)null : ((Image)value).ImageId,
                                        (bool? value) => album_overlay.PreferLocalMainImage = value, (bool? value) => album_overlay.ClearBasePreferLocalMainImage = value);

                        EditList(e_album.Relationships, (bool? value) => album_overlay.ClearBaseRelationships = value, album_overlay.AddRelationships, album_overlay.RemoveRelationships, null);
                        // IsUserHidden gets a clear-base setter that discards its argument, so
                        // only the value itself reaches the overlay.
                        EditOptionalVal( e_album.IsUserHidden, (bool? value) => {}, value => album_overlay.IsUserHidden = value, null);

                        EditOptionalRef(e_album.Version, (bool? value) => album_overlay.ClearBaseVersion = value, value => album_overlay.Version = value);
                        // DuplicateOf is stored as the target album's id converted through
                        // TinySooid.Get, and a null value sets it to a null sooid.
                        EditOptionalRef(e_album.DuplicateOf, (bool? value) => album_overlay.ClearBaseDuplicateOf = value, value => album_overlay.DuplicateOf = value == null ? (System.Sooid?)null : TinySooid.Get(((AlbumBase)value).AlbumId));

                        EditOptionalRef(e_album.Country, (bool? value) => album_overlay.ClearBaseCountry = value, value => album_overlay.Country = value, (bool? value) => album_overlay.PreferLocalCountry = value);
                        EditOptionalRef(e_album.ProductCode, (bool? value) => album_overlay.ClearBaseProductCode = value, value => album_overlay.ProductCode = value, (bool? value) => album_overlay.PreferLocalProductCode = value);
                        EditOptionalRef(e_album.CatalogNumber, (bool? value) => album_overlay.ClearBaseCatalogNumber = value , value => album_overlay.CatalogNumber = value , (bool? value) => album_overlay.PreferLocalCatalogNumber = value);
                        // The value setter here does nothing, so for PerformanceGrouping only the
                        // clear-base and prefer-local flags are carried onto the overlay.
                        EditOptionalRef(e_album.PerformanceGrouping, (bool? value) => album_overlay.ClearBasePerformanceGrouping = value, value => {} , (bool? value) => album_overlay.PreferLocalPerformanceGrouping = value);

                        // Every edited album is recorded, created ones included, so that its
                        // tracks are pointed back at it after all track edits are staged.
                        album_ids_for_which_to_update_tracks.Add(TinySooid.Get(album_overlay.AlbumId));

                        // Validation runs only for creates, and only after all fields are copied
                        // in. A failure reports InvalidArgument and returns at once, before any
                        // album, track, performer, work or performance overlay from this request
                        // is written.
                        if (_IsCreate(e_album.AlbumId) && !ValidateCreate(album_overlay)) {
                            cb_result(new Result(Status.InvalidArgument, "validation failed on album create. this indicates a client bug. check the logs for details"));
                            return;
                        }
                        askipped_edits.Add(album_overlay);
                    }
                    // Performers use the same three-way start as albums: a new overlay for a
                    // create, a new overlay for an existing id with nothing stored, or a clone of
                    // the stored one.
                    foreach (var e_performer in edit.Performers) {
                        MusicDb.PerformerOverlay performer_overlay;
                        if (_IsCreate(e_performer.PerformerId)) {
                            performer_overlay = new MusicDb.PerformerOverlay { PerformerId = _GetRealSooidForEdit(e_performer.PerformerId)};
                        } else if (!_library.Database.TryGetValue(TinySooid.Get(e_performer.PerformerId), out performer_overlay, true)) {
                            performer_overlay = new MusicDb.PerformerOverlay { PerformerId = TinySooid.Get(e_performer.PerformerId)};
                        } else {
                            // Clone it, so we don't clobber the "base **" fields via the db lookup
                            performer_overlay = (MusicDb.PerformerOverlay) performer_overlay.Clone();
                        }
                        // Every performer field copied below appears in this list.
                        if (e_performer.ClearMetadataEdits)
                        {
                            e_performer.IsClassicalComposer.ClearEdits = true;
                            e_performer.Type.ClearEdits = true;
                            e_performer.Name.ClearEdits = true;
                            e_performer.LastFirstName.ClearEdits = true;
                            e_performer.BirthPlace.ClearEdits = true;
                            e_performer.DeathPlace.ClearEdits = true;
                            e_performer.Country.ClearEdits = true;
                            e_performer.BirthDate.ClearEdits = true;
                            e_performer.DeathDate.ClearEdits = true;
                            e_performer.YearsActive.ClearEdits = true;
                            e_performer.Images.ClearEdits = true;
                            e_performer.MainImage.ClearEdits = true;
                            e_performer.Relationships.ClearEdits = true;
                            e_performer.RelatedUrls.ClearEdits = true;
                            e_performer.Genres.ClearEdits = true;
                            e_performer.AlsoKnownAs.ClearEdits = true;
                        }

                        // IsClassicalComposer is read-only in the db, so only the local-only edits are made
                        EditOptionalVal(e_performer.IsClassicalComposer, (bool? value) => {}, value => performer_overlay.IsClassicalComposer = value );

                        EditOptionalVal(e_performer.Type, (bool? value) => performer_overlay.ClearBaseType = value, value => performer_overlay.Type = value.ToMETAMSG());

                        // On performers, Name is required and has no prefer-local flag, unlike
                        // album titles.
                        EditRequiredRef(e_performer.Name, value => performer_overlay.Name = value);
                        EditOptionalRef(e_performer.LastFirstName, (bool? value) => performer_overlay.ClearBaseLastFirstName = value, value => performer_overlay.LastFirstName = value);
                        EditOptionalRef(e_performer.BirthPlace, (bool? value) => performer_overlay.ClearBaseBirthPlace = value, value => performer_overlay.BirthPlace = value);
                        EditOptionalRef(e_performer.DeathPlace, (bool? value) => performer_overlay.ClearBaseDeathPlace = value, value => performer_overlay.DeathPlace = value);
                        EditOptionalRef(e_performer.Country, (bool? value) => performer_overlay.ClearBaseCountry = value, value => performer_overlay.Country = value);
                        EditOptionalRef(e_performer.BirthDate, (bool? value) => performer_overlay.ClearBaseBirthDate = value, value => performer_overlay.BirthDate = value == null ? null : new msc.DateTime(value));
                        EditOptionalRef(e_performer.DeathDate, (bool? value) => performer_overlay.ClearBaseDeathDate = value, value => performer_overlay.DeathDate = value == null ? null : new msc.DateTime(value));
                        // @kludge msc.dates versus query.dates
                        EditOptionalRef(e_performer.YearsActive, (bool? value) => performer_overlay.ClearBaseYearsActive = value, value => performer_overlay.YearsActive = new msc.YearRange(value));

                        EditList(e_performer.Images, (bool? value) => performer_overlay.ClearBaseImageIds = value, performer_overlay.AddImageIds, performer_overlay.RemoveImageIds, null);

                        // Performer MainImage keeps only the image id, as on albums, but carries
                        // no prefer-local flags.
                        EditOptionalRef(e_performer.MainImage, (bool? value) => performer_overlay.ClearBaseMainImageId = value ,
                                        value => performer_overlay.MainImageId = value == null ? (long?)null : ((Image)value).ImageId);

                        EditList(e_performer.Relationships, (bool? value) => performer_overlay.ClearBaseRelationships = value, performer_overlay.AddRelationships, performer_overlay.RemoveRelationships, null);
                        EditList(e_performer.RelatedUrls, (bool? value) => performer_overlay.ClearBaseRelatedUrls = value, performer_overlay.AddRelatedUrls, performer_overlay.RemoveRelatedUrls, null);
                        EditList(e_performer.Genres, (bool? value) => performer_overlay.ClearBaseGenres = value, performer_overlay.AddGenres, performer_overlay.RemoveGenres, null);
                        EditList(e_performer.AlsoKnownAs, (bool? value) => performer_overlay.ClearBaseAlsoKnownAs = value, performer_overlay.AddAlsoKnownAs, performer_overlay.RemoveAlsoKnownAs, null);

                        // As with albums, a failed create validation ends the whole request before
                        // any staged overlay is written.
                        if (_IsCreate(e_performer.PerformerId) && !ValidateCreate(performer_overlay)) {
                            cb_result(new Result(Status.InvalidArgument, "validation failed on performer create. this indicates a client bug. check the logs for details"));
                            return;
                        }

                        pskipped_edits.Add(performer_overlay);
                    }
                    // Works use the same three-way start and the same validate-then-stage order as
                    // albums and performers.
                    foreach (var e_work in edit.Works) {
                        MusicDb.WorkOverlay work_overlay;
                        if (_IsCreate(e_work.WorkId)) {
                            work_overlay = new MusicDb.WorkOverlay { WorkId = _GetRealSooidForEdit(e_work.WorkId)};
                        } else if (!_library.Database.TryGetValue(TinySooid.Get(e_work.WorkId), out work_overlay, true)) {
                            work_overlay = new MusicDb.WorkOverlay { WorkId = TinySooid.Get(e_work.WorkId)};
                        } else {
                            // Clone it, so we don't clobber the "base **" fields via the db lookup
                            work_overlay = (MusicDb.WorkOverlay) work_overlay.Clone();
                        }

                        if (e_work.ClearMetadataEdits)
                        {
                            e_work.Composers.ClearEdits = true;
                            e_work.Title.ClearEdits = true;
                            e_work.Type.ClearEdits = true;
                            e_work.Period.ClearEdits = true;
                            e_work.Form.ClearEdits = true;
                            e_work.CompositionStartDate.ClearEdits = true;
                            e_work.CompositionEndDate.ClearEdits = true;
                            e_work.Description.ClearEdits = true;
                            e_work.CatalogNumbers.ClearEdits = true;
                            e_work.Instrumentation.ClearEdits = true;
                        }

                        // Composers go through EditPerformerList, the same helper used for album
                        // main performers, which fills the overlay's add and remove composer id
                        // collections.
                        EditPerformerList(e_work.Composers, (bool? value) => work_overlay.ClearBaseComposerIds = value, work_overlay.AddComposerIds, work_overlay.RemoveComposerIds, null);

                        EditRequiredRef(e_work.Title, value => work_overlay.Title = value);
                        EditOptionalRef(e_work.Type, (bool? value) => work_overlay.ClearBaseType = value, value => work_overlay.Type = value);
                        EditOptionalRef(e_work.Period, (bool? value) => work_overlay.ClearBasePeriod = value, value => work_overlay.Period = value);
                        EditOptionalRef(e_work.Form, (bool? value) => work_overlay.ClearBaseForm = value, value => work_overlay.Form = value);
                        EditOptionalRef(e_work.CompositionStartDate, (bool? value) => work_overlay.ClearBaseCompositionStartDate = value, value => work_overlay.CompositionStartDate = value == null ? null : new msc.DateTime(value));
                        EditOptionalRef(e_work.CompositionEndDate, (bool? value) => work_overlay.ClearBaseCompositionEndDate = value, value => work_overlay.CompositionEndDate = value == null ? null : new msc.DateTime(value));
                        // Description passes through ToMETAMSG before it is stored, and
                        // Instrumentation further down passes through ToMusicDb.
                        EditOptionalRef(e_work.Description, (bool? value) => work_overlay.ClearBaseDescription = value, value => work_overlay.Description = value.ToMETAMSG());

                        EditList(e_work.CatalogNumbers, (bool? value) => work_overlay.ClearBaseCatalogNumbers = value, work_overlay.AddCatalogNumbers, work_overlay.RemoveCatalogNumbers, null);

                        EditOptionalRef(e_work.Instrumentation, (bool? value) => work_overlay.ClearBaseInstrumentation = value, value => work_overlay.Instrumentation = value.ToMusicDb());

                        if (_IsCreate(e_work.WorkId) && !ValidateCreate(work_overlay)) {
                            cb_result(new Result(Status.InvalidArgument, "validation failed on work create. this indicates a client bug. check the logs for details"));
                            return;
                        }
                        wskipped_edits.Add(work_overlay);
                    }
                    // Performances are staged after works, and the Work edit below resolves its id
                    // through _GetRealSooidForEdit, the same call that gives created entities
                    // their ids.
                    foreach (var e_performance in edit.Performances) {
                        MusicDb.PerformanceOverlay performance_overlay;
                        if (_IsCreate(e_performance.PerformanceId)) {
                            performance_overlay = new MusicDb.PerformanceOverlay { PerformanceId = _GetRealSooidForEdit(e_performance.PerformanceId)};
                        } else if (!_library.Database.TryGetValue(TinySooid.Get(e_performance.PerformanceId), out performance_overlay, true)) {
                            performance_overlay = new MusicDb.PerformanceOverlay { PerformanceId = TinySooid.Get(e_performance.PerformanceId)};
                        } else {
                            // Clone it, so we don't clobber the "base **" fields via the db lookup
                            performance_overlay = (MusicDb.PerformanceOverlay) performance_overlay.Clone();
                        }

                        // Work is the only field a performance edit carries here, so
                        // ClearMetadataEdits comes down to clearing the work edit.
                        if (e_performance.ClearMetadataEdits)
                        {
                            e_performance.Work.ClearEdits = true;
                        }

                        // sooid
                        EditRequiredVal(e_performance.Work, value => performance_overlay.WorkId = _GetRealSooidForEdit(value), null);

                        if (_IsCreate(e_performance.PerformanceId) && !ValidateCreate(performance_overlay)) {
                            cb_result(new Result(Status.InvalidArgument, "validation failed on performance create. this indicates a client bug. check the logs for details"));
                            return;
                        }
                        pfskipped_edits.Add(performance_overlay);
                    }

                    // A track edit names either a single track or, through TracksFromAlbumId,
                    // every track of an album. In the second case one edit object is applied to
                    // each of those tracks in turn.
                    foreach (var e_track in edit.Tracks) {
                        MusicDb.TrackOverlay track_overlay;

                        IEnumerable<long> tracks_to_edit;
                        if (e_track.TracksFromAlbumId != null) {
                            // The album's track ids are copied into a list up front. An unknown
                            // album id yields an empty array, so the edit touches no track and
                            // raises no error.
                            var album = _library.GetAlbumById((long)e_track.TracksFromAlbumId, false, false);
                            if (album != null) {
                                tracks_to_edit = album.Tracks.Select(x => x.TrackId).ToList();
                            } else {
                                tracks_to_edit = new long[0];
                            }
                        } else {
                            tracks_to_edit = new[] { e_track.TrackId };
                        }

                        foreach (var track_to_edit in tracks_to_edit) {
                            // Tracks have no create path. Each id either reuses a clone of its
                            // stored overlay or starts a new overlay for that id.
                            if (!_library.Database.TryGetValue(TinySooid.Get(track_to_edit), out track_overlay, true)) {
                                track_overlay = new MusicDb.TrackOverlay { TrackId = TinySooid.Get(track_to_edit)};
                            } else {
                                // Clone it, so we don't clobber the "base **" fields via the db lookup
                                track_overlay = (MusicDb.TrackOverlay) track_overlay.Clone();
                            }

                            // The same e_track object is reused for every track of an album, so
                            // these flags are set again on each pass. Setting them again changes
                            // nothing further.
                            if (e_track.ClearMetadataEdits)
                            {
                                e_track.Performance.ClearEdits = true;
                                e_track.Title.ClearEdits = true;
                                e_track.TrackNumber.ClearEdits = true;
                                e_track.MediaNumber.ClearEdits = true;
                                e_track.ContainsExplicitContent.ClearEdits = true;
                                e_track.Credits.ClearEdits = true;
                                e_track.IsLive.ClearEdits = true;
                                e_track.PerformanceLocation.ClearEdits = true;
                                e_track.PerformanceStartDate.ClearEdits = true;
                                e_track.PerformanceEndDate.ClearEdits = true;
                            }

                            // Only local tracks with stored TrackLiteData get a file-time import
                            // date. The stored tick count is read as UTC and converted to local
                            // time. ClearEdits and EditValue are then set on the shared ImportDate
                            // edit, so each track in an album expansion gets its own file time
                            // just before the ImportDate edit is copied below.
                            if (e_track.SetImportDateToFileModificationTime) {
                                LibraryTrack track = _library.GetTrackById(track_to_edit);
                                if (track != null && track.IsLocal) {
                                    TrackLiteData data;
                                    if (_library.Database.TryGetValue(track_to_edit, out data)) {
                                        e_track.ImportDate.ClearEdits = true;
                                        e_track.ImportDate.EditValue = new DateTime(data.ModificationTime, DateTimeKind.Utc).ToLocalTime();
                                    }
                                }
                            }
                            // This runs after the modification-time step, so when both flags are
                            // set the creation time wins. Example: for a local track with both
                            // flags true, EditValue is first set from ModificationTime and then
                            // overwritten from CreationTime.
                            if (e_track.SetImportDateToFileCreationTime) {
                                LibraryTrack track = _library.GetTrackById(track_to_edit);
                                if (track != null && track.IsLocal) {
                                    TrackLiteData data;
                                    if (_library.Database.TryGetValue(track_to_edit, out data)) {
                                        e_track.ImportDate.ClearEdits = true;
                                        e_track.ImportDate.EditValue = new DateTime(data.CreationTime, DateTimeKind.Utc).ToLocalTime();
                                    }
                                }
                            }

                            // A cleared album edit drops the clump override, and a non-null album
                            // edit then sets it. A request carrying both ends up with the override
                            // set to the new album's GuidData.
                            if (e_track.AlbumId.ClearEdits) {
                                track_overlay.ClumpIdOverride = null;
                            }

                            // For tracks the library lists under an album edited in the same
                            // request, the pass after this loop replaces any override set here.
                            if (e_track.AlbumId.EditValue != null) {
                                track_overlay.ClumpIdOverride = _GetRealSooidForEdit(e_track.AlbumId.EditValue.Value).GuidData;
                            }

                            // sooid
                            EditOptionalVal(e_track.MetadataTrackId, (bool? value) => track_overlay.ClearBaseMetadataTrackId = value, value=> track_overlay.MetadataTrackId = TinySooid.Get(value));

                            // sooid
                            EditOptionalVal(e_track.Performance, (bool? value) => track_overlay.ClearBasePerformanceId = value, value=> track_overlay.PerformanceId = _GetRealSooidForEdit(value));

                            EditRequiredRef(e_track.Title, value => track_overlay.Title = value, (bool? value) => track_overlay.PreferLocalTitle = value);
                            EditRequiredVal(e_track.TrackNumber, value => track_overlay.TrackNumber = value, (bool? value) => track_overlay.PreferLocalTrackNumber = value );
                            EditRequiredVal(e_track.MediaNumber, value => track_overlay.MediaNumber = value, (bool? value) => track_overlay.PreferLocalMediaNumber = value );
                            // ImportDate is required, is converted with FromUtcDateTime and has no
                            // prefer-local flag.
                            EditRequiredVal(e_track.ImportDate, value => track_overlay.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(value), null);
                            EditOptionalVal(e_track.IsPick, (bool? value) => track_overlay.ClearBaseIsPick = value, value => track_overlay.IsPick = value);

                            EditOptionalVal(e_track.ContainsExplicitContent, (bool? value) => track_overlay.ClearBaseContainsExplicitContent = value, value => track_overlay.ContainsExplicitContent = value);

                            EditList(e_track.Credits, (bool? value) => track_overlay.ClearBaseCredits = value, track_overlay.AddCredits, track_overlay.RemoveCredits, null);

                            // As on albums, IsUserHidden discards the clear-base argument and only
                            // sets the value.
                            EditOptionalVal( e_track.IsUserHidden, (bool? value) => {}, value => track_overlay.IsUserHidden = value, null);
                            EditOptionalVal(e_track.IsLive, (bool? value) => track_overlay.ClearBaseIsLive = value, value => track_overlay.IsLive = value, (bool? value) => track_overlay.PreferLocalIsLive = value);

                            EditOptionalRef(e_track.PerformanceLocation, (bool? value) => track_overlay.ClearBasePerformanceLocation = value, value => track_overlay.PerformanceLocation = value, (bool? value) => track_overlay.PreferLocalPerformanceLocation = value);
                            EditOptionalRef(e_track.PerformanceStartDate, (bool? value) => track_overlay.ClearBasePerformanceStartDate = value, value => track_overlay.PerformanceStartDate = value == null ? null : new msc.DateTime(value), (bool? value) => track_overlay.PreferLocalPerformanceStartDate = value);
                            EditOptionalRef(e_track.PerformanceEndDate, (bool? value) => track_overlay.ClearBasePerformanceEndDate = value, value => track_overlay.PerformanceEndDate = value == null ? null : new msc.DateTime(value), (bool? value) => track_overlay.PreferLocalPerformanceEndDate = value);

                            // A track named by more than one track edit, or by an album expansion
                            // and again on its own, is staged once per occurrence, each with its
                            // own clone. The last of these is written last in the track write
                            // loop.
                            tskipped_edits.Add(track_overlay);
                        }
                    }

                    // Every track of every edited album is pointed at that album through
                    // ClumpIdOverride. A track that already has a staged overlay gets the override
                    // on that overlay. Otherwise a clone of its stored overlay, or a new one, is
                    // staged just to carry the override.
                    foreach (var album_id in album_ids_for_which_to_update_tracks) {
                        var album = _library.GetAlbumById(album_id);
                        if (album != null) {
                            var album_sooid = TinySooid.Get(album_id);
                            foreach (var track in album.Tracks) {
                                var tracksooid = TinySooid.Get(track.TrackId);
                                // This is a linear search over the staged overlays, and when
                                // duplicates exist only the first match is changed.
                                var track_overlay = tskipped_edits.FirstOrDefault(x => x.TrackId == tracksooid);
                                if (track_overlay == null && _library.Database.TryGetValue(TinySooid.Get(track.TrackId), out track_overlay, true)) {
                                    // Clone it, so we don't clobber the "base **" fields via the db lookup
                                    track_overlay = (MusicDb.TrackOverlay) track_overlay.Clone();
                                    tskipped_edits.Add(track_overlay);
                                } else if(track_overlay == null) {
                                    // If we couldn't find an overlay in the database, create one
                                    track_overlay = new MusicDb.TrackOverlay { TrackId = TinySooid.Get(track.TrackId) };
                                    tskipped_edits.Add(track_overlay);
                                }
                                // The override takes the album sooid's GuidData, the same form
                                // used for the AlbumId edit in the track loop.
                                track_overlay.ClumpIdOverride = album_sooid.GuidData;
                            }
                        }
                    }

                    // Writes start only after every overlay is built, and albums go first. After
                    // each album write, every stored local track of that album is cloned, its
                    // ClumpingVersion set to zero and its compute version and hash cleared, then
                    // written back with no overlay.
                    foreach (var album_overlayloop in askipped_edits) {
                        _library.UpdateAlbum(null, null, album_overlayloop);

                        // The album is looked up again after UpdateAlbum, by the overlay's id.
                        var album = _library.GetAlbumById(TinySooid.Get(album_overlayloop.AlbumId));
                        if (album != null) {
                            // update the dependent tracks
                            foreach(var track in album.Tracks) {
                                MusicDb.LocalTrack local_track;
                                // Tracks with no stored LocalTrack are skipped here.
                                if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out local_track, true)) {
                                    // clone it, so we don't clobber any stuff with the db call
                                    local_track = (MusicDb.LocalTrack) local_track.Clone();
                                    local_track.ClumpingVersion = 0;
                                    // clear the album hash, so the album update is reflected in the track
                                    local_track.EffectiveComputeVersion = null;
                                    local_track.EffectiveComputeHash = null;
                                    _library.UpdateTrack(local_track, null, null);
                                }
                            }
                        }
                    }
                    // Each staged track overlay is written together with a clone of its stored
                    // LocalTrack whose ClumpingVersion is zero. An overlay whose track has no
                    // stored LocalTrack is never written, so its edits are dropped without an
                    // error.
                    foreach (var track_overlayloop in tskipped_edits) {
                        MusicDb.LocalTrack local_track;
                        if (_library.Database.TryGetValue(track_overlayloop.TrackId , out local_track, true)) {
                            // clone it, so we don't clobber any stuff with the db call
                            local_track = (MusicDb.LocalTrack) local_track.Clone();
                            local_track.ClumpingVersion = 0;
                            _library.UpdateTrack(local_track, null, track_overlayloop);
                        }
                    }

                    // Performers, works and performances are written last, one call per staged
                    // overlay, in the order their edits appeared in the request.
                    foreach (var performer_overlayloop in pskipped_edits) {
                        _library.UpdatePerformer(null, null, performer_overlayloop, true);
                    }

                    foreach (var work_overlayloop in wskipped_edits) {
                        _library.UpdateWork(null, null, work_overlayloop);
                    }

                    foreach (var performance_overlayloop in pfskipped_edits) {
                        _library.UpdatePerformance(null, null, performance_overlayloop);
                    }

                    // Success is reported only when every write above has returned without
                    // throwing.
                    cb_result(Status.Success);
                } catch (Exception e) {
                    // Any exception is logged as a warning, and its full text, stack trace
                    // included, is sent back as UnexpectedError.
                    Debug.WriteWarning("[music/edit] error in edit: " + e);
                    cb_result(new Result(Status.UnexpectedError, e.ToString()));
                }
            }
        }
    }
}

/*
 * Turns one client LibraryEdit into database overlays, applies them to the library, and reports
 * the outcome through cb_result. Genre edits are committed first. Album, performer, work,
 * performance and track edits each become an overlay: a fresh one for a create, or a clone of the
 * stored one. Every field is handed to the Edit* helpers as clear-base, set-value and prefer-local
 * callbacks. A failed create validation returns before any of those overlays reach the library.
 * The apply phase writes albums, then tracks, performers, works and performances, and only
 * afterwards queues image work, disc member resolution and analytics.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Web;
using Base;
using Zalsabex;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Eldelin;
using Eldelin;
using Eldelin.Metadata;
using Eldelin.Msg;
using Eldelin.Msg.Metadata;
using AlbumType = Zalsabex.Broker.Api.AlbumType;
using DateTime = Eldelin.Msg.Common.DateTime;
using Image = Zalsabex.Broker.Api.Image;
using NullDate = Zalsabex.NullDate;
using Path = System.IO.Path;
using PerformanceGrouping = Zalsabex.Broker.Api.PerformanceGrouping;
using PerformerType = Zalsabex.Broker.Api.PerformerType;
using Result = Base.Result;
using YearRange = Eldelin.Msg.Common.YearRange;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
{
    public partial class EditState
    {
        /// <summary>
        /// Work is split into a build phase that fills local collections and an apply phase that
        /// writes them. The library therefore sees nothing from albums onward until every create in
        /// the edit has passed ValidateCreate. cb_result is invoked on each exit path: a validation
        /// failure, success at the end, or the catch.
        /// </summary>
        internal void _FinishEdit(LibraryEdit edit, Base.ResultCallback cb_result)
        {
            try
            {
                // There is one overlay list per entity kind. Each is filled during the build loops
                // and drained in the apply loops below.
                var album_overlays = new List<MusicDb.AlbumOverlay>();
                var track_overlays = new List<MusicDb.TrackOverlay>();
                var work_overlays = new List<MusicDb.WorkOverlay>();
                var performer_overlays = new List<MusicDb.PerformerOverlay>();
                var performance_overlays = new List<MusicDb.PerformanceOverlay>();
                // Holds the ids of every album touched by the edit; later, each of their tracks
                // has its clump override pinned to that album. It is a HashSet, so an album edited
                // twice is processed once.
                var dirty_album_ids = new HashSet<long>();
                // Holds albums whose metadata album link was set in this edit; after the writes,
                // they are passed to AdditionalImages.
                var recently_edited_metadata_album_ids = new List<long>();
                // Maps an album id to the member album ids of discs the client asked to identify;
                // these are resolved once the albums are written.
                var disc_resolution_data = new Dictionary<long, HashSet<long>>();
                // Filled by EditDiscs and reported only at the very end, after all writes.
                var analytics_events = new List<Zalsabex.Analytics.Event>();

                // Genres are collected and handed to GenreHierarchy in one call, ahead of every
                // other entity kind.
                var genre_overlays = new List<MusicDb.GenreOverlay>();
                foreach (var genre_edit in edit.Genres)
                {
                    // A genre may not name itself as parent. The parent edit is dropped, including
                    // any request to clear the base parent, while the rest of that genre edit
                    // still goes through. Example: editing genre "Jazz" with parent "Jazz" keeps
                    // only the description change.
                    if (genre_edit.Parent.EditValue != null && genre_edit.Parent.EditValue.Name == genre_edit.Genre)
                    {
                        genre_edit.Parent.EditValue = null;
                        genre_edit.Parent.ClearBaseValue = null;
                        Eldelin.Debug.WriteWarning($"[music/edit] client tried to edit genre to be its own parent. Ignoring");
                    }

                    // Genres are looked up by name; an unknown name yields a fresh overlay
                    // carrying just that name.
                    if (!_library.Database.TryGetValue(genre_edit.Genre, out MusicDb.GenreOverlay? overlay))
                        overlay = new MusicDb.GenreOverlay() { Genre = genre_edit.Genre };

                    // Clearing metadata edits is expressed by marking each field's ClearEdits,
                    // which the Edit* helpers below then read, so this must run before those
                    // calls.
                    if (genre_edit.ClearMetadataEdits)
                    {
                        genre_edit.Parent.ClearEdits = true;
                        genre_edit.Description.ClearEdits = true;
                    }

                    // The parent genre is stored on the overlay by name only.
                    EditOptionalRef(genre_edit.Parent, value => overlay.ClearBaseParent = value, value => overlay.Parent = value?.Name);
                    EditOptionalRef(genre_edit.Description, value => overlay.ClearBaseDescription = value, value => overlay.Description = value);

                    genre_overlays.Add(overlay);
                }

                // Genre edits are applied right here, so an early return on a later validation
                // failure leaves them in place.
                if (genre_overlays.Count > 0)
                    _library.GenreHierarchy.EditGenres(genre_overlays);

                foreach (var album_edit in edit.Albums)
                {
                    MusicDb.AlbumOverlay overlay;
                    // There are three cases. A create gets a new overlay under the id from
                    // _GetRealSooidForEdit. A stored overlay is cloned, so the edits land on the
                    // clone rather than on the instance the lookup returned. An id with no stored
                    // overlay gets a blank one for that id.
                    if (_IsCreate(album_edit.AlbumId))
                        overlay = new MusicDb.AlbumOverlay { AlbumId = _GetRealSooidForEdit(album_edit.AlbumId) };
                    else if (_library.Database.TryGetValue(TinySooid.Get(album_edit.AlbumId), out overlay, true))
                        overlay = (MusicDb.AlbumOverlay)overlay.Clone();
                    else
                        overlay = new MusicDb.AlbumOverlay { AlbumId = TinySooid.Get(album_edit.AlbumId) };

                    // Marks every album field listed here so the helpers below treat it as
                    // cleared. MetadataAlbumId, Images, IsUserHidden, DuplicateOf and
                    // PerformanceGrouping are not in this list, so they keep the client's own edit
                    // state.
                    if (album_edit.ClearMetadataEdits)
                    {
                        album_edit.Title.ClearEdits = true;
                        album_edit.Version.ClearEdits = true;
                        album_edit.PerformedBy.ClearEdits = true;
                        album_edit.ReleaseDate.ClearEdits = true;
                        album_edit.OriginalReleaseDate.ClearEdits = true;
                        album_edit.RecordingStartDate.ClearEdits = true;
                        album_edit.RecordingEndDate.ClearEdits = true;
                        album_edit.MainPerformers.ClearEdits = true;
                        album_edit.Credits.ClearEdits = true;
                        album_edit.ContainsExplicitContent.ClearEdits = true;
                        album_edit.IsCompilation.ClearEdits = true;
                        album_edit.IsLive.ClearEdits = true;
                        album_edit.IsBootleg.ClearEdits = true;
                        album_edit.IsPick.ClearEdits = true;
                        album_edit.Type.ClearEdits = true;
                        album_edit.Rating.ClearEdits = true;
                        album_edit.Genres.ClearEdits = true;
                        album_edit.Labels.ClearEdits = true;
                        album_edit.ProductCode.ClearEdits = true;
                        album_edit.MainImage.ClearEdits = true;
                        album_edit.Relationships.ClearEdits = true;
                        album_edit.Country.ClearEdits = true;
                        album_edit.CatalogNumber.ClearEdits = true;
                    }

                    // The explicit null fills the fourth, prefer-local slot. Any non-null edit
                    // value queues the album for the image step after the writes. The id is taken
                    // from the overlay, so for a create it is the mapped id.
                    EditOptionalVal(album_edit.MetadataAlbumId, value => overlay.ClearBaseMetadataAlbumId = value, value => overlay.MetadataAlbumId = TinySooid.Get(value), null);
                    if (album_edit.MetadataAlbumId.EditValue is not null)
                        recently_edited_metadata_album_ids.Add(TinySooid.Get(overlay.AlbumId));
                    // Required fields take a value setter and, for some, a prefer-local setter,
                    // but never a clear-base setter.
                    EditRequiredRef(album_edit.Title, value => overlay.Title = value, value => overlay.PreferLocalTitle = value);
                    EditRequiredRef(album_edit.PerformedBy, value => overlay.PerformedBy = value, value => overlay.PreferLocalPerformedBy = value);
                    // Client dates are wrapped in the message DateTime type aliased at the top of
                    // the file; a null edit value stays null on the overlay.
                    EditOptionalRef(album_edit.ReleaseDate, value => overlay.ClearBaseReleaseDate = value, value => overlay.ReleaseDate = value == null ? null : new DateTime(value), value => overlay.PreferLocalReleaseDate = value);
                    EditOptionalRef(album_edit.OriginalReleaseDate, value => overlay.ClearBaseOriginalReleaseDate = value, value => overlay.OriginalReleaseDate = value == null ? null : new DateTime(value), value => overlay.PreferLocalOriginalReleaseDate = value);
                    EditOptionalRef(album_edit.RecordingStartDate, value => overlay.ClearBaseRecordingStartDate = value, value => overlay.RecordingStartDate = value == null ? null : new DateTime(value));
                    EditOptionalRef(album_edit.RecordingEndDate, value => overlay.ClearBaseRecordingEndDate = value, value => overlay.RecordingEndDate = value == null ? null : new DateTime(value));
                    // List fields are edited through add and remove collections on the overlay
                    // plus a clear-base flag. Performer lists go through EditPerformerList instead
                    // of EditList.
                    EditPerformerList(album_edit.MainPerformers, value => overlay.ClearBaseMainPerformerIds = value, overlay.AddMainPerformerIds, overlay.RemoveMainPerformerIds);
                    EditList(album_edit.Credits, value => overlay.ClearBaseCredits = value, overlay.AddCredits, overlay.RemoveCredits);
                    EditOptionalVal(album_edit.ContainsExplicitContent, value => overlay.ClearBaseContainsExplicitContent = value, value => overlay.ContainsExplicitContent = value);
                    EditOptionalVal(album_edit.IsCompilation, value => overlay.ClearBaseIsCompilation = value, value => overlay.IsCompilation = value);
                    EditOptionalVal(album_edit.IsLive, value => overlay.ClearBaseIsLive = value, value => overlay.IsLive = value);
                    EditOptionalVal(album_edit.IsBootleg, value => overlay.ClearBaseIsBootleg = value, value => overlay.IsBootleg = value);
                    EditOptionalVal(album_edit.IsPick, value => overlay.ClearBaseIsPick = value, value => overlay.IsPick = value);
                    // ToMETAMSG converts the client enum into the form stored on the overlay.
                    EditOptionalVal(album_edit.Type, value => overlay.ClearBaseType = value, value => overlay.Type = value.ToMETAMSG());
                    EditOptionalVal(album_edit.Rating, value => overlay.ClearBaseRating = value, value => overlay.Rating = value);
                    EditList(album_edit.Genres, value => overlay.ClearBaseGenres = value, overlay.AddGenres, overlay.RemoveGenres);
                    // Labels is the one album list with a prefer-local setter.
                    EditList(album_edit.Labels, value => overlay.ClearBaseLabels = value, overlay.AddLabels, overlay.RemoveLabels, value => overlay.PreferLocalLabels = value);
                    EditList(album_edit.Images, value => overlay.ClearBaseImageIds = value, overlay.AddImageIds, overlay.RemoveImageIds);
                    // The edit carries an image object; only its ImageId is kept, and a null value
                    // yields a null id. This field also passes a fifth callback for clearing the
                    // base prefer-local flag.
                    EditOptionalRef(album_edit.MainImage, value => overlay.ClearBaseMainImageId = value, value => overlay.MainImageId = ((Image?)value)?.ImageId, value => overlay.PreferLocalMainImage = value, value => overlay.ClearBasePreferLocalMainImage = value);
                    EditList(album_edit.Relationships, value => overlay.ClearBaseRelationships = value, overlay.AddRelationships, overlay.RemoveRelationships);
                    // The clear callback is a no-op, so only an edited value reaches the overlay.
                    EditOptionalVal(album_edit.IsUserHidden, value => { }, value => overlay.IsUserHidden = value);
                    EditOptionalRef(album_edit.Version, value => overlay.ClearBaseVersion = value, value => overlay.Version = value);
                    // The duplicate target arrives as an album object and is stored as the
                    // TinySooid of its AlbumId.
                    EditOptionalRef(album_edit.DuplicateOf, value => overlay.ClearBaseDuplicateOf = value, value => overlay.DuplicateOf = value is not null ? TinySooid.Get(((AlbumBase)value).AlbumId) : null);
                    EditOptionalRef(album_edit.Country, value => overlay.ClearBaseCountry = value, value => overlay.Country = value, value => overlay.PreferLocalCountry = value);
                    EditOptionalRef(album_edit.ProductCode, value => overlay.ClearBaseProductCode = value, value => overlay.ProductCode = value, value => overlay.PreferLocalProductCode = value);
                    EditOptionalRef(album_edit.CatalogNumber, value => overlay.ClearBaseCatalogNumber = value, value => overlay.CatalogNumber = value, value => overlay.PreferLocalCatalogNumber = value);
                    EditOptionalRef(album_edit.PerformanceGrouping, value => overlay.ClearBasePerformanceGrouping = value, value => {  }, value => overlay.PreferLocalPerformanceGrouping = value);

                    // Disc edits are delegated: EditDiscs writes into the same overlay and may
                    // append analytics events.
                    EditDiscs(album_edit, overlay, analytics_events);

                    // Only discs marked Identify that carry a member album id feed disc
                    // resolution. Duplicates collapse in the set, and an album with no such disc
                    // gets no entry.
                    var disc_resolution_media_ids = album_edit.Discs
                        .Where(d => d.LinkEdit == DiscLinkEdit.Identify && d.MemberAlbumId.HasValue)
                        .Select(d => d.MemberAlbumId!.Value)
                        .ToHashSet();
                    if (disc_resolution_media_ids.Count > 0)
                        disc_resolution_data[TinySooid.Get(overlay.AlbumId)] = disc_resolution_media_ids;

                    // The id is recorded before validation; a failed create returns anyway, so
                    // nothing reads this set in that case.
                    dirty_album_ids.Add(TinySooid.Get(overlay.AlbumId));
                    // Validation runs on the completed overlay. Returning here skips the whole
                    // apply phase, so albums built earlier in this loop are not written either.
                    if (_IsCreate(album_edit.AlbumId) && !ValidateCreate(overlay))
                    {
                        cb_result(new Result(Status.InvalidArgument, "validation failed on album create. this indicates a client bug. check the logs for details"));
                        return;
                    }
                    album_overlays.Add(overlay);
                }

                foreach (var performer_edit in edit.Performers)
                {
                    MusicDb.PerformerOverlay overlay;
                    // Uses the same three-way choice as albums: a create, a clone of a stored
                    // overlay, or a blank overlay for an unknown id.
                    if (_IsCreate(performer_edit.PerformerId))
                        overlay = new MusicDb.PerformerOverlay { PerformerId = _GetRealSooidForEdit(performer_edit.PerformerId) };
                    else
                    {
                        if (!_library.Database.TryGetValue(TinySooid.Get(performer_edit.PerformerId), out overlay, true))
                            overlay = new MusicDb.PerformerOverlay { PerformerId = TinySooid.Get(performer_edit.PerformerId) };
                        else
                            overlay = (MusicDb.PerformerOverlay)overlay.Clone();
                    }

                    // Marks every performer field that the helpers below edit.
                    if (performer_edit.ClearMetadataEdits)
                    {
                        performer_edit.IsClassicalComposer.ClearEdits = true;
                        performer_edit.Type.ClearEdits = true;
                        performer_edit.Name.ClearEdits = true;
                        performer_edit.LastFirstName.ClearEdits = true;
                        performer_edit.BirthPlace.ClearEdits = true;
                        performer_edit.DeathPlace.ClearEdits = true;
                        performer_edit.Country.ClearEdits = true;
                        performer_edit.BirthDate.ClearEdits = true;
                        performer_edit.DeathDate.ClearEdits = true;
                        performer_edit.YearsActive.ClearEdits = true;
                        performer_edit.Images.ClearEdits = true;
                        performer_edit.MainImage.ClearEdits = true;
                        performer_edit.Relationships.ClearEdits = true;
                        performer_edit.RelatedUrls.ClearEdits = true;
                        performer_edit.Genres.ClearEdits = true;
                        performer_edit.AlsoKnownAs.ClearEdits = true;
                    }

                    // The clear callback is a no-op, so only an edited value reaches the overlay.
                    EditOptionalVal(performer_edit.IsClassicalComposer, value => { }, value => overlay.IsClassicalComposer = value);
                    EditOptionalVal(performer_edit.Type, value => overlay.ClearBaseType = value, value => overlay.Type = value.ToMETAMSG());
                    EditRequiredRef(performer_edit.Name, value => overlay.Name = value);
                    EditOptionalRef(performer_edit.LastFirstName, value => overlay.ClearBaseLastFirstName = value, value => overlay.LastFirstName = value);
                    EditOptionalRef(performer_edit.BirthPlace, value => overlay.ClearBaseBirthPlace = value, value => overlay.BirthPlace = value);
                    EditOptionalRef(performer_edit.DeathPlace, value => overlay.ClearBaseDeathPlace = value, value => overlay.DeathPlace = value);
                    EditOptionalRef(performer_edit.Country, value => overlay.ClearBaseCountry = value, value => overlay.Country = value);
                    EditOptionalRef(performer_edit.BirthDate, value => overlay.ClearBaseBirthDate = value, value => overlay.BirthDate = value == null ? null : new DateTime(value));
                    EditOptionalRef(performer_edit.DeathDate, value => overlay.ClearBaseDeathDate = value, value => overlay.DeathDate = value == null ? null : new DateTime(value));
                    // Years active are stored as a list although the edit carries a single range.
                    // A null range yields an empty list; a range from 1965 to 1980 yields a
                    // one-element list with StartYear 1965 and EndYear 1980.
                    EditOptionalRef(performer_edit.YearsActive, value => overlay.ClearBaseYearsActive = value, value => overlay.YearsActive = value == null ? new List<Eldelin.Msg.Metadata.YearRange>() : new List<Eldelin.Msg.Metadata.YearRange> { new Eldelin.Msg.Metadata.YearRange { StartYear = value.StartYear, EndYear = value.EndYear } });
                    EditList(performer_edit.Images, value => overlay.ClearBaseImageIds = value, overlay.AddImageIds, overlay.RemoveImageIds);
                    EditOptionalRef(performer_edit.MainImage, value => overlay.ClearBaseMainImageId = value, value => overlay.MainImageId = ((Image?)value)?.ImageId);
                    EditList(performer_edit.Relationships, value => overlay.ClearBaseRelationships = value, overlay.AddRelationships, overlay.RemoveRelationships);
                    EditList(performer_edit.RelatedUrls, value => overlay.ClearBaseRelatedUrls = value, overlay.AddRelatedUrls, overlay.RemoveRelatedUrls);
                    EditList(performer_edit.Genres, value => overlay.ClearBaseGenres = value, overlay.AddGenres, overlay.RemoveGenres);
                    EditList(performer_edit.AlsoKnownAs, value => overlay.ClearBaseAlsoKnownAs = value, overlay.AddAlsoKnownAs, overlay.RemoveAlsoKnownAs);

                    // A failed performer create returns before anything from albums onward is
                    // written, including the albums built above.
                    if (_IsCreate(performer_edit.PerformerId) && !ValidateCreate(overlay))
                    {
                        cb_result(new Result(Status.InvalidArgument, "validation failed on performer create. this indicates a client bug. check the logs for details"));
                        return;
                    }
                    performer_overlays.Add(overlay);
                }

                foreach (var work_edit in edit.Works)
                {
                    MusicDb.WorkOverlay overlay;
                    // Uses the same three-way choice as albums and performers.
                    if (_IsCreate(work_edit.WorkId))
                        overlay = new MusicDb.WorkOverlay { WorkId = _GetRealSooidForEdit(work_edit.WorkId) };
                    else
                    {
                        if (!_library.Database.TryGetValue(TinySooid.Get(work_edit.WorkId), out overlay, true))
                            overlay = new MusicDb.WorkOverlay { WorkId = TinySooid.Get(work_edit.WorkId) };
                        else
                            overlay = (MusicDb.WorkOverlay)overlay.Clone();
                    }

                    // Marks every work field that the helpers below edit.
                    if (work_edit.ClearMetadataEdits)
                    {
                        work_edit.Composers.ClearEdits = true;
                        work_edit.Title.ClearEdits = true;
                        work_edit.Type.ClearEdits = true;
                        work_edit.Period.ClearEdits = true;
                        work_edit.Form.ClearEdits = true;
                        work_edit.CompositionStartDate.ClearEdits = true;
                        work_edit.CompositionEndDate.ClearEdits = true;
                        work_edit.Description.ClearEdits = true;
                        work_edit.CatalogNumbers.ClearEdits = true;
                        work_edit.Instrumentation.ClearEdits = true;
                    }

                    EditPerformerList(work_edit.Composers, value => overlay.ClearBaseComposerIds = value, overlay.AddComposerIds, overlay.RemoveComposerIds);
                    EditRequiredRef(work_edit.Title, value => overlay.Title = value);
                    EditOptionalRef(work_edit.Type, value => overlay.ClearBaseType = value, value => overlay.Type = value);
                    EditOptionalRef(work_edit.Period, value => overlay.ClearBasePeriod = value, value => overlay.Period = value);
                    EditOptionalRef(work_edit.Form, value => overlay.ClearBaseForm = value, value => overlay.Form = value);
                    EditOptionalRef(work_edit.CompositionStartDate, value => overlay.ClearBaseCompositionStartDate = value, value => overlay.CompositionStartDate = value == null ? null : new DateTime(value));
                    EditOptionalRef(work_edit.CompositionEndDate, value => overlay.ClearBaseCompositionEndDate = value, value => overlay.CompositionEndDate = value == null ? null : new DateTime(value));
                    // Description and instrumentation are converted by ToMETAMSG and ToMusicDb
                    // into the forms stored on the overlay.
                    EditOptionalRef(work_edit.Description, value => overlay.ClearBaseDescription = value, value => overlay.Description = value.ToMETAMSG());
                    EditList(work_edit.CatalogNumbers, value => overlay.ClearBaseCatalogNumbers = value, overlay.AddCatalogNumbers, overlay.RemoveCatalogNumbers);
                    EditOptionalRef(work_edit.Instrumentation, value => overlay.ClearBaseInstrumentation = value, value => overlay.Instrumentation = value.ToMusicDb());

                    // A failed work create stops the edit before the apply phase, like the earlier
                    // loops.
                    if (_IsCreate(work_edit.WorkId) && !ValidateCreate(overlay))
                    {
                        cb_result(new Result(Status.InvalidArgument, "validation failed on work create. this indicates a client bug. check the logs for details"));
                        return;
                    }
                    work_overlays.Add(overlay);
                }

                foreach (var performance_edit in edit.Performances)
                {
                    MusicDb.PerformanceOverlay overlay;
                    // Uses the same three-way choice as the other entity kinds.
                    if (_IsCreate(performance_edit.PerformanceId))
                        overlay = new MusicDb.PerformanceOverlay { PerformanceId = _GetRealSooidForEdit(performance_edit.PerformanceId) };
                    else
                    {
                        if (!_library.Database.TryGetValue(TinySooid.Get(performance_edit.PerformanceId), out overlay, true))
                            overlay = new MusicDb.PerformanceOverlay { PerformanceId = TinySooid.Get(performance_edit.PerformanceId) };
                        else
                            overlay = (MusicDb.PerformanceOverlay)overlay.Clone();
                    }

                    if (performance_edit.ClearMetadataEdits)
                    {
                        performance_edit.Work.ClearEdits = true;
                    }

                    // The work reference is passed through _GetRealSooidForEdit, the same mapping
                    // applied to created ids at the top of each loop.
                    EditRequiredVal(performance_edit.Work, value => overlay.WorkId = _GetRealSooidForEdit(value));

                    if (_IsCreate(performance_edit.PerformanceId) && !ValidateCreate(overlay))
                    {
                        cb_result(new Result(Status.InvalidArgument, "validation failed on performance create. this indicates a client bug. check the logs for details"));
                        return;
                    }
                    performance_overlays.Add(overlay);
                }

                foreach (var track_edit in edit.Tracks)
                {
                    MusicDb.TrackOverlay track_overlay;
                    // A track edit targets either every track of TracksFromAlbumId or just
                    // TrackId. If that album is not found, the target list is empty and the edit
                    // applies to nothing. Example: an album with 12 tracks expands one edit into
                    // 12 overlays.
                    IEnumerable<long> target_track_ids = track_edit.TracksFromAlbumId is not null
                        ? _library.GetAlbumById(track_edit.TracksFromAlbumId.Value, false, false)?.Tracks.Select(x => x.TrackId).ToList() ?? (IEnumerable<long>)Array.Empty<long>()
                        : new List<long> { track_edit.TrackId };
                    // Each target gets its own overlay, cloned from the stored one when present.
                    // All targets read the same track_edit, so every field set on it applies to
                    // each of them.
                    foreach (var target_track_id in target_track_ids)
                    {
                        // Tracks are created only by files, not by this edit, so there is no
                        // _IsCreate branch here; an unknown id simply gets a blank overlay.
                        if (!_library.Database.TryGetValue(TinySooid.Get(target_track_id), out track_overlay, true))
                            track_overlay = new MusicDb.TrackOverlay { TrackId = TinySooid.Get(target_track_id) };
                        else
                            track_overlay = (MusicDb.TrackOverlay)track_overlay.Clone();

                        // Marks the listed fields; repeating this for each target only sets the
                        // same flags again. ImportDate is not listed, so its edit survives the
                        // flag.
                        if (track_edit.ClearMetadataEdits)
                        {
                            track_edit.Performance.ClearEdits = true;
                            track_edit.Title.ClearEdits = true;
                            track_edit.TrackNumber.ClearEdits = true;
                            track_edit.MediaNumber.ClearEdits = true;
                            track_edit.ContainsExplicitContent.ClearEdits = true;
                            track_edit.Credits.ClearEdits = true;
                            track_edit.IsLive.ClearEdits = true;
                            track_edit.PerformanceLocation.ClearEdits = true;
                            track_edit.PerformanceStartDate.ClearEdits = true;
                            track_edit.PerformanceEndDate.ClearEdits = true;
                        }

                        // An import date from file timestamps is used only for a local track with
                        // stored lite data; otherwise nothing changes. The stored time is read as
                        // UTC ticks, converted to local time, and written into track_edit so that
                        // EditRequiredVal below picks it up.
                        if (track_edit.SetImportDateToFileModificationTime)
                        {
                            var track = _library.GetTrackById(target_track_id, false, false);
                            if (track is not null && track.IsLocal && _library.Database.TryGetValue(target_track_id, out TrackLiteData track_lite))
                            {
                                track_edit.ImportDate.ClearEdits = true;
                                track_edit.ImportDate.EditValue = new System.DateTime(track_lite.ModificationTime, DateTimeKind.Utc).ToLocalTime();
                            }
                        }

                        // This runs after the modification-time branch, so when both flags are set
                        // the creation time is the one that remains.
                        if (track_edit.SetImportDateToFileCreationTime)
                        {
                            var track = _library.GetTrackById(target_track_id, false, false);
                            if (track is not null && track.IsLocal && _library.Database.TryGetValue(target_track_id, out TrackLiteData track_lite))
                            {
                                track_edit.ImportDate.ClearEdits = true;
                                track_edit.ImportDate.EditValue = new System.DateTime(track_lite.CreationTime, DateTimeKind.Utc).ToLocalTime();
                            }
                        }

                        // Clearing the album edit drops both the clump override and the recorded
                        // source metadata album. It runs before the set branch, so an edit that
                        // both clears and sets starts from an empty source and re-derives it.
                        if (track_edit.AlbumId.ClearEdits)
                        {
                            track_overlay.ClumpIdOverride = null;
                            track_overlay.SourceMetadataAlbumId = null;
                        }
                        if (track_edit.AlbumId.EditValue is not null)
                        {
                            // Pins the track to the target album by storing the GuidData of the id
                            // that _GetRealSooidForEdit returns.
                            track_overlay.ClumpIdOverride = _GetRealSooidForEdit(track_edit.AlbumId.EditValue.Value).GuidData;
                            // The source metadata album is recorded only when none is set yet; it
                            // is then copied from the metadata album of the track's current album.
                            // A track whose album has no metadata link keeps null.
                            if (track_overlay.SourceMetadataAlbumId is null)
                            {
                                var album = _library.GetTrackById(target_track_id, false, false)?.Album;
                                if (album is not null && _library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out MusicDb.LocalAlbum album_overlay, true))
                                {
                                    if (album_overlay.MetadataAlbumId is not null)
                                    {
                                        track_overlay.SourceMetadataAlbumId = album_overlay.MetadataAlbumId;
                                    }
                                }
                            }
                        }
                        // As with the album link, the explicit null fills the prefer-local slot.
                        EditOptionalVal(track_edit.MetadataTrackId, value => track_overlay.ClearBaseMetadataTrackId = value, value => track_overlay.MetadataTrackId = TinySooid.Get(value), null);
                        // The performance reference goes through the same id mapping as created
                        // ids.
                        EditOptionalVal(track_edit.Performance, value => track_overlay.ClearBasePerformanceId = value, value => track_overlay.PerformanceId = _GetRealSooidForEdit(value));
                        EditRequiredRef(track_edit.Title, value => track_overlay.Title = value, value => track_overlay.PreferLocalTitle = value);
                        EditRequiredVal(track_edit.TrackNumber, value => track_overlay.TrackNumber = value, value => track_overlay.PreferLocalTrackNumber = value);
                        EditRequiredVal(track_edit.MediaNumber, value => track_overlay.MediaNumber = value, value => track_overlay.PreferLocalMediaNumber = value);
                        EditRequiredVal(track_edit.ImportDate, value => track_overlay.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(value) );
                        EditOptionalVal(track_edit.IsPick, value => track_overlay.ClearBaseIsPick = value, value => track_overlay.IsPick = value);
                        EditOptionalVal(track_edit.ContainsExplicitContent, value => track_overlay.ClearBaseContainsExplicitContent = value, value => track_overlay.ContainsExplicitContent = value);
                        EditList(track_edit.Credits, value => track_overlay.ClearBaseCredits = value, track_overlay.AddCredits, track_overlay.RemoveCredits);
                        EditOptionalVal(track_edit.IsUserHidden, value => { }, value => track_overlay.IsUserHidden = value);
                        // IsLive passes a prefer-local setter as its fourth argument.
                        EditOptionalVal(track_edit.IsLive, value => track_overlay.ClearBaseIsLive = value, value => track_overlay.IsLive = value, value => track_overlay.PreferLocalIsLive = value);
                        EditOptionalRef(track_edit.PerformanceLocation, value => track_overlay.ClearBasePerformanceLocation = value, value => track_overlay.PerformanceLocation = value, value => track_overlay.PreferLocalPerformanceLocation = value);
                        EditOptionalRef(track_edit.PerformanceStartDate, value => track_overlay.ClearBasePerformanceStartDate = value, value => track_overlay.PerformanceStartDate = value == null ? null : new DateTime(value), value => track_overlay.PreferLocalPerformanceStartDate = value);
                        EditOptionalRef(track_edit.PerformanceEndDate, value => track_overlay.ClearBasePerformanceEndDate = value, value => track_overlay.PerformanceEndDate = value == null ? null : new DateTime(value), value => track_overlay.PreferLocalPerformanceEndDate = value);
                        // Overlays are appended per target. If edit.Tracks names a track twice,
                        // both overlays stay in the list and are applied in order.
                        track_overlays.Add(track_overlay);
                    }
                }

                // For each album touched by the edit, every current track gets its ClumpIdOverride
                // set to that album's id. An overlay already built for the track is reused, so its
                // field edits are kept; otherwise one is cloned from the store or created blank
                // and appended. An album whose lookup returns null is skipped.
                foreach (var album_id in dirty_album_ids)
                {
                    var album = _library.GetAlbumById(album_id, false, false);
                    if (album is not null)
                    {
                        var clump_id = TinySooid.Get(album_id);
                        foreach (var track in album.Tracks)
                        {
                            // Takes the first overlay matching the TrackId, so when a track has
                            // duplicate overlays only that one receives the override.
                            var clump_id_override_track_overlay = track_overlays.FirstOrDefault(x => x.TrackId == TinySooid.Get(track.TrackId));
                            if (clump_id_override_track_overlay is null)
                            {
                                if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out clump_id_override_track_overlay, true))
                                    track_overlays.Add(clump_id_override_track_overlay = (MusicDb.TrackOverlay)clump_id_override_track_overlay.Clone());
                                else
                                {
                                    clump_id_override_track_overlay = new MusicDb.TrackOverlay { TrackId = TinySooid.Get(track.TrackId) };
                                    track_overlays.Add(clump_id_override_track_overlay);
                                }
                            }
                            clump_id_override_track_overlay.ClumpIdOverride = clump_id.GuidData;
                        }
                    }
                }

                // Albums are written before any track overlay.
                foreach (var album_overlay in album_overlays)
                {
                    // Only the overlay argument is supplied; the first two are null.
                    _library.UpdateAlbum(null, null, album_overlay);

                    // invalidates clump version and effective compute key on all tracks of the album
                    var album = _library.GetAlbumById(TinySooid.Get(album_overlay.AlbumId), false, false);
                    if (album is not null)
                    {
                        foreach (var track in album.Tracks)
                        {
                            // Tracks without a stored LocalTrack are skipped. The reset is made on
                            // a clone and written back with no track overlay.
                            if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out MusicDb.LocalTrack track_overlay, true))
                            {
                                track_overlay = (MusicDb.LocalTrack)track_overlay.Clone();
                                track_overlay.ClumpingVersion = 0;
                                track_overlay.EffectiveComputeVersion = null;
                                track_overlay.EffectiveComputeHash = null;
                                _library.UpdateTrack(track_overlay, null, null);
                            }
                        }
                    }
                }

                // Each collected track overlay is written together with a clone of the stored
                // LocalTrack whose ClumpingVersion is reset to 0. An overlay whose id has no
                // stored LocalTrack, including the blank ones created above, is not written by
                // this loop.
                foreach (var track_overlay in track_overlays)
                {
                    if (_library.Database.TryGetValue(track_overlay.TrackId, out MusicDb.LocalTrack old, true))
                    {
                        old = (MusicDb.LocalTrack)old.Clone();
                        old.ClumpingVersion = 0;
                        _library.UpdateTrack(old, null, track_overlay);
                    }
                }

                // Performers are the only kind whose update call passes a true flag.
                foreach (var performer_overlay in performer_overlays)
                    _library.UpdatePerformer(null, null, performer_overlay, true);

                foreach (var work_overlay in work_overlays)
                    _library.UpdateWork(null, null, work_overlay);

                foreach (var performance_overlay in performance_overlays)
                    _library.UpdatePerformance(null, null, performance_overlay);

                // Runs after all writes; an id whose album lookup returns null is skipped.
                foreach (var metadata_album_id in recently_edited_metadata_album_ids)
                {
                    var album = _library.GetAlbumById(metadata_album_id, false, false);
                    if (album is not null)
                        _library.AdditionalImages.AddAlbumImmediate(album);
                }

                // Disc resolution starts per album after the writes. Its return value is not
                // awaited here, and cb_result does not wait on it.
                foreach (var (catalog_id, linked_media_ids) in disc_resolution_data)
                {
                    var album = _library.GetAlbumById(catalog_id, false, false);
                    if (album is not null)
                        DiscEnrichment.ResolveDiscMemberIdsAsync(_library.State.Metadata, _library, album, linked_media_ids);
                }

                // Each report is wrapped on its own: a failure is logged as a warning and neither
                // stops the other reports nor changes the result.
                foreach (var analytics_event in analytics_events)
                {
                    try { EventManager.Instance.Report(analytics_event); }
                    catch (Exception e) { Log.WriteWarning($"[music/edit] could not report a disc identification: {e.Message}"); }
                }

                // Reached only when every create validated and no build or write step threw.
                cb_result(Status.Success);
            }
            catch (Exception e)
            {
                // An exception in the build or apply phase ends up here. Writes made before it
                // stay in place, and the full exception text is returned to the caller as an
                // UnexpectedError.
                Eldelin.Debug.WriteWarning($"[music/edit] error in edit: {e}");
                cb_result(new Result(Status.UnexpectedError, e.ToString()));
            }
        }
    }
}

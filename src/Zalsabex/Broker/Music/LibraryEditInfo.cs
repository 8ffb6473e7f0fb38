/*
 * Builds the layered edit views for albums, tracks, works, performances, performers and genres.
 * Each Compute overload except the genre one loads the stored record from library.Database,
 * throwing InvalidOperationException when it is absent, and uses an empty overlay when the record
 * has none. It then fills every field of the returned edit-info object from up to four sources:
 * local file tags, metadata, the base value and the user's overlay edit. It also sets clear-base
 * and prefer-local flags, the current resolved value, and the Has*Layer flags marking which layers
 * exist. Private helpers turn stored ids into library objects, dropping ids that resolve to
 * nothing, and pick localized text by language preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex;
using MusicDb;

namespace Zalsabex.Broker.Music {
	/// <summary>
	/// LibraryEditInfo class.
	/// Used to get editable information about an item.
	/// </summary>
    public static class LibraryEditInfo {
        /// <summary>
        /// Builds the edit view for one album. Scalar fields get local, metadata, base and edit
        /// layers plus the resolved Value. List fields get metadata and base lists plus the
        /// overlay's add and remove lists. languagePreferences may be null or empty;
        /// GetLocalizedText then returns null, and titles and artists fall back to the plain
        /// metadata or base strings.
        /// </summary>
        public static AlbumEditInfo Compute(Library library, LibraryAlbum album, IList<string> languagePreferences = null) {
            AlbumData data;
            // The album must exist in the database. A missing record throws
            // InvalidOperationException with no message instead of producing a partial view. The
            // extra true argument is also passed by the work, performance and performer lookups,
            // but not by the track lookup.
            if(!library.Database.TryGetValue(album.AlbumId, out data, true))
                throw new InvalidOperationException();

            // Substituting an empty overlay lets every overlay read below run without null checks.
            // An album the user never edited then reports null edit values, and through the ??
            // false defaults, clear-base flags of false.
            var overlay = data.Overlay ?? new AlbumOverlay();
            // md is null for albums without a metadata record, and every metadata layer below
            // checks it.
            var md = data.Metadata;
            // metadata is the metadata's user-data object only when that object is a
            // MetadataAlbumUserData; otherwise it is null. It is used only for the cover image in
            // the Images and MainImage layers.
            var metadata = md == null ? null : md.UserData as MetadataAlbumUserData;
            var basedata = data.BaseData;

            var rv = new AlbumEditInfo();

            rv.Album = album;

            rv.Title.LocalValue = data.Local.LocalMetadata.Title;
            rv.Title.HasLocalLayer = true;
            // The metadata title prefers a localization chosen by languagePreferences and falls
            // back to md.Title. With no metadata record the layer value is null, while
            // HasMetadataLayer is still set true.
            rv.Title.MetadataValue = md == null ? null : GetLocalizedText(library, md.LocalizedTitle.ConvertLocalizedTextToApi("albumTitle"), languagePreferences) ?? md.Title;
            rv.Title.HasMetadataLayer = true;
            // The base localized title is already an API lookup, so unlike the metadata layer it
            // needs no ConvertLocalizedTextToApi step before the language pick.
            rv.Title.BaseValue = GetLocalizedText(library, basedata.LocalizedTitle, languagePreferences) ?? basedata.Title;
            // BasePreferLocalValue carries the library-wide default from settings, and
            // PreferLocalValue carries the per-album overlay choice. This lets the editor show
            // both the inherited and the overridden preference.
            rv.Title.BasePreferLocalValue = library.Settings.AlbumPreferLocalTitle;
            rv.Title.PreferLocalValue = overlay.PreferLocalTitle;
            rv.Title.EditValue = overlay.Title;
            rv.Title.HasEditLayer = true;
            rv.Title.Value = data.Title;

            rv.PerformedBy.LocalValue = data.Local.LocalMetadata.PerformedBy;
            rv.PerformedBy.HasLocalLayer = true;
            // Passing true asks GetLocalizedText for the chosen localization's sort key when it
            // has one. The artist layers can therefore carry a sort form instead of display text,
            // falling back to Text and then to md.PerformedBy.
            rv.PerformedBy.MetadataValue = md == null ? null : GetLocalizedText(library, md.LocalizedAlbumArtist.ConvertLocalizedTextToApi("albumArtist"), languagePreferences, true) ?? md.PerformedBy;
            rv.PerformedBy.HasMetadataLayer = true;
            rv.PerformedBy.BaseValue = GetLocalizedText(library, basedata.LocalizedPerformedBy, languagePreferences, true) ?? basedata.PerformedBy;
            rv.PerformedBy.BasePreferLocalValue = library.Settings.AlbumPreferLocalPerformedBy;
            rv.PerformedBy.PreferLocalValue = overlay.PreferLocalPerformedBy;
            rv.PerformedBy.EditValue = overlay.PerformedBy;
            rv.PerformedBy.HasEditLayer = true;
            rv.PerformedBy.Value = data.PerformedBy;

            rv.MetadataAlbumId.BaseValue = basedata.MetadataAlbumId;
            // Overlay clear-base flags are nullable. An unset flag is reported as false, meaning
            // the base value is kept. The same ?? false pattern is used for every clear-base flag
            // below.
            rv.MetadataAlbumId.ClearBaseValue = overlay.ClearBaseMetadataAlbumId ?? false;
            // The overlay's metadata album id is converted with TinySooid.Get into the form the
            // edit layer holds; the base and current values are already stored in that form.
            rv.MetadataAlbumId.EditValue = TinySooid.Get(overlay.MetadataAlbumId);
            rv.MetadataAlbumId.HasEditLayer = true;
            rv.MetadataAlbumId.Value = data.MetadataAlbumId;

            // Each date layer is converted to NullDate only when its source value exists;
            // otherwise the layer is null. Both release-date fields follow this pattern for their
            // local, metadata and edit layers.
            rv.OriginalReleaseDate.LocalValue = data.Local.LocalMetadata.OriginalReleaseDate != null ? data.Local.LocalMetadata.OriginalReleaseDate.ToNullDate() : null;
            rv.OriginalReleaseDate.HasLocalLayer = true;
            rv.OriginalReleaseDate.BasePreferLocalValue = library.Settings.AlbumPreferLocalOriginalReleaseDate;
            rv.OriginalReleaseDate.PreferLocalValue = overlay.PreferLocalOriginalReleaseDate;
            rv.OriginalReleaseDate.MetadataValue = md != null && md.OriginalReleaseDate != null ? md.OriginalReleaseDate.ToNullDate() : null;
            rv.OriginalReleaseDate.HasMetadataLayer = true;
            rv.OriginalReleaseDate.BaseValue = basedata.OriginalReleaseDate.ToNullDate();
            rv.OriginalReleaseDate.ClearBaseValue = overlay.ClearBaseOriginalReleaseDate ?? false;
            rv.OriginalReleaseDate.EditValue = overlay.OriginalReleaseDate != null ? overlay.OriginalReleaseDate.ToNullDate() : null;
            rv.OriginalReleaseDate.HasEditLayer = true;
            rv.OriginalReleaseDate.Value = data.OriginalReleaseDate.ToNullDate();

            rv.ReleaseDate.LocalValue = data.Local.LocalMetadata.Date != null ? data.Local.LocalMetadata.Date.ToNullDate() : null;
            rv.ReleaseDate.HasLocalLayer = true;
            rv.ReleaseDate.BasePreferLocalValue = library.Settings.AlbumPreferLocalReleaseDate;
            rv.ReleaseDate.PreferLocalValue = overlay.PreferLocalReleaseDate;
            rv.ReleaseDate.MetadataValue = md != null && md.ReleaseDate != null ? md.ReleaseDate.ToNullDate() : null;
            rv.ReleaseDate.HasMetadataLayer = true;
            rv.ReleaseDate.BaseValue = basedata.ReleaseDate.ToNullDate();
            rv.ReleaseDate.ClearBaseValue = overlay.ClearBaseReleaseDate ?? false;
            rv.ReleaseDate.EditValue = overlay.ReleaseDate != null ? overlay.ReleaseDate.ToNullDate() : null;
            rv.ReleaseDate.HasEditLayer = true;
            rv.ReleaseDate.Value = data.ReleaseDate.ToNullDate();

            // Recording dates have no local-tag layer, so only metadata, base and edit layers are
            // filled, with no prefer-local flags.
            rv.RecordingStartDate.MetadataValue = md != null && md.RecordingStartDate != null ? md.RecordingStartDate.ToNullDate() : null;
            rv.RecordingStartDate.HasMetadataLayer = true;
            rv.RecordingStartDate.BaseValue = basedata.RecordingStartDate.ToNullDate();
            rv.RecordingStartDate.ClearBaseValue = overlay.ClearBaseRecordingStartDate ?? false;
            rv.RecordingStartDate.EditValue = overlay.RecordingStartDate != null ? overlay.RecordingStartDate.ToNullDate() : null;
            rv.RecordingStartDate.HasEditLayer = true;
            rv.RecordingStartDate.Value = data.RecordingStartDate.ToNullDate();

            rv.RecordingEndDate.MetadataValue = md != null && md.RecordingEndDate != null ? md.RecordingEndDate.ToNullDate() : null;
            rv.RecordingEndDate.HasMetadataLayer = true;
            rv.RecordingEndDate.BaseValue = basedata.RecordingEndDate.ToNullDate();
            rv.RecordingEndDate.ClearBaseValue = overlay.ClearBaseRecordingEndDate ?? false;
            rv.RecordingEndDate.EditValue = overlay.RecordingEndDate != null ? overlay.RecordingEndDate.ToNullDate() : null;
            rv.RecordingEndDate.HasEditLayer = true;
            rv.RecordingEndDate.Value = data.RecordingEndDate.ToNullDate();

            // With no metadata record the property is assigned its own current value, keeping
            // whatever the freshly constructed edit info holds. The same self-assignment pattern
            // recurs for the other metadata layers below.
            rv.MainPerformers.MetadataValues = md != null ? GetPerformerLiteList(library, md.AllMainPerformerIds) :
                rv.MainPerformers.MetadataValues;
            // Local tag performers are exposed only when the metadata layer is empty. Example:
            // metadata lists no main performers and the file tags name two performer ids, so
            // LocalValues holds those two (if both resolve). With any metadata performers,
            // LocalValues is left as constructed.
            if(rv.MainPerformers.MetadataValues.Count == 0)
                rv.MainPerformers.LocalValues = GetPerformerLiteList(library, data.Local.LocalMetadata.MainPerformerIds);
            rv.MainPerformers.HasMetadataLayer = true;
            // Every id list goes through GetPerformerLiteList, which drops ids that no longer
            // resolve to a performer. These lists can therefore be shorter than the stored id
            // lists.
            rv.MainPerformers.BaseValues = GetPerformerLiteList(library, basedata.MainPerformerIds);
            rv.MainPerformers.ClearBaseValues = overlay.ClearBaseMainPerformerIds ?? false;
            rv.MainPerformers.AddValues = GetPerformerLiteList(library, overlay.AddMainPerformerIds);
            rv.MainPerformers.RemoveValues = GetPerformerLiteList(library, overlay.RemoveMainPerformerIds);
            rv.MainPerformers.HasEditLayer = true;
            rv.MainPerformers.Values = GetPerformerLiteList(library, data.MainPerformerIds);

            // Credits pass through GetCreditList, which drops any credit the library's
            // TryGetCredit cannot resolve, in every layer alike.
            rv.Credits.MetadataValues = md != null ? GetCreditList(library, md.Credits) : rv.Credits.MetadataValues;
            rv.Credits.HasMetadataLayer = true;
            rv.Credits.BaseValues = GetCreditList(library, basedata.Credits);
            rv.Credits.ClearBaseValues = overlay.ClearBaseCredits ?? false;
            rv.Credits.AddValues = GetCreditList(library, overlay.AddCredits);
            rv.Credits.RemoveValues = GetCreditList(library, overlay.RemoveCredits);
            rv.Credits.HasEditLayer = true;
            rv.Credits.Values = GetCreditList(library, data.Credits);

            // The flag layers below (explicit content, compilation, live, bootleg, pick) share one
            // shape: metadata value when present, base value, nullable clear flag defaulting to
            // false, overlay edit, and resolved value.
            rv.ContainsExplicitContent.MetadataValue = md == null ? rv.ContainsExplicitContent.MetadataValue : md.ContainsExplicitContent;
            rv.ContainsExplicitContent.HasMetadataLayer = true;
            rv.ContainsExplicitContent.BaseValue = basedata.ContainsExplicitContent;
            rv.ContainsExplicitContent.ClearBaseValue = overlay.ClearBaseContainsExplicitContent ?? false;
            rv.ContainsExplicitContent.EditValue = overlay.ContainsExplicitContent;
            rv.ContainsExplicitContent.HasEditLayer = true;
            rv.ContainsExplicitContent.Value = data.ContainsExplicitContent;

            rv.IsCompilation.MetadataValue = md == null ? rv.IsCompilation.MetadataValue : md.IsCompilation;
            rv.IsCompilation.HasMetadataLayer = true;
            rv.IsCompilation.BaseValue = basedata.IsCompilation;
            rv.IsCompilation.ClearBaseValue = overlay.ClearBaseIsCompilation ?? false;
            rv.IsCompilation.EditValue = overlay.IsCompilation;
            rv.IsCompilation.HasEditLayer = true;
            rv.IsCompilation.Value = data.IsCompilation;

            rv.IsLive.MetadataValue = md == null ? rv.IsLive.MetadataValue : md.IsLive;
            rv.IsLive.HasMetadataLayer = true;
            rv.IsLive.BaseValue = basedata.IsLive;
            rv.IsLive.ClearBaseValue = overlay.ClearBaseIsLive ?? false;
            rv.IsLive.EditValue = overlay.IsLive;
            rv.IsLive.HasEditLayer = true;
            rv.IsLive.Value = data.IsLive;

            rv.IsBootleg.MetadataValue = md == null ? rv.IsBootleg.MetadataValue : md.IsBootleg;
            rv.IsBootleg.HasMetadataLayer = true;
            rv.IsBootleg.BaseValue = basedata.IsBootleg;
            rv.IsBootleg.ClearBaseValue = overlay.ClearBaseIsBootleg ?? false;
            rv.IsBootleg.EditValue = overlay.IsBootleg;
            rv.IsBootleg.HasEditLayer = true;
            rv.IsBootleg.Value = data.IsBootleg;

            rv.IsPick.MetadataValue = md == null ? rv.IsPick.MetadataValue : md.IsPick;
            rv.IsPick.HasMetadataLayer = true;
            rv.IsPick.BaseValue = basedata.IsPick;
            rv.IsPick.ClearBaseValue = overlay.ClearBaseIsPick ?? false;
            rv.IsPick.EditValue = overlay.IsPick;
            rv.IsPick.HasEditLayer = true;
            rv.IsPick.Value = data.IsPick;

            // Metadata and overlay types are stored in the database enum and converted with ToApi.
            // The explicit nullable cast is needed so both branches of the conditional share the
            // type Api.AlbumType?.
            rv.Type.MetadataValue = md == null ? rv.Type.MetadataValue : md.Type.ToApi();
            rv.Type.HasMetadataLayer = true;
            rv.Type.BaseValue = basedata.Type;
            rv.Type.ClearBaseValue = overlay.ClearBaseType ?? false;
            rv.Type.EditValue = overlay.Type.HasValue ? overlay.Type.Value.ToApi() : (Api.AlbumType?)null;
            rv.Type.HasEditLayer = true;
            rv.Type.Value = data.Type;

            rv.Rating.MetadataValue = md == null ? rv.Rating.MetadataValue : md.Rating;
            rv.Rating.HasMetadataLayer = true;
            rv.Rating.BaseValue = basedata.Rating;
            rv.Rating.ClearBaseValue = overlay.ClearBaseRating ?? false;
            rv.Rating.EditValue = overlay.Rating;
            rv.Rating.HasEditLayer = true;
            rv.Rating.Value = data.Rating;

            // Local and metadata genres stay separate layers. The base list is their plain
            // concatenation, while Values de-duplicates. Example: if basedata holds local [Rock]
            // and metadata [Rock, Jazz], BaseValues is [Rock, Rock, Jazz]; the same lists in data
            // give Values [Rock, Jazz].
            rv.Genres.LocalValues = basedata.LocalGenres;
            rv.Genres.HasLocalLayer = true;
            rv.Genres.MetadataValues = basedata.MetadataGenres;
            rv.Genres.HasMetadataLayer = true;
            rv.Genres.BaseValues = basedata.LocalGenres.Concat(basedata.MetadataGenres).ToArray();
            rv.Genres.ClearBaseValues = overlay.ClearBaseGenres ?? false;
            // Genre add and remove lists are the overlay's strings as stored, with no lookup,
            // unlike the id-based lists above.
            rv.Genres.AddValues = overlay.AddGenres;
            rv.Genres.RemoveValues = overlay.RemoveGenres;
            rv.Genres.HasEditLayer = true;
            rv.Genres.Values = data.LocalGenres.Concat(data.MetadataGenres).Distinct().ToArray();

            // The metadata image layer is at most the single cover image, and only when the
            // album's user data carries a CoverId.
            rv.Images.MetadataValues = metadata != null && metadata.CoverId != null ? 
                GetImageList(library, new long[] { metadata.CoverId.Value }) : rv.Images.MetadataValues;
            rv.Images.HasMetadataLayer = true;
            // Base images are the album's own stored image ids followed by every image attached to
            // its tracks. Distinct applies to the track images only. GetImageList drops ids the
            // image store cannot resolve.
            rv.Images.BaseValues = GetImageList(library, basedata.ImageIds)
                                    .Concat(album.Tracks.SelectMany(x => (IEnumerable<Image>)x.Images).Distinct().Select<Image, Api.Image>(x => x))
                                    .ToList();
            rv.Images.ClearBaseValues = overlay.ClearBaseImageIds ?? false;
            rv.Images.AddValues = GetImageList(library, overlay.AddImageIds);
            rv.Images.RemoveValues = GetImageList(library, overlay.RemoveImageIds);
            rv.Images.HasEditLayer = true;
            // Current images start from data.ImageIds and then add track images, skipping any
            // whose ImageId appears in data.RemoveImageIds. A removed track image therefore
            // disappears from Values but remains in BaseValues.
            rv.Images.Values = GetImageList(library, data.ImageIds)
                                    .Concat(album.Tracks.SelectMany(x => x.Images)
                                                        .Where(x => !data.RemoveImageIds.Contains(x.ImageId))
                                                        .Distinct()
                                                        .Select<Image, Api.Image>(x => x))
                                    .ToList();

            // The metadata main image is the cover from the user data. Local, base and
            // base-preference values come from the album's own main-image getters.
            rv.MainImage.MetadataValue = metadata == null || metadata.CoverId == null ? rv.MainImage.MetadataValue : GetImage(library, metadata.CoverId.Value);
            rv.MainImage.HasMetadataLayer = true;
            rv.MainImage.LocalValue = album.GetLocalMainImage();
            rv.MainImage.HasLocalLayer = true;
            rv.MainImage.BaseValue = album.GetDefaultMainImage();
            rv.MainImage.ClearBaseValue = overlay.ClearBaseMainImageId ?? false;
            rv.MainImage.BasePreferLocalValue = album.GetMainImageBasePreferLocalValue();
            // PreferLocalValue is resolved in order, first match wins. An overlay clear flag of
            // true gives null. An explicit overlay choice is used as is. Otherwise the settings
            // string "local" gives true, "metadata" gives false, and any other setting gives null.
            // Example: no overlay choice with the setting "metadata" yields false.
            if(overlay.ClearBasePreferLocalMainImage == true)
                rv.MainImage.PreferLocalValue = null;
            else if(overlay.PreferLocalMainImage != null)
                rv.MainImage.PreferLocalValue = overlay.PreferLocalMainImage.Value;
            else if(library.Settings.AlbumPreferLocalMainImage == "local")
                rv.MainImage.PreferLocalValue = true;
            else if(library.Settings.AlbumPreferLocalMainImage == "metadata")
                rv.MainImage.PreferLocalValue = false;
            else
                rv.MainImage.PreferLocalValue = null;
            // GetImage returns null for a null id, so an album with no chosen main image has a
            // null edit value rather than an error.
            rv.MainImage.EditValue = GetImage(library, overlay.MainImageId);
            rv.MainImage.HasEditLayer = true;
            rv.MainImage.Value = GetImage(library, data.MainImageId);

            // Album relationship lists keep only curated relationship types whose target album
            // still resolves; see the AlbumRelationshipData overload of GetRelationshipList.
            rv.Relationships.MetadataValues = md != null ? GetRelationshipList(library, md.Relationships) :
                rv.Relationships.MetadataValues;
            rv.Relationships.HasMetadataLayer = true;
            rv.Relationships.BaseValues = GetRelationshipList(library, basedata.Relationships);
            rv.Relationships.ClearBaseValues = overlay.ClearBaseRelationships ?? false;
            rv.Relationships.AddValues = GetRelationshipList(library, overlay.AddRelationships);
            rv.Relationships.RemoveValues = GetRelationshipList(library, overlay.RemoveRelationships);
            rv.Relationships.HasEditLayer = true;
            rv.Relationships.Values = GetRelationshipList(library, data.Relationships);

            // Per-disc edit info is built only for albums with more than one disc. A single-disc
            // album returns with Discs left as constructed.
            if(album.DiscList.Count > 1) {
                foreach(var disc in album.DiscList) {
                    // discedit is null for discs the user never edited, so each disc edit field
                    // below checks it. In that case clear flags become false, and prefer-local and
                    // edit values become null.
                    var discedit = album.GetDiscEdit(disc.MediaNumber);

                    var discEditInfo = new DiscEditInfo();
                    discEditInfo.MediaNumber = disc.MediaNumber;
                    discEditInfo.TrackCount = disc.TrackCount;
                    // Disc title layers come from the album's per-disc getters keyed by media
                    // number. The disc's resolved Title is the current value.
                    discEditInfo.Title.LocalValue = album.GetDiscLocalTitle(disc.MediaNumber);
                    discEditInfo.Title.HasLocalLayer = true;
                    discEditInfo.Title.MetadataValue = album.GetDiscZalsabexTitle(disc.MediaNumber);
                    discEditInfo.Title.HasMetadataLayer = true;
                    discEditInfo.Title.BaseValue = album.GetDiscBaseTitle(disc.MediaNumber);
                    discEditInfo.Title.BasePreferLocalValue = library.Settings.DiscPreferLocalTitle;
                    discEditInfo.Title.ClearBaseValue = discedit != null && discedit.ClearBaseTitle;
                    discEditInfo.Title.PreferLocalValue = discedit == null ? (bool?)null : discedit.PreferLocalTitle;
                    discEditInfo.Title.EditValue = discedit == null ? null : discedit.Title;
                    discEditInfo.Title.HasEditLayer = true;
                    discEditInfo.Title.Value = disc.Title;

                    // Disc dates may exist only as years, and a year becomes a NullDate with month
                    // and day 0. The metadata date falls back to the metadata year. Example: no
                    // metadata date and a metadata year of 1998 gives NullDate(1998, 0, 0).
                    var discLocalDate = album.GetDiscLocalYear(disc.MediaNumber);
                    var discZalsabexYear = album.GetDiscZalsabexYear(disc.MediaNumber);
                    var discZalsabexDate = album.GetDiscZalsabexDate(disc.MediaNumber) ?? (discZalsabexYear == null ? null : new NullDate(discZalsabexYear.Value, 0, 0));
                    var discBaseYear = album.GetDiscBaseYear(disc.MediaNumber);
                    discEditInfo.ReleaseDate.LocalValue = discLocalDate == null ? null : new NullDate(discLocalDate.Value, 0, 0);
                    discEditInfo.ReleaseDate.HasLocalLayer = true;
                    discEditInfo.ReleaseDate.MetadataValue = discZalsabexDate;
                    // Unlike the other layers in this method, this metadata layer is marked
                    // present only when a metadata date or year exists.
                    discEditInfo.ReleaseDate.HasMetadataLayer = discZalsabexDate != null;
                    // For the base date, no base year gives null. If the metadata date has the
                    // same year, it is reused so its month and day survive; otherwise only the
                    // year is kept. Example: metadata 1998-04-12 with base year 1998 gives the
                    // full date, and base year 2001 gives NullDate(2001, 0, 0).
                    discEditInfo.ReleaseDate.BaseValue = (discBaseYear == null) ? null : (discZalsabexDate != null && discZalsabexDate.Year == discBaseYear) ? discZalsabexDate : new NullDate(discBaseYear.Value, 0, 0);
                    discEditInfo.ReleaseDate.BasePreferLocalValue = library.Settings.DiscPreferLocalReleaseDate;
                    discEditInfo.ReleaseDate.ClearBaseValue = discedit != null && discedit.ClearBaseReleaseDate;
                    discEditInfo.ReleaseDate.PreferLocalValue = discedit == null ? (bool?)null : discedit.PreferLocalReleaseDate;
                    // The edit date is read only when the disc edit exists and its ReleaseDate has
                    // a value; otherwise it is null.
                    discEditInfo.ReleaseDate.EditValue = (discedit == null || !discedit.ReleaseDate.HasValue) ? null : discedit.ReleaseDate.ToNullDate();
                    discEditInfo.ReleaseDate.HasEditLayer = true;
                    // The current value prefers the disc's full release date and otherwise wraps
                    // its year as year-only, the same way as the other layers.
                    discEditInfo.ReleaseDate.Value = disc.ReleaseDate ?? (disc.Year == null ? null : new NullDate(disc.Year.Value, 0, 0));

                    // Link fields are copied from the disc. HasLinkEdit is false when the disc has
                    // no edit record.
                    discEditInfo.MemberAlbumId = disc.MemberAlbumId;
                    discEditInfo.LinkSource = disc.LinkSource;
                    discEditInfo.HasLinkEdit = discedit != null && discedit.HasLinkEdit;

                    discEditInfo.Artwork.BaseValue = album.GetDiscBaseImage(disc.MediaNumber);
                    discEditInfo.Artwork.BasePreferLocalValue = album.GetDiscBaseImagePreferLocal(disc.MediaNumber);
                    discEditInfo.Artwork.LocalValue = album.GetDiscLocalImage(disc.MediaNumber);
                    discEditInfo.Artwork.HasLocalLayer = true;
                    discEditInfo.Artwork.MetadataValue = album.GetDiscZalsabexImage(disc.MediaNumber);
                    discEditInfo.Artwork.HasMetadataLayer = true;
                    discEditInfo.Artwork.ClearBaseValue = discedit != null && discedit.ClearBaseImage;
                    discEditInfo.Artwork.PreferLocalValue = discedit == null ? (bool?)null : discedit.PreferLocalImage;
                    // The user's artwork is read through the album's per-disc getter, not from
                    // discedit; only the clear and prefer-local flags depend on discedit.
                    discEditInfo.Artwork.EditValue = album.GetDiscUserImage(disc.MediaNumber);
                    discEditInfo.Artwork.HasEditLayer = true;
                    discEditInfo.Artwork.Value = disc.Image;

                    // Plain display values for the disc, copied without layering.
                    discEditInfo.LengthSeconds = disc.LengthSeconds;
                    discEditInfo.Image = disc.Image;
                    discEditInfo.MemberAlbumTitle = disc.MemberAlbumTitle;
                    discEditInfo.MemberAlbumArtist = disc.MemberAlbumArtist;
                    discEditInfo.MemberAlbumYear = disc.MemberAlbumYear;

                    rv.Discs.Add(discEditInfo);
                }
            }

            // Hidden state has no base source: its base value is always false and its clear flag
            // is false. Only the overlay edit and the current value vary.
            rv.IsUserHidden.BaseValue = false;
            rv.IsUserHidden.ClearBaseValue = false;
            rv.IsUserHidden.EditValue = overlay.IsUserHidden;
            rv.IsUserHidden.HasEditLayer = true;
            rv.IsUserHidden.Value = data.IsUserHidden;

            // Version has no separate local source, so the stored base version fills both the
            // local and the base layer.
            rv.Version.LocalValue = basedata.Version;
            rv.Version.HasLocalLayer = true;
            rv.Version.BaseValue = basedata.Version;
            rv.Version.ClearBaseValue = overlay.ClearBaseVersion ?? false;
            rv.Version.EditValue = overlay.Version;
            rv.Version.HasEditLayer = true;
            rv.Version.Value = data.Version;

            rv.ProductCode.LocalValue = data.Local.LocalMetadata.ProductCode;
            rv.ProductCode.HasLocalLayer = true;
            rv.ProductCode.BasePreferLocalValue = library.Settings.AlbumPreferLocalProductCode;
            rv.ProductCode.PreferLocalValue = overlay.PreferLocalProductCode;
            rv.ProductCode.MetadataValue = md == null ? null : md.ReleaseProductCode;
            rv.ProductCode.HasMetadataLayer = true;
            rv.ProductCode.BaseValue = basedata.ProductCode;
            rv.ProductCode.ClearBaseValue = overlay.ClearBaseProductCode ?? false;
            rv.ProductCode.EditValue = overlay.ProductCode;
            rv.ProductCode.HasEditLayer = true;
            rv.ProductCode.Value = data.ProductCode;

            rv.Country.LocalValue = data.Local.LocalMetadata.Country;
            rv.Country.HasLocalLayer = true;
            rv.Country.BasePreferLocalValue = library.Settings.AlbumPreferLocalCountry;
            rv.Country.PreferLocalValue = overlay.PreferLocalCountry;
            rv.Country.MetadataValue = md == null ? null : md.ReleaseCountry;
            rv.Country.HasMetadataLayer = true;
            rv.Country.BaseValue = basedata.Country;
            rv.Country.ClearBaseValue = overlay.ClearBaseCountry ?? false;
            rv.Country.EditValue = overlay.Country;
            rv.Country.HasEditLayer = true;
            rv.Country.Value = data.Country;

            // Labels is a list with its own plural prefer-local pair: settings default and overlay
            // choice. Add and remove lists are the overlay's strings as stored.
            rv.Labels.LocalValues = data.Local.LocalMetadata.Labels;
            rv.Labels.HasLocalLayer = true;
            rv.Labels.BasePreferLocalValues = library.Settings.AlbumPreferLocalLabels;
            rv.Labels.PreferLocalValues = overlay.PreferLocalLabels;
            rv.Labels.MetadataValues = md == null ? rv.Labels.MetadataValues : md.Labels;
            rv.Labels.HasMetadataLayer = true;
            rv.Labels.BaseValues = basedata.Labels;
            rv.Labels.ClearBaseValues = overlay.ClearBaseLabels ?? false;
            rv.Labels.AddValues = overlay.AddLabels;
            rv.Labels.RemoveValues = overlay.RemoveLabels;
            rv.Labels.HasEditLayer = true;
            rv.Labels.Values = data.Labels;

            rv.CatalogNumber.LocalValue = data.Local.LocalMetadata.CatalogNumber;
            rv.CatalogNumber.HasLocalLayer = true;
            rv.CatalogNumber.BasePreferLocalValue = library.Settings.AlbumPreferLocalCatalogNumber;
            rv.CatalogNumber.PreferLocalValue = overlay.PreferLocalCatalogNumber;
            rv.CatalogNumber.MetadataValue = md == null ? null : md.ReleaseCatalogNumber;
            rv.CatalogNumber.HasMetadataLayer = true;
            rv.CatalogNumber.BaseValue = basedata.CatalogNumber;
            rv.CatalogNumber.ClearBaseValue = overlay.ClearBaseCatalogNumber ?? false;
            rv.CatalogNumber.EditValue = overlay.CatalogNumber;
            rv.CatalogNumber.HasEditLayer = true;
            rv.CatalogNumber.Value = data.CatalogNumber;

            // No base duplicate exists, so BaseValue is null. Only the overlay's id is converted
            // through TinySooid.Get and resolved with GetAlbum. An unset id leaves EditValue null.
            // The current value comes from the album object.
            rv.DuplicateOf.BaseValue = null;
            rv.DuplicateOf.ClearBaseValue = overlay.ClearBaseDuplicateOf ?? false;
            rv.DuplicateOf.EditValue = GetAlbum(library, TinySooid.Get(overlay.DuplicateOf));
            rv.DuplicateOf.HasEditLayer = true;
            rv.DuplicateOf.Value = album.DuplicateOf;

            // Performance grouping layers are recomputed from the album's tracks on every call.
            // Each helper builds its own ComputeEnv and track list, and Value repeats the base
            // computation. An unset overlay preference is shown here as false.
            rv.PerformanceGrouping.LocalValue = _ComputeLocalPerformanceGrouping(library, album, data);
            rv.PerformanceGrouping.HasLocalLayer = true;
            rv.PerformanceGrouping.BasePreferLocalValue = library.Settings.AlbumPreferLocalPerformanceGrouping;
            rv.PerformanceGrouping.PreferLocalValue = overlay.PreferLocalPerformanceGrouping ?? false;
            rv.PerformanceGrouping.MetadataValue = _ComputeMetadataPerformanceGrouping(library, album, data);
            rv.PerformanceGrouping.HasMetadataLayer = true;
            rv.PerformanceGrouping.BaseValue = _ComputeBasePerformanceGrouping(library, album, data);
            rv.PerformanceGrouping.ClearBaseValue = overlay.ClearBasePerformanceGrouping ?? false;
            rv.PerformanceGrouping.Value = _ComputeCurrentPerformanceGrouping(library, album, data);

            return rv;
        }

        /// <summary>
        /// Wraps the album's tracks, in album order, as ComputeTrack objects sharing one env.
        /// Tracks missing from the database are skipped, so the list, and the TrackCount derived
        /// from it, can be smaller than the album's track list. New objects are created on each
        /// call.
        /// </summary>
        private static List<Library.ComputeTrack> GetComputeTracks(Library.ComputeEnv env, LibraryAlbum album) {
            var all_tracks = new List<Library.ComputeTrack>();

            foreach(var disc in album.TracksInOrder) {
                TrackLiteData trackdata;
                if(env.Library.Database.TryGetValue(disc.TrackId, out trackdata)) {
                    all_tracks.Add(new Library.ComputeTrack(env, trackdata));
                }
            }

            return all_tracks;
        }

        /// <summary>
        /// Counts performances using the files' own work and part tags. It returns null when no
        /// track has work/part tags or when no group qualifies. Otherwise it returns the counted
        /// groups with the number of tracks found.
        /// </summary>
        private static PerformanceGrouping _ComputeLocalPerformanceGrouping(Library library, LibraryAlbum album, AlbumData data){
            var env = new Library.ComputeEnv(library);
            var all_tracks = GetComputeTracks(env, album);
            
            if(all_tracks.Any(x=>x.Track.HasWorkPartTags)){
				int perfcount = 0;
				int performance_tracks = 0;
				string extracted_title = null;
				string last_performance_id = null;
                IList<PerformerLiteData> track_composers = null;

                // Closes the open group. A group counts only if it has tracks and a non-blank
                // title, and has either more than one track or at least one real composer. A
                // failing group leaves the counters as they are, so its tracks roll into the next
                // group instead of being discarded. Title and composers are read into locals
                // before the checks.
                Action start_performance = () => {
                    var title = extracted_title;
                    var composers = track_composers;

                    if(performance_tracks == 0) return;
                    if(performance_tracks == 1 && composers.Count == 0) return;
                    if(string.IsNullOrWhiteSpace(title)) return;

                    ++perfcount;
                    performance_tracks = 0;
                    track_composers = null;
                    extracted_title = null;
                };

                foreach(var track in all_tracks){

                    // Tag values are copied onto the ComputeTrack's Munged fields, and the
                    // comparisons below use these copies. Because GetComputeTracks creates fresh
                    // objects, these writes do not affect the other grouping calls.
                    track.MungedWorkName = track.LocalTrack.LocalMetadata.WorkTag;
                    track.MungedPartName = track.LocalTrack.LocalMetadata.PartTag;
                    track.MungedWorkId = track.LocalTrack.LocalMetadata.WorkIdTag;

                    // A track missing either the work or the part tag stands alone. The open group
                    // is closed, the track becomes a one-track group titled by its work tag or its
                    // title, and that group is closed at once. With no real composer it fails the
                    // check and its count carries forward. For example, two such composer-less
                    // tracks in a row count as one performance.
                    if(        track.MungedWorkName == null
                            || track.MungedPartName == null) {
                        start_performance();
                        extracted_title = track.MungedWorkName ?? track.Title;
                        // Composers that are the unknown-composer or various-artists entries are
                        // excluded, so they cannot make a one-track group qualify.
                        track_composers = track.Composers.Where(x=>!x.IsUnknownComposer && !x.IsVariousArtists).ToList();

                        ++performance_tracks;
                        start_performance();
                        continue;
                    }
                    
                    // A tagged track closes the open group when its work name differs from the
                    // group's title or its work id differs from the previous tagged track's id.
                    // Both checks may fire; if the first already closed the group, the second
                    // finds no tracks and does nothing.
                    if(track.MungedWorkName != extracted_title){
                        start_performance();
                    }

                    if(track.MungedWorkId != last_performance_id){
                        start_performance();
                    }

                    // The track joins the open group. Title, composers and the last work id then
                    // take this track's values, so the next track is compared against it.
                    ++performance_tracks;

                    extracted_title = track.MungedWorkName;
                    track_composers = track.Composers.Where(x=>!x.IsUnknownComposer && !x.IsVariousArtists).ToList();
                    // last_performance_id changes only on tagged tracks, so an untagged track
                    // between two tagged ones does not reset the id comparison.
                    last_performance_id = track.MungedWorkId;
                }

                // Closes the final group, which the loop leaves open after the last tagged track.
                start_performance();

                // Example: three tracks tagged with the same work name and work id and a known
                // composer, followed by one untagged, composer-less track. The three form one
                // group, closed when the untagged track arrives. The untagged track never
                // qualifies, so the result is TrackCount 4 and PerformanceCount 1.
                if(perfcount == 0) return null;

                return new PerformanceGrouping(){
                    TrackCount = all_tracks.Count,
                    PerformanceCount = perfcount,
                };
			}else{
				return null;
			}

        }

        /// <summary>
        /// Counts distinct non-null metadata performance ids across the album's tracks. Example:
        /// ten tracks with ids p1 four times, p2 four times and none twice give PerformanceCount 2
        /// and TrackCount 10. No ids at all gives null.
        /// </summary>
        private static PerformanceGrouping _ComputeMetadataPerformanceGrouping(Library library, LibraryAlbum album, AlbumData data){
            var env = new Library.ComputeEnv(library);
            var all_tracks = GetComputeTracks(env, album);

            var pid_count = all_tracks.Select(x=>x.Track.MetadataPerformanceId)
                                      .Where(x=>x.HasValue)
                                      .Distinct()
                                      .Count();

            if(pid_count == 0) return null;

            return new PerformanceGrouping(){
                TrackCount = all_tracks.Count,
                PerformanceCount = pid_count,
            };
        }

        /// <summary>
        /// The current grouping is defined as the base grouping; there is no separate edit layer
        /// for it.
        /// </summary>
        private static PerformanceGrouping _ComputeCurrentPerformanceGrouping(Library library, LibraryAlbum album, AlbumData data){
            return _ComputeBasePerformanceGrouping(library, album, data);
        }

        /// <summary>
        /// Metadata counts win when the album has no overlay, or when its overlay sets
        /// PreferLocalPerformanceGrouping to false. Otherwise, including an overlay that leaves it
        /// unset, local tag counts win. In either order, the other source is used when the first
        /// returns null.
        /// </summary>
        private static PerformanceGrouping _ComputeBasePerformanceGrouping(Library library, LibraryAlbum album, AlbumData data){
            if(data.Overlay           == null
            || (data.Overlay.PreferLocalPerformanceGrouping != null
            && data.Overlay.PreferLocalPerformanceGrouping == false)) {

                return _ComputeMetadataPerformanceGrouping(library, album, data)
                    ?? _ComputeLocalPerformanceGrouping(library, album, data);
            }else{
                return _ComputeLocalPerformanceGrouping(library, album, data)
                    ?? _ComputeMetadataPerformanceGrouping(library, album, data);
            }
        }

        /// <summary>
        /// Builds the edit view for one track with the same layer scheme as albums. It adds file
        /// times for local tracks.
        /// </summary>
        public static TrackEditInfo Compute(Library library, LibraryTrack track) {
            TrackData data;
            // A missing track throws InvalidOperationException. This lookup omits the extra true
            // argument that the other Compute overloads pass.
            if(!library.Database.TryGetValue(track.TrackId, out data))
                throw new InvalidOperationException();

            var overlay = data.Overlay ?? new TrackOverlay();
            var m = data.Metadata;
            var basedata = data.BaseData;

			// ClumpingData is built from the base record's local data and overlay, with null as
			// the third argument. Only its ClumpIdOverride is used, to form the AlbumId edit
			// layer.
			var clumpingdata = new ClumpingData(basedata.Local, basedata.Overlay, null);

            var rv = new TrackEditInfo();

            rv.Track = track;

            rv.AlbumId.BaseValue = basedata.AlbumId;
			// A clump override is wrapped in a Sooid whose first component is the fixed value 47,
			// then converted with TinySooid.Get. Without an override there is no edit value, and
			// AlbumId has no clear flag.
			rv.AlbumId.EditValue = (clumpingdata.ClumpIdOverride == null) ? null : (long?) TinySooid.Get(new Sooid(47, clumpingdata.ClumpIdOverride.Value));
            rv.AlbumId.HasEditLayer = true;
            rv.AlbumId.Value = data.AlbumId;

            rv.MetadataTrackId.BaseValue = basedata.MetadataTrackId;
            rv.MetadataTrackId.ClearBaseValue = overlay.ClearBaseMetadataTrackId ?? false;
            rv.MetadataTrackId.EditValue = TinySooid.Get(overlay.MetadataTrackId);
            rv.MetadataTrackId.HasEditLayer = true;
            rv.MetadataTrackId.Value = data.MetadataTrackId;

            // Performance layers go through GetPerformance, which turns both null ids and lookup
            // failures into null, so a dangling id yields an empty layer.
            rv.Performance.MetadataValue = m == null ? null : GetPerformance(library, m.PerformanceId);
            rv.Performance.HasMetadataLayer = true;
            rv.Performance.BaseValue = GetPerformance(library, basedata.PerformanceId);
            rv.Performance.ClearBaseValue = overlay.ClearBasePerformanceId ?? false;
            rv.Performance.EditValue = GetPerformance(library, overlay.PerformanceId);
            rv.Performance.HasEditLayer = true;
            rv.Performance.Value = GetPerformance(library, data.PerformanceId);

            rv.Title.MetadataValue = m == null ? null : m.Title;
            rv.Title.HasMetadataLayer = true;
            rv.Title.LocalValue = data.Local.LocalMetadata.Title;
            rv.Title.HasLocalLayer = true;
            rv.Title.BaseValue = basedata.Title;
            rv.Title.BasePreferLocalValue = library.Settings.TrackPreferLocalTitle;
            rv.Title.PreferLocalValue = overlay.PreferLocalTitle;
            rv.Title.EditValue = overlay.Title;
            rv.Title.HasEditLayer = true;
            rv.Title.Value = data.Title;

            // Track and media numbers have local, metadata, base and edit layers with prefer-local
            // flags, but no clear-base flag.
            rv.TrackNumber.LocalValue = data.Local.LocalMetadata.TrackNumber;
            rv.TrackNumber.HasLocalLayer = true;
            rv.TrackNumber.MetadataValue = m == null ? null : m.TrackNumber;
            rv.TrackNumber.HasMetadataLayer = true;
            rv.TrackNumber.BasePreferLocalValue = library.Settings.TrackPreferLocalTrackNumber;
            rv.TrackNumber.PreferLocalValue = overlay.PreferLocalTrackNumber;
            rv.TrackNumber.BaseValue = basedata.TrackNumber;
            rv.TrackNumber.EditValue = overlay.TrackNumber;
            rv.TrackNumber.HasEditLayer = true;
            rv.TrackNumber.Value = data.TrackNumber;

            rv.MediaNumber.LocalValue = data.Local.LocalMetadata.MediaNumber;
            rv.MediaNumber.HasLocalLayer = true;
            rv.MediaNumber.MetadataValue = m == null ? null : m.MediaNumber;
            rv.MediaNumber.HasMetadataLayer = true;
            rv.MediaNumber.BasePreferLocalValue = library.Settings.TrackPreferLocalMediaNumber;
            rv.MediaNumber.PreferLocalValue = overlay.PreferLocalMediaNumber;
            rv.MediaNumber.BaseValue = basedata.MediaNumber;
            rv.MediaNumber.EditValue = overlay.MediaNumber;
            rv.MediaNumber.HasEditLayer = true;
            rv.MediaNumber.Value = data.MediaNumber;

            // Import date has no separate local source, so the stored base value fills both
            // layers. The overlay value is converted to a UTC DateTime.
            rv.ImportDate.LocalValue = basedata.ImportDate;
            rv.ImportDate.HasLocalLayer = true;
            rv.ImportDate.BaseValue = basedata.ImportDate;
            rv.ImportDate.EditValue = overlay.ImportDate != null ? (DateTime?)overlay.ImportDate.ToUtcDateTime() : null;
            rv.ImportDate.HasEditLayer = true;
            rv.ImportDate.Value = data.ImportDate;

            // Unlike IsLive below, a missing metadata record gives the IsPick metadata layer null
            // instead of keeping the constructed value.
            rv.IsPick.MetadataValue = m == null ? null : m.IsPick;
            rv.IsPick.HasMetadataLayer = true;
            rv.IsPick.BaseValue = basedata.IsPick;
            rv.IsPick.ClearBaseValue = overlay.ClearBaseIsPick ?? false;
            rv.IsPick.EditValue = overlay.IsPick;
            rv.IsPick.HasEditLayer = true;
            rv.IsPick.Value = data.IsPick;

            rv.IsLive.MetadataValue = m == null ? rv.IsLive.MetadataValue : m.IsLive;
            rv.IsLive.HasMetadataLayer = true;
            rv.IsLive.BaseValue = basedata.IsLive;
            rv.IsLive.ClearBaseValue = overlay.ClearBaseIsLive ?? false;
            rv.IsLive.EditValue = overlay.IsLive;
            rv.IsLive.HasEditLayer = true;
            rv.IsLive.Value = data.IsLive;

			// IsLive additionally gets a local layer and prefer-local flags after its other
			// layers; assignment order does not matter because each line sets a distinct property.
			rv.IsLive.BasePreferLocalValue = library.Settings.TrackPreferLocalIsLive;
			rv.IsLive.PreferLocalValue = overlay.PreferLocalIsLive;
            rv.IsLive.HasLocalLayer = true;
			rv.IsLive.LocalValue = data.Local.LocalMetadata.IsLive;

            rv.ContainsExplicitContent.MetadataValue = m == null ? rv.ContainsExplicitContent.MetadataValue : m.ContainsExplicitContent;
            rv.ContainsExplicitContent.HasMetadataLayer = true;
            rv.ContainsExplicitContent.BaseValue = basedata.ContainsExplicitContent;
            rv.ContainsExplicitContent.ClearBaseValue = overlay.ClearBaseContainsExplicitContent ?? false;
            rv.ContainsExplicitContent.EditValue = overlay.ContainsExplicitContent;
            rv.ContainsExplicitContent.HasEditLayer = true;
            rv.ContainsExplicitContent.Value = data.ContainsExplicitContent;

            rv.Credits.MetadataValues = m != null ? GetCreditList(library, m.Credits) : rv.Credits.MetadataValues;
            rv.Credits.HasMetadataLayer = true;
            rv.Credits.BaseValues = GetCreditList(library, basedata.Credits);
            rv.Credits.ClearBaseValues = overlay.ClearBaseCredits ?? false;
            rv.Credits.AddValues = GetCreditList(library, overlay.AddCredits);
            rv.Credits.RemoveValues = GetCreditList(library, overlay.RemoveCredits);
            rv.Credits.HasEditLayer = true;
            rv.Credits.Values = GetCreditList(library, data.Credits);

            rv.IsUserHidden.BaseValue = false;
            rv.IsUserHidden.ClearBaseValue = false;
            rv.IsUserHidden.EditValue = overlay.IsUserHidden;
            rv.IsUserHidden.HasEditLayer = true;
            rv.IsUserHidden.Value = data.IsUserHidden;

            // Performance location and both performance dates carry all four layers, with the
            // local layer filled from the file's tags.
            rv.PerformanceLocation.MetadataValue = m == null ? rv.PerformanceLocation.MetadataValue : m.PerformanceLocation;
            rv.PerformanceLocation.HasMetadataLayer = true;
            rv.PerformanceLocation.BaseValue = basedata.PerformanceLocation;
            rv.PerformanceLocation.ClearBaseValue = overlay.ClearBasePerformanceLocation ?? false;
            rv.PerformanceLocation.EditValue = overlay.PerformanceLocation;
            rv.PerformanceLocation.HasEditLayer = true;
            rv.PerformanceLocation.Value = data.PerformanceLocation;
            rv.PerformanceLocation.HasLocalLayer = true;
            rv.PerformanceLocation.BasePreferLocalValue = library.Settings.TrackPreferLocalPerformanceLocation;
            rv.PerformanceLocation.PreferLocalValue = overlay.PreferLocalPerformanceLocation;
            rv.PerformanceLocation.LocalValue = data.Local.LocalMetadata.PerformanceLocation;

            // Metadata performance dates come from LibraryUtils.GetStartDate and GetEndDate, which
            // are called once to test for a value and again to convert it.
            rv.PerformanceStartDate.MetadataValue = m != null && LibraryUtils.GetStartDate(m).HasValue ? LibraryUtils.GetStartDate(m).ToNullDate() : null;
            rv.PerformanceStartDate.HasMetadataLayer = true;
            rv.PerformanceStartDate.BaseValue = basedata.PerformanceStartDate.ToNullDate();
            rv.PerformanceStartDate.ClearBaseValue = overlay.ClearBasePerformanceStartDate ?? false;
            rv.PerformanceStartDate.EditValue = overlay.PerformanceStartDate != null ? overlay.PerformanceStartDate.ToNullDate() : null;
            rv.PerformanceStartDate.HasEditLayer = true;
            rv.PerformanceStartDate.Value = data.PerformanceStartDate.ToNullDate();
            rv.PerformanceStartDate.HasLocalLayer = true;
            rv.PerformanceStartDate.BasePreferLocalValue = library.Settings.TrackPreferLocalPerformanceStartDate;
            rv.PerformanceStartDate.PreferLocalValue = overlay.PreferLocalPerformanceStartDate;
            rv.PerformanceStartDate.LocalValue = data.Local.LocalMetadata.PerformanceStartDate != null ? data.Local.LocalMetadata.PerformanceStartDate.ToNullDate() : null;

            rv.PerformanceEndDate.MetadataValue = m != null && LibraryUtils.GetEndDate(m).HasValue ? LibraryUtils.GetEndDate(m).ToNullDate() : null;
            rv.PerformanceEndDate.HasMetadataLayer = true;
            rv.PerformanceEndDate.BaseValue = basedata.PerformanceEndDate.ToNullDate();
            rv.PerformanceEndDate.ClearBaseValue = overlay.ClearBasePerformanceEndDate ?? false;
            rv.PerformanceEndDate.EditValue = overlay.PerformanceEndDate != null ? overlay.PerformanceEndDate.ToNullDate() : null;
            rv.PerformanceEndDate.HasEditLayer = true;
            rv.PerformanceEndDate.Value = data.PerformanceEndDate.ToNullDate();
            rv.PerformanceEndDate.HasLocalLayer = true;
            rv.PerformanceEndDate.BasePreferLocalValue = library.Settings.TrackPreferLocalPerformanceEndDate;
            rv.PerformanceEndDate.PreferLocalValue = overlay.PreferLocalPerformanceEndDate;
            rv.PerformanceEndDate.LocalValue = data.Local.LocalMetadata.PerformanceEndDate != null ? data.Local.LocalMetadata.PerformanceEndDate.ToNullDate() : null;

            // File times exist only for local tracks. CreationTime and ModificationTime are passed
            // to the DateTime ticks constructor and marked UTC. Non-local tracks leave both fields
            // as constructed.
            if(track.IsLocal) {
                rv.FileCreationTime = new DateTime(data.CreationTime, DateTimeKind.Utc);
                rv.FileModificationTime = new DateTime(data.ModificationTime, DateTimeKind.Utc);
            }

            return rv;
        }

        /// <summary>
        /// Builds the edit view for a work: composers, title, classification fields, composition
        /// dates, catalog numbers and instrumentation. Works have no local-tag layer.
        /// </summary>
        public static WorkEditInfo Compute(Library library, LibraryWork work) {
            WorkData data;
            // A missing work throws InvalidOperationException, like the other lookups.
            if(!library.Database.TryGetValue(work.WorkId, out data, true))
                throw new InvalidOperationException();

            var overlay = data.Overlay ?? new MusicDb.WorkOverlay();
            var m = data.Metadata;
            var basedata = data.BaseData;

            var rv = new WorkEditInfo();

            rv.Work = work;

            // Composer id lists resolve through GetPerformerLiteList, dropping ids without a
            // performer.
            rv.Composers.MetadataValues = m != null ? GetPerformerLiteList(library, m.ComposerIds) :
                rv.Composers.MetadataValues;
            rv.Composers.HasMetadataLayer = true;
            rv.Composers.BaseValues = GetPerformerLiteList(library, basedata.ComposerIds);
            rv.Composers.ClearBaseValues = overlay.ClearBaseComposerIds ?? false;
            rv.Composers.AddValues = GetPerformerLiteList(library, overlay.AddComposerIds);
            rv.Composers.RemoveValues = GetPerformerLiteList(library, overlay.RemoveComposerIds);
            rv.Composers.HasEditLayer = true;
            rv.Composers.Values = GetPerformerLiteList(library, data.ComposerIds);
            rv.Composers.MetadataValues = rv.Composers.BaseValues;

            rv.Title.BaseValue = basedata.Title;
            rv.Title.MetadataValue = m == null ? null : m.Title;
            rv.Title.HasMetadataLayer = true;
            rv.Title.EditValue = overlay.Title;
            rv.Title.HasEditLayer = true;
            rv.Title.Value = data.Title;
            rv.Title.MetadataValue = rv.Title.BaseValue;    

            rv.Type.MetadataValue = m == null ? rv.Type.MetadataValue : m.Type;
            rv.Type.HasMetadataLayer = true;
            rv.Type.BaseValue = basedata.Type;
            rv.Type.ClearBaseValue = overlay.ClearBaseType ?? false;
            rv.Type.EditValue = overlay.Type;
            rv.Type.HasEditLayer = true;
            rv.Type.Value = data.Type;

            rv.Period.MetadataValue = m == null ? rv.Period.MetadataValue : m.Period;
            rv.Period.HasMetadataLayer = true;
            rv.Period.BaseValue = basedata.Period;
            rv.Period.ClearBaseValue = overlay.ClearBasePeriod ?? false;
            rv.Period.EditValue = overlay.Period;
            rv.Period.HasEditLayer = true;
            rv.Period.Value = data.Period;

            // Form has only base, edit and current values; no metadata layer is filled for it.
            rv.Form.BaseValue = basedata.Form;
            rv.Form.ClearBaseValue = overlay.ClearBaseForm ?? false;
            rv.Form.EditValue = overlay.Form;
            rv.Form.HasEditLayer = true;
            rv.Form.Value = data.Form;

            // Composition dates are converted only when present in metadata or overlay. The base
            // and current values are converted directly.
            rv.CompositionStartDate.MetadataValue = m == null || m.CompositionStartDate == null ? null : m.CompositionStartDate.ToNullDate();
            rv.CompositionStartDate.HasMetadataLayer = true;
            rv.CompositionStartDate.BaseValue = basedata.CompositionStartDate.ToNullDate();
            rv.CompositionStartDate.ClearBaseValue = overlay.ClearBaseCompositionStartDate ?? false;
            rv.CompositionStartDate.EditValue = overlay.CompositionStartDate == null ? null : overlay.CompositionStartDate.ToNullDate();
            rv.CompositionStartDate.HasEditLayer = true;
            rv.CompositionStartDate.Value = data.CompositionStartDate.ToNullDate();

            rv.CompositionEndDate.MetadataValue = m == null || m.CompositionEndDate == null ? null : m.CompositionEndDate.ToNullDate();
            rv.CompositionEndDate.HasMetadataLayer = true;
            rv.CompositionEndDate.BaseValue = basedata.CompositionEndDate.ToNullDate();
            rv.CompositionEndDate.ClearBaseValue = overlay.ClearBaseCompositionEndDate ?? false;
            rv.CompositionEndDate.EditValue = overlay.CompositionEndDate == null ? null : overlay.CompositionEndDate.ToNullDate();
            rv.CompositionEndDate.HasEditLayer = true;
            rv.CompositionEndDate.Value = data.CompositionEndDate.ToNullDate();

            // Catalog numbers have only edit-layer lists and a current value. Overlay entries are
            // wrapped in CatalogNumberData before ToApi, while data.CatalogNumbers already holds
            // converted data objects.
            rv.CatalogNumbers.ClearBaseValues = overlay.ClearBaseCatalogNumbers ?? false;
            rv.CatalogNumbers.AddValues = overlay.AddCatalogNumbers.Select(x => new CatalogNumberData(x).ToApi()).ToList();
            rv.CatalogNumbers.RemoveValues = overlay.RemoveCatalogNumbers.Select(x => new CatalogNumberData(x).ToApi()).ToList();
            rv.CatalogNumbers.HasEditLayer = true;
            rv.CatalogNumbers.Values = data.CatalogNumbers.Select(x => x.ToApi()).ToList();

            // Instrumentation is null-checked in every layer. The overlay value is wrapped in
            // InstrumentationData before conversion.
            rv.Instrumentation.BaseValue = basedata.Instrumentation == null ? null : basedata.Instrumentation.ToApi();
            rv.Instrumentation.ClearBaseValue = overlay.ClearBaseInstrumentation ?? false;
            rv.Instrumentation.EditValue = overlay.Instrumentation == null ? null : new InstrumentationData(overlay.Instrumentation).ToApi();
            rv.Instrumentation.HasEditLayer = true;
            rv.Instrumentation.Value = data.Instrumentation == null ? null : data.Instrumentation.ToApi();


            return rv;
        }

        /// <summary>
        /// Builds the edit view for a performance, which carries only the work it belongs to, in
        /// metadata, base, edit and current layers.
        /// </summary>
        public static PerformanceEditInfo Compute(Library library, LibraryPerformance performance) {
            PerformanceData data;
            if(!library.Database.TryGetValue(performance.PerformanceId, out data, true))
                throw new InvalidOperationException();

            var overlay = data.Overlay ?? new MusicDb.PerformanceOverlay();
            var m = data.Metadata;
            var basedata = data.BaseData;

            var rv = new PerformanceEditInfo();

            rv.Performance = performance;

            // GetWork returns null for a null id, so each missing source leaves that layer null.
            rv.Work.MetadataValue = m != null ? GetWork(library, m.WorkId) : null;
            rv.Work.HasMetadataLayer = true;
            rv.Work.BaseValue = GetWork(library, basedata.WorkId);
            rv.Work.EditValue = GetWork(library, overlay.WorkId);
            rv.Work.HasEditLayer = true;
            rv.Work.Value = GetWork(library, data.WorkId);

            return rv;
        }

        /// <summary>
        /// Builds the edit view for a performer. languagePreferences has no default here, but null
        /// or empty still works: localized names are skipped, and the plain Name and LastFirstName
        /// are used.
        /// </summary>
        public static PerformerEditInfo Compute(Library library, LibraryPerformer performer, IList<string> languagePreferences) {
            PerformerData data;
            if(!library.Database.TryGetValue(performer.PerformerId, out data, true))
                throw new InvalidOperationException();

            var overlay = data.Overlay ?? new MusicDb.PerformerOverlay();
            var m = data.Metadata;
            var metadata = m == null ? null : m.UserData as MetadataPerformerUserData;
            var basedata = data.BaseData;

            var rv = new PerformerEditInfo();

            rv.Performer = performer;

            // The metadata layer for the classical-composer flag mirrors the base value, and its
            // clear flag is always false.
            rv.IsClassicalComposer.BaseValue = basedata.IsClassicalComposer;
            rv.IsClassicalComposer.HasMetadataLayer = true;
            rv.IsClassicalComposer.MetadataValue = basedata.IsClassicalComposer;
            rv.IsClassicalComposer.ClearBaseValue = false;
            rv.IsClassicalComposer.EditValue = overlay.IsClassicalComposer;
            rv.IsClassicalComposer.HasEditLayer = true;
            rv.IsClassicalComposer.Value = data.IsClassicalComposer;

            rv.Type.MetadataValue = m == null ? rv.Type.MetadataValue : m.Type.ToApi();
            rv.Type.HasMetadataLayer = true;
            rv.Type.BaseValue = basedata.Type;
            rv.Type.ClearBaseValue = overlay.ClearBaseType ?? false;
            rv.Type.EditValue = overlay.Type.HasValue ? overlay.Type.Value.ToApi() : (Api.PerformerType?)null;
            rv.Type.HasEditLayer = true;
            rv.Type.Value = data.Type;

            // Performers may lack local data, so both Local and LocalMetadata are checked before
            // reading the tag name.
            rv.Name.LocalValue = data.Local != null && data.Local.LocalMetadata != null ? data.Local.LocalMetadata.Name : null;
            rv.Name.HasLocalLayer = true;
            // The metadata name prefers the localization picked by language preferences and falls
            // back to m.Name; the base name does the same from the stored lookup.
            rv.Name.MetadataValue = m == null ? rv.Name.MetadataValue : GetLocalizedText(library, m.LocalizedName.ConvertLocalizedTextToApi("artistName"), languagePreferences) ?? m.Name;
            rv.Name.HasMetadataLayer = true;
            rv.Name.BaseValue = GetLocalizedText(library, basedata.LocalizedName, languagePreferences) ?? basedata.Name;
            rv.Name.EditValue = overlay.Name;
            rv.Name.HasEditLayer = true;
            rv.Name.Value = data.Name;

            // LastFirstName uses the same localized-name lookup as Name but asks for the sort key.
            // A localization without a sort key gives its display text before falling back to
            // LastFirstName.
            rv.LastFirstName.MetadataValue = m == null ? rv.LastFirstName.MetadataValue : GetLocalizedText(library, m.LocalizedName.ConvertLocalizedTextToApi("artistName"), languagePreferences, true) ?? m.LastFirstName;
            rv.LastFirstName.HasMetadataLayer = true;
            rv.LastFirstName.BaseValue = GetLocalizedText(library, basedata.LocalizedName, languagePreferences, true) ?? basedata.LastFirstName;
            rv.LastFirstName.ClearBaseValue = overlay.ClearBaseLastFirstName ?? false;
            rv.LastFirstName.EditValue = overlay.LastFirstName;
            rv.LastFirstName.HasEditLayer = true;
            rv.LastFirstName.Value = data.LastFirstName;

            rv.BirthPlace.MetadataValue = m == null ? rv.BirthPlace.MetadataValue : m.BirthPlace;
            rv.BirthPlace.HasMetadataLayer = true;
            rv.BirthPlace.BaseValue = basedata.BirthPlace;
            rv.BirthPlace.ClearBaseValue = overlay.ClearBaseBirthPlace ?? false;
            rv.BirthPlace.EditValue = overlay.BirthPlace;
            rv.BirthPlace.HasEditLayer = true;
            rv.BirthPlace.Value = data.BirthPlace;

            rv.DeathPlace.MetadataValue = m == null ? rv.DeathPlace.MetadataValue : m.DeathPlace;
            rv.DeathPlace.HasMetadataLayer = true;
            rv.DeathPlace.BaseValue = basedata.DeathPlace;
            rv.DeathPlace.ClearBaseValue = overlay.ClearBaseDeathPlace ?? false;
            rv.DeathPlace.EditValue = overlay.DeathPlace;
            rv.DeathPlace.HasEditLayer = true;
            rv.DeathPlace.Value = data.DeathPlace;

            rv.Country.MetadataValue = m == null ? rv.Country.MetadataValue : m.Country;
            rv.Country.HasMetadataLayer = true;
            rv.Country.BaseValue = basedata.Country;
            rv.Country.ClearBaseValue = overlay.ClearBaseCountry ?? false;
            rv.Country.EditValue = overlay.Country;
            rv.Country.HasEditLayer = true;
            rv.Country.Value = data.Country;

            // Birth and death dates are converted only when the metadata or overlay value exists.
            rv.BirthDate.MetadataValue = m == null || m.BirthDate == null ? null : m.BirthDate.ToNullDate();
            rv.BirthDate.HasMetadataLayer = true;
            rv.BirthDate.BaseValue = basedata.BirthDate.ToNullDate();
            rv.BirthDate.ClearBaseValue = overlay.ClearBaseBirthDate ?? false;
            rv.BirthDate.EditValue = overlay.BirthDate != null ? overlay.BirthDate.ToNullDate() : null;
            rv.BirthDate.HasEditLayer = true;
            rv.BirthDate.Value = data.BirthDate.ToNullDate();

            rv.DeathDate.MetadataValue = m == null || m.DeathDate == null ? null : m.DeathDate.ToNullDate();
            rv.DeathDate.HasMetadataLayer = true;
            rv.DeathDate.BaseValue = basedata.DeathDate.ToNullDate();
            rv.DeathDate.ClearBaseValue = overlay.ClearBaseDeathDate ?? false;
            rv.DeathDate.EditValue = overlay.DeathDate != null ? overlay.DeathDate.ToNullDate() : null;
            rv.DeathDate.HasEditLayer = true;
            rv.DeathDate.Value = data.DeathDate.ToNullDate();

            rv.Images.HasMetadataLayer = true;
            // Image lists are the avatar ids followed by the photo ids, resolved through
            // GetImageList, which drops ids the image store cannot find.
            rv.Images.BaseValues = GetImageList(library, basedata.AvatarImageIds.Concat(basedata.PhotoImageIds).ToList());
            rv.Images.ClearBaseValues = overlay.ClearBaseImageIds ?? false;
            rv.Images.AddValues = GetImageList(library, overlay.AddImageIds);
            rv.Images.RemoveValues = GetImageList(library, overlay.RemoveImageIds);
            rv.Images.HasEditLayer = true;
            rv.Images.Values = GetImageList(library, data.AvatarImageIds.Concat(data.PhotoImageIds).ToList());

            // The metadata main image comes from the performer's user data ImageId. The base main
            // image is the performer's current Avatar object.
            rv.MainImage.MetadataValue = metadata == null || metadata.ImageId == null ? rv.MainImage.MetadataValue : GetImage(library, metadata.ImageId.Value);
            rv.MainImage.HasMetadataLayer = true;
            rv.MainImage.BaseValue = performer.Avatar;
            rv.MainImage.ClearBaseValue = overlay.ClearBaseMainImageId ?? false;
            rv.MainImage.EditValue = GetImage(library, overlay.MainImageId);
            rv.MainImage.HasEditLayer = true;
            rv.MainImage.Value = GetImage(library, data.MainImageId);

            rv.Relationships.MetadataValues = m != null ? GetRelationshipList(library, m.Relationships) :
                rv.Relationships.MetadataValues;
            rv.Relationships.HasMetadataLayer = true;
            rv.Relationships.BaseValues = GetRelationshipList(library, basedata.Relationships);
            rv.Relationships.ClearBaseValues = overlay.ClearBaseRelationships ?? false;
            rv.Relationships.AddValues = GetRelationshipList(library, overlay.AddRelationships);
            rv.Relationships.RemoveValues = GetRelationshipList(library, overlay.RemoveRelationships);
            rv.Relationships.HasEditLayer = true;
            rv.Relationships.Values = GetRelationshipList(library, data.Relationships);

            // Metadata URLs are wrapped in RelatedUrlData before ToApi, as are the overlay add and
            // remove lists. Base and current URLs are already data objects.
            rv.RelatedUrls.MetadataValues = m != null
                ? m.RelatedUrls.Select(x => new RelatedUrlData(x).ToApi()).ToList()
                : rv.RelatedUrls.MetadataValues;
            rv.RelatedUrls.HasMetadataLayer = true;
            rv.RelatedUrls.BaseValues = basedata.RelatedUrls.Select(x => x.ToApi()).ToList();
            rv.RelatedUrls.ClearBaseValues = overlay.ClearBaseRelatedUrls ?? false;
            rv.RelatedUrls.AddValues = overlay.AddRelatedUrls.Select(x => new RelatedUrlData(x).ToApi()).ToList();
            rv.RelatedUrls.RemoveValues = overlay.RemoveRelatedUrls.Select(x => new RelatedUrlData(x).ToApi()).ToList();
            rv.RelatedUrls.HasEditLayer = true;
            rv.RelatedUrls.Values = data.RelatedUrls.Select(x => x.ToApi()).ToList();

            // Local genres are the distinct genre names across the performer's main albums.
            // Example: two albums tagged [Rock] and [Rock, Blues] give [Rock, Blues].
            var localGenres = performer.MainAlbums.SelectMany(x => x.LocalGenres)
                                                        .Select(x => x.Name)
                                                        .Distinct()
                                                        .ToList();

            rv.Genres.LocalValues = localGenres;
            rv.Genres.HasLocalLayer = true;
            rv.Genres.MetadataValues = basedata.MetadataGenres;
            rv.Genres.HasMetadataLayer = true;
            // Base and current genre lists are both de-duplicated after joining local names with
            // metadata genres.
            rv.Genres.BaseValues = localGenres.Concat(basedata.MetadataGenres).Distinct().ToArray();
            rv.Genres.ClearBaseValues = overlay.ClearBaseGenres ?? false;
            rv.Genres.AddValues = overlay.AddGenres;
            rv.Genres.RemoveValues = overlay.RemoveGenres;
            rv.Genres.HasEditLayer = true;
            rv.Genres.Values = localGenres.Concat(data.MetadataGenres).Distinct().ToArray();

            // With no metadata record, the also-known-as layer becomes an empty array rather than
            // keeping the constructed value.
            rv.AlsoKnownAs.MetadataValues = m == null ? Array.Empty<string>() : m.AlsoKnownAs;
            rv.AlsoKnownAs.HasMetadataLayer = true;
            rv.AlsoKnownAs.BaseValues = basedata.AlsoKnownAs;
            rv.AlsoKnownAs.ClearBaseValues = overlay.ClearBaseAlsoKnownAs ?? false;
            rv.AlsoKnownAs.AddValues = overlay.AddAlsoKnownAs;
            rv.AlsoKnownAs.RemoveValues = overlay.RemoveAlsoKnownAs;
            rv.AlsoKnownAs.HasEditLayer = true;
            rv.AlsoKnownAs.Values = data.AlsoKnownAs;

            return rv;
        }

        /// <summary>
        /// Builds the edit view for a genre from the library's genre hierarchy rather than the
        /// database. Only parent and description are layered.
        /// </summary>
        public static GenreEditInfo Compute(Library library, LibraryGenre genre) {
            var rv = new GenreEditInfo() {
                Genre = genre,
            };

            var hd = library.GenreHierarchy.GetGenreData(genre.Name);
            // A genre missing from the hierarchy gets a blank GenreData carrying just its name, so
            // the metadata and overlay fields read below take their defaults.
            if(hd == null) hd = new GenreData() { Genre = genre.Name };

            // Parent names from metadata and overlay are turned into genre objects through
            // library.GetGenre.
            var meta_parent = library.GetGenre(hd.Metadata_Parent);
            var overlay_parent = library.GetGenre(hd.Overlay_Parent);

            rv.Parent.MetadataValue = meta_parent;
            rv.Parent.HasMetadataLayer = true;
            // The base value equals the metadata value for both fields, while the current value
            // comes from the genre object itself.
            rv.Parent.BaseValue = meta_parent;
            rv.Parent.ClearBaseValue = hd.Overlay_ClearBaseParent;
            rv.Parent.EditValue = overlay_parent;
            rv.Parent.HasEditLayer = true;
            rv.Parent.Value = genre.Parent;

            rv.Description.MetadataValue = hd.Metadata_Description;
            rv.Description.HasMetadataLayer = true;
            rv.Description.BaseValue = hd.Metadata_Description;
            rv.Description.ClearBaseValue = hd.Overlay_ClearBaseDescription;
            rv.Description.EditValue = hd.Overlay_Description;
            rv.Description.HasEditLayer = true;
            rv.Description.Value = genre.Description;

            return rv;
        }

        /// <summary>
        /// Converts the id with TinySooid.Get and delegates to the long overload.
        /// </summary>
        public static WorkLite GetWork(Library library, Sooid? workid) {
            return GetWork(library, TinySooid.Get(workid));
        }

        /// <summary>
        /// Returns null for a null id; otherwise the result is whatever GetWorkById returns.
        /// </summary>
        public static WorkLite GetWork(Library library, long? workid) {
            if(workid == null) return null;
            return library.GetWorkById(workid.Value);
        }

        /// <summary>
        /// Returns null for a null id. The true argument is passed through to GetAlbumById, as in
        /// the album relationship lookup.
        /// </summary>
        public static AlbumLite GetAlbum(Library library, long? albumid) {
            if(albumid == null) return null;
            return library.GetAlbumById(albumid.Value, true);
        }

        /// <summary>
        /// Converts the id with TinySooid.Get and delegates to the long overload.
        /// </summary>
        public static PerformanceLite GetPerformance(Library library, Sooid? performanceid) {
            return GetPerformance(library, TinySooid.Get(performanceid));
        }

        /// <summary>
        /// Any exception from the lookup is swallowed and reported as null, so callers treat an
        /// unknown performance like an unset one.
        /// </summary>
        public static PerformanceLite GetPerformance(Library library, long? performanceid) {
            if(performanceid == null) return null;
            try {
                return library.GetPerformanceById(performanceid.Value);
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null id and otherwise delegates to the image store.
        /// </summary>
        private static Image GetImage(Library library, long? imageid) {
            if(imageid == null) return null;
            return library.Images.GetImage(imageid);
        }

        /// <summary>
        /// Keeps the order of the ids and drops those the image store returns null for. Example:
        /// ids [5, 9, 12] with 9 unknown give two images.
        /// </summary>
        private static List<Api.Image> GetImageList(Library library, IEnumerable<long> imageids) {
            return imageids.Select<long, Api.Image>(x => library.Images.GetImage(x)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Wraps each metadata relationship in PerformerRelationshipData and reuses the data
        /// overload.
        /// </summary>
        private static List<Api.PerformerRelationship> GetRelationshipList(Library library, IEnumerable<Eldelin.Msg.Metadata.PerformerRelationship> metarels) {
            return GetRelationshipList(library, metarels.Select(x => new PerformerRelationshipData(x)));
        }

        /// <summary>
        /// Keeps only relationships whose performer resolves. The relationship type is converted
        /// with ToApi, and the input order is preserved.
        /// </summary>
        private static List<Api.PerformerRelationship> GetRelationshipList(Library library, IEnumerable<PerformerRelationshipData> datas) {
            var rv = new List<Api.PerformerRelationship>();
            foreach(var data in datas) {
                var performer = library.GetPerformerById(data.PerformerId, true);
                if(performer != null) {
                    rv.Add(new Api.PerformerRelationship() {
                        Performer = performer,
                        RelationshipType = data.RelationshipType.ToApi()
                    });
                }
            }
            return rv;
        }

        /// <summary>
        /// Wraps each metadata relationship in AlbumRelationshipData and reuses the data overload.
        /// </summary>
        private static List<Api.AlbumRelationship> GetRelationshipList(Library library, IEnumerable<Eldelin.Msg.Metadata.AlbumRelationship> metarels) {
            return GetRelationshipList(library, metarels.Select(x => new AlbumRelationshipData(x)));
        }

        /// <summary>
        /// Two filters apply: the relationship type must be a curated album relationship, and its
        /// album must resolve. Anything else is dropped silently.
        /// </summary>
        private static List<Api.AlbumRelationship> GetRelationshipList(Library library, IEnumerable<AlbumRelationshipData> datas) {
            var rv = new List<Api.AlbumRelationship>();
            foreach(var data in datas) {
                if(data.RelationshipType.IsCuratedAlbumRelationship()) {
                    var album = library.GetAlbumById(data.AlbumId, true);
                    if(album != null) {
                        rv.Add(new Api.AlbumRelationship() {
                            Album = album,
                            RelationshipType = data.RelationshipType.ToApi()
                        });
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Wraps each metadata credit in CreditData and reuses the data overload.
        /// </summary>
        private static List<Api.Credit> GetCreditList(Library library, IEnumerable<Eldelin.Msg.Metadata.Credit> metacredits) {
            return GetCreditList(library, metacredits.Select(x => new CreditData(x)));
        }

        /// <summary>
        /// TryGetCredit returns a nullable result. Unresolved credits are dropped before .Value is
        /// read, and the rest are converted with ToApiCredit.
        /// </summary>
        private static List<Api.Credit> GetCreditList(Library library, IEnumerable<CreditData> creditdatas) {
            return creditdatas.Select(x => library.TryGetCredit(x)).Where(x => x != null).Select(x => x.Value.ToApiCredit()).ToList();
        }

        /// <summary>
        /// Converts each id with TinySooid.Get and reuses the long overload.
        /// </summary>
        private static List<PerformerLite> GetPerformerLiteList(Library library, IEnumerable<Sooid> ids) {
            return GetPerformerLiteList(library, ids.Select(x => TinySooid.Get(x)));
        }

        /// <summary>
        /// Resolves each id to a performer and drops those with no match, keeping the input order.
        /// </summary>
        private static List<PerformerLite> GetPerformerLiteList(Library library, IEnumerable<long> ids) {
            return ids.Select(x => library.GetPerformerById(x)).Where(x => x != null).ToList<PerformerLite>();
        }

        /// <summary>
        /// Returns null when there is no library, no language preference, or no localization to
        /// choose from; callers then use their plain-string fallback through ??. Otherwise
        /// LocalizationPicker chooses one entry. With preferSortKey, its SortKey is used when
        /// present and Text otherwise.
        /// </summary>
        private static string GetLocalizedText(Library library, LocalizedTextLookup ltl, IList<string> languagePreferences, bool preferSortKey = false) {
            if(library == null) return null;
            if(languagePreferences == null || languagePreferences.Count == 0) return null;
            if(ltl == null || ltl.List.Count == 0) return null;
            var localization = LocalizationPicker.PickLocalization(ltl, languagePreferences);
            return preferSortKey ? localization.SortKey ?? localization.Text : localization.Text;
        }
    }
}

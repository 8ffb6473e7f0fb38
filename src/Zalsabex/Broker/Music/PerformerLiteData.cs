/*
 * Builds one performer record by merging up to three sources: service metadata, the local library
 * entry and a user-edit overlay. It can also rebuild that record from a versioned binary form and
 * write it back. The first constructor takes base fields from metadata if present, else from the
 * local metadata, else from the overlay's id and name, and throws if none of these is available.
 * It then applies overlay edits on top, derives the merge and invalidation keys, and resolves the
 * classical-composer flag last. The ByteBuffer constructor and ToByteBuffer must read and write
 * the same fields in exactly the same order, and Vacuum reports every referenced performer id and
 * image id to a VacuumOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Base;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Every property has a private setter and is assigned only by the two constructors. After
    /// construction, callers see a fixed snapshot.
    /// </summary>
    public class PerformerLiteData
    {
        /// <summary>
        /// Base fields come from exactly one of metadata, local.LocalMetadata or overlay, checked
        /// in that order. Timestamp is the maximum over all non-null sources, so a newer local
        /// entry or overlay edit raises it even when metadata supplies the fields. The overlay is
        /// then layered on whichever base was chosen. Any of the three inputs may be null, but at
        /// least one must yield an id and name or a FormatException is thrown.
        /// </summary>
        public PerformerLiteData(
            ImageCollection images,
            LibrarySettings settings,
            MusicDb.LocalPerformer local,
            Eldelin.Msg.Metadata.Performer metadata,
            MusicDb.PerformerOverlay overlay)
        {
            // metaGenres holds metadata genres, minus any overlay removals. editGenres holds
            // overlay additions. The two stay separate all the way to serialization.
            List<string> metaGenres = new List<string>();
            List<string> editGenres = new List<string>();
            // cids gathers every source performer id seen: the metadata id plus its sources, or
            // the local id. It feeds the KnownComposers fallback at the end of the constructor,
            // and is empty on the overlay-only path.
            List<Sooid> cids = new List<Sooid>();
            // citype keeps the metadata's classical-composer flag so it can be resolved after the
            // overlay, which may override it.
            bool? citype = null;
            // Every array starts empty rather than null, so overlay Concat calls, Vacuum loops and
            // serialization never meet null on paths that skip metadata.
            AvatarImageIds = Array.Empty<long>();
            PhotoImageIds = Array.Empty<long>();
            MemberOf = Array.Empty<long>();
            Founded = Array.Empty<long>();
            AlsoPerformedAs = Array.Empty<long>();
            Conducted = Array.Empty<long>();
            AlsoKnownAs = Array.Empty<string>();
            SourcePerformerIds = Array.Empty<long>();
            if (metadata != null)
            {
                PerformerId = TinySooid.Get(metadata.PerformerId);
                cids.Add(metadata.PerformerId);
                SourcePerformerIds = metadata.SourcePerformerIds.Select(x => TinySooid.Get(x)).ToArray();
                cids.AddRange(metadata.SourcePerformerIds);
                ZalsabexPerformerId = TinySooid.Get(metadata.ZalsabexPerformerId);
                // Timestamp is still 0 here, so this takes the metadata timestamp or 0. Later
                // steps take the maximum with the local and overlay timestamps. For example,
                // metadata 100, local 250 and overlay absent give 250.
                Timestamp = Math.Max(Timestamp, metadata.Timestamp ?? 0);
                Name = metadata.Name;
                // Alternate names equal to the primary name are dropped. Name "X" with AlsoKnownAs
                // ["X","Y"] gives ["Y"].
                AlsoKnownAs = metadata.AlsoKnownAs.Where(x => x != metadata.Name).ToArray();
                LastFirstName = metadata.LastFirstName;
                // A missing birth or death date becomes NullDateValue.Empty, never null.
                BirthDate = metadata.BirthDate != null ? metadata.BirthDate.ToNullDateValue() : NullDateValue.Empty;
                DeathDate = metadata.DeathDate != null ? metadata.DeathDate.ToNullDateValue() : NullDateValue.Empty;
                YearsActive = Eldelin.Broker.BrokerUtils.ConvertYearsActive(metadata.YearsActive, metadata.DecadesActive);
                // When metadata has no type, the value is the enum cast from 0. Otherwise the
                // string is parsed into Api.PerformerType.
                Type = (Api.PerformerType)(metadata.Type != null ? Base.Utils.Parse<Api.PerformerType>(metadata.Type.Value) : 0);
                BirthPlace = metadata.BirthPlace;
                DeathPlace = metadata.DeathPlace;
                Country = metadata.Country;
                // Metadata contributes at most one avatar id and one photo id. AvatarCount and
                // PhotoCount come separately from metadata, so a count can exceed the length of
                // its array.
                var avatar = images.GetMetadataPerformerAvatar(metadata.PerformerId);
                AvatarImageIds = avatar != null ? new long[] { avatar.ImageId } : Array.Empty<long>();
                AvatarCount = metadata.AvatarCount;
                var photo = images.GetMetadataPerformerPhoto(metadata.PerformerId);
                PhotoImageIds = photo != null ? new long[] { photo.ImageId } : Array.Empty<long>();
                PhotoCount = metadata.PhotoCount;
                // True when the metadata carries any entries in Images.
                HasLegacyImage = metadata.Images.Count > 0;
                HasClassicalBiography = metadata.ClassicalBiography != null;
                // Relationships are split by type into four id arrays, keeping their order.
                // Relationships of any other type are dropped.
                MemberOf = metadata.Relationships.Where(x => x.RelationshipType == Eldelin.Msg.Metadata.PerformerRelationshipType.MemberOf).Select(x => TinySooid.Get(x.PerformerId)).ToArray();
                Founded = metadata.Relationships.Where(x => x.RelationshipType == Eldelin.Msg.Metadata.PerformerRelationshipType.Founder).Select(x => TinySooid.Get(x.PerformerId)).ToArray();
                AlsoPerformedAs = metadata.Relationships.Where(x => x.RelationshipType == Eldelin.Msg.Metadata.PerformerRelationshipType.AlsoPerformedAs).Select(x => TinySooid.Get(x.PerformerId)).ToArray();
                Conducted = metadata.Relationships.Where(x => x.RelationshipType == Eldelin.Msg.Metadata.PerformerRelationshipType.Conducted).Select(x => TinySooid.Get(x.PerformerId)).ToArray();
                // Only the metadata path marks the performer as identified. Local-only and
                // overlay-only performers keep false.
                IsIdentified = true;
                IsVariousArtists = metadata.PerformerId == LibraryUtils.VariousArtistsSooid;
                IsUnknownComposer = metadata.PerformerId == LibraryUtils.UnknownComposerSooid;
                // An explicit metadata flag wins. Only when it is null is the name string tested
                // instead.
                IsNameOnly = metadata.IsNameOnly ?? Munge.IsNameOnlyPerformerString(metadata.Name);
                // A missing content hash is stored as 0.
                MetadataContentHash = metadata.ContentHash ?? 0;
                citype = metadata.IsClassicalComposer;
                PerformerPopularity = metadata.PerformerPopularity;
                Classicalness = metadata.Classicalness;
                Composerness = metadata.Composerness;
                Ensembleness = metadata.Ensembleness;
                Conductorness = metadata.Conductorness;
                Producerness = metadata.Producerness;
                AlbumArtistness = metadata.AlbumArtistness;
                Performerness = metadata.Performerness;
                ComposerPopularity = metadata.ComposerPopularity;
                // LocalizedName is assigned only on this path and is otherwise null. As a result,
                // the overlay's localized-name rewriting below runs only for metadata-backed
                // performers.
                LocalizedName = LibraryUtils.ConvertLocalizedTextToApi(metadata.LocalizedName, "artistName");

                // Metadata genres are kept only when the library settings enable them. Otherwise
                // MetadataGenres ends up holding nothing.
                if (settings.UseMetadataGenres)
                {
                    metaGenres.AddAll(metadata.Genres);
                }
            }
            else if (local != null && local.LocalMetadata != null)
            {
                // Local path: only the id, name and the two special-performer flags are set.
                // Relationships, images and dates stay empty, and the timestamp is taken below
                // from local itself.
                PerformerId = TinySooid.Get(local.PerformerId);
                Name = local.LocalMetadata.Name;
                IsVariousArtists = local.LocalMetadata.IsVariousArtists ?? false;
                IsUnknownComposer = local.LocalMetadata.IsUnknownComposer ?? false;
                // Unlike the metadata path, there is no stored flag here, so name-only status is
                // always computed from the name.
                IsNameOnly = Munge.IsNameOnlyPerformerString(Name);
                cids.Add(local.PerformerId);
            }
            else if (overlay != null)
            {
                // Overlay-only path: Name falls back to "" when the overlay has none, and cids
                // stays empty.
                PerformerId = TinySooid.Get(overlay.PerformerId);
                Name = overlay.Name ?? "";
            }
            else
            {
                throw new FormatException("Invalid MusicDb.LocalPerformer: couldn't find a name or id for this performer");
            }

            // The local timestamp counts whenever local is given, even if metadata supplied the
            // base fields.
            if (local != null)
            {
                Timestamp = Math.Max(Timestamp, local.Timestamp ?? 0);
            }

            // IsSoundtrack, MergeKey and InvalidationKey are derived from the base name, before
            // the overlay's Name is applied below. An overlay rename therefore leaves all three
            // unchanged.
            IsSoundtrack = Munge.IsPerformerNameSoundtrack(Name);
            MergeKey = KeyNameHelper.DefaultMergeKey(Name);
            // The key is the SHA-1 of the merge key's UTF-8 bytes. Two performers with equal merge
            // keys get equal invalidation keys.
            InvalidationKey = SHA1Hash.Compute(Encoding.UTF8.GetBytes(MergeKey));
            // icoverride holds the overlay's classical-composer flag, which takes precedence over
            // the metadata value when resolved at the end.
            bool? icoverride = null;
            if (overlay != null)
            {
                Timestamp = Math.Max(Timestamp, overlay.Timestamp ?? 0);
                // Overlay edits follow a clear-then-set pattern: a ClearBase flag first resets the
                // base value, then a supplied replacement value wins. If both are set, the
                // replacement is kept.
                if (overlay.ClearBaseType ?? false)
                {
                    Type = Zalsabex.Broker.Api.PerformerType.Unknown;
                }

                if (overlay.Type != null)
                {
                    Type = overlay.Type.Value.ToApi();
                }

                // With localized names present, name edits must also rewrite LocalizedName.List so
                // that the two stay consistent. Each branch below builds a new list and replaces
                // the old one.
                if (LocalizedName?.List != null && LocalizedName.List.Count > 0)
                {
                    // A new name together with a last-first change or clear collapses every
                    // localized entry into a single native entry for all languages ("*"). That
                    // entry carries the overlay name and last-first name as its sort key, which is
                    // null when only the clear flag was set.
                    if (overlay.Name != null && ((overlay.ClearBaseLastFirstName ?? false) || overlay.LastFirstName != null))
                    {
                        Name = overlay.Name;
                        LastFirstName = overlay.LastFirstName;
                        var neww = new List<Api.LocalizedText>();
                        if (LocalizedName?.List != null && LocalizedName.List.Count > 0)
                        {
                            neww.Add(new Api.LocalizedText { Languages = new List<string>() { "*" }, Text = overlay.Name, IsNative = true, SortKey = overlay.LastFirstName });
                            LocalizedName.List = new List<Api.LocalizedText>(neww);
                        }
                    }
                    else if (overlay.Name != null)
                    {
                        Name = overlay.Name;
                        var neww = new List<Api.LocalizedText>();
                        if (LocalizedName?.List != null && LocalizedName.List.Count > 0)
                        {
                            foreach (var ln in LocalizedName.List)
                            {
                                neww.Add(new Api.LocalizedText {
                                    Languages = new List<string>(ln.Languages),
                                    Text = overlay.Name, IsNative = ln.IsNative, SortKey = ln.SortKey
                                });
                            }
                            LocalizedName.List = new List<Api.LocalizedText>(neww);
                        }
                    }
                    else if (overlay.LastFirstName != null)
                    {
                        LastFirstName = overlay.LastFirstName;
                        var neww = new List<Api.LocalizedText>();
                        if (LocalizedName?.List != null && LocalizedName.List.Count > 0)
                        {
                            foreach (var ln in LocalizedName.List)
                            {
                                neww.Add(new Api.LocalizedText {
                                    Languages = new List<string>(ln.Languages),
                                    Text = ln.Text,
                                    IsNative = ln.IsNative, SortKey = overlay.LastFirstName 
                                });
                            }
                            LocalizedName.List = new List<Api.LocalizedText>(neww);
                        }
                    }
                }
                else
                {
                    // Without localized names, Name and LastFirstName follow the plain
                    // clear-then-set rule.
                    if (overlay.Name != null)
                    {
                        Name = overlay.Name;
                    }

                    if (overlay.ClearBaseLastFirstName ?? false)
                    {
                        LastFirstName = null;
                    }
                    if (overlay.LastFirstName != null)
                    {
                        LastFirstName = overlay.LastFirstName;
                    }
                }

                // Places, dates, biography and years active all use the same clear-then-set rule.
                if (overlay.ClearBaseBirthPlace ?? false)
                {
                    BirthPlace = null;
                }
                if (overlay.BirthPlace != null)
                {
                    BirthPlace = overlay.BirthPlace;
                }
                if (overlay.ClearBaseDeathPlace ?? false)
                {
                    DeathPlace = null;
                }
                if (overlay.DeathPlace != null)
                {
                    DeathPlace = overlay.DeathPlace;
                }
                if (overlay.ClearBaseCountry ?? false)
                {
                    Country = null;
                }
                if (overlay.Country != null)
                {
                    Country = overlay.Country;
                }
                if (overlay.ClearBaseBirthDate ?? false)
                {
                    BirthDate = NullDateValue.Empty;
                }
                if (overlay.BirthDate != null)
                {
                    BirthDate = overlay.BirthDate.ToNullDateValue();
                }
                if (overlay.ClearBaseDeathDate ?? false)
                {
                    DeathDate = NullDateValue.Empty;
                }
                if (overlay.DeathDate != null)
                {
                    DeathDate = overlay.DeathDate.ToNullDateValue();
                }
                if (overlay.ClearBaseClassicalBiography ?? false)
                {
                    HasClassicalBiography = false;
                }
                // A biography supplied by the overlay sets this to true. It then feeds the
                // classical-composer fallback below.
                if (overlay.ClassicalBiography != null)
                {
                    HasClassicalBiography = true;
                }
                if (overlay.ClearBaseYearsActive ?? false)
                {
                    YearsActive = YearRangeValue.Empty;
                }
                if (overlay.YearsActive != null)
                {
                    // Overlay years are converted without any decades, which are passed as an
                    // empty array.
                    YearsActive = Eldelin.Broker.BrokerUtils.ConvertYearsActive(overlay.YearsActive, Array.Empty<int>());
                }
                icoverride = overlay.IsClassicalComposer;
                // Clearing and removals affect only metadata genres. Added genres go to EditGenres
                // and are not filtered by RemoveGenres. For example, metadata [Rock, Pop], remove
                // [Pop] and add [Jazz] give MetadataGenres [Rock], EditGenres [Jazz] and
                // RemoveGenres [Pop].
                if (overlay.ClearBaseGenres ?? false)
                {
                    metaGenres.Clear();
                }
                if (overlay.RemoveGenres.Count > 0)
                {
                    metaGenres.RemoveAll(x => overlay.RemoveGenres.Contains(x));
                }
                RemoveGenres = overlay.RemoveGenres.ToArray();
                if (overlay.AddGenres.Count > 0)
                {
                    editGenres.AddAll(overlay.AddGenres);
                }
                if (overlay.ClearBaseAlsoKnownAs ?? false)
                {
                    AlsoKnownAs = Array.Empty<string>();
                }
                // Additions are appended, then anything in the removal list is dropped, then
                // duplicates are removed, so a removal beats an addition of the same string. For
                // example, base [A,B], add [C,B] and remove [A] give [A,B,C,B], then [B,C,B], then
                // [B,C].
                if (overlay.AddAlsoKnownAs.Count + overlay.RemoveAlsoKnownAs.Count > 0)
                {
                    var adds = overlay.AddAlsoKnownAs;
                    var rems = overlay.RemoveAlsoKnownAs.ToList();
                    AlsoKnownAs = AlsoKnownAs.Concat(adds).Where(x => !rems.Contains(x)).Distinct().ToArray();
                }
                Tags = overlay.Tags.ToArray();
                // ClearBaseImageIds empties both the avatar and photo arrays. The same add and
                // remove lists are then applied to each, so an added image id appears in both
                // arrays.
                if (overlay.ClearBaseImageIds ?? false)
                {
                    AvatarImageIds = Array.Empty<long>();
                }
                if (overlay.AddImageIds.Count + overlay.RemoveImageIds.Count > 0)
                {
                    var adds = overlay.AddImageIds;
                    var rems = overlay.RemoveImageIds.ToList();
                    AvatarImageIds = AvatarImageIds.Concat(adds).Where(x => !rems.Contains(x)).Distinct().ToArray();
                }
                if (overlay.ClearBaseImageIds ?? false)
                {
                    PhotoImageIds = Array.Empty<long>();
                }
                if (overlay.AddImageIds.Count + overlay.RemoveImageIds.Count > 0)
                {
                    var adds = overlay.AddImageIds;
                    var rems = overlay.RemoveImageIds.ToList();
                    PhotoImageIds = PhotoImageIds.Concat(adds).Where(x => !rems.Contains(x)).Distinct().ToArray();
                }
                // The main-image clear flag and id are stored as given, without being checked
                // against the avatar or photo arrays.
                ClearBaseMainImageId = overlay.ClearBaseMainImageId ?? false;
                MainImageId = overlay.MainImageId;
            }
            else
            {
                // Without an overlay these arrays are set empty so serialization never writes
                // null. MainImageId stays null and ClearBaseMainImageId stays false.
                RemoveGenres = Array.Empty<string>();
                Tags = Array.Empty<string>();
            }

            // Precedence is the overlay flag, then the metadata flag, then a computed value. The
            // computed value is true if a biography exists after overlay edits, or if
            // KnownComposers recognises any collected source id. With no flags and no biography,
            // the result depends only on cids.
            IsClassicalComposer = icoverride ?? citype ?? (HasClassicalBiography || KnownComposers.IsKnownComposer(cids));

            MetadataGenres = metaGenres.ToArray();
            EditGenres = editGenres.ToArray();
            HashSet<string> names = new HashSet<string>();
            names.Add(Name);
            if (LastFirstName != null)
            {
                names.Add(LastFirstName);
            }
            names.AddAll(AlsoKnownAs);
            // The settings sequence is copied so the stored record reflects the settings it was
            // built with.
            PerformerSettingsSeq = settings.PerformerSettingsSeq;
        }

        /// <summary>
        /// This is written as the first byte of every record and must match on read, so it must
        /// stay within 0 to 255. Any change to the field order in the reader or writer leaves older
        /// records unreadable under the same number.
        /// </summary>
        public const int BinaryFormatVersion = 43;
        /// <summary>
        /// Fields are read with a shared offset o, advanced by reference, in exactly the order
        /// ToByteBuffer writes them. A different first byte throws InvalidVersionException before
        /// anything else is read.
        /// </summary>
        public PerformerLiteData(ByteBuffer bb)
        {
            byte[] data = bb.Data;
            int o = 0;

            byte version = BinaryHelper.ReadByte(data, ref o);
            if (version != BinaryFormatVersion)
            {
                throw new InvalidVersionException();
            }

            PerformerId = BinaryHelper.ReadLong(data, ref o);
            ZalsabexPerformerId = BinaryHelper.ReadOptionalLong(data, ref o);
            Timestamp = BinaryHelper.ReadLong(data, ref o);
            SourcePerformerIds = BinaryHelper.ReadLongArray(data, ref o);
            Name = BinaryHelper.ReadString(data, ref o);
            // This optional string is read and discarded. It matches the placeholder written by
            // ToByteBuffer and keeps every later field aligned.
            BinaryHelper.ReadOptionalString(data, ref o);
            AlsoKnownAs = BinaryHelper.ReadStringList(data, ref o);
            MergeKey = BinaryHelper.ReadString(data, ref o);
            LastFirstName = BinaryHelper.ReadOptionalString(data, ref o);
            BirthDate = MusicBinaryHelper.ReadNullDateValue(data, ref o);
            DeathDate = MusicBinaryHelper.ReadNullDateValue(data, ref o);
            YearsActive = MusicBinaryHelper.ReadYearRange(data, ref o);
            // Type occupies a single byte, matching the byte cast used when writing.
            Type = (Api.PerformerType)BinaryHelper.ReadByte(data, ref o);
            BirthPlace = BinaryHelper.ReadOptionalString(data, ref o);
            DeathPlace = BinaryHelper.ReadOptionalString(data, ref o);
            Country = BinaryHelper.ReadOptionalString(data, ref o);
            AvatarImageIds = BinaryHelper.ReadLongArray(data, ref o);
            AvatarCount = BinaryHelper.ReadOptionalInteger(data, ref o);
            PhotoImageIds = BinaryHelper.ReadLongArray(data, ref o);
            PhotoCount = BinaryHelper.ReadOptionalInteger(data, ref o);
            HasLegacyImage = BinaryHelper.ReadBoolean(data, ref o);
            ClearBaseMainImageId = BinaryHelper.ReadBoolean(data, ref o);
            MainImageId = BinaryHelper.ReadOptionalLong(data, ref o);
            HasClassicalBiography = BinaryHelper.ReadBoolean(data, ref o);
            MemberOf = BinaryHelper.ReadLongArray(data, ref o);
            Founded = BinaryHelper.ReadLongArray(data, ref o);
            AlsoPerformedAs = BinaryHelper.ReadLongArray(data, ref o);
            Conducted = BinaryHelper.ReadLongArray(data, ref o);
            IsVariousArtists = BinaryHelper.ReadBoolean(data, ref o);
            IsUnknownComposer = BinaryHelper.ReadBoolean(data, ref o);
            IsNameOnly = BinaryHelper.ReadBoolean(data, ref o);
            IsClassicalComposer = BinaryHelper.ReadBoolean(data, ref o);
            IsSoundtrack = BinaryHelper.ReadBoolean(data, ref o);
            Tags = BinaryHelper.ReadStringList(data, ref o);
            // The invalidation key is restored as stored, not recomputed from MergeKey.
            InvalidationKey = MusicBinaryHelper.ReadSHA1Hash(data, ref o);
            IsIdentified = BinaryHelper.ReadBoolean(data, ref o);
            MetadataGenres = BinaryHelper.ReadStringList(data, ref o);
            EditGenres = BinaryHelper.ReadStringList(data, ref o);
            RemoveGenres = BinaryHelper.ReadStringList(data, ref o);
            MetadataContentHash = BinaryHelper.ReadLong(data, ref o);
            PerformerSettingsSeq = BinaryHelper.ReadInteger(data, ref o);
            PerformerPopularity = BinaryHelper.ReadOptionalDouble(data, ref o);
            ComposerPopularity = BinaryHelper.ReadOptionalDouble(data, ref o);
            Classicalness = BinaryHelper.ReadOptionalDouble(data, ref o);
            Composerness = BinaryHelper.ReadOptionalDouble(data, ref o);
            Ensembleness = BinaryHelper.ReadOptionalDouble(data, ref o);
            Conductorness = BinaryHelper.ReadOptionalDouble(data, ref o);
            Producerness = BinaryHelper.ReadOptionalDouble(data, ref o);
            AlbumArtistness = BinaryHelper.ReadOptionalDouble(data, ref o);
            Performerness = BinaryHelper.ReadOptionalDouble(data, ref o);
            // The "artistName" argument matches the one used when LocalizedName is built from
            // metadata.
            LocalizedName = MusicBinaryHelper.ReadLocalizedTextData(data, ref o, "artistName");
        }

        /// <summary>
        /// Performer ids, including sources and all four relationship arrays, go to VisitTinySooid,
        /// and avatar, photo and main image ids go to VisitImage. ZalsabexPerformerId is not
        /// visited. MainImageId is passed even when null.
        /// </summary>
        public void Vacuum(VacuumOperation op)
        {
            op.VisitTinySooid(PerformerId);
            foreach (var id in SourcePerformerIds)
            {
                op.VisitTinySooid(id);
            }
            foreach (var id in MemberOf)
            {
                op.VisitTinySooid(id);
            }
            foreach (var id in Founded)
            {
                op.VisitTinySooid(id);
            }
            foreach (var id in AlsoPerformedAs)
            {
                op.VisitTinySooid(id);
            }
            foreach (var id in Conducted)
            {
                op.VisitTinySooid(id);
            }
            foreach (var id in AvatarImageIds)
            {
                op.VisitImage(id);
            }
            foreach (var id in PhotoImageIds)
            {
                op.VisitImage(id);
            }
            // MainImageId is nullable, so VisitImage receives null when no main image was set.
            op.VisitImage(MainImageId);
        }

        public long PerformerId { get; private set; }
        public long? ZalsabexPerformerId { get; private set; }
        public long Timestamp { get; private set; }
        public long[] SourcePerformerIds { get; private set; }
        public string Name { get; private set; }
        public string[] AlsoKnownAs { get; private set; }
        /// <summary>
        /// Derived from the base name before overlay edits and persisted. The ByteBuffer
        /// constructor restores it rather than recomputing it.
        /// </summary>
        public string MergeKey { get; private set; }
        public string LastFirstName { get; private set; }
        public Api.LocalizedTextLookup LocalizedName { get; private set; }
        public NullDateValue BirthDate { get; private set; }
        public NullDateValue DeathDate { get; private set; }
        public YearRangeValue YearsActive { get; private set; }
        public Api.PerformerType Type { get; private set; }
        public string BirthPlace { get; private set; }
        public string DeathPlace { get; private set; }
        public string Country { get; private set; }
        public long[] AvatarImageIds { get; private set; }
        public int? AvatarCount { get; private set; }
        public long[] PhotoImageIds { get; private set; }
        public int? PhotoCount { get; private set; }
        public bool HasLegacyImage { get; private set; }
        /// <summary>
        /// Recorded from the overlay as a flag, separate from MainImageId, so consumers can tell a
        /// cleared base main image apart from an unset one.
        /// </summary>
        public bool ClearBaseMainImageId { get; private set; }
        public long? MainImageId { get; private set; }
        public bool HasClassicalBiography { get; private set; }
        public bool IsVariousArtists { get; private set; }
        public bool IsUnknownComposer { get; private set; }
        public bool IsNameOnly { get; private set; }
        public bool IsClassicalComposer { get; private set; }
        public bool IsSoundtrack { get; private set; }
        public long[] MemberOf { get; private set; }
        public long[] Founded { get; private set; }
        public long[] AlsoPerformedAs { get; private set; }
        public long[] Conducted { get; private set; }
        public string[] Tags { get; private set; }
        public SHA1Hash InvalidationKey { get; private set; }
        /// <summary>
        /// True only for records built from metadata or restored as such.
        /// </summary>
        public bool IsIdentified { get; private set; }
        public string[] MetadataGenres { get; private set; }
        public string[] EditGenres { get; private set; }
        public string[] RemoveGenres { get; private set; }
        public long MetadataContentHash { get; private set; }
        public int PerformerSettingsSeq { get; private set; }
        public double? PerformerPopularity { get; private set; }
        public double? ComposerPopularity { get; private set; }
        public double? Classicalness { get; private set; }
        public double? Composerness { get; private set; }
        public double? Ensembleness { get; private set; }
        public double? Conductorness { get; private set; }
        public double? Producerness { get; private set; }
        public double? AlbumArtistness { get; private set; }
        public double? Performerness { get; private set; }

        /// <summary>
        /// Writes the version byte and then every field in the order the ByteBuffer constructor
        /// reads them. A field added, removed or reordered here must change there too. The result
        /// is taken through stream.Buffer.Retain inside the using block, before the stream is
        /// disposed.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var stream = new ByteBufferStream())
            {
                BinaryHelper.WriteByte((byte)BinaryFormatVersion, stream);
                BinaryHelper.WriteLong(PerformerId, stream);
                BinaryHelper.WriteOptionalLong(ZalsabexPerformerId, stream);
                BinaryHelper.WriteLong(Timestamp, stream);
                BinaryHelper.WriteLongArray(SourcePerformerIds, stream);
                BinaryHelper.WriteString(Name, stream);
                BinaryHelper.WriteOptionalString(null, stream); // unused
                BinaryHelper.WriteStringList(AlsoKnownAs, stream);
                BinaryHelper.WriteString(MergeKey, stream);
                BinaryHelper.WriteOptionalString(LastFirstName, stream);
                MusicBinaryHelper.WriteNullDateValue(BirthDate, stream);
                MusicBinaryHelper.WriteNullDateValue(DeathDate, stream);
                MusicBinaryHelper.WriteYearRange(YearsActive, stream);
                // Type is narrowed to one byte, matching the single-byte read in the ByteBuffer
                // constructor.
                BinaryHelper.WriteByte((byte)Type, stream);
                BinaryHelper.WriteOptionalString(BirthPlace, stream);
                BinaryHelper.WriteOptionalString(DeathPlace, stream);
                BinaryHelper.WriteOptionalString(Country, stream);
                BinaryHelper.WriteLongArray(AvatarImageIds, stream);
                BinaryHelper.WriteOptionalInteger(AvatarCount, stream);
                BinaryHelper.WriteLongArray(PhotoImageIds, stream);
                BinaryHelper.WriteOptionalInteger(PhotoCount, stream);
                BinaryHelper.WriteBoolean(HasLegacyImage, stream);
                BinaryHelper.WriteBoolean(ClearBaseMainImageId, stream);
                BinaryHelper.WriteOptionalLong(MainImageId, stream);
                BinaryHelper.WriteBoolean(HasClassicalBiography, stream);
                BinaryHelper.WriteLongArray(MemberOf, stream);
                BinaryHelper.WriteLongArray(Founded, stream);
                BinaryHelper.WriteLongArray(AlsoPerformedAs, stream);
                BinaryHelper.WriteLongArray(Conducted, stream);
                BinaryHelper.WriteBoolean(IsVariousArtists, stream);
                BinaryHelper.WriteBoolean(IsUnknownComposer, stream);
                BinaryHelper.WriteBoolean(IsNameOnly, stream);
                BinaryHelper.WriteBoolean(IsClassicalComposer, stream);
                BinaryHelper.WriteBoolean(IsSoundtrack, stream);
                BinaryHelper.WriteStringList(Tags, stream);
                // The hash is written here and read back directly, so records keep their original
                // invalidation key even if the merge-key rules change.
                MusicBinaryHelper.WriteSHA1Hash(InvalidationKey, stream);
                BinaryHelper.WriteBoolean(IsIdentified, stream);
                BinaryHelper.WriteStringList(MetadataGenres, stream);
                BinaryHelper.WriteStringList(EditGenres, stream);
                BinaryHelper.WriteStringList(RemoveGenres, stream);
                BinaryHelper.WriteLong(MetadataContentHash, stream);
                BinaryHelper.WriteInteger(PerformerSettingsSeq, stream);
                BinaryHelper.WriteOptionalDouble(PerformerPopularity, stream);
                BinaryHelper.WriteOptionalDouble(ComposerPopularity, stream);
                BinaryHelper.WriteOptionalDouble(Classicalness, stream);
                BinaryHelper.WriteOptionalDouble(Composerness, stream);
                BinaryHelper.WriteOptionalDouble(Ensembleness, stream);
                BinaryHelper.WriteOptionalDouble(Conductorness, stream);
                BinaryHelper.WriteOptionalDouble(Producerness, stream);
                BinaryHelper.WriteOptionalDouble(AlbumArtistness, stream);
                BinaryHelper.WriteOptionalDouble(Performerness, stream);
                MusicBinaryHelper.WriteLocalizedTextData(LocalizedName, stream);
                return stream.Buffer.Retain();
            }
        }
    }
}

/*
 * Holds one track's clumping inputs, copied from either a TrackLiteData or a LibraryTrack record,
 * with settable tags and a way to drop its bulky data. Equality and hashing use only TrackId, so a
 * track stays usable as a set or dictionary key even after ReleaseMemory nulls its payload.
 */
using Base;
using System;
using System.Collections.Generic;

#nullable disable

namespace Zalsabex.Broker.Music
{
    public class ClumpingTrack
    {
        // constructing
        //
        public ClumpingTrack(long trackid, TrackLiteData data, bool clumping_required)
        {
            this.TrackId = trackid;
            this.ServiceId = data.ServiceId;
            this.ClumpingData = data.ClumpingData;
            this.ClumpingRequired = clumping_required;
            this.Format = data.Format;
            this.IsDeleted = data.IsDeleted;
            this.PrimaryClumpingInvalidationKeys = data.PrimaryClumpingInvalidationKeys;
            this.SecondaryClumpingInvalidationKeys = data.SecondaryClumpingInvalidationKeys;
            this.StorageBackendId = data.StorageBackendId;
            this.ClumpingVersion = data.ClumpingVersion;
        }
        
        public ClumpingTrack(long trackid, LibraryTrack data, bool clumping_required)
        {
            this.TrackId = trackid;
            // LibraryTrack exposes the service id as ServiceTrackId; otherwise both constructors
            // copy the same fields.
            this.ServiceId = data.ServiceTrackId;
            this.ClumpingData = data.ClumpingData;
            this.ClumpingRequired = clumping_required;
            this.Format = data.Format;
            this.IsDeleted = data.IsDeleted;
            this.PrimaryClumpingInvalidationKeys = data.PrimaryClumpingInvalidationKeys;
            this.SecondaryClumpingInvalidationKeys = data.SecondaryClumpingInvalidationKeys;
            this.StorageBackendId = data.StorageBackendId;
            this.ClumpingVersion = data.ClumpingVersion;
        }

        // public members
        //
        public long TrackId { get; private set; }
        public ClumpingData ClumpingData { get; private set; }
        /// <summary>
        /// Settable after construction, unlike most fields here, and it plays no part in equality
        /// or hashing.
        /// </summary>
        public bool ClumpingRequired { get; set; }
        public int Format { get; private set; }
        public long? ServiceId { get; private set; }
        public IEnumerable<SHA1Hash> PrimaryClumpingInvalidationKeys { get; private set; }
        public IEnumerable<SHA1Hash> SecondaryClumpingInvalidationKeys { get; private set; }
        public bool IsDeleted { get; private set; }
        public Guid StorageBackendId { get; private set; }
        public int ClumpingVersion { get; private set; }
        public MusicTags Tags {
            get => _tags;
            set => _tags = value;
        }
        MusicTags _tags;

        // overridees
        //
        public override int GetHashCode()
        {
            return this.TrackId.GetHashCode();
        }

        /// <summary>
        /// Nulls the tags, the clumping data and both key lists; afterwards those members read
        /// null, while the ids, flags, format, backend and version remain. Hashing and equality are
        /// unaffected because they read only TrackId.
        /// </summary>
        public void ReleaseMemory()
        {
            this.Tags = null;
            this.ClumpingData = null;
            this.PrimaryClumpingInvalidationKeys = null;
            this.SecondaryClumpingInvalidationKeys = null;
        }

        public override bool Equals(object other)
        {
            var that = other as ClumpingTrack;
            // Null or any other type compares unequal, while two copies of one track that carry
            // different data compare equal.
            if (that == null) return false;
            return that.TrackId == this.TrackId;
        }
    }
}

/*
 * Holds one aux file's clumping inputs, copied from either an AuxFileLiteData or a LibraryAuxFile
 * record, plus two values derived lazily and cached: a Sooid from the id and a directory from the
 * clumping path. Equality and hashing use only AuxFileId, so hashed collections treat copies with
 * differing flags or paths as the same file.
 */
using Base;
using System;
using System.Collections.Generic;

#nullable enable

namespace Zalsabex.Broker.Music
{
    public class ClumpingAuxFile
    {
        // constructing
        //
        public ClumpingAuxFile(long auxfileid, AuxFileLiteData data, bool clumping_required)
        {
            this.AuxFileId = auxfileid;
            this.ClumpingRequired = clumping_required;
            this.ClumpingInvalidationKeys = data.ClumpingInvalidationKeys;
            this.IsDeleted = data.IsDeleted;
            this.StorageBackendId = data.StorageBackendId;
            this.ClumpingPath = data.ClumpingPath;
        }

        public ClumpingAuxFile(long auxfileid, LibraryAuxFile data, bool clumping_required)
        {
            this.AuxFileId = auxfileid;
            this.ClumpingRequired = clumping_required;
            this.ClumpingInvalidationKeys = data.ClumpingInvalidationKeys;
            this.IsDeleted = data.IsDeleted;
            // LibraryAuxFile supplies LocationId and RelativePath where the lite record has
            // StorageBackendId and ClumpingPath.
            this.StorageBackendId = data.LocationId;
            this.ClumpingPath = data.RelativePath;
        }

        // public members
        //
        public long AuxFileId { get; private set; }
        public bool ClumpingRequired { get; set; }
        public bool IsDeleted { get; set; }
        public Guid StorageBackendId { get; private set; }
        public string? ClumpingPath { get; private set; }
        public IEnumerable<SHA1Hash>? ClumpingInvalidationKeys { get; private set; }

        public Sooid AuxFileSooid
        {
            get
            {
                // Computed on first read from AuxFileId, which is fixed after construction, so the
                // cached value never goes stale.
                if (!_auxfilesooid.HasValue)
                {
                    _auxfilesooid = TinySooid.Get(this.AuxFileId);
                }
                return _auxfilesooid.Value;
            }
        }

        public string? ClumpingDirectory
        {
            get
            {
                // A null path yields null and is recomputed on each read; once non-null, the
                // result is kept, and ClumpingPath can't change after construction.
                if (_lazy_clumpingdirectory != null) return _lazy_clumpingdirectory;

                if (this.ClumpingPath != null)
                {
                    _lazy_clumpingdirectory = ClumpingUtils.GetClumpingDirectory(this.ClumpingPath, true);
                }

                return _lazy_clumpingdirectory;
            }
        }

        // overridees
        //
        public override int GetHashCode()
        {
            return this.AuxFileId.GetHashCode();
        }

        public override bool Equals(object? other)
        {
            var that = other as ClumpingAuxFile;
            // Null or any object that is not a ClumpingAuxFile compares unequal.
            if (that == null) return false;
            return that.AuxFileId == this.AuxFileId;
        }

        // privates / protecteds
        //
        Sooid? _auxfilesooid;
        string? _lazy_clumpingdirectory;
    }
}

/*
 * Defines value records that hold per-step counts and timings for a migration of music data into
 * records, plus two helpers. RowsStepCounts implements its own text form, hash and equality.
 * FillStepCounts and IndexStepCounts use explicit constructors and init properties, and
 * TagsStepCounts is positional. KvIndexRecords collects raw byte rows in three lists with a kept
 * counter, and ByteOrderComparer orders byte keys lexicographically.
 */
using System;
using System.Collections.Generic;
using System.Text;


#nullable enable
#nullable disable warnings
namespace Zalsabex.Broker.Music;

public partial class MusicDatabase
{
    #region data -> records DB Migration Code

    internal readonly partial record struct RowsStepCounts : IEquatable<RowsStepCounts>
    {
        /// <summary>
        /// Builds the same shape a compiler-generated record string has, for example
        /// "RowsStepCounts { Records = 3, BlobsDeleted = 1, ..., Check = 00:00:02 }".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(RowsStepCounts));
            builder.Append(" { ");
            // PrintMembers always returns true, so the space before the closing brace is always
            // added.
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Writes all six members in a fixed order, separated by ", ", with TimeSpan values in
        /// their default format. Any new member has to be added here, in GetHashCode and in Equals.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Records = ").Append(Records.ToString());
            builder.Append(", BlobsDeleted = ").Append(BlobsDeleted.ToString());
            builder.Append(", BlobsKept = ").Append(BlobsKept.ToString());
            builder.Append(", DoneBefore = ").Append(DoneBefore.ToString());
            builder.Append(", Copy = ").Append(Copy.ToString());
            builder.Append(", Check = ").Append(Check.ToString());
            return true;
        }

        public override int GetHashCode()
        {
            // The multiply-add overflows for most inputs, and unchecked makes it wrap rather than
            // throw in a checked build.
            unchecked
            {
                int hash = Records.GetHashCode();
                hash = hash * -1521134295 + BlobsDeleted.GetHashCode();
                hash = hash * -1521134295 + BlobsKept.GetHashCode();
                hash = hash * -1521134295 + DoneBefore.GetHashCode();
                hash = hash * -1521134295 + Copy.GetHashCode();
                hash = hash * -1521134295 + Check.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Two instances are equal only when all six members match, so the TimeSpan values must
        /// have the same ticks.
        /// </summary>
        public bool Equals(RowsStepCounts other) =>
            Records == other.Records && BlobsDeleted == other.BlobsDeleted && BlobsKept == other.BlobsKept && DoneBefore == other.DoneBefore && Copy == other.Copy && Check == other.Check;

        public void Deconstruct(out long Records, out long BlobsDeleted, out long BlobsKept, out long DoneBefore, out TimeSpan Copy, out TimeSpan Check) =>
            (Records, BlobsDeleted, BlobsKept, DoneBefore, Copy, Check) = (this.Records, this.BlobsDeleted, this.BlobsKept, this.DoneBefore, this.Copy, this.Check);
    }

    internal readonly record struct FillStepCounts : IEquatable<FillStepCounts>
    {
        /// <summary>
        /// Sets all four properties at once. Because they are init-only, a with-expression can
        /// still replace single values afterwards.
        /// </summary>
        public FillStepCounts(long RowsFilled, bool FillSkipped, TimeSpan Fill, TimeSpan Total) =>
            (this.RowsFilled, this.FillSkipped, this.Fill, this.Total) = (RowsFilled, FillSkipped, Fill, Total);
        public long RowsFilled { get; init; }
        public bool FillSkipped { get; init; }
        public TimeSpan Fill { get; init; }
        public TimeSpan Total { get; init; }
        public void Deconstruct(out long RowsFilled, out bool FillSkipped, out TimeSpan Fill, out TimeSpan Total) =>
            (RowsFilled, FillSkipped, Fill, Total) = (this.RowsFilled, this.FillSkipped, this.Fill, this.Total);
    }

    /// <summary>
    /// The positional form gives the compiler's properties, equality and Deconstruct for all nine
    /// values, in the order listed.
    /// </summary>
    internal readonly record struct TagsStepCounts(long Records, long Copied, long OrphansDeleted, long UndecodableKept, long NonCanonical, long Pairs, TimeSpan Scan, TimeSpan Copy, TimeSpan Total);

    #endregion

    #region INDEX MIGRATION INTO RECORDS

    internal readonly record struct IndexStepCounts : IEquatable<IndexStepCounts>
    {
        /// <summary>
        /// Assigns the six counters and three durations by position, so arguments passed in the
        /// wrong order still compile when their types match.
        /// </summary>
        public IndexStepCounts(long RowsFilled, long FileKeyDataMoved, long FileKeyDataKept, long SignatureFileKeyDeleted, long AlbumTrackDeleted, long AuxSignatureFileKeyKept, TimeSpan Preflight, TimeSpan Fill, TimeSpan Total) =>
            (this.RowsFilled, this.FileKeyDataMoved, this.FileKeyDataKept, this.SignatureFileKeyDeleted, this.AlbumTrackDeleted, this.AuxSignatureFileKeyKept, this.Preflight, this.Fill, this.Total) = (RowsFilled, FileKeyDataMoved, FileKeyDataKept, SignatureFileKeyDeleted, AlbumTrackDeleted, AuxSignatureFileKeyKept, Preflight, Fill, Total);
        public long RowsFilled { get; init; }
        public long FileKeyDataMoved { get; init; }
        public long FileKeyDataKept { get; init; }
        public long SignatureFileKeyDeleted { get; init; }
        public long AlbumTrackDeleted { get; init; }
        public long AuxSignatureFileKeyKept { get; init; }
        public TimeSpan Preflight { get; init; }
        public TimeSpan Fill { get; init; }
        public TimeSpan Total { get; init; }
        public void Deconstruct(out long RowsFilled, out long FileKeyDataMoved, out long FileKeyDataKept, out long SignatureFileKeyDeleted, out long AlbumTrackDeleted, out long AuxSignatureFileKeyKept, out TimeSpan Preflight, out TimeSpan Fill, out TimeSpan Total) =>
            (RowsFilled, FileKeyDataMoved, FileKeyDataKept, SignatureFileKeyDeleted, AlbumTrackDeleted, AuxSignatureFileKeyKept, Preflight, Fill, Total) = (this.RowsFilled, this.FileKeyDataMoved, this.FileKeyDataKept, this.SignatureFileKeyDeleted, this.AlbumTrackDeleted, this.AuxSignatureFileKeyKept, this.Preflight, this.Fill, this.Total);
    }

    /// <summary>
    /// A mutable holder. The readonly fields keep each list reference fixed, but entries are still
    /// added to the lists and the counter is changed.
    /// </summary>
    private sealed class KvIndexRecords
    {
        internal readonly List<byte[]> FileKeyData = new();
        internal readonly List<byte[]> SignatureFileKey = new();
        internal readonly List<byte[]> AlbumTrack = new();
        internal long AuxSignatureFileKeyKept;
    }

    #endregion

    #region ROWS RECONCILIATION

    private sealed class ByteOrderComparer : IComparer<byte[]>
    {
        /// <summary>
        /// Compares unsigned bytes in order, and a prefix sorts first, for example {1,2} &lt;
        /// {1,2,0} and {0x01} &lt; {0xFF}. A null array becomes an empty span, so it compares equal
        /// to an empty array.
        /// </summary>
        public int Compare(byte[] a, byte[] b) => a.AsSpan().SequenceCompareTo(b);
    }

    #endregion
}

/*
 * Holds ReplayGain loudness figures as an immutable record of five optional doubles. Like
 * LocalTrackMetadataValue, it pairs a Schema and manifest strings with hand-written equality,
 * hashing, printing and copying over readonly backing fields. LocalTrackMetadataValue nests it
 * through its ReplayGainData struct entry, so this schema becomes part of that one. Every member
 * lists the same five fields, so a new field must be added to Schema, ValueManifest, PrintMembers,
 * GetHashCode, Equals and the copy constructor together.
 */
namespace Sqlite.Declaration.Model;

using Sqlite.Declaration.Schema;


public sealed record ReplayGainValue : Value
{
    public const string ValueMessageType = "MusicDb.ReplayGainData";
    public new static string MessageType => ValueMessageType;

    /// <summary>
    /// Holds only scalar fields, in Schema.Fields order, since this record has no nested values or
    /// lists.
    /// </summary>
    public const string ValueManifest = "TrackGainDb:double?;TrackPeakLinear:double?;AlbumGainDb:double?;AlbumPeakLinear:double?;ReferenceLoudnessLUFS:double?";
    public static readonly ValueSchema Schema = new(
        Name: nameof(ReplayGainValue), MessageType: ValueMessageType,
        Fields:
        [
            new("TrackGainDb", "double?"),
            new("TrackPeakLinear", "double?"),
            new("AlbumGainDb", "double?"),
            new("AlbumPeakLinear", "double?"),
            new("ReferenceLoudnessLUFS", "double?"),
        ])
        { Structs = [], Lists = [] };
    /// <summary>
    /// Both match Schema, which declares no structs and no lists, and must change if either gains
    /// an entry.
    /// </summary>
    public const string ValueStructs = "";
    public const string ValueLists = "";

    // ─── Init-only properties ───────────────────────────────
    private readonly double? _trackGainDb;
    public double? TrackGainDb { get => _trackGainDb; init => _trackGainDb = value; }
    private readonly double? _trackPeakLinear;
    public double? TrackPeakLinear { get => _trackPeakLinear; init => _trackPeakLinear = value; }
    private readonly double? _albumGainDb;
    public double? AlbumGainDb { get => _albumGainDb; init => _albumGainDb = value; }
    private readonly double? _albumPeakLinear;
    public double? AlbumPeakLinear { get => _albumPeakLinear; init => _albumPeakLinear = value; }
    private readonly double? _referenceLoudnessLufs;
    public double? ReferenceLoudnessLUFS { get => _referenceLoudnessLufs; init => _referenceLoudnessLufs = value; }

    // ─── Equality & formatting ───
    protected override System.Type EqualityContract => typeof(ReplayGainValue);

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("ReplayGainValue");
        sb.Append(" { ");
        // Output looks like "ReplayGainValue { TrackGainDb = -6.5, TrackPeakLinear = , ... }". An
        // unset value prints as nothing, and numbers follow the current culture's formatting.
        if (PrintMembers(sb)) sb.Append(' ');
        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("TrackGainDb = "); builder.Append(TrackGainDb.ToString());
        builder.Append(", TrackPeakLinear = "); builder.Append(TrackPeakLinear.ToString());
        builder.Append(", AlbumGainDb = "); builder.Append(AlbumGainDb.ToString());
        builder.Append(", AlbumPeakLinear = "); builder.Append(AlbumPeakLinear.ToString());
        builder.Append(", ReferenceLoudnessLUFS = "); builder.Append(ReferenceLoudnessLUFS.ToString());
        return true;
    }

    /// <summary>
    /// Uses the same multiply-and-add scheme as LocalTrackMetadataValue over the five doubles, in
    /// Equals order. An unset value contributes 0.
    /// </summary>
    public override int GetHashCode()
    {
        const int factor = -1521134295;
        unchecked
        {
            int hash = base.GetHashCode();
            hash = hash * factor + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(_trackGainDb);
            hash = hash * factor + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(_trackPeakLinear);
            hash = hash * factor + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(_albumGainDb);
            hash = hash * factor + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(_albumPeakLinear);
            hash = hash * factor + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(_referenceLoudnessLufs);
            return hash;
        }
    }
    /// <summary>
    /// The default comparer compares each double with double.Equals, so two NaN values count as
    /// equal, unlike with the == operator. A null value equals only null.
    /// </summary>
    public bool Equals(ReplayGainValue? other) =>
        other is not null && base.Equals(other) && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(_trackGainDb, other._trackGainDb) && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(_trackPeakLinear, other._trackPeakLinear) && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(_albumGainDb, other._albumGainDb) && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(_albumPeakLinear, other._albumPeakLinear) && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(_referenceLoudnessLufs, other._referenceLoudnessLufs);

    // ─── Copy constructor (for `with` expressions) ──────────
    private ReplayGainValue(ReplayGainValue original) : base(original)
    {
        // All five fields must be copied, or `with` copies lose them.
        _trackGainDb = original._trackGainDb;
        _trackPeakLinear = original._trackPeakLinear;
        _albumGainDb = original._albumGainDb;
        _albumPeakLinear = original._albumPeakLinear;
        _referenceLoudnessLufs = original._referenceLoudnessLufs;
    }
    /// <summary>
    /// Leaves all five values null, so every property reads as unset until an initializer supplies
    /// it.
    /// </summary>
    public ReplayGainValue() { }
}

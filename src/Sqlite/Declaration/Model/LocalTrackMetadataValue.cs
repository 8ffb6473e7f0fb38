/*
 * Holds per-track metadata as an immutable record whose Schema, manifest strings and hand-written
 * members must all list the same fields. Scalar fields go in Schema.Fields and ValueManifest,
 * nested values in Structs and ValueStructs, and collections in Lists and ValueLists. Each
 * property stores into a readonly backing field, and equality, hashing, printing and the copy
 * constructor read those fields directly. A property added or removed must therefore be changed in
 * Schema, the three strings, PrintMembers, GetHashCode, Equals and the copy constructor together.
 * Otherwise `with` copies, comparisons and printed output silently disagree with each other.
 */
namespace Sqlite.Declaration.Model;

using System.Collections.Generic;

using Sqlite.Declaration.Schema;


/// <summary>
/// Sealed, so the copy constructor may be private rather than protected, as the language allows
/// only for sealed records.
/// </summary>
public sealed record LocalTrackMetadataValue : Value
{
    /// <summary>
    /// Shared by Schema's MessageType and the static MessageType property, so the two cannot drift
    /// apart.
    /// </summary>
    public const string ValueMessageType = "MusicDb.LocalTrackMetadata";
    /// <summary>
    /// The `new` modifier hides the base type's static MessageType, so a call made through the
    /// Value type reaches the base member, not this one.
    /// </summary>
    public new static string MessageType => ValueMessageType;

    /// <summary>
    /// Lists only the scalar fields as Name:type pairs separated by semicolons, in Schema.Fields
    /// order. That order differs from the property order: Credits sits between TrackNumber and
    /// MQASampleRate as a property but is absent here because it is a list.
    /// </summary>
    public const string ValueManifest = "Title:string?;IsTitleReal:bool?;MediaNumber:int?;TrackNumber:int?;MQASampleRate:int?;WorkTag:string?;PartTag:string?;SectionTag:string?;WorkIdTag:string?;PerformanceLocation:string?;IsLive:bool?;AlbumTitleTag:string?;DiscSubtitleTag:string?;Lyrics:string?;LRC:string?";
    /// <summary>
    /// Structs names the nullable nested schemas (ImportDateTag, ReplayGainData and three dates).
    /// Lists separates Credits, whose elements are CreditRow values, from UserTags, whose elements
    /// are plain strings. As a static readonly field, the schema is built once, when the type is
    /// first used.
    /// </summary>
    public static readonly ValueSchema Schema = new(
        Name: nameof(LocalTrackMetadataValue), MessageType: ValueMessageType,
        Fields:
        [
            new("Title", "string?"),
            new("IsTitleReal", "bool?"),
            new("MediaNumber", "int?"),
            new("TrackNumber", "int?"),
            new("MQASampleRate", "int?"),
            new("WorkTag", "string?"),
            new("PartTag", "string?"),
            new("SectionTag", "string?"),
            new("WorkIdTag", "string?"),
            new("PerformanceLocation", "string?"),
            new("IsLive", "bool?"),
            new("AlbumTitleTag", "string?"),
            new("DiscSubtitleTag", "string?"),
            new("Lyrics", "string?"),
            new("LRC", "string?"),
        ])
        { Structs = [new("ImportDateTag", DateTimeValue.Schema, Nullable: true), new("ReplayGainData", ReplayGainValue.Schema, Nullable: true), new("PerformanceStartDate", DateTimeValue.Schema, Nullable: true), new("PerformanceEndDate", DateTimeValue.Schema, Nullable: true), new("ReleaseDateTag", DateTimeValue.Schema, Nullable: true)], Lists = [new("Credits", new ListElement.OfValue(CreditRow.Schema)), new("UserTags", new ListElement.Scalar("string"))] };
    /// <summary>
    /// Text form of Schema.Structs, with entries in the same order: name=full type name, plus a
    /// trailing ? wherever Schema says Nullable: true.
    /// </summary>
    public const string ValueStructs = "ImportDateTag=Sqlite.Declaration.Model.DateTimeValue?;ReplayGainData=Sqlite.Declaration.Model.ReplayGainValue?;PerformanceStartDate=Sqlite.Declaration.Model.DateTimeValue?;PerformanceEndDate=Sqlite.Declaration.Model.DateTimeValue?;ReleaseDateTag=Sqlite.Declaration.Model.DateTimeValue?";
    /// <summary>
    /// Text form of Schema.Lists: the @ prefix on CreditRow appears where Schema uses
    /// ListElement.OfValue, and the bare string matches ListElement.Scalar.
    /// </summary>
    public const string ValueLists = "Credits=@Sqlite.Declaration.Model.CreditRow;UserTags=string";

    // ─── Init-only properties ───────────────────────────────
    private readonly string? _title;
    public string? Title { get => _title; init => _title = value; }
    private readonly bool? _isTitleReal;
    public bool? IsTitleReal { get => _isTitleReal; init => _isTitleReal = value; }
    private readonly int? _mediaNumber;
    public int? MediaNumber { get => _mediaNumber; init => _mediaNumber = value; }
    private readonly int? _trackNumber;
    public int? TrackNumber { get => _trackNumber; init => _trackNumber = value; }
    /// <summary>
    /// Credits and UserTags are the only non-nullable reference properties. The parameterless
    /// constructor seeds them with empty arrays, but nullable annotations do not stop an
    /// initializer from assigning null.
    /// </summary>
    private readonly IReadOnlyList<CreditRow> _credits;
    public IReadOnlyList<CreditRow> Credits { get => _credits; init => _credits = value; }
    private readonly int? _mqaSampleRate;
    public int? MQASampleRate { get => _mqaSampleRate; init => _mqaSampleRate = value; }
    private readonly string? _workTag;
    public string? WorkTag { get => _workTag; init => _workTag = value; }
    private readonly string? _partTag;
    public string? PartTag { get => _partTag; init => _partTag = value; }
    private readonly string? _sectionTag;
    public string? SectionTag { get => _sectionTag; init => _sectionTag = value; }
    private readonly string? _workIdTag;
    public string? WorkIdTag { get => _workIdTag; init => _workIdTag = value; }
    private readonly DateTimeValue? _importDateTag;
    public DateTimeValue? ImportDateTag { get => _importDateTag; init => _importDateTag = value; }
    private readonly ReplayGainValue? _replayGainData;
    public ReplayGainValue? ReplayGainData { get => _replayGainData; init => _replayGainData = value; }
    private readonly DateTimeValue? _performanceStartDate;
    public DateTimeValue? PerformanceStartDate { get => _performanceStartDate; init => _performanceStartDate = value; }
    private readonly DateTimeValue? _performanceEndDate;
    public DateTimeValue? PerformanceEndDate { get => _performanceEndDate; init => _performanceEndDate = value; }
    private readonly string? _performanceLocation;
    public string? PerformanceLocation { get => _performanceLocation; init => _performanceLocation = value; }
    private readonly bool? _isLive;
    public bool? IsLive { get => _isLive; init => _isLive = value; }
    private readonly IReadOnlyList<string> _userTags;
    public IReadOnlyList<string> UserTags { get => _userTags; init => _userTags = value; }
    private readonly string? _albumTitleTag;
    public string? AlbumTitleTag { get => _albumTitleTag; init => _albumTitleTag = value; }
    private readonly DateTimeValue? _releaseDateTag;
    public DateTimeValue? ReleaseDateTag { get => _releaseDateTag; init => _releaseDateTag = value; }
    private readonly string? _discSubtitleTag;
    public string? DiscSubtitleTag { get => _discSubtitleTag; init => _discSubtitleTag = value; }
    private readonly string? _lyrics;
    public string? Lyrics { get => _lyrics; init => _lyrics = value; }
    private readonly string? _lrc;
    public string? LRC { get => _lrc; init => _lrc = value; }

    // ─── Equality & formatting ───
    protected override System.Type EqualityContract => typeof(LocalTrackMetadataValue);

    /// <summary>
    /// Produces text like "LocalTrackMetadataValue { Title = Song, IsTitleReal = True, ... }".
    /// Because PrintMembers always returns true, the space before the closing brace is always
    /// written.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("LocalTrackMetadataValue");
        sb.Append(" { ");
        if (PrintMembers(sb)) sb.Append(' ');
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// Appends every property as "Name = value" in property declaration order, not Schema order. A
    /// null reference appends nothing, and Nullable&lt;T&gt;.ToString gives an empty string when no
    /// value is set. A missing Title and IsTitleReal therefore show as "Title = , IsTitleReal = ,".
    /// </summary>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The base type's members come first, and the separator is written only when the base
        // reports it printed something.
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Title = "); builder.Append((object?)Title);
        builder.Append(", IsTitleReal = "); builder.Append(IsTitleReal.ToString());
        builder.Append(", MediaNumber = "); builder.Append(MediaNumber.ToString());
        builder.Append(", TrackNumber = "); builder.Append(TrackNumber.ToString());
        // Lists print whatever the list object's ToString returns. For arrays and List<T> that is
        // the type name, not the elements.
        builder.Append(", Credits = "); builder.Append((object?)Credits);
        builder.Append(", MQASampleRate = "); builder.Append(MQASampleRate.ToString());
        builder.Append(", WorkTag = "); builder.Append((object?)WorkTag);
        builder.Append(", PartTag = "); builder.Append((object?)PartTag);
        builder.Append(", SectionTag = "); builder.Append((object?)SectionTag);
        builder.Append(", WorkIdTag = "); builder.Append((object?)WorkIdTag);
        builder.Append(", ImportDateTag = "); builder.Append((object?)ImportDateTag);
        builder.Append(", ReplayGainData = "); builder.Append((object?)ReplayGainData);
        builder.Append(", PerformanceStartDate = "); builder.Append((object?)PerformanceStartDate);
        builder.Append(", PerformanceEndDate = "); builder.Append((object?)PerformanceEndDate);
        builder.Append(", PerformanceLocation = "); builder.Append((object?)PerformanceLocation);
        builder.Append(", IsLive = "); builder.Append(IsLive.ToString());
        builder.Append(", UserTags = "); builder.Append((object?)UserTags);
        builder.Append(", AlbumTitleTag = "); builder.Append((object?)AlbumTitleTag);
        builder.Append(", ReleaseDateTag = "); builder.Append((object?)ReleaseDateTag);
        builder.Append(", DiscSubtitleTag = "); builder.Append((object?)DiscSubtitleTag);
        builder.Append(", Lyrics = "); builder.Append((object?)Lyrics);
        builder.Append(", LRC = "); builder.Append((object?)LRC);
        // Always true, telling ToString that members were written so it adds the trailing space.
        return true;
    }

    /// <summary>
    /// Folds in the base hash and then each field, in the same order as Equals. Each step
    /// multiplies the running hash by a fixed factor and adds the field's hash, and unchecked lets
    /// the multiplication wrap instead of throwing in a checked build. Example: if the base gives 1
    /// and Title hashes to 5, the first step yields 1 × -1521134295 + 5 = -1521134290.
    /// </summary>
    public override int GetHashCode()
    {
        const int factor = -1521134295;
        unchecked
        {
            // Starting from the base hash keeps hashing consistent with Equals, which also
            // requires base.Equals.
            int hash = base.GetHashCode();
            // The default comparer hashes a null string to 0. The ! only silences the nullable
            // warning.
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_title!);
            hash = hash * factor + EqualityComparer<bool?>.Default.GetHashCode(_isTitleReal);
            hash = hash * factor + EqualityComparer<int?>.Default.GetHashCode(_mediaNumber);
            hash = hash * factor + EqualityComparer<int?>.Default.GetHashCode(_trackNumber);
            // Lists hash through the list object's own GetHashCode, so two distinct arrays with
            // equal elements normally hash differently, matching how Equals treats them.
            hash = hash * factor + EqualityComparer<IReadOnlyList<CreditRow>>.Default.GetHashCode(_credits);
            hash = hash * factor + EqualityComparer<int?>.Default.GetHashCode(_mqaSampleRate);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_workTag!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_partTag!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_sectionTag!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_workIdTag!);
            hash = hash * factor + EqualityComparer<DateTimeValue?>.Default.GetHashCode(_importDateTag!);
            hash = hash * factor + EqualityComparer<ReplayGainValue?>.Default.GetHashCode(_replayGainData!);
            hash = hash * factor + EqualityComparer<DateTimeValue?>.Default.GetHashCode(_performanceStartDate!);
            hash = hash * factor + EqualityComparer<DateTimeValue?>.Default.GetHashCode(_performanceEndDate!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_performanceLocation!);
            hash = hash * factor + EqualityComparer<bool?>.Default.GetHashCode(_isLive);
            hash = hash * factor + EqualityComparer<IReadOnlyList<string>>.Default.GetHashCode(_userTags);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_albumTitleTag!);
            hash = hash * factor + EqualityComparer<DateTimeValue?>.Default.GetHashCode(_releaseDateTag!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_discSubtitleTag!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_lyrics!);
            hash = hash * factor + EqualityComparer<string?>.Default.GetHashCode(_lrc!);
            return hash;
        }
    }
    /// <summary>
    /// Checks base state first, then each field with its type's default comparer, stopping at the
    /// first mismatch. Nested values such as ReplayGainData use their own Equals. Credits and
    /// UserTags compare by the list object's Equals, which for arrays means the same instance. A
    /// `with` clone keeps the same lists and so stays equal on those fields.
    /// </summary>
    public bool Equals(LocalTrackMetadataValue? other) =>
        other is not null && base.Equals(other) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_title, other._title) && System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(_isTitleReal, other._isTitleReal) && System.Collections.Generic.EqualityComparer<int?>.Default.Equals(_mediaNumber, other._mediaNumber) && System.Collections.Generic.EqualityComparer<int?>.Default.Equals(_trackNumber, other._trackNumber) && System.Collections.Generic.EqualityComparer<IReadOnlyList<CreditRow>>.Default.Equals(_credits, other._credits) && System.Collections.Generic.EqualityComparer<int?>.Default.Equals(_mqaSampleRate, other._mqaSampleRate) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_workTag, other._workTag) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_partTag, other._partTag) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_sectionTag, other._sectionTag) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_workIdTag, other._workIdTag) && System.Collections.Generic.EqualityComparer<DateTimeValue?>.Default.Equals(_importDateTag, other._importDateTag) && System.Collections.Generic.EqualityComparer<ReplayGainValue?>.Default.Equals(_replayGainData, other._replayGainData) && System.Collections.Generic.EqualityComparer<DateTimeValue?>.Default.Equals(_performanceStartDate, other._performanceStartDate) && System.Collections.Generic.EqualityComparer<DateTimeValue?>.Default.Equals(_performanceEndDate, other._performanceEndDate) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_performanceLocation, other._performanceLocation) && System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(_isLive, other._isLive) && System.Collections.Generic.EqualityComparer<IReadOnlyList<string>>.Default.Equals(_userTags, other._userTags) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_albumTitleTag, other._albumTitleTag) && System.Collections.Generic.EqualityComparer<DateTimeValue?>.Default.Equals(_releaseDateTag, other._releaseDateTag) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_discSubtitleTag, other._discSubtitleTag) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_lyrics, other._lyrics) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(_lrc, other._lrc);

    // ─── Copy constructor (for `with` expressions) ──────────
    private LocalTrackMetadataValue(LocalTrackMetadataValue original) : base(original)
    {
        // Every field must be copied here. A `with` expression runs this constructor before
        // applying its initializers, so a field left out would reset to its default in every copy.
        _title = original._title;
        _isTitleReal = original._isTitleReal;
        _mediaNumber = original._mediaNumber;
        _trackNumber = original._trackNumber;
        // Copies the list reference, not the elements, so the original and the copy share one
        // list.
        _credits = original._credits;
        _mqaSampleRate = original._mqaSampleRate;
        _workTag = original._workTag;
        _partTag = original._partTag;
        _sectionTag = original._sectionTag;
        _workIdTag = original._workIdTag;
        _importDateTag = original._importDateTag;
        _replayGainData = original._replayGainData;
        _performanceStartDate = original._performanceStartDate;
        _performanceEndDate = original._performanceEndDate;
        _performanceLocation = original._performanceLocation;
        _isLive = original._isLive;
        _userTags = original._userTags;
        _albumTitleTag = original._albumTitleTag;
        _releaseDateTag = original._releaseDateTag;
        _discSubtitleTag = original._discSubtitleTag;
        _lyrics = original._lyrics;
        _lrc = original._lrc;
    }
    /// <summary>
    /// Leaves every scalar and nested field null and gives both lists an empty array, so Credits
    /// and UserTags are non-null when no initializer sets them.
    /// </summary>
    public LocalTrackMetadataValue()
    {
        // Array.Empty returns one cached instance per element type, so values built without
        // credits hold the same array and compare equal on this field.
        _credits = System.Array.Empty<CreditRow>();
        _userTags = System.Array.Empty<string>();
    }
}

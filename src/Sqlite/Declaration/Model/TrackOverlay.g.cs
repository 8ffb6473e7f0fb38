using Sqlite;
using System;

namespace Sqlite.Declaration.Model;
public sealed record TrackOverlay : Node
{
    public const string PromotedMessageType = "MusicDb.TrackOverlay";

    public const byte PromotedRecordType = 40;

    public const string PromotedManifest = "TrackId:System.Sooid;Timestamp:long?;ClumpIdOverride:System.Guid?;ClearBaseMetadataTrackId:bool?;MetadataTrackId:System.Sooid?;SourceMetadataAlbumId:System.Sooid?;ClearBasePerformanceId:bool?;PerformanceId:System.Sooid?;Title:string?;PreferLocalTitle:bool?;PreferLocalTrackNumber:bool?;TrackNumber:int?;PreferLocalMediaNumber:bool?;MediaNumber:int?;ClearBaseIsPick:bool?;IsPick:bool?;ClearBaseContainsExplicitContent:bool?;ContainsExplicitContent:bool?;ClearBaseIsLive:bool?;IsLive:bool?;PreferLocalIsLive:bool?;ClearBaseCredits:bool?;ClearBaseLyrics:bool?;PreferLocalLyrics:bool?;ClearBaseLRC:bool?;PreferLocalLRC:bool?;ClearBasePerformanceLocation:bool?;PerformanceLocation:string?;PreferLocalPerformanceLocation:bool?;ClearBasePerformanceStartDate:bool?;PreferLocalPerformanceStartDate:bool?;ClearBasePerformanceEndDate:bool?;PreferLocalPerformanceEndDate:bool?;IsUserHidden:bool?;ZalsabexMemberAlbumId:System.Sooid?";

    public const bool PromotedCoversEveryField = true;

    public const string PromotedStructs = "ImportDate=Sqlite.Declaration.Model.DateTimeValue?;PerformanceStartDate=Sqlite.Declaration.Model.DateTimeValue?;PerformanceEndDate=Sqlite.Declaration.Model.DateTimeValue?";

    public const string PromotedLists = "Tags=string;AddCredits=@Sqlite.Declaration.Model.CreditRow;RemoveCredits=@Sqlite.Declaration.Model.CreditRow";

    public static string MessageType
    {
        get
        {
            return PromotedMessageType;
        }
    }

    public static byte RecordType
    {
        get
        {
            return PromotedRecordType;
        }
    }

    public static bool CoversEveryField
    {
        get
        {
            return PromotedCoversEveryField;
        }
    }

    protected override global::System.Type EqualityContract
    {
        get
        {
            return typeof(global::Sqlite.Declaration.Model.TrackOverlay);
        }
    }

    public global::System.Sooid TrackId
    {
        get;
        init;
    }

    public long? Timestamp
    {
        get;
        init;
    }

    public global::System.Guid? ClumpIdOverride
    {
        get;
        init;
    }

    public bool? ClearBaseMetadataTrackId
    {
        get;
        init;
    }

    public global::System.Sooid? MetadataTrackId
    {
        get;
        init;
    }

    public global::System.Sooid? SourceMetadataAlbumId
    {
        get;
        init;
    }

    public bool? ClearBasePerformanceId
    {
        get;
        init;
    }

    public global::System.Sooid? PerformanceId
    {
        get;
        init;
    }

    public string? Title
    {
        get;
        init;
    }

    public bool? PreferLocalTitle
    {
        get;
        init;
    }

    public bool? PreferLocalTrackNumber
    {
        get;
        init;
    }

    public int? TrackNumber
    {
        get;
        init;
    }

    public bool? PreferLocalMediaNumber
    {
        get;
        init;
    }

    public int? MediaNumber
    {
        get;
        init;
    }

    public global::Sqlite.Declaration.Model.DateTimeValue? ImportDate
    {
        get;
        init;
    }

    public bool? ClearBaseIsPick
    {
        get;
        init;
    }

    public bool? IsPick
    {
        get;
        init;
    }

    public bool? ClearBaseContainsExplicitContent
    {
        get;
        init;
    }

    public bool? ContainsExplicitContent
    {
        get;
        init;
    }

    public bool? ClearBaseIsLive
    {
        get;
        init;
    }

    public bool? IsLive
    {
        get;
        init;
    }

    public bool? PreferLocalIsLive
    {
        get;
        init;
    }

    public global::System.Collections.Generic.IReadOnlyList<string> Tags
    {
        get;
        init;
    }

    public bool? ClearBaseCredits
    {
        get;
        init;
    }

    public global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow> AddCredits
    {
        get;
        init;
    }

    public global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow> RemoveCredits
    {
        get;
        init;
    }

    public bool? ClearBaseLyrics
    {
        get;
        init;
    }

    public bool? PreferLocalLyrics
    {
        get;
        init;
    }

    public bool? ClearBaseLRC
    {
        get;
        init;
    }

    public bool? PreferLocalLRC
    {
        get;
        init;
    }

    public bool? ClearBasePerformanceLocation
    {
        get;
        init;
    }

    public string? PerformanceLocation
    {
        get;
        init;
    }

    public bool? PreferLocalPerformanceLocation
    {
        get;
        init;
    }

    public bool? ClearBasePerformanceStartDate
    {
        get;
        init;
    }

    public global::Sqlite.Declaration.Model.DateTimeValue? PerformanceStartDate
    {
        get;
        init;
    }

    public bool? PreferLocalPerformanceStartDate
    {
        get;
        init;
    }

    public bool? ClearBasePerformanceEndDate
    {
        get;
        init;
    }

    public global::Sqlite.Declaration.Model.DateTimeValue? PerformanceEndDate
    {
        get;
        init;
    }

    public bool? PreferLocalPerformanceEndDate
    {
        get;
        init;
    }

    public bool? IsUserHidden
    {
        get;
        init;
    }

    public global::System.Sooid? ZalsabexMemberAlbumId
    {
        get;
        init;
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
        builder.Append("TrackOverlay");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("TrackId = ");
        builder.Append((object?)TrackId);
        builder.Append(", Timestamp = ");
        builder.Append((object?)Timestamp);
        builder.Append(", ClumpIdOverride = ");
        builder.Append((object?)ClumpIdOverride);
        builder.Append(", ClearBaseMetadataTrackId = ");
        builder.Append((object?)ClearBaseMetadataTrackId);
        builder.Append(", MetadataTrackId = ");
        builder.Append((object?)MetadataTrackId);
        builder.Append(", SourceMetadataAlbumId = ");
        builder.Append((object?)SourceMetadataAlbumId);
        builder.Append(", ClearBasePerformanceId = ");
        builder.Append((object?)ClearBasePerformanceId);
        builder.Append(", PerformanceId = ");
        builder.Append((object?)PerformanceId);
        builder.Append(", Title = ");
        builder.Append((object?)Title);
        builder.Append(", PreferLocalTitle = ");
        builder.Append((object?)PreferLocalTitle);
        builder.Append(", PreferLocalTrackNumber = ");
        builder.Append((object?)PreferLocalTrackNumber);
        builder.Append(", TrackNumber = ");
        builder.Append((object?)TrackNumber);
        builder.Append(", PreferLocalMediaNumber = ");
        builder.Append((object?)PreferLocalMediaNumber);
        builder.Append(", MediaNumber = ");
        builder.Append((object?)MediaNumber);
        builder.Append(", ImportDate = ");
        builder.Append((object?)ImportDate);
        builder.Append(", ClearBaseIsPick = ");
        builder.Append((object?)ClearBaseIsPick);
        builder.Append(", IsPick = ");
        builder.Append((object?)IsPick);
        builder.Append(", ClearBaseContainsExplicitContent = ");
        builder.Append((object?)ClearBaseContainsExplicitContent);
        builder.Append(", ContainsExplicitContent = ");
        builder.Append((object?)ContainsExplicitContent);
        builder.Append(", ClearBaseIsLive = ");
        builder.Append((object?)ClearBaseIsLive);
        builder.Append(", IsLive = ");
        builder.Append((object?)IsLive);
        builder.Append(", PreferLocalIsLive = ");
        builder.Append((object?)PreferLocalIsLive);
        builder.Append(", Tags = ");
        builder.Append((object?)Tags);
        builder.Append(", ClearBaseCredits = ");
        builder.Append((object?)ClearBaseCredits);
        builder.Append(", AddCredits = ");
        builder.Append((object?)AddCredits);
        builder.Append(", RemoveCredits = ");
        builder.Append((object?)RemoveCredits);
        builder.Append(", ClearBaseLyrics = ");
        builder.Append((object?)ClearBaseLyrics);
        builder.Append(", PreferLocalLyrics = ");
        builder.Append((object?)PreferLocalLyrics);
        builder.Append(", ClearBaseLRC = ");
        builder.Append((object?)ClearBaseLRC);
        builder.Append(", PreferLocalLRC = ");
        builder.Append((object?)PreferLocalLRC);
        builder.Append(", ClearBasePerformanceLocation = ");
        builder.Append((object?)ClearBasePerformanceLocation);
        builder.Append(", PerformanceLocation = ");
        builder.Append((object?)PerformanceLocation);
        builder.Append(", PreferLocalPerformanceLocation = ");
        builder.Append((object?)PreferLocalPerformanceLocation);
        builder.Append(", ClearBasePerformanceStartDate = ");
        builder.Append((object?)ClearBasePerformanceStartDate);
        builder.Append(", PerformanceStartDate = ");
        builder.Append((object?)PerformanceStartDate);
        builder.Append(", PreferLocalPerformanceStartDate = ");
        builder.Append((object?)PreferLocalPerformanceStartDate);
        builder.Append(", ClearBasePerformanceEndDate = ");
        builder.Append((object?)ClearBasePerformanceEndDate);
        builder.Append(", PerformanceEndDate = ");
        builder.Append((object?)PerformanceEndDate);
        builder.Append(", PreferLocalPerformanceEndDate = ");
        builder.Append((object?)PreferLocalPerformanceEndDate);
        builder.Append(", IsUserHidden = ");
        builder.Append((object?)IsUserHidden);
        builder.Append(", ZalsabexMemberAlbumId = ");
        builder.Append((object?)ZalsabexMemberAlbumId);
        return true;
    }

    public override int GetHashCode()
    {
        int hashCode = base.GetHashCode();
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Sooid>.Default.GetHashCode(this.TrackId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<long?>.Default.GetHashCode(this.Timestamp);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Guid?>.Default.GetHashCode(this.ClumpIdOverride);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseMetadataTrackId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.GetHashCode(this.MetadataTrackId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.GetHashCode(this.SourceMetadataAlbumId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBasePerformanceId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.GetHashCode(this.PerformanceId);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.Title);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalTitle);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalTrackNumber);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<int?>.Default.GetHashCode(this.TrackNumber);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalMediaNumber);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<int?>.Default.GetHashCode(this.MediaNumber);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.GetHashCode(this.ImportDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseIsPick);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.IsPick);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseContainsExplicitContent);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ContainsExplicitContent);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseIsLive);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.IsLive);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalIsLive);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>?>.Default.GetHashCode(this.Tags);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseCredits);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow>?>.Default.GetHashCode(this.AddCredits);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow>?>.Default.GetHashCode(this.RemoveCredits);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseLyrics);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalLyrics);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBaseLRC);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalLRC);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBasePerformanceLocation);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.PerformanceLocation);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalPerformanceLocation);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBasePerformanceStartDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.GetHashCode(this.PerformanceStartDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalPerformanceStartDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.ClearBasePerformanceEndDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.GetHashCode(this.PerformanceEndDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.PreferLocalPerformanceEndDate);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(this.IsUserHidden);
        hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.GetHashCode(this.ZalsabexMemberAlbumId);
        return hashCode;
    }

    public bool Equals(global::Sqlite.Declaration.Model.TrackOverlay? other)
    {
        return ((object)this == other || (base.Equals((global::Sqlite.Declaration.Model.Node?)other) && global::System.Collections.Generic.EqualityComparer<global::System.Sooid>.Default.Equals(this.TrackId, other.TrackId) && global::System.Collections.Generic.EqualityComparer<long?>.Default.Equals(this.Timestamp, other.Timestamp) && global::System.Collections.Generic.EqualityComparer<global::System.Guid?>.Default.Equals(this.ClumpIdOverride, other.ClumpIdOverride) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseMetadataTrackId, other.ClearBaseMetadataTrackId) && global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.Equals(this.MetadataTrackId, other.MetadataTrackId) && global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.Equals(this.SourceMetadataAlbumId, other.SourceMetadataAlbumId) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBasePerformanceId, other.ClearBasePerformanceId) && global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.Equals(this.PerformanceId, other.PerformanceId) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.Title, other.Title) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalTitle, other.PreferLocalTitle) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalTrackNumber, other.PreferLocalTrackNumber) && global::System.Collections.Generic.EqualityComparer<int?>.Default.Equals(this.TrackNumber, other.TrackNumber) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalMediaNumber, other.PreferLocalMediaNumber) && global::System.Collections.Generic.EqualityComparer<int?>.Default.Equals(this.MediaNumber, other.MediaNumber) && global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.Equals(this.ImportDate, other.ImportDate) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseIsPick, other.ClearBaseIsPick) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.IsPick, other.IsPick) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseContainsExplicitContent, other.ClearBaseContainsExplicitContent) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ContainsExplicitContent, other.ContainsExplicitContent) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseIsLive, other.ClearBaseIsLive) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.IsLive, other.IsLive) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalIsLive, other.PreferLocalIsLive) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>?>.Default.Equals(this.Tags, other.Tags) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseCredits, other.ClearBaseCredits) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow>?>.Default.Equals(this.AddCredits, other.AddCredits) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Sqlite.Declaration.Model.CreditRow>?>.Default.Equals(this.RemoveCredits, other.RemoveCredits) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseLyrics, other.ClearBaseLyrics) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalLyrics, other.PreferLocalLyrics) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBaseLRC, other.ClearBaseLRC) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalLRC, other.PreferLocalLRC) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBasePerformanceLocation, other.ClearBasePerformanceLocation) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.PerformanceLocation, other.PerformanceLocation) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalPerformanceLocation, other.PreferLocalPerformanceLocation) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBasePerformanceStartDate, other.ClearBasePerformanceStartDate) && global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.Equals(this.PerformanceStartDate, other.PerformanceStartDate) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalPerformanceStartDate, other.PreferLocalPerformanceStartDate) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.ClearBasePerformanceEndDate, other.ClearBasePerformanceEndDate) && global::System.Collections.Generic.EqualityComparer<global::Sqlite.Declaration.Model.DateTimeValue?>.Default.Equals(this.PerformanceEndDate, other.PerformanceEndDate) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.PreferLocalPerformanceEndDate, other.PreferLocalPerformanceEndDate) && global::System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(this.IsUserHidden, other.IsUserHidden) && global::System.Collections.Generic.EqualityComparer<global::System.Sooid?>.Default.Equals(this.ZalsabexMemberAlbumId, other.ZalsabexMemberAlbumId)));
    }

    private TrackOverlay(global::Sqlite.Declaration.Model.TrackOverlay original)
        : base((global::Sqlite.Declaration.Model.Node)original)
    {
        TrackId = original.TrackId;
        Timestamp = original.Timestamp;
        ClumpIdOverride = original.ClumpIdOverride;
        ClearBaseMetadataTrackId = original.ClearBaseMetadataTrackId;
        MetadataTrackId = original.MetadataTrackId;
        SourceMetadataAlbumId = original.SourceMetadataAlbumId;
        ClearBasePerformanceId = original.ClearBasePerformanceId;
        PerformanceId = original.PerformanceId;
        Title = original.Title;
        PreferLocalTitle = original.PreferLocalTitle;
        PreferLocalTrackNumber = original.PreferLocalTrackNumber;
        TrackNumber = original.TrackNumber;
        PreferLocalMediaNumber = original.PreferLocalMediaNumber;
        MediaNumber = original.MediaNumber;
        ImportDate = original.ImportDate;
        ClearBaseIsPick = original.ClearBaseIsPick;
        IsPick = original.IsPick;
        ClearBaseContainsExplicitContent = original.ClearBaseContainsExplicitContent;
        ContainsExplicitContent = original.ContainsExplicitContent;
        ClearBaseIsLive = original.ClearBaseIsLive;
        IsLive = original.IsLive;
        PreferLocalIsLive = original.PreferLocalIsLive;
        Tags = original.Tags;
        ClearBaseCredits = original.ClearBaseCredits;
        AddCredits = original.AddCredits;
        RemoveCredits = original.RemoveCredits;
        ClearBaseLyrics = original.ClearBaseLyrics;
        PreferLocalLyrics = original.PreferLocalLyrics;
        ClearBaseLRC = original.ClearBaseLRC;
        PreferLocalLRC = original.PreferLocalLRC;
        ClearBasePerformanceLocation = original.ClearBasePerformanceLocation;
        PerformanceLocation = original.PerformanceLocation;
        PreferLocalPerformanceLocation = original.PreferLocalPerformanceLocation;
        ClearBasePerformanceStartDate = original.ClearBasePerformanceStartDate;
        PerformanceStartDate = original.PerformanceStartDate;
        PreferLocalPerformanceStartDate = original.PreferLocalPerformanceStartDate;
        ClearBasePerformanceEndDate = original.ClearBasePerformanceEndDate;
        PerformanceEndDate = original.PerformanceEndDate;
        PreferLocalPerformanceEndDate = original.PreferLocalPerformanceEndDate;
        IsUserHidden = original.IsUserHidden;
        ZalsabexMemberAlbumId = original.ZalsabexMemberAlbumId;
    }

    public TrackOverlay()
    {
        Tags = global::System.Array.Empty<string>();
        AddCredits = global::System.Array.Empty<global::Sqlite.Declaration.Model.CreditRow>();
        RemoveCredits = global::System.Array.Empty<global::Sqlite.Declaration.Model.CreditRow>();
    }

    public static readonly global::Sqlite.Declaration.Schema.NodeSchema Schema = new global::Sqlite.Declaration.Schema.NodeSchema("TrackOverlay", "trackoverlay", new global::Sqlite.Declaration.Schema.FieldDef("TrackId", "System.Sooid", global::Sqlite.Declaration.Schema.FieldClass.Id, null), new[] { new global::Sqlite.Declaration.Schema.FieldDef("Timestamp", "long?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClumpIdOverride", "System.Guid?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseMetadataTrackId", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("MetadataTrackId", "System.Sooid?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("SourceMetadataAlbumId", "System.Sooid?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBasePerformanceId", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PerformanceId", "System.Sooid?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("Title", "string?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalTitle", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalTrackNumber", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("TrackNumber", "int?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalMediaNumber", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("MediaNumber", "int?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseIsPick", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("IsPick", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseContainsExplicitContent", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ContainsExplicitContent", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseIsLive", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("IsLive", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalIsLive", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseCredits", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseLyrics", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalLyrics", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBaseLRC", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalLRC", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBasePerformanceLocation", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PerformanceLocation", "string?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalPerformanceLocation", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBasePerformanceStartDate", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalPerformanceStartDate", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ClearBasePerformanceEndDate", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("PreferLocalPerformanceEndDate", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("IsUserHidden", "bool?", global::Sqlite.Declaration.Schema.FieldClass.Base, null), new global::Sqlite.Declaration.Schema.FieldDef("ZalsabexMemberAlbumId", "System.Sooid?", global::Sqlite.Declaration.Schema.FieldClass.Base, null) }, global::System.Array.Empty<global::Sqlite.Declaration.Schema.ForeignKeyDef>(), new global::Sqlite.Declaration.Schema.PromotionMapping("MusicDb.TrackOverlay", 40, global::Sqlite.Declaration.Schema.PromotionKind.Message))
    {
        CoversEveryField = true,
        Rows = new global::Sqlite.Declaration.Schema.RowsLayout(new[] { new global::Sqlite.Declaration.Schema.StructDef("ImportDate", global::Sqlite.Declaration.Model.DateTimeValue.Schema, true), new global::Sqlite.Declaration.Schema.StructDef("PerformanceStartDate", global::Sqlite.Declaration.Model.DateTimeValue.Schema, true), new global::Sqlite.Declaration.Schema.StructDef("PerformanceEndDate", global::Sqlite.Declaration.Model.DateTimeValue.Schema, true) }, new[] { new global::Sqlite.Declaration.Schema.ListDef("Tags", new global::Sqlite.Declaration.Schema.ListElement.Scalar("string")), new global::Sqlite.Declaration.Schema.ListDef("AddCredits", new global::Sqlite.Declaration.Schema.ListElement.OfValue(global::Sqlite.Declaration.Model.CreditRow.Schema)), new global::Sqlite.Declaration.Schema.ListDef("RemoveCredits", new global::Sqlite.Declaration.Schema.ListElement.OfValue(global::Sqlite.Declaration.Model.CreditRow.Schema)) }, true)
    };

    public static readonly string[] PromotedFieldNames = new[] { "TrackId", "Timestamp", "ClumpIdOverride", "ClearBaseMetadataTrackId", "MetadataTrackId", "SourceMetadataAlbumId", "ClearBasePerformanceId", "PerformanceId", "Title", "PreferLocalTitle", "PreferLocalTrackNumber", "TrackNumber", "PreferLocalMediaNumber", "MediaNumber", "ClearBaseIsPick", "IsPick", "ClearBaseContainsExplicitContent", "ContainsExplicitContent", "ClearBaseIsLive", "IsLive", "PreferLocalIsLive", "ClearBaseCredits", "ClearBaseLyrics", "PreferLocalLyrics", "ClearBaseLRC", "PreferLocalLRC", "ClearBasePerformanceLocation", "PerformanceLocation", "PreferLocalPerformanceLocation", "ClearBasePerformanceStartDate", "PreferLocalPerformanceStartDate", "ClearBasePerformanceEndDate", "PreferLocalPerformanceEndDate", "IsUserHidden", "ZalsabexMemberAlbumId" };
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

public sealed record PerformanceDatesValue : Value, System.IEquatable<PerformanceDatesValue>
{
    public const string ValueMessageType = "Eldelin.Msg.Metadata.PerformanceDates";
    public static string MessageType => ValueMessageType;
    public const string ValueManifest = "Type:string";
    public const string ValueStructs = "StartDate=Sqlite.Declaration.Model.DateTimeValue?;EndDate=Sqlite.Declaration.Model.DateTimeValue?";
    public const string ValueLists = "Dates=@Sqlite.Declaration.Model.DateTimeValue";

    public static readonly ValueSchema Schema = new ValueSchema(
        "PerformanceDatesValue",
        "Eldelin.Msg.Metadata.PerformanceDates",
        [
            new FieldDef("Type", "string", FieldClass.Base, (string?)null),
        ])
    {
        Structs = [
            new StructDef("StartDate", DateTimeValue.Schema, Nullable: true),
            new StructDef("EndDate", DateTimeValue.Schema, Nullable: true),
        ],
        Lists = [
            new ListDef("Dates", new ListElement.OfValue(DateTimeValue.Schema)),
        ],
    };

    private readonly string type;
    public string Type { get => type; init => type = value; }

    private readonly IReadOnlyList<DateTimeValue> dates;
    public IReadOnlyList<DateTimeValue> Dates { get => dates; init => dates = value; }

    private readonly DateTimeValue? startDate;
    public DateTimeValue? StartDate { get => startDate; init => startDate = value; }

    private readonly DateTimeValue? endDate;
    public DateTimeValue? EndDate { get => endDate; init => endDate = value; }

    protected override Type EqualityContract => typeof(PerformanceDatesValue);

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("PerformanceDatesValue");
        builder.Append(" { ");
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Type = "); builder.Append((object?)this.Type);
        builder.Append(", Dates = "); builder.Append((object?)this.Dates);
        builder.Append(", StartDate = "); builder.Append((object?)this.StartDate);
        builder.Append(", EndDate = "); builder.Append((object?)this.EndDate);
        return true;
    }

    public override int GetHashCode()
    {
        return (((((base.GetHashCode() * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.type)) * -1521134295) + EqualityComparer<IReadOnlyList<DateTimeValue>>.Default.GetHashCode(this.dates)) * -1521134295 + EqualityComparer<DateTimeValue?>.Default.GetHashCode(this.startDate)) * -1521134295 + EqualityComparer<DateTimeValue?>.Default.GetHashCode(this.endDate);
    }

    public bool Equals(PerformanceDatesValue? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other)
            && EqualityComparer<string>.Default.Equals(this.type, other.type)
            && EqualityComparer<IReadOnlyList<DateTimeValue>>.Default.Equals(this.dates, other.dates)
            && EqualityComparer<DateTimeValue?>.Default.Equals(this.startDate, other.startDate)
            && EqualityComparer<DateTimeValue?>.Default.Equals(this.endDate, other.endDate));
    }

    private PerformanceDatesValue(PerformanceDatesValue original) : base(original)
    {
        this.type = original.type;
        this.dates = original.dates;
        this.startDate = original.startDate;
        this.endDate = original.endDate;
    }

    public PerformanceDatesValue()
    {
        Type = "";
        Dates = [];
    }
}

public sealed record LocalizedTextValue : Value, System.IEquatable<LocalizedTextValue>
{
    public const string ValueMessageType = "Eldelin.Msg.Metadata.LocalizedText";
    public static string MessageType => ValueMessageType;
    public const string ValueManifest = "Text:string;SortKey:string?;IsNative:bool";
    public const string ValueStructs = "";
    public const string ValueLists = "Languages=string";

    public static readonly ValueSchema Schema = new ValueSchema(
        "LocalizedTextValue",
        "Eldelin.Msg.Metadata.LocalizedText",
        [
            new FieldDef("Text", "string", FieldClass.Base, (string?)null),
            new FieldDef("SortKey", "string?", FieldClass.Base, (string?)null),
            new FieldDef("IsNative", "bool", FieldClass.Base, (string?)null),
        ])
    {
        Structs = [],
        Lists = [
            new ListDef("Languages", new ListElement.Scalar("string")),
        ],
    };

    private readonly IReadOnlyList<string> languages;
    public IReadOnlyList<string> Languages { get => languages; init => languages = value; }

    private readonly string text;
    public string Text { get => text; init => text = value; }

    private readonly string? sortKey;
    public string? SortKey { get => sortKey; init => sortKey = value; }

    private readonly bool isNative;
    public bool IsNative { get => isNative; init => isNative = value; }

    protected override Type EqualityContract => typeof(LocalizedTextValue);

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("LocalizedTextValue");
        builder.Append(" { ");
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Languages = "); builder.Append((object?)this.Languages);
        builder.Append(", Text = "); builder.Append((object?)this.Text);
        builder.Append(", SortKey = "); builder.Append((object?)this.SortKey);
        builder.Append(", IsNative = "); builder.Append(this.IsNative.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        return (((((base.GetHashCode() * -1521134295) + EqualityComparer<IReadOnlyList<string>>.Default.GetHashCode(this.languages)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.text)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.sortKey)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.isNative);
    }

    public bool Equals(LocalizedTextValue? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other)
            && EqualityComparer<IReadOnlyList<string>>.Default.Equals(this.languages, other.languages)
            && EqualityComparer<string>.Default.Equals(this.text, other.text)
            && EqualityComparer<string?>.Default.Equals(this.sortKey, other.sortKey)
            && EqualityComparer<bool>.Default.Equals(this.isNative, other.isNative));
    }

    private LocalizedTextValue(LocalizedTextValue original) : base(original)
    {
        this.languages = original.languages;
        this.text = original.text;
        this.sortKey = original.sortKey;
        this.isNative = original.isNative;
    }

    public LocalizedTextValue()
    {
        Languages = [];
        Text = "";
    }
}

public sealed record TidalTrackDataValue : Value, System.IEquatable<TidalTrackDataValue>
{
    public const string ValueMessageType = "Eldelin.Msg.Metadata.TidalTrackData";
    public static string MessageType => ValueMessageType;
    public const string ValueManifest = "";
    public const string ValueStructs = "Copyright=Sqlite.Declaration.Model.TidalTrackCopyrightValue?";
    public const string ValueLists = "";

    public static readonly ValueSchema Schema = new ValueSchema(
        "TidalTrackDataValue",
        "Eldelin.Msg.Metadata.TidalTrackData",
        [])
    {
        Structs = [
            new StructDef("Copyright", TidalTrackCopyrightValue.Schema, Nullable: true),
        ],
        Lists = [],
    };

    private readonly TidalTrackCopyrightValue? copyright;
    public TidalTrackCopyrightValue? Copyright { get => copyright; init => copyright = value; }

    protected override Type EqualityContract => typeof(TidalTrackDataValue);

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("TidalTrackDataValue");
        builder.Append(" { ");
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Copyright = "); builder.Append((object?)this.Copyright);
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() * -1521134295 + EqualityComparer<TidalTrackCopyrightValue?>.Default.GetHashCode(this.copyright);
    }

    public bool Equals(TidalTrackDataValue? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other)
            && EqualityComparer<TidalTrackCopyrightValue?>.Default.Equals(this.copyright, other.copyright));
    }

    private TidalTrackDataValue(TidalTrackDataValue original) : base(original)
    {
        this.copyright = original.copyright;
    }

    public TidalTrackDataValue()
    {
    }
}

public sealed record TrackFormatValue : Value, System.IEquatable<TrackFormatValue>
{
    public const string ValueMessageType = "Eldelin.Msg.Metadata.TrackFormat";
    public static string MessageType => ValueMessageType;
    public const string ValueManifest = "Format:string;SampleRate:int;BitsPerSample:int;Channels:int;MQAOriginalSampleRate:int?";
    public const string ValueStructs = "";
    public const string ValueLists = "";

    public static readonly ValueSchema Schema = new ValueSchema(
        "TrackFormatValue",
        "Eldelin.Msg.Metadata.TrackFormat",
        [
            new FieldDef("Format", "string", FieldClass.Base, (string?)null),
            new FieldDef("SampleRate", "int", FieldClass.Base, (string?)null),
            new FieldDef("BitsPerSample", "int", FieldClass.Base, (string?)null),
            new FieldDef("Channels", "int", FieldClass.Base, (string?)null),
            new FieldDef("MQAOriginalSampleRate", "int?", FieldClass.Base, (string?)null),
        ])
    {
        Structs = [],
        Lists = [],
    };

    private readonly string format;
    public string Format { get => format; init => format = value; }

    private readonly int sampleRate;
    public int SampleRate { get => sampleRate; init => sampleRate = value; }

    private readonly int bitsPerSample;
    public int BitsPerSample { get => bitsPerSample; init => bitsPerSample = value; }

    private readonly int channels;
    public int Channels { get => channels; init => channels = value; }

    private readonly int? mqaOriginalSampleRate;
    public int? MQAOriginalSampleRate { get => mqaOriginalSampleRate; init => mqaOriginalSampleRate = value; }

    protected override Type EqualityContract => typeof(TrackFormatValue);

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("TrackFormatValue");
        builder.Append(" { ");
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Format = "); builder.Append((object?)this.Format);
        builder.Append(", SampleRate = "); builder.Append(this.SampleRate.ToString());
        builder.Append(", BitsPerSample = "); builder.Append(this.BitsPerSample.ToString());
        builder.Append(", Channels = "); builder.Append(this.Channels.ToString());
        builder.Append(", MQAOriginalSampleRate = "); builder.Append(this.MQAOriginalSampleRate.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        return (((((((base.GetHashCode() * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.format)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.sampleRate)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.bitsPerSample)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.channels)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(this.mqaOriginalSampleRate);
    }

    public bool Equals(TrackFormatValue? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other)
            && EqualityComparer<string>.Default.Equals(this.format, other.format)
            && EqualityComparer<int>.Default.Equals(this.sampleRate, other.sampleRate)
            && EqualityComparer<int>.Default.Equals(this.bitsPerSample, other.bitsPerSample)
            && EqualityComparer<int>.Default.Equals(this.channels, other.channels)
            && EqualityComparer<int?>.Default.Equals(this.mqaOriginalSampleRate, other.mqaOriginalSampleRate));
    }

    private TrackFormatValue(TrackFormatValue original) : base(original)
    {
        this.format = original.format;
        this.sampleRate = original.sampleRate;
        this.bitsPerSample = original.bitsPerSample;
        this.channels = original.channels;
        this.mqaOriginalSampleRate = original.mqaOriginalSampleRate;
    }

    public TrackFormatValue()
    {
        Format = "";
    }
}

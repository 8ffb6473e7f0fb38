/*
 * Declares two sealed value records mirroring IDL messages: DateTimeValue with six int parts, and
 * CreditRow with a Sooid performer id, a required role and an optional type. Each hides the base
 * Value's constants with its own message type, manifest and struct and list names, returns that
 * message type from a static MessageType, and carries a ValueSchema whose Fields repeat the
 * manifest entries in the same order, all as FieldClass.Base. The manifest, properties,
 * PrintMembers, GetHashCode, Equals, copy constructor and Schema each list the fields in one
 * shared order, so adding or renaming a field means changing every one of them.
 */
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

// Plain-data value messages, mapped onto Value. Each name, wire type and field
// comes from the IDL message it mirrors.

/// <summary>
/// Eldelin.Msg.Common.DateTime -- a wall-clock date and time.
/// </summary>
public sealed record DateTimeValue : Value
{
    /// <summary>Eldelin.msg name: Common.DateTime.</summary>
    public new const string ValueMessageType = "Eldelin.Msg.Common.DateTime";

    /// <summary>IDL manifest:Year:int;Month:int;Day:int;Hour:int;Minute:int;Second:int</summary>
    public new const string ValueManifest =
        "Year:int;Month:int;Day:int;Hour:int;Minute:int;Second:int";

    /// <summary>IDL declared struct names: none</summary>
    public new const string ValueStructs = "";

    /// <summary>IDL declared list names: none</summary>
    public new const string ValueLists = "";
    /// <inheritdoc cref="Value.EqualityContract"/>
    protected override Type EqualityContract => typeof(DateTimeValue);

    /// <summary>The wire message type, from the IDL message this record mirrors.</summary>
    public static new string MessageType => ValueMessageType;

    /// <summary>IDL Year:int</summary>
    public int Year
    {
        get => field;
        init;
    }

    /// <summary>IDL Month:int</summary>
    public int Month
    {
        // Stored as given: no range is enforced here, so Month = 13 or a negative value is held
        // and compared like any other.
        get => field;
        init;
    }

    /// <summary>IDL Day:int</summary>
    public int Day
    {
        get => field;
        init;
    }

    /// <summary>IDL Hour:int</summary>
    public int Hour
    {
        get => field;
        init;
    }

    /// <summary>IDL Minute:int</summary>
    public int Minute
    {
        get => field;
        init;
    }

    /// <summary>IDL Second:int</summary>
    public int Second
    {
        get => field;
        init;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        // The printed name is a literal, so renaming the record needs this string changed too.
        builder.Append("DateTimeValue");
        builder.Append(" { ");
        // PrintMembers always returns true, so the text always ends with " }", as in
        // "DateTimeValue { Year = 1, ... Second = 0 }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        // Members print in the same order as ValueManifest and the schema's Fields.
        builder.Append("Year = ");
        builder.Append(Year.ToString());
        builder.Append(", Month = ");
        builder.Append(Month.ToString());
        builder.Append(", Day = ");
        builder.Append(Day.ToString());
        builder.Append(", Hour = ");
        builder.Append(Hour.ToString());
        builder.Append(", Minute = ");
        builder.Append(Minute.ToString());
        builder.Append(", Second = ");
        builder.Append(Second.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        // Each field is folded as hash = hash * -1521134295 + fieldHash in manifest order, and an
        // int hashes to its own value, so order matters: Year 1 then Month 2 builds a different
        // chain from Year 2 then Month 1.
        var hash = base.GetHashCode() * -1521134295
            + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Year);
        hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Month);
        hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Day);
        hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Hour);
        hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Minute);
        return hash * -1521134295
            + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Second);
    }

    /// <inheritdoc cref="Value.Equals(Value?)"/>
    public bool Equals(DateTimeValue? other)
        => ReferenceEquals(this, other)
            || (base.Equals(other)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Year, other.Year)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Month, other.Month)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Day, other.Day)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Hour, other.Hour)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Minute, other.Minute)
                && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Second, other.Second));

    /// <summary>
    /// Copy constructor behind with-expressions; every field must appear here, or a with-copy would
    /// leave the missing one at 0.
    /// </summary>
    private DateTimeValue(DateTimeValue original)
        : base(original)
    {
        Year = original.Year;
        Month = original.Month;
        Day = original.Day;
        Hour = original.Hour;
        Minute = original.Minute;
        Second = original.Second;
    }

    /// <summary>
    /// Keeps parameterless construction for object initializers, since the private copy constructor
    /// suppresses the implicit one.
    /// </summary>
    public DateTimeValue()
    {
    }

    /// <summary>
    /// Structure + sqlite-persistence overlay for <see cref="DateTimeValue"/>.
    /// </summary>
    public static readonly ValueSchema Schema = new(
        Name: "DateTimeValue",
        MessageType: "Eldelin.Msg.Common.DateTime",
        Fields: [
            new FieldDef(@"Year", @"int", FieldClass.Base),
            new FieldDef(@"Month", @"int", FieldClass.Base),
            new FieldDef(@"Day", @"int", FieldClass.Base),
            new FieldDef(@"Hour", @"int", FieldClass.Base),
            new FieldDef(@"Minute", @"int", FieldClass.Base),
            new FieldDef(@"Second", @"int", FieldClass.Base),
        ])
    {
        Structs = [],
        Lists = [],
    };
}

/// <summary>Eldelin.Msg.Metadata.Credit -- one performer credit.</summary>
public sealed record CreditRow : Value
{
    /// <summary>Eldelin.msg name: Metadata.Credit.</summary>
    public new const string ValueMessageType = "Eldelin.Msg.Metadata.Credit";

    /// <summary>IDL manifest:PerformerId:System.Sooid;Role:string;Type:string?</summary>
    public new const string ValueManifest =
        "PerformerId:System.Sooid;Role:string;Type:string?";

    /// <summary>IDL declared struct names: none</summary>
    public new const string ValueStructs = "";

    /// <summary>IDL declared list names: none</summary>
    public new const string ValueLists = "";
    /// <inheritdoc cref="Value.EqualityContract"/>
    protected override Type EqualityContract => typeof(CreditRow);

    /// <summary>The wire message type, from the IDL message this record mirrors.</summary>
    public static new string MessageType => ValueMessageType;

    /// <summary>IDL PerformerId:System.Sooid</summary>
    public Sooid PerformerId
    {
        // Declared "System.Sooid", the type ModelCatalog treats as a node key tail, yet the schema
        // classes it as a plain Base field rather than an id or foreign key.
        get => field;
        init;
    }

    /// <summary>IDL Role:string</summary>
    public string Role
    {
        // Defaults to the empty string, so a CreditRow built without Role never holds null,
        // matching the non-nullable "string" in the manifest and schema.
        get => field;
        init;
    } = "";

    /// <summary>IDL Type:string?</summary>
    public string? Type
    {
        // Nullable, matching "string?" in the manifest; it stays null when no Type is set.
        get => field;
        init;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("CreditRow");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("PerformerId = ");
        builder.Append(PerformerId.ToString());
        builder.Append(", Role = ");
        builder.Append(Role);
        builder.Append(", Type = ");
        // StringBuilder.Append with a null string appends nothing, so a null Type prints as "Type
        // = " with nothing after it.
        builder.Append(Type);
        return true;
    }

    public override int GetHashCode()
    {
        // Folds PerformerId, Role, then Type; the default string comparer hashes null as 0, so an
        // unset Type still yields a hash, and equality on both strings is ordinal and
        // case-sensitive.
        var hash = base.GetHashCode() * -1521134295
            + System.Collections.Generic.EqualityComparer<Sooid>.Default.GetHashCode(PerformerId);
        hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Role);
        return hash * -1521134295
            + System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(Type);
    }

    /// <inheritdoc cref="Value.Equals(Value?)"/>
    public bool Equals(CreditRow? other)
        => ReferenceEquals(this, other)
            || (base.Equals(other)
                && System.Collections.Generic.EqualityComparer<Sooid>.Default.Equals(PerformerId, other.PerformerId)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(Role, other.Role)
                && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(Type, other.Type));

    /// <summary>
    /// Copies PerformerId, Role and Type after the base state; a field left out here would come
    /// back at its default, with Role falling back to "".
    /// </summary>
    private CreditRow(CreditRow original)
        : base(original)
    {
        PerformerId = original.PerformerId;
        Role = original.Role;
        Type = original.Type;
    }

    /// <summary>
    /// Same purpose as DateTimeValue's parameterless constructor.
    /// </summary>
    public CreditRow()
    {
    }

    /// <summary>
    /// Structure + sqlite-persistence overlay for <see cref="CreditRow"/>.
    /// </summary>
    public static readonly ValueSchema Schema = new(
        Name: "CreditRow",
        MessageType: "Eldelin.Msg.Metadata.Credit",
        Fields: [
            new FieldDef(@"PerformerId", @"System.Sooid", FieldClass.Base),
            new FieldDef(@"Role", @"string", FieldClass.Base),
            new FieldDef(@"Type", @"string?", FieldClass.Base),
        ])
    {
        Structs = [],
        Lists = [],
    };
}

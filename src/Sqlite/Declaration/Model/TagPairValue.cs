using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// A (name, value) tag pair record, the element of a parent's Tags list. Name is a
/// string interned as <c>tag_name</c>; Value is a string.
/// </summary>
public sealed record TagPairValue : Value
{
    /// <summary>
    /// The interned name tag_name must be the same here, in the FieldDef's Interned setting and in
    /// the manifest's interned=tag_name suffix.
    /// </summary>
    [Interned("tag_name")]
    public string Name { get; init; } = "";

    /// <summary>
    /// Defaults to an empty string, so an unset tag value never reads as null.
    /// </summary>
    public string Value { get; init; } = "";

    public static readonly ValueSchema Schema = new("TagPairValue", "Zalsabex.Broker.Music.TagPair", new FieldDef[] { new("Name", "string", FieldClass.Base) { Interned = "tag_name" }, new("Value", "string", FieldClass.Base) })
    {
        Structs = new StructDef[] { },
        Lists = new ListDef[] { }
    };

    public const string ValueStoredType = "Zalsabex.Broker.Music.TagPair";

    public const string ValueManifest = "Name:string:interned=tag_name;Value:string";

    public const string ValueStructs = "";

    public const string ValueLists = "";

    public static string StoredType => ValueStoredType;
}

using Sqlite.Declaration.Model;

namespace Sqlite.Declaration.Schema;

/// <summary>
/// One column of a <see cref="NodeSchema"/> — a protobuf field or a synthesized foreign key.
/// </summary>
public sealed record FieldDef(
    string Name,
    string Type,
    FieldClass Class = FieldClass.Base,
    string? Default = null)
{
    /// <summary>
    /// Names the shared dictionary this field's values are interned into; null when the field is
    /// not interned.
    /// </summary>
    public string? Interned { get; init; }
}

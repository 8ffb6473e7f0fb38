/*
 * Declares two sealed record node types that each carry one Sooid album id, plus a static
 * NodeSchema naming the table and id column with no fields, foreign keys or promotion. ToString
 * wraps PrintMembers, while hashing and equality both run the base Node first and then fold in
 * AlbumId, so the two stay consistent. With Promotion null, ModelCatalog.KeyTypeOf gives
 * "System.Sooid", which matches each declared id type, so Validate reports no key problem for
 * either schema.
 */
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

// Album node messages, mapped onto Node: only the id, no structs or lists.

/// <summary>A local album node, keyed by its album id.</summary>
public sealed record LocalAlbum : Node
{
    /// <inheritdoc cref="Node.EqualityContract"/>
    protected override Type EqualityContract => typeof(LocalAlbum);

    /// <summary>IDL AlbumId:System.Sooid</summary>
    public Sooid AlbumId
    {
        get => field;
        init;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("LocalAlbum");
        builder.Append(" { ");
        // PrintMembers here always returns true, so a space always goes before the closing brace,
        // giving "LocalAlbum { AlbumId = x }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The base returns true only when it wrote members of its own; the separator is added just
        // then, so no leading comma appears when Node prints nothing.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("AlbumId = ");
        builder.Append(AlbumId.ToString());
        return true;
    }

    /// <summary>
    /// Starts from the base hash and mixes in AlbumId with a multiply-and-add step; Equals checks
    /// the same two parts, so equal nodes hash alike.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode() * -1521134295
        + System.Collections.Generic.EqualityComparer<Sooid>.Default.GetHashCode(AlbumId);

    /// <inheritdoc cref="Node.Equals(Node?)"/>
    public bool Equals(LocalAlbum? other) => ReferenceEquals(this, other) || (base.Equals(other)
        && System.Collections.Generic.EqualityComparer<Sooid>.Default.Equals(AlbumId, other.AlbumId));

    /// <summary>
    /// Backs with-expressions: the base copies Node state, then the album id is copied; a new
    /// property left out here would come back at its default in a copy.
    /// </summary>
    private LocalAlbum(LocalAlbum original)
        : base(original)
    {
        AlbumId = original.AlbumId;
    }

    /// <summary>
    /// Declaring the private copy constructor removes the implicit parameterless one, so this keeps
    /// new LocalAlbum { AlbumId = ... } working.
    /// </summary>
    public LocalAlbum()
    {
    }

    /// <summary>
    /// Structure + sqlite-persistence overlay for <see cref="LocalAlbum"/>.
    /// </summary>
    public static readonly NodeSchema Schema = new(
        Name: "LocalAlbum",
        Table: "localalbum",
        Id: new FieldDef(@"AlbumId", @"System.Sooid", FieldClass.Id),
        Fields: [],
        ForeignKeys: [],
        Promotion: null);
}

/// <summary>A metadata album node, keyed by its album id.</summary>
public sealed record MetadataAlbum : Node
{
    /// <inheritdoc cref="Node.EqualityContract"/>
    protected override Type EqualityContract => typeof(MetadataAlbum);

    /// <summary>IDL AlbumId:System.Sooid</summary>
    public Sooid AlbumId
    {
        get => field;
        init;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("MetadataAlbum");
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

        builder.Append("AlbumId = ");
        builder.Append(AlbumId.ToString());
        return true;
    }

    public override int GetHashCode() => base.GetHashCode() * -1521134295
        + System.Collections.Generic.EqualityComparer<Sooid>.Default.GetHashCode(AlbumId);

    /// <inheritdoc cref="Node.Equals(Node?)"/>
    public bool Equals(MetadataAlbum? other) => ReferenceEquals(this, other) || (base.Equals(other)
        && System.Collections.Generic.EqualityComparer<Sooid>.Default.Equals(AlbumId, other.AlbumId));

    private MetadataAlbum(MetadataAlbum original)
        : base(original)
    {
        AlbumId = original.AlbumId;
    }

    /// <summary>
    /// Same role as in LocalAlbum: keeps object-initializer construction available beside the
    /// private copy constructor.
    /// </summary>
    public MetadataAlbum()
    {
    }

    /// <summary>
    /// Structure + sqlite-persistence overlay for <see cref="MetadataAlbum"/>.
    /// </summary>
    public static readonly NodeSchema Schema = new(
        Name: "MetadataAlbum",
        Table: "metadataalbum",
        Id: new FieldDef(@"AlbumId", @"System.Sooid", FieldClass.Id),
        Fields: [],
        ForeignKeys: [],
        Promotion: null);
}

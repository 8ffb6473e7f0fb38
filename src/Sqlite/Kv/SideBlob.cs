namespace Sqlite.Kv;

/// <summary>
/// Keep, set or clear one blob on a side table row written with the child tables.
/// </summary>
public sealed record SideBlob
{
    /// <summary>The side table.</summary>
    public string Table { get; }

    /// <summary>Its primary key column.</summary>
    public string KeyColumn { get; }

    /// <summary>The <tt>BLOB</tt> column.</summary>
    public string BlobColumn { get; }

    /// <summary>The chosen mode.</summary>
    public SideBlobMode Mode { get; }

    /// <summary>The blob; only for <tt>Set</tt>.</summary>
    public byte[]? Blob { get; }

    /// <summary>
    /// The constructor is private, so a blob is present only in Set mode, which refuses a null
    /// blob.
    /// </summary>
    SideBlob(string table, string keyColumn, string blobColumn, SideBlobMode mode, byte[]? blob)
        => (Table, KeyColumn, BlobColumn, Mode, Blob) = (table, keyColumn, blobColumn, mode, blob);

    /// <summary>Leave the blob alone: the row keeps whatever it has, a new row gets no blob.</summary>
    public static SideBlob Keep(string table, string keyColumn, string blobColumn)
        => new(table, keyColumn, blobColumn, SideBlobMode.Keep, null);

    /// <summary>Set the blob to <tt>blob</tt>, overwriting whatever was there.</summary>
    public static SideBlob Set(string table, string keyColumn, string blobColumn, byte[] blob)
            => new(table, keyColumn, blobColumn, SideBlobMode.Set, blob ?? throw new ArgumentNullException(nameof(blob)));

    /// <summary>Clear the blob, so the row reads absent.</summary>
    public static SideBlob Delete(string table, string keyColumn, string blobColumn)
        => new(table, keyColumn, blobColumn, SideBlobMode.Delete, null);
}

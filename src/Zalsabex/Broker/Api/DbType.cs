namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// The kind byte the library's own ids carry in their low 8 bits: the first kind that
    /// Snapshot's IsPerformerId and IsAlbumId accept for each.
    /// </summary>
    public enum DbType : byte
    {
        Performer = 0xbf,
        Album = 0xc3,
    }
}

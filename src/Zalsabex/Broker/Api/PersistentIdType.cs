/*
 * Byte-sized tag for the kind of entity a persistent id names; Invalid is zero.
 */
namespace Zalsabex.Broker.Api
{
    public enum PersistentIdType : byte { Invalid, Performer, Album, Track, Work, Performance, Lyrics }
}

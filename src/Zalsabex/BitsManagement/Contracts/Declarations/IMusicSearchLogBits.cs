/*
 * Declares the zalsabex.broker.music.search group with one debug switch for search logging. During
 * a scan it writes one line per indexed object, so its output grows with the size of the library.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.music.search")]
public interface IMusicSearchLogBits : ITypedBitGroup
{
    [Bit("Turn on debug lines for library search: the local search index and the unified and internet radio search results. The index logs each album, track, work and performer document added or removed, one line per object during a scan.")]
    public bool Debug => false;
}

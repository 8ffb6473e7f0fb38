/*
 * Declares the zalsabex.broker.playlists group with one switch for editing playlist cover images,
 * on by default and read at its .prod path.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.playlists")]
public interface IPlaylistsBits : ITypedBitGroup
{
    [Bit("Playlist Edit Image Cover")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool CoverImagesEnable => true;
}

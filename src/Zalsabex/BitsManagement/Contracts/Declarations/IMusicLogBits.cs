/*
 * Declares the typed bit group bound to zalsabex.broker.music, with one boolean switch,
 * SlurpDebug. Its default interface body returns false, and the Bit attribute carries the text
 * that describes the switch.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Shares the zalsabex.broker.music group name with the census settings.
/// </summary>
[BitGroup("zalsabex.broker.music")]
public interface IMusicLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Log the upload of library data to upload.example: for each category (plays, album ratings, track, album, artist and composition favourites and bans, internet radio channels and playlists), the start, whether it uploads from the beginning or from a timestamp, the size of each batch, and the end.")]
    public bool SlurpDebug => false;
}

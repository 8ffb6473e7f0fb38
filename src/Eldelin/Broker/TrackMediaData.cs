/*
 * Declares the profile, track, optional playlist item and extra bytes behind a track's media.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker {
public interface TrackMediaData
{
    Sooid ProfileId { get; }
    long TrackId { get; }
    long? PlaylistItemId { get; }
    byte[] ExtraData { get; }
}

}

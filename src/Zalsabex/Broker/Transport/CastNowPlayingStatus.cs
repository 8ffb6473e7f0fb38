/*
 * Turns a zone's status into Cast music track metadata and builds an HTTP artwork URL. For returns
 * null when the status is missing, the zone is stopped or nothing is playing, and it resolves the
 * image through the caller-supplied imageUrl.
 */
using System.Net;
using System.Net.Sockets;
using Zalsabex.Audio.Cast;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// A zone's now playing as Cast music metadata: track, artist, album, album artist,
    /// composer and an image URL.
    /// </summary>
    public static class CastNowPlayingStatus
    {
        static public Zalsabex.Audio.Cast.CastMediaChannel.MusicTrackMediaMetadata For(ZoneStatus status, System.Func<Api.Image, string> imageUrl)
        {
            if (status == null || status.State == Zalsabex.Broker.Api.ZoneState.Stopped)
                return null;

            var now_playing = status.NowPlaying;
            if (now_playing == null)
                return null;

            return CastNowPlaying.Build(
                now_playing.Title,
                now_playing.Artist,
                now_playing.Album,
                now_playing.AlbumArtist,
                now_playing.Composer,
                now_playing.Image == null ? null : imageUrl(now_playing.Image));
        }

        static public string ImageUrl(System.Net.IPAddress localip, int httpPort, string key)
        {
            // IPv6 hosts are bracketed for the URL; rebuilding from the address bytes drops any
            // scope id, so fe80::1%3 becomes [fe80::1].
            string host = localip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
            ? "[" + new IPAddress(localip.GetAddressBytes()) + "]"
            : localip.ToString();
            return "http://" + host + ":" + httpPort + "/api/image/" + key + "?scale=fit&width=500&height=500&format=image%2Fjpeg";
        }
    }
}

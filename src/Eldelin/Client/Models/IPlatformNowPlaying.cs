/*
 * Internal contract for a platform now-playing integration. Init takes a native handle and a
 * button callback that gets a command and an optional seek position, and the Update methods push
 * zone state, text, position and artwork.
 */
using QuameRio;
using System;

namespace Eldelin.Client.Models
{
    delegate bool PlatformNowPlayingButtonCallback(string cmd, int? seekpos);

    interface IPlatformNowPlaying
    {
        bool IsSupported { get; }

        void Init(IntPtr nativeHandle, PlatformNowPlayingButtonCallback cb_button);
        void UpdateState(Zalsabex.Broker.Api.Zone zone);
        void UpdateNowPlaying(string line1, string line2, string line3, int length, bool is_live);
        void UpdatePosition(int seekpos);
        void UpdateImage(int width, int height, ImageSpec nowplaying_image = null);
        void Reset();        
    }
}

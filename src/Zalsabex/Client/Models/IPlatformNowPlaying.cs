/*
 * Contract for a platform now-playing integration. Init takes a native handle and a button
 * callback that receives a command and an optional seek position; after that the integration
 * receives zone, transport, text, position and image updates.
 */
using System;

namespace Zalsabex.Client.Models
{
    internal delegate bool PlatformNowPlayingButtonCallback(string cmd, int? seekpos);

    internal interface IPlatformNowPlaying
    {
        bool IsSupported { get; }

        void Init(nint nativeHandle, PlatformNowPlayingButtonCallback cb_button);

        void UpdateState(Broker.Api.Zone zone);

        void UpdateEssentialsState(EssentialsTransport drop);

        void UpdateNowPlaying(string line1, string line2, string line3, int length, bool is_live);

        void UpdatePosition(int seekpos);

		void UpdateImage(int width, int height, QuameRio.ImageSpec nowplaying_image = null);

		void Reset();
    }
}

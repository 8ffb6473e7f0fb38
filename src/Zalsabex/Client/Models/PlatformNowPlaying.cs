using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Client.Models
{
  // Desktop singleton: `Instance` is the single point where the OS media transport
  // entry attaches to a now-playing surface. On Windows it is `WinPlatformNowPlaying`;
  // under Wine it is the no-op `Dummy`.
  internal static class PlatformNowPlaying
  {
    public static IPlatformNowPlaying Instance;

    static PlatformNowPlaying()
    {
      // Safe default.
      Instance = new DummyPlatformNowPlaying();

      // SMTC isn't available under Wine, so the no-op stays in place there.
      if (Base.WineDetect.IsWine)
      {
        Log.WriteInfo("[nowplaying] Wine detected; SMTC now-playing disabled (using no-op Dummy)");
        // The no-op is assigned again here, which keeps Wine on a Dummy even though Instance was
        // already set above.
        Instance = new DummyPlatformNowPlaying();
        return;
      }

      // Outside Wine the Windows implementation replaces the default.
      Instance = new WinPlatformNowPlaying();
    }
  }

  // Stands in wherever the OS transport entry is unsupported: every call is a no-op,
  // so callers never branch on the platform.
  internal class DummyPlatformNowPlaying : IPlatformNowPlaying
  {
    /// <summary>
    /// Callers can test this to skip work, yet every member is still safe to call.
    /// </summary>
    public bool IsSupported { get { return false; } }

    public void Init(nint nativeHandle, PlatformNowPlayingButtonCallback cb_button) { }

    public void UpdateState(Zone zone) { }

    public void UpdateEssentialsState(EssentialsTransport drop) { }

    public void UpdateNowPlaying(string line1, string line2, string line3, int length, bool is_live) { }

    public void UpdatePosition(int seekpos) { }

    public void UpdateImage(int width, int height, QuameRio.ImageSpec nowplaying_image = null) { }

    public void Reset() { }
  }
}

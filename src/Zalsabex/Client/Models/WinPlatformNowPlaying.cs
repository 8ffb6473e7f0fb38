// Stand-in for the Windows media transport controls (SMTC), a host this machine lacks: the
// now-playing entry reports itself unsupported and every update is accepted and dropped, as on
// platforms without one.
namespace Zalsabex.Client.Models
{
  internal class WinPlatformNowPlaying : DummyPlatformNowPlaying
  {
  }
}

using System;
using QuameRio.WebView.Integrations.DropsPlayer;

namespace Zalsabex.Client.Models
{
  //
  // Zalsabex's transport on this device, wired into the native player. One instance
  // per app, watching the `DropsZones` static.
  //
  public sealed class DropsZalsabexHere : IDropsZalsabexHere
  {
    public event Action Changed;

    // The zones watched are the device's, whoever asks; one subscription serves them all.
    static DropsZalsabexHere _thisDevice;

    public static DropsZalsabexHere ThisDevice
    {
      // The instance is created lazily on first use, with no locking.
      get { return _thisDevice ?? (_thisDevice = new DropsZalsabexHere()); }
    }

    DropsZalsabexHere()
    {
      // The lambda never unsubscribes, which is fine only because one instance lives for the whole
      // app.
      DropsZones.Changed += () => { Changed?.Invoke(); };
    }

    public bool ZalsabexPlayingHere { get { return DropsZoneSnapshot.SystemOutputInUse(DropsZones.Current()); } }

    public void PauseZalsabexHere()
    {
      // Only zones that are playing, use the system output and belong to this device are paused;
      // zones elsewhere keep playing.
      foreach (var st in DropsZones.Current())
        if (st.isPlaying && st.isSystemOutput && st.isThisDevice) DropsZones.SetPlaying(st.zoneId, false);
    }
  }
}

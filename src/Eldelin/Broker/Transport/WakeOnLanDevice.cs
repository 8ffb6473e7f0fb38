namespace Eldelin.Broker.Transport {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Represents a WakeOnLan device (ie. endpoint).
  /// </summary>
  public class WakeOnLanDevice {
    /// <summary>
    /// Represents a WakeOnLan device (ie. endpoint).
    /// </summary>
    public WakeOnLanDevice(IEnumerable<string> macAddresses) {
      // The sequence is kept as given, not copied, so it is enumerated again on every send and in
      // the log line.
      MacAddresses = macAddresses ?? throw new ArgumentNullException(nameof(macAddresses), "MAC addresses cannot be null.");
      if (!MacAddresses.Any())
        throw new ArgumentException("At least one MAC address must be provided.", nameof(macAddresses));
    }

    /// <summary>
    /// Gets or sets the MAC addresses of the device to wake up.
    /// </summary>
    public IEnumerable<string> MacAddresses { get; set; }

    /// <summary>
    /// Runs a WakeOnLan wake-up process for the device.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to allow for cancellation of the wake-up process.</param>
    /// <param name="onComplete">Callback to invoke after WoL signal is Sent.</param>
    public void RunWakeUp(CancellationToken cancellationToken, Action onComplete = null) {
      // Returns at once; sending runs in the background for up to the client's 30-second window. A
      // token cancelled before start stops the task from running at all, and onComplete is then
      // not called.
      Task.Run(() => {
        var wolClient = new WakeOnLanClient();
        try {
          wolClient.SendWakeOnLanPackets(MacAddresses, cancellationToken);
          Debug.WriteTrace($"[WakeOnLan] WakeOnLan packets sent to: {string.Join(", ", MacAddresses)}");
          // Also called when the send loop stops early through cancellation, since that path
          // returns normally.
          onComplete?.Invoke();
        } catch (Exception ex) { Debug.WriteTrace($"[WakeOnLan] Error sending WakeOnLan packets: {ex.Message}"); } finally { wolClient.Dispose(); }
      }, cancellationToken);
    }
  }
}

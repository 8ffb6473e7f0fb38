/*
 * Declares the broker's debug switches as a typed bit group under the zalsabex.broker prefix. Each
 * property body only gives the default value, and every default here is false, so a switch is on
 * only where a bit value is set. The Bit attribute text describes the switch.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Debug switches for broker modules.
/// </summary>
[BitGroup("zalsabex.broker")]
public interface IBrokerLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Log debug detail for the broker's built-in web server, which serves the static webroot, /display/2/ and the web UI passthrough. In practice the extra lines come from the web UI passthrough: one line for each shared chunk fetched from the web deployment, and one line each time the deployment reports that a page has not changed.")]
    public bool WebDebug => false;

    [Bit("[INFERRED] Meant to raise logging for the web app update service, which answers /updates/1/CheckForUpdates from the manifests in webroot/updates. It has no effect at present: this service writes no debug lines, so turning it on adds no output.")]
    public bool ClientupgradesDebug => false;

    /// <summary>
    /// Turning this on also changes what the radio session requests and publishes, not only the
    /// log.
    /// </summary>
    [Bit("[INFERRED] Enable extra debugging trace for the radio sessions. A machine-learning radio session also asks the cloud radio service for verbose output, and publishes its session id as the zone's debug id.")]
    public bool Radiodebug => false;

    [Bit("To enable debug logging for improver related stuff")]
    public bool ImproverDebug => false;

    [Bit("Debug logging bit for remote<>core connection stuff")]
    public bool RemotingDebug => false;

    [Bit("Logging around SetVolume, to help better determine what's causing the volume changes for certain users in Zalsabex when not intended")]
    public bool SetVolumeDebugging => false;
}

namespace Zalsabex;

/// <summary>
/// Probe checked before updating; false means another holder blocks the update.
/// </summary>
public interface IUpdateLockProbe
{
    /// <summary>
    /// Return true if an update can proceed.
    /// </summary>
    bool Available();
}

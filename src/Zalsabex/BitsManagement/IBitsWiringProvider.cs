namespace Zalsabex.BitsManagement;

/// <summary>
/// Supplies the headless runtime's <see cref="BitsPorts"/> from a wiring assembly.
/// </summary>
public interface IBitsWiringProvider
{
    BitsPorts CreatePorts();
}

/// <summary>
/// A provider that supplies empty ports.
/// </summary>
public sealed class NoBitsWiring : IBitsWiringProvider
{
    /// <summary>
    /// Every port is left null and every setting unset, so the runtime gets no store, no remote
    /// transport and no command-line values.
    /// </summary>
    public BitsPorts CreatePorts() => new();
}

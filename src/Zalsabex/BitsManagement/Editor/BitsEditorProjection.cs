using Zalsabex.BitsManagement;
using System;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// How many values carry an override per scope; the appliance count is
/// <c>null</c> while there is no appliance read.
/// </summary>
public readonly record struct BitsOverrideCounts(int Remote, int? Appliance)
{
    /// <summary>
    /// A null appliance count compares false with 0, so a missing appliance read counts as no
    /// overrides.
    /// </summary>
    public bool Any => Remote > 0 || Appliance > 0;
}

/// <summary>
/// One scope's view of one path. <c>Layers</c> is optional provenance detail;
/// <c>RestartPending</c> is the store's claim that a stored change waits for
/// the host to restart.
/// </summary>
public readonly record struct BitsEditorCell(
    string ValueJson,
    BitProvenance Source,
    bool Overridden,
    IReadOnlyList<KeyValuePair<BitProvenance, string>>? Layers = null,
    bool RestartPending = false)
{
    /// <summary>The launch command line pinned the value.</summary>
    public bool CommandLinePinned => Source == BitProvenance.CommandLine;
}

/// <summary>
/// One manifest path seen through the remote scope and, when the appliance
/// scope reads, the appliance. The manifest props come from the remote read
/// where it has the path, else from the appliance read.
/// </summary>
public sealed record BitsEditorRow(
    string Path,
    string Type,
    string Description,
    string Unit,
    string DefaultJson,
    double? RangeMin,
    double? RangeMax,
    double? ClampMin,
    double? ClampMax,
    double? Step,
    double? ClampSentinel,
    IReadOnlyList<string> Values,
    bool RestartRequired,
    BitsEditorCell? Remote,
    BitsEditorCell? Appliance)
{
    /// <summary>The two scopes resolve to different values.</summary>
    public bool Divergent =>
        Remote is { } r && Appliance is { } a && !string.Equals(r.ValueJson, a.ValueJson, StringComparison.Ordinal);

    /// <summary>Either scope stores an override for the path.</summary>
    public bool Overridden => (Remote?.Overridden ?? false) || (Appliance?.Overridden ?? false);

    /// <summary>Either scope's resolution was pinned on the launch command line.</summary>
    public bool CommandLinePinned =>
        (Remote?.CommandLinePinned ?? false) || (Appliance?.CommandLinePinned ?? false);

    /// <summary>Either scope reports a stored change awaiting restart.</summary>
    public bool RestartPending => (Remote?.RestartPending ?? false) || (Appliance?.RestartPending ?? false);

    /// <summary>The dotted path's segments, in order.</summary>
    public IReadOnlyList<string> Segments => Path.Split('.');
}

/// <summary>
/// <see cref="IBitsEditorSource"/> over the local <see cref="BitsService"/>.
/// <see cref="StoresOverrides"/> is the service's own.
/// </summary>
public sealed class LocalBitsEditorSource(BitsService service) : IBitsEditorSource
{
    private readonly BitsService _service = service ?? throw new ArgumentNullException(nameof(service));

    public BitsScopeSnapshot Read() =>
        new(_service.GetManifest(), _service.GetState(), _service.OverriddenPaths());

    public void SetOverride(string path, object? value, Action<bool>? done = null)
    {
        bool ok;
        try
        {
            _service.SetOverride(path, value);
            ok = true;
        }
        catch (ArgumentException)
        {
            // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException,
            // so they also answer false; any other exception propagates and done is never called.
            ok = false;
        }
        // The callback runs outside the try, so an exception it throws is not turned into a false
        // answer.
        done?.Invoke(ok);
    }

    public bool StoresOverrides => _service.StoresOverrides;

    public IReadOnlyList<string> ClearOverride(string path, bool subtree, Action<bool>? done = null)
    {
        var changed = _service.ClearOverride(path, subtree);
        // Clearing a path that held no override answers false, since no path changed.
        done?.Invoke(changed.Count > 0);
        return changed;
    }

    public IDisposable Subscribe(Action onChanged)
    {
        ArgumentNullException.ThrowIfNull(onChanged);
        // The service's event argument is dropped; subscribers re-read through Read.
        return _service.Subscribe(_ => onChanged());
    }
}

namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// Folds per-write answers into the header line instead of one alert per
/// write. A write a store declined to persist arrives as an ordinary ack,
/// so the note is raised at most once per store.
/// </summary>
public sealed class BitsEditNotice
{
    private readonly Action<string> _show;
    private string? _summary;
    private bool _remoteNotStored;
    private bool _applianceNotStored;

    public BitsEditNotice(Action<string> show)
    {
        ArgumentNullException.ThrowIfNull(show);
        _show = show;
    }

    /// <summary>
    /// Note one settled write: <paramref name="changed"/> is whether the
    /// store reported it changed the live bits, <paramref name="stores"/>
    /// whether the scope persists overrides at all.
    /// </summary>
    public void Answered(bool appliance, bool changed, bool stores)
    {
        if (!changed || stores) return;
        // The flags are never reset here, so each store raises the note at most once for this
        // instance's lifetime.
        if (appliance ? _applianceNotStored : _remoteNotStored) return;
        if (appliance) _applianceNotStored = true; else _remoteNotStored = true;
        // Before any summary exists nothing is shown; the note appears with the first Summary
        // call.
        if (_summary is not null) _show(Text());
    }

    /// <summary>Set the editing summary; the note follows it as it settles.</summary>
    public void Summary(string summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        _summary = summary;
        _show(Text());
    }

    private string? Text()
    {
        var note = BitsWritePlan.NotStored(_remoteNotStored, _applianceNotStored);
        return note is null ? _summary : _summary + "; " + note;
    }
}

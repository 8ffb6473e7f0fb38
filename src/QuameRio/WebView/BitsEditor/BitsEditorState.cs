using Zendazo;
namespace QuameRio.WebView.BitsEditor;
/// <summary>
/// What the bits editor panel renders: the tree of groups and bits, the settings' ambient state
/// and the last write's answers. A record, so two snapshots compare by value.
/// </summary>
public sealed record BitsEditorState
{
    /// <summary>The top level's groups.</summary>
    public EquatableArray<BitsGroup> Groups { get; init; } = EquatableArray<BitsGroup>.Empty;

    /// <summary>The top level's own bits.</summary>
    public EquatableArray<BitsBit> Bits { get; init; } = EquatableArray<BitsBit>.Empty;

    /// <summary>Whether an appliance is paired.</summary>
    public bool HasAppliance { get; init; }

    /// <summary>How many remote cells are overridden.</summary>
    public int RemoteOverrides { get; init; }

    /// <summary>How many appliance cells are overridden.</summary>
    public int ApplianceOverrides { get; init; }

    /// <summary>The last outcome shown in the panel. Null once dismissed.</summary>
    public string? Notice { get; init; }

    /// <summary>The per-row answers the last write returned.</summary>
    public EquatableArray<BitsWriteAnswered> AnsweredWrites { get; init; } = EquatableArray<BitsWriteAnswered>.Empty;

    /// <summary>Remote values that changed and are waiting for a restart.</summary>
    public int RemoteRestartsPending { get; init; }

    /// <summary>Appliance values that changed and are waiting for a restart.</summary>
    public int ApplianceRestartsPending { get; init; }

    /// <summary>True when the remote side can be restarted.</summary>
    public bool CanRestartRemote { get; init; }

    /// <summary>True when the appliance can be restarted.</summary>
    public bool CanRestartAppliance { get; init; }

    /// <summary>The snapshots.</summary>
    public EquatableArray<BitsPreset> Presets { get; init; } = EquatableArray<BitsPreset>.Empty;

    /// <summary>Snapshot files that would not parse.</summary>
    public EquatableArray<string> PresetErrors { get; init; } = EquatableArray<string>.Empty;

    /// <summary>The revision the state was built against.</summary>
    public long Revision { get; init; }
}

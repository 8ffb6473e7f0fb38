using Zendazo;
namespace QuameRio.WebView.BitsEditor;

/// <summary>One bits leaf, flattened from the group-tree catalog for its description
/// group. Carries everything the canvas needs: widget kind (enum → dropdown of
/// <see cref="Values"/>, range → slider from <see cref="RangeMin"/>/<see cref="RangeMax"/>,
/// else text), unit, default, the clamp range the UI reports an out-of-range edit
/// against (not client-enforced), and restart metadata.
///
/// <para><b>The dual surface.</b> Presentation always paints exactly ONE
/// surface — never both: REMOTE (<see cref="RemoteDeclared"/> true, or a non-platform
/// layer recorded) when the bit reaches the client through the remote stack, else
/// APPLIANCE (<see cref="ApplianceDeclared"/>). A remote-declared bit with NO remote
/// layer is the divergence tint. The APPLIANCE
/// fields are the form's own OVERLAY (<c>user.InitData.json</c>), no longer the sole
/// editable surface; <see cref="Divergent"/> and the APPLIANCE
/// <see cref="Overridden"/>/<see cref="RestartPending"/> badges stay appliance-side.
/// The <c>Remote*</c> fields are DISPLAY-ONLY: the winning remote layer's
/// on-disk value, which layers carry it, and the baked platform default.</para></summary>
public sealed record BitsBit : System.IEquatable<BitsBit>
{
    /// <summary>Tree path: <c>"HQPlayer"</c> or <c>"&lt;parent&gt;.&lt;bitKey&gt;"</c>.</summary>
    [Key] public string Path { get; init; } = "";

    /// <summary>Last path segment — the bit's key (and its catalog display name).</summary>
    public string Name { get; init; } = "";

    /// <summary>Catalog type label: <c>string</c> | <c>boolean</c> | <c>integer</c> |
    /// <c>number</c>; a bit with a non-empty <see cref="Values"/> renders an enum dropdown.</summary>
    public string Type { get; init; } = "";

    /// <summary>Catalog one-liner (tooltip / summary line).</summary>
    public string Description { get; init; } = "";

    /// <summary>Catalog unit suffix (e.g. <c>B</c>, <c>s</c>); unset for most bits.</summary>
    public string Unit { get; init; }

    /// <summary>The schema default as a JSON value literal (<c>"\"Copper\""</c>,
    /// <c>"2000"</c>, <c>"true"</c>); shown in the UI, the outgoing write for "Reset
    /// to default". Unset when the bit has no declared default (tri-state gates).</summary>
    public string DefaultJson { get; init; }

    /// <summary>Declared clamp lower bound (numeric bits that declare a range);
    /// null = unclamped. REPORTING POSTURE ONLY — the UI still writes out-of-range
    /// values through (silently clamping would destroy the dev's exactness).</summary>
    public double? RangeMin { get; init; }

    /// <summary>Declared clamp upper bound; null = unclamped.</summary>
    public double? RangeMax { get; init; }

    /// <summary>The baked tree's OWN lower clamp (the bits-specs.json clampRange):
    /// the value a write is silently coerced to — posture 1: the reaction is
    /// detected (read-back DIFFERS → warning chip), never repaired. Null when the
    /// baked tree declares no clampRange for the bit (a schema range without a
    /// clampRange leaves this null).</summary>
    public double? ClampMin { get; init; }

    /// <summary>The baked tree's OWN upper clamp (see <see cref="ClampMin"/>).</summary>
    public double? ClampMax { get; init; }

    /// <summary>The quoted-integer SENTINEL the declared clampRange carries, if any;
    /// null otherwise. Reporting posture only; the sentinel never changes the clamp bounds.</summary>
    public double? ClampSentinel { get; init; }

    /// <summary>Declared step for numeric bits (slider/spinner increment); null otherwise.</summary>
    public double? Step { get; init; }

    /// <summary>Declared enum vocabulary in catalog order (empty when not an enum).</summary>
    public EquatableArray<string> Values { get; init; } = EquatableArray<string>.Empty;

    /// <summary>True when the catalog notes a restart/rescan requirement ("Active on
    /// restart" / "Active on rescan") — choosing to stamp an override compels that.</summary>
    public bool RestartRequired { get; init; }

    /// <summary>True when the bit is DECLARED on the remote surface (the
    /// <see cref="Managed.RemoteBitsCatalog"/>): presentation drives off it instead of the
    /// regex heuristic, and it is the side that wins the paint when this bit is also
    /// appliance-declared (e.g. the <c>Server</c> group). False for every platform-server bit.</summary>
    public bool RemoteDeclared { get; init; }

    /// <summary>The effective remote value as a JSON value LITERAL — the FINAL
    /// seven-layer merge step's winner — display-only. Unset for a bit read-only on the
    /// platform without a readScript (the platform status bits
    /// <c>httpPort</c>/<c>ipAddress</c>/<c>xfs</c>).</summary>
    public string RemoteValueJson { get; init; }

    /// <summary>Display provenance for <see cref="RemoteValueJson"/>: a join layer tag
    /// (<c>"D7 joins.json+feature"</c> — derivation + file+source), the catalog-fact
    /// sentinel <c>"specs-baked default"</c>, or <c>"default"</c> (the value is the
    /// ConnectionSettings property's own default — specs considered, nothing found).</summary>
    public string RemoteProvenance { get; init; } = "default";

    /// <summary>True only when a <c>user.HqpConfig.json</c> layer carries the bit —
    /// the value was deliberately REWRITTEN; renders Overridden (amber). Distinct from
    /// "the value differs from the join placement".</summary>
    public bool RemoteOverridden { get; init; }

    /// <summary>The remote JSON layers (each of the seven source files) that carry
    /// the bit, in evaluation order — feeds the Overridden tooltip.</summary>
    public EquatableArray<BitsLayer> RemoteLayers { get; init; } = EquatableArray<BitsLayer>.Empty;

    /// <summary>True when a changing remote layer's restart-layer-change mask is set
    /// for this bit — the write lands in the shadow master and goes live on restart.</summary>
    public bool RemoteRestartPending { get; init; }

    /// <summary>True when the bit is DECLARED on the APPLIANCE surface (the appliance
    /// catalog or Engine.InitData). APPLIANCE presentation (its own overlay layer, its own
    /// Overridden/RestartPending badges) renders only when <see cref="RemoteDeclared"/> is
    /// false — e.g. the platform server bits take the remote surface.</summary>
    public bool ApplianceDeclared { get; init; }

    /// <summary>The effective value as a JSON value LITERAL — the FINAL merge step's winner
    /// — display-only. Unset when no layer carries the bit and the catalog has no default
    /// (tri-state gates: show as unset).</summary>
    public string ApplianceValueJson { get; init; }

    /// <summary>Display provenance for <see cref="ApplianceValueJson"/>: the feature-id
    /// stem (e.g. <c>"Shared.HDSettings"</c>) for an <c>Engine.InitData.json</c> layer, the
    /// overlay file name (<c>"user.InitData.json"</c>) when the overlay carries the bit, or
    /// <c>"default"</c> when the catalog default applies.</summary>
    public string ApplianceProvenance { get; init; } = "default";

    /// <summary>True only when the overlay (<c>user.InitData.json</c>) carries the bit —
    /// the form is REPORTING that the bit no longer rides at Engine.InitData's own value.
    /// Renders as an amber badge.</summary>
    public bool ApplianceOverridden { get; init; }

    /// <summary>The layers that carry the bit, in evaluation order — feeds the tooltip.</summary>
    public EquatableArray<BitsLayer> ApplianceLayers { get; init; } = EquatableArray<BitsLayer>.Empty;

    /// <summary>True when a changing layer's RestartLayerChangeMask is set for this bit
    /// (Shared.UseExternalWebServer, Local.TransferFileCreationMethod_UNIX today): the
    /// write is durable but applies only on the next appliance restart. Renders as a badge.</summary>
    public bool ApplianceRestartPending { get; init; }

    /// <summary>True when SOME layer other than the winning user overlay writes a DIFFERENT
    /// value (a feature InitData at a higher version, or a file layer); the badge names the
    /// effective layer. False for bits no layer writes — plain bits at default look plain.</summary>
    public bool Divergent { get; init; }

    /// <summary>True when ANY surface badge applies: APPLIANCE <see cref="ApplianceOverridden"/>
    /// or REMOTE <see cref="RemoteOverridden"/> (the legacy rollup field name).</summary>
    public bool Overridden { get; init; }

    /// <summary>True when ANY surface badge applies: APPLIANCE
    /// <see cref="ApplianceRestartPending"/> or REMOTE <see cref="RemoteRestartPending"/>
    /// (the legacy rollup field name).</summary>
    public bool RestartPending { get; init; }

    /// <summary>True when the bit's HQP-side name is a command-line switch re-declared
    /// as an InitData key (Engine.InitData → joins.json "commandLinePinnedKeys"): the
    /// InitData value is accepted but the switch WINS over the file. Form-owned — the
    /// http* quartet.</summary>
    public bool CommandLinePinned { get; init; }
}

/// <summary>The presentation catalog: the whole description-group subtree, flattened.
/// Returned by <c>dev.editor.bits.catalog</c> and rendered as the form top-down by
/// <see cref="Sheet.BitsEditor"/> — the schema is the widget model, nothing is
/// hardcoded in the form.</summary>
public sealed record BitsGroup : System.IEquatable<BitsGroup>
{
    /// <summary>Tree path (<c>"HQPlayer"</c>, <c>"HQPlayer.Settings"</c>, …).</summary>
    [Key] public string Path { get; init; } = "";

    /// <summary>Last path segment (the group key, or "" for the virtual root).</summary>
    public string Name { get; init; } = "";

    /// <summary>Sub-group catalog, in declaration order.</summary>
    public EquatableArray<BitsGroup> Groups { get; init; } = EquatableArray<BitsGroup>.Empty;

    /// <summary>Direct bits, in declaration order (rendered before the sub-groups).</summary>
    public EquatableArray<BitsBit> Bits { get; init; } = EquatableArray<BitsBit>.Empty;

    /// <summary>How many <see cref="BitsBit.Overridden"/> bits live in this subtree — the
    /// group header's badge count.</summary>
    [Derived]
    public int OverriddenCount =>
        System.Linq.Enumerable.Count(Bits, b => b.Overridden) +
        System.Linq.Enumerable.Sum(Groups, g => g.OverriddenCount);

    /// <summary>How many <see cref="BitsBit.Divergent"/> bits live in this subtree — the
    /// virtual root's "N discovered" count.</summary>
    [Derived]
    public int DivergentCount =>
        System.Linq.Enumerable.Count(Bits, b => b.Divergent) +
        System.Linq.Enumerable.Sum(Groups, g => g.DivergentCount);
}

/// <summary>The presets list — <c>dev.editor.bits.presets</c>'s row shape (<c>data</c>).</summary>
public sealed record BitsPreset : System.IEquatable<BitsPreset>
{
    /// <summary>Preset file basename WITHOUT the <c>.HqpConfig.json</c> suffix
    /// (e.g. <c>"No-Dop-AutoVolume"</c>).</summary>
    [Key] public string Name { get; init; } = "";

    /// <summary>Entry count from the preset file's rolling header.</summary>
    public int EntryCount { get; init; }
}

/// <summary>One ANSWERED write — <c>dev.editor.bits.writeResult</c>. Correlated on
/// <see cref="WriteId"/> (the <c>bits.write</c> <c>data.writeId</c> the Editor minted).
/// <see cref="Applied"/> is true when the deltas were applied; false when the platform
/// refused.</summary>
public sealed record BitsWriteAnswered : System.IEquatable<BitsWriteAnswered>
{
    /// <summary>
    /// Key for correlating this answer with the write the Editor sent: the bits.write data.writeId
    /// the Editor minted. An answer whose id matches no outstanding write has nothing to pair with.
    /// The default empty string only holds until a real id is set.
    /// </summary>
    [Key] public string WriteId { get; init; } = "";
    /// <summary>
    /// True when the deltas were applied; false when the platform refused the write. This records
    /// only the platform's answer. Whether a value was silently coerced to the clamp bounds is a
    /// separate check: the read-back is compared against the value written, and a differing
    /// read-back raises the warning chip described on BitsBit.ClampMin.
    /// </summary>
    public bool Applied { get; init; }
}

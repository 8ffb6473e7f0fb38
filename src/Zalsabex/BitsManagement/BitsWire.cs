namespace Zalsabex.BitsManagement;

/// <summary>
/// JSON shapes for the bits wire and the serve GUI — the one place that decides what a manifest entry or a
/// state tuple looks like on that wire, so serializing and binding can't drift apart.
///
/// <para><b>Manifest shape.</b> <c>path</c>, <c>type</c>, <c>description</c> plus the optional fields:
/// <c>unit</c>, <c>range: {min,max}</c>, <c>clamp: {min,max[,sentinel]}</c>,
/// <c>step</c>, <c>values</c>, <c>restart_required</c>, <c>default</c>, <c>older</c>; absent field → key
/// omitted, never null-filled.</para>
///
/// <para><b>State shape.</b> <c>path</c>, <c>value</c>, <c>provenance</c>, <c>overridden</c>, then — only
/// when non-empty — <c>layers: [{provenance, value}]</c>.</para>
/// </summary>
public static class BitsWire
{
    /// <summary>One manifest entry's wire shape.</summary>
    public static Base.JDictionary EncodeManifestEntry(BitsManifestEntry entry)
    {
        Base.JDictionary d = new()
        {
            ["path"]        = entry.Path,
            ["type"]        = entry.Type,
            ["description"] = entry.Description,
        };

        // Presentation-only keys: their absence changes nothing for a client that doesn't know them.
        // Never send a key with a null value.
        if (entry.Unit is not null)
            d["unit"] = entry.Unit;

        // One side alone is enough to emit the object; Bounds then writes only the side that is
        // set, so "range": {"max": 100} is a valid shape.
        if (entry.RangeMin.HasValue || entry.RangeMax.HasValue)
            d["range"] = Bounds(entry.RangeMin, entry.RangeMax);

        if (entry.ClampMin.HasValue || entry.ClampMax.HasValue)
        {
            // The sentinel rides inside clamp and is sent only when a clamp bound exists; a
            // sentinel with neither ClampMin nor ClampMax is dropped.
            Base.JDictionary clamp = Bounds(entry.ClampMin, entry.ClampMax);
            if (entry.ClampSentinel is double s) clamp["sentinel"] = s;
            d["clamp"] = clamp;
        }

        if (entry.Step is double step)
            d["step"] = step;

        // An empty list is treated like null: no values key, so the GUI falls back to a free-form
        // string.
        if (entry.Values is { Count: > 0 } values)
        {
            Base.JList arr = new();
            foreach (string v in values)
                arr.Add(v);
            d["values"] = arr;
        }

        // Written only when true; false stays absent, matching restart_pending on the state side.
        if (entry.RestartRequired)
            d["restart_required"] = true;

        // Declared default, by value: `DefaultJson` is JSON text; decode it back to the Base.JSON value
        // shape the rest of the wire is made of (and `EncodeState` writes `value` by raw value too).
        if (entry.DefaultJson is not null)
            d["default"] = Base.JSON.JsonDecode(entry.DefaultJson);

        // HasOlderGenerations has already checked Older for null and for Count above zero, which
        // is why the null-forgiving access below is sound.
        if (entry.HasOlderGenerations)
        {
            Base.JList older = new();
            foreach (BitGeneration generation in entry.Older!)
            {
                Base.JDictionary g = new()
                {
                    ["path"]   = generation.Path,
                    ["reason"] = generation.Reason,
                };
                // A null Tag leaves the key out rather than sending null, so generations recorded
                // before tags show no marking.
                if (generation.Tag is not null)
                    g["tag"] = generation.Tag;
                older.Add(g);
            }
            d["older"] = older;
        }

        return d;
    }

    /// <summary>
    /// Returns an empty object when both sides are null; callers only reach here after checking
    /// that at least one is set.
    /// </summary>
    static Base.JDictionary Bounds(double? min, double? max)
    {
        Base.JDictionary d = new();
        if (min is double lo)
            d["min"] = lo;
        if (max is double hi)
            d["max"] = hi;
        return d;
    }

    /// <summary>One bit's state tuple's wire shape. <paramref name="value"/> is a JSON value by raw value.</summary>
    public static Base.JDictionary EncodeState(string path, object? value, BitProvenance source,
        bool overridden = false,
        IReadOnlyList<KeyValuePair<BitProvenance, object?>>? layers = null,
        bool restartPending = false)
    {
        Base.JDictionary state = new()
        {
            ["path"]        = path,
            ["value"]       = value,
            ["provenance"]  = ProvenanceName(source),
            ["overridden"]  = overridden,
        };

        // Null and empty layer lists encode the same way, with no layers key at all.
        if (layers is { Count: > 0 })
        {
            Base.JList list = new();
            foreach (var (provenance, layerValue) in layers)
                list.Add(new Base.JDictionary
                {
                    ["provenance"] = ProvenanceName(provenance),
                    ["value"]      = layerValue,
                });
            state["layers"] = list;
        }

        // Absent rather than `false`, the same way a missing manifest `restart_required` means not-restart.
        if (restartPending)
            state["restart_pending"] = true;

        return state;
    }

    /// <summary>A whole tuple map, encoded — the full state document's body.</summary>
    public static Base.JList EncodeState(IReadOnlyList<BitState> state)
    {
        // Keeps input order; each tuple goes through the same single-bit encoder, so both
        // overloads produce identical shapes.
        Base.JList list = new();
        foreach (BitState bit in state)
            list.Add(EncodeState(bit.Path, bit.Value, bit.Source, bit.Overridden, bit.Layers, bit.RestartPending));
        return list;
    }

    /// <summary>The lowercase provenance spelling the serve GUI formats.</summary>
    public static string ProvenanceName(BitProvenance source) => source switch
    {
        BitProvenance.CommandLine => "commandline",
        BitProvenance.Override    => "override",
        BitProvenance.Cloud       => "cloud",
        BitProvenance.Default     => "default",
        // Never produced, so never a legitimate argument.
        _ => throw new ArgumentOutOfRangeException(nameof(source), source, "no wire spelling for this provenance"),
    };
}

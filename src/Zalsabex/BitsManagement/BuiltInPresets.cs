using System.Reflection;

namespace Zalsabex.BitsManagement;

/// <summary>
/// <para>
/// Loader for presets shipped as embedded resources: every <c>&lt;name&gt;.preset.json</c> compiled into the
/// given assembly becomes one <see cref="Preset"/>, in resource-name order (case-ordinal), through the same
/// <see cref="PresetJson.TryRead(string, out Zalsabex.BitsManagement.Preset, out string)"/> an on-disk file goes through —
/// wrapped here rather than re-implemented, so the two paths can't disagree on what a preset file means.
/// </para>
/// </summary>
public static class BuiltInPresets
{
    /// <summary>
    /// The filename suffix that marks an embedded resource as a preset — any other embedded resource in the
    /// assembly is ignored, so an assembly can embed something else without it being misread as one.
    /// </summary>
    public const string ResourceSuffix = ".preset.json";

    /// <summary>
    /// Every built-in preset <paramref name="assembly"/> carries, plus the complaint for each embedded resource that
    /// carried a preset but could not be read as one — resource name and the <c>"…: …"</c> sentence a bad
    /// disk file would have drawn.
    /// </summary>
    public static Result From(Assembly assembly)
    {
        // A null assembly is a caller error, not one more entry in the error list.
        ArgumentNullException.ThrowIfNull(assembly);

        List<Preset> presets = [];
        List<string> errors = [];

        // Suffix match and ordering are both ordinal, so "A.preset.json" sorts before
        // "a.preset.json", and a name ending ".Preset.json" is not a preset.
        foreach (string name in assembly.GetManifestResourceNames()
            .Where(n => n.EndsWith(ResourceSuffix, StringComparison.Ordinal))
            .OrderBy(n => n, StringComparer.Ordinal))
        {
            string json;
            try
            {
                using Stream? stream = assembly.GetManifestResourceStream(name);
                // A resource listed in the manifest with no stream is reported against its name
                // and skipped, so one bad resource never stops the rest from loading.
                if (stream is null)
                {
                    errors.Add($"{name}: the resource is named in the assembly but has no content");
                    continue;
                }
                using StreamReader reader = new(stream);
                json = reader.ReadToEnd();
            }
            catch (IOException ex)
            {
                // Only I/O failures are caught and turned into an error entry; anything else still
                // propagates out of From.
                errors.Add($"{name}: {ex.Message}");
                continue;
            }

            // A preset that fails to parse produces only an error, never a partial entry in
            // Presets.
            if (PresetJson.TryRead(json, out Preset? preset, out string error))
                presets.Add(preset!);
            else
                errors.Add($"{name}: {error}");
        }

        return new Result(presets, errors);
    }

    /// <param name="Presets">Every preset the scan recognised, in resource-name order.</param>
    /// <param name="Errors">One <c>"&lt;resource name&gt;: &lt;complaint&gt;"</c> entry per resource that wasn't one — kept apart from <paramref name="Presets"/>, whose shape must stay interchangeable with a disk file's.</param>
    public sealed record Result(IReadOnlyList<Preset> Presets, IReadOnlyList<string> Errors);
}

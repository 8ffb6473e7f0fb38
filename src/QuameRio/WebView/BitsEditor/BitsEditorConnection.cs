using Newtonsoft.Json.Linq;
using System;

using Zalsabex.BitsManagement.Editor;

namespace QuameRio.WebView.BitsEditor;

/// <summary>
/// Bridge payload records for page-to-host messages; the lowercase names are meant to line up with
/// the keys the page sends.
/// </summary>
public sealed record BitsOverrideEdit(string path, string valueJson, string scope, string writeId);
public sealed record BitsClearRequest(string path, string scope, string target);
public sealed record BitsPresetApply(string name, string target);
public sealed record BitsRestartRequest(string target);

/// <summary>
/// Host handle for the bits editor: remote and appliance sources, presets and
/// restart actions. ApplianceChanged fires whenever Appliance is set.
/// </summary>
public static class BitsEditorHost
{
    private static IBitsEditorSource _appliance;
    public static IBitsEditorSource Remote { get; set; }
    /// <summary>
    /// The event fires on every set, including when the same source or null is assigned again, so
    /// handlers must not assume the value changed.
    /// </summary>
    public static IBitsEditorSource Appliance
    {
        get => _appliance;
        set
        {
            _appliance = value;
            ApplianceChanged?.Invoke();
        }
    }
    public static event Action ApplianceChanged;

    /// <summary>
    /// Presets and the restart actions may be left unset; callers check before invoking.
    /// </summary>
    public static Func<Zalsabex.BitsManagement.BuiltInPresets.Result> Presets { get; set; }
    public static Action RestartRemote { get; set; }
    public static Action RestartAppliance { get; set; }
}

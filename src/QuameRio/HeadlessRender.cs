using Zalsabex;

namespace QuameRio;

// Render-verification mode, enabled with -headless.
public static class HeadlessRender
{
    /// <summary>
    /// Read once, on first use of the class. The flag counts as given whenever CommandLine.Get
    /// returns non-null, whatever its value.
    /// </summary>
    public static readonly bool Enabled =
        CommandLine.Get("headless") != null;
}

// Off-screen mode without user interaction, enabled with -hidden or
// implied by -headless.
public static class HiddenWindow
{
    /// <summary>
    /// This includes HeadlessRender, so -headless alone makes this true.
    /// </summary>
    public static readonly bool Enabled =
        CommandLine.Get("hidden") != null || HeadlessRender.Enabled;

    // The name of whichever of the two flags is in effect.
    public static string ModeName =>
        HeadlessRender.Enabled ? "-headless" : "-hidden";

    // Shared guard for user-interaction entry points. Returns true if the
    // caller should bail out immediately.
    public static bool ShouldRefuse(string what)
    {
        if (!Enabled) return false;
        Base.Log.WriteInfo("[zendazo/window] ignoring " + what + ": " + ModeName);
        return true;
    }

    // Logs the message instead of showing a fatal dialog in this mode.
    // Returns true if the dialog should be suppressed.
    public static bool ShouldSuppressDialog(string message)
    {
        if (!Enabled) return false;
        Base.Log.WriteError("[zendazo/window] suppressed a fatal dialog in " + ModeName + " mode: " + message);
        return true;
    }
}

// Show the window without taking focus, enabled with -nofocus. Off when
// the window is hidden.
public static class NoFocusWindow
{
    /// <summary>
    /// Because HiddenWindow covers -headless as well, -nofocus does nothing with either flag.
    /// </summary>
    public static readonly bool Enabled =
        CommandLine.Get("nofocus") != null && !HiddenWindow.Enabled;
}

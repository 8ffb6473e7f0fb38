using SizeF = QuameRio.SizeF;

namespace QuameRio;

// Launch-geometry override, set by platform argument parsing.
public static class WindowLaunchGeometry
{
    // null unless a launch size was given.
    public static SizeF? Size { get; set; }
}

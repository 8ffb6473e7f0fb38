using System;
using System.Globalization;
using Meltelio;

namespace QuameRio;

/// <summary>
/// The settings math of the background-image blur (`boxblur:` / `blurbox:`) - kept apart from
/// the renderer so it is testable without a GPU.
/// </summary>
public static class ImageBlur
{
    /// <summary>The size the blur renders at - fit into 512x512 when either side exceeds 768,
    /// otherwise the image's own size.</summary>
    public static (int W, int H) PreparedSize(int width, int height) =>
        width > 768 || height > 768
            ? Meltelio.ImageFit.FitBox(width, height, 512, 512)
            : (width, height);

    /// <summary>Reads the wire format - <c>boxblur:20</c>, or <c>boxblur:20x3</c> - one radius
    /// and an optional count (1 when absent).</summary>
    public static bool TryParse(string? action, out int radius, out int count)
    {
        // Outputs are reset first so a rejected action never leaves stale values.
        radius = 0;
        count = 1;
        if (action is null || (!action.StartsWith("boxblur:", StringComparison.Ordinal) &&
                               !action.StartsWith("blurbox:", StringComparison.Ordinal)))
            return false;
        // Both prefixes are eight characters, so one slice serves either; "boxblur:20x3" splits
        // into "20" and "3".
        var pass = action[8..].Split('x');
        // More than one 'x' rejects the whole action; an empty radius fails parsing.
        if (pass.Length > 2
            || !int.TryParse(pass[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out radius))
            return false;
        // A failed count parse leaves count at 0 and returns false; radius keeps its parsed value.
        return pass.Length == 1
               || int.TryParse(pass[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count);
    }
}

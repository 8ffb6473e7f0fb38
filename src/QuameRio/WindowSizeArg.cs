using Zalsabex;
using SizeF = QuameRio.SizeF;

namespace QuameRio;

// Window-size override given as -window-size=<WxH>.
public static class WindowSizeArg
{
    public const int MinDimension = 320;
    public const int MaxDimension = 7680;

    public const int HiddenDefaultWidth = 1600;
    public const int HiddenDefaultHeight = 1000;

    // null unless a size has been pinned.
    public static SizeF? Pinned { get; set; }

    // Parses a raw -window-size value into a validated logical-pixel size.
    // Returns null for a missing value; throws for anything malformed or
    // out of range (each dimension must be 320..7680).
    public static SizeF? Parse(string raw)
    {
        if (raw == null)
            return null;

        // Accepts either 'x' or 'X' and spaces around each part. More or fewer than two parts,
        // including an empty string, ends in the format exception.
        var parts = raw.Trim().Split('x', 'X');
        if (parts.Length == 2 &&
            int.TryParse(parts[0].Trim(), out int w) &&
            int.TryParse(parts[1].Trim(), out int h))
        {
            // Both bounds are inclusive, so 320 and 7680 are allowed.
            if (w < MinDimension || h < MinDimension ||
                w > MaxDimension || h > MaxDimension)
            {
                throw new Exception(
                    $"-window-size='{raw}' is out of range: each dimension " +
                    $"must be {MinDimension}-{MaxDimension}");
            }

            return new SizeF(w, h);
        }

        throw new Exception(
            "invalid -window-size='" + raw + "': " +
            "expected <width>x<height>, e.g. 1600x1000");
    }

    // Throws if the logical size at the given scale factor exceeds the
    // GPU's maximum texture size. A non-positive limit skips the check.
    public static void CheckGpuLimit(SizeF logical, float scaleFactor, int maxTextureSize)
    {
        if (maxTextureSize <= 0)
            return;

        // E.g. 3840 at scale 2 needs 7680 pixels. With a 4096 limit this throws and suggests at
        // most 2048, since (int)(4096/2) = 2048.
        int deviceW = (int)Math.Round(logical.Width * scaleFactor);
        int deviceH = (int)Math.Round(logical.Height * scaleFactor);
        if (deviceW <= maxTextureSize && deviceH <= maxTextureSize)
            return;

        throw new Exception(
            $"-window-size={logical.Width}x{logical.Height} needs {deviceW}x{deviceH} physical pixels at {scaleFactor}x scaling, " +
            $"but this GPU's maximum texture size is {maxTextureSize}. " +
            $"Use a smaller size (at most {(int)(maxTextureSize / scaleFactor)} logical pixels per side here).");
    }
}

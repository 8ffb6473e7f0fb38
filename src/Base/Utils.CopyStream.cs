using System.IO;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Copies from its current position to its end into to.
    /// </summary>
    public static void CopyStream(Stream from, Stream to)
    {
        from.CopyTo(to);
    }
}

namespace Zendazo.Api
{
    /// <summary>
    /// How a pixel scroll request moves its target (see ScrollRouting.ParsePixels): by direction
    /// only, by pages, by the pixels per notch, by rows, or not at all.
    /// </summary>
    internal enum PixelScrollMode
    {
        Direction,
        Page,
        PerNotch,
        Rows,
        Unsupported
    }
}

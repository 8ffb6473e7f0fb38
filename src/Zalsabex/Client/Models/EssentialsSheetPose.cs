/*
 * Places cards in a sheet-style deck. Each card is centred at a linear position of offset × Step,
 * eases from a larger centre size to a smaller side size, and is never turned. Opacity depends on
 * the slot the card rounds to once drag is removed. Light mode replaces brightness and opacity
 * with curves interpolated from tables. Layout fits the deck scale into the space above the credit
 * row.
 */
using System;

namespace Zalsabex.Client.Models;

public static class EssentialsSheetPose
{
    public const double CardWidth = 290;
    public const double CardHeight = 420;
    public const double Step = 292;
    public const double SpotScale = 1.103448275862069;
    public const double SideScale = 0.88;
    public const double HeaderHeight = 64;
    public const double TitleTop = 4;
    public const double TitleHeight = 32;
    public const double TitleGap = 1;
    public const double CreditHeight = 44;
    public const double CreditWidth = 320;
    public const double CreditGap = 9;
    public const double MiniGap = 9;
    public const double BoxTop = 37;
    private const double DesignWidth = 390;
    private const double DesignBoxHeight = 463.44827586206895;

    public static double Perspective(double scale) => 1400.0 * scale;

    private const double DarkDim = 0.55;
    private const double LightDim = 0.25;

    private const double NeighbourOpacity = 0.9;
    private const double IncomingGain = 1.6;
    private static readonly double[] FitAlpha = [0.9823, 0.9828, 0.9837, 0.9837, 0.9837, 0.9837, 0.9837, 0.9838, 0.9838];
    private static readonly double[] FitGain = [1, 1, 0.9842, 0.9037, 0.8161, 0.7335, 0.6654, 0.6194, 0.6024];

    public const double FadeEnd = 3.0;

    /// <summary>
    /// Size, dim and z ease only over the first slot because dist is clamped to 1, but position
    /// keeps moving linearly: offset 1.5 sits 1.5 × 292 × scale from the centre. Z is 10 at the
    /// centre and 0 at one slot or more. In light mode, a partly faded card takes its brightness
    /// from the gain table instead.
    /// </summary>
    public static EssentialsCardPose Pose(double offset, bool intro, double scale,
        double deckWidth, double deckHeight, double drag = 0, bool light = false)
    {
        var dist = Math.Min(1, Math.Abs(offset));
        var weight = dist * dist * (3 - 2 * dist);

        var s = SpotScale - (SpotScale - SideScale) * weight;
        var cw = CardWidth * s * scale;
        var ch = CardHeight * s * scale;

        var left = deckWidth / 2 + offset * Step * scale;
        var top = BoxTop + deckHeight / 2;

        var opacity = Opacity(offset, drag);
        var brightness = EssentialsDeck.LinearBrightness(1 - (light ? LightDim : DarkDim) * weight);

        return new EssentialsCardPose(
            left - cw / 2,
            top - ch / 2,
            cw,
            ch,
            0,
            light && opacity < 1 ? LightGain(dist) : brightness,
            light ? LightAlpha(opacity, dist) : opacity,
            (int)Math.Round((1 - weight) * 10, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Rounding is to even, and it uses the position after drag is removed. Neighbours get 0.9, and
    /// the card two slots away on the side opposite the drag's sign fades in with the drag: offset
    /// −2 with drag 0.3 gives min(0.9, 0.48) = 0.48. Every other card is hidden.
    /// </summary>
    private static double Opacity(double offset, double drag)
    {
        var rounded = Math.Round(offset - drag);
        var distance = Math.Abs(rounded);
        if (distance == 0) return 1;
        if (distance == 1) return NeighbourOpacity;
        if (distance == 2 && Math.Sign(rounded) == -Math.Sign(drag))
            return Math.Min(NeighbourOpacity, Math.Abs(drag) * IncomingGain);
        return 0;
    }

    /// <summary>
    /// This interpolates linearly between entries spread evenly across dist 0..1: with nine
    /// entries, dist 0.3 lands 40% of the way from entry 2 to entry 3. The Min keeps dist 1 on the
    /// last entry.
    /// </summary>
    private static double Fit(double[] table, double dist)
    {
        var index = dist * (table.Length - 1);
        var cell = Math.Min(table.Length - 2, (int)index);
        return table[cell] + (table[cell + 1] - table[cell]) * (index - cell);
    }

    private static double LightGain(double dist) => Fit(FitGain, dist);

    /// <summary>
    /// Bends opacity so that 0.9 maps exactly to the table value, while 0 stays 0 and 1 stays 1.
    /// </summary>
    private static double LightAlpha(double seen, double dist)
        => 1 - Math.Pow(1 - seen, Math.Log(1 - Fit(FitAlpha, dist)) / Math.Log(1 - 0.9));

    public static double SheetHeight(double uiHeight, double topbar, double footer, double bottomInset)
        => Math.Min(675 - bottomInset, uiHeight - footer - topbar - 41);

    /// <summary>
    /// Scale is capped at 1 and at both the width ratio and the height ratio to the design box. For
    /// sheetHeight 649, CreditTop is 522 and the limit is 476, so a 360-wide deck gets 360 / 390 ≈
    /// 0.923.
    /// </summary>
    public static EssentialsSheetLayout Layout(double width, double sheetHeight)
    {
        var limit = Math.Max(0,
            CreditTop(sheetHeight) - MiniGap - BoxTop);
        var fit = Math.Min(1, Math.Min(width / DesignWidth, limit / DesignBoxHeight));
        return new EssentialsSheetLayout(fit, limit, CreditTop(sheetHeight));
    }

    public static double CreditTop(double sheetHeight) =>
        sheetHeight - 74 - MiniGap - CreditHeight;

    public static double CreditLeft(double deckWidth, double scale = 1)
    {
        return (deckWidth - CreditWidth * scale) / 2;
    }
}

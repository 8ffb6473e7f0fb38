/*
 * Works out where each card of a sideways-scrolling hero deck sits, and how large, tilted, bright,
 * opaque and stacked it is, from its fractional offset from the centre slot. Card size comes
 * either from fixed per-layout design sizes multiplied by scale (Pose) or from the player height
 * and deck width via CardBox (PoseIn). Both paths feed the shared Place routine. The intro text
 * width and the credit position come from the same fitted card, so they move when the card
 * shrinks.
 */
using System;

namespace Zalsabex.Client.Models;

public static class EssentialsHeroPose
{
    public const double CardGap = 20;
    public const double TurnDegrees = 12;
    public const double FadeEnd = 3.4;
    private const double TabletBottomBar = 80;
    public const double CreditRowDesign = 25;
    public const double BelowCardGap = 12;
    public const double CardInBar = 40;
    public const double CreditGap = 4;
    public const double CreditBoxHeight = 28;
    public const double DesktopBottomMargin = 53;
    public const double CreditRowFloor = 12;
    public const double ArrowSize = 52;
    public const double ArrowLeft = 28;
    public const double ArrowRight = 22;
    /// <summary>
    /// Only on desktop does CardBox take this off each half of the deck width before it fits the
    /// card.
    /// </summary>
    private const double ArrowReach = 80;
    private const double SideReach = 1.25;

    public static double CardWidth(EssentialsLayout layout) => layout switch
    {
        EssentialsLayout.TabletLandscape => 287,
        EssentialsLayout.TabletPortrait => 317,
        _ => 384,
    };

    public static double CardHeight(EssentialsLayout layout) => layout switch
    {
        EssentialsLayout.TabletLandscape => 397,
        EssentialsLayout.TabletPortrait => 437,
        _ => 521,
    };

    public const double IntroCompactWidth = 300;

    private static double IntroFixedWidth(EssentialsLayout layout) => layout switch
    {
        EssentialsLayout.TabletLandscape => 360,
        EssentialsLayout.TabletPortrait => 320,
        _ => 340,
    };

    private static double SidePad(EssentialsLayout layout) => layout == EssentialsLayout.TabletPortrait ? 32 : 40;

    public static double StepFor(EssentialsLayout layout) => CardWidth(layout) + CardGap;

    private static bool IsTablet(EssentialsLayout layout) => layout is EssentialsLayout.TabletPortrait or EssentialsLayout.TabletLandscape;

    /// <summary>
    /// The result never drops below CreditRowFloor: at scale 0.4, 25 × 0.4 = 10 is raised to 12.
    /// </summary>
    public static double CreditRow(double scale) => Math.Max(CreditRowDesign * scale, CreditRowFloor);

    /// <summary>
    /// This is the vertical space the card cannot use: tablets reserve the scaled credit row, while
    /// desktop reserves the fixed credit gap plus the credit box.
    /// </summary>
    private static double ReservedHeight(EssentialsLayout layout, double scale) => IsTablet(layout)
        ? 162 * scale + CreditRow(scale)
        : 163 * scale + CreditGap + CreditBoxHeight;

    /// <summary>
    /// Card height is the player height minus ReservedHeight, never negative and capped at the
    /// design height on desktop; width follows from the per-layout width-to-height ratio. The width
    /// must also satisfy 1.25 × width + CardGap (+ ArrowReach on desktop) ≤ half the deck. For
    /// example, a 1000-wide desktop deck allows floor((500 − 80 − 20) / 1.25) = 320, so a wider
    /// card is cut to 320 and its height is recomputed from the ratio.
    /// </summary>
    private static (double Width, double Height) CardBox(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
    {
        var ratio = layout switch
        {
            EssentialsLayout.TabletPortrait => 0.7259615384615384,
            EssentialsLayout.TabletLandscape => 0.723404255319149,
            _ => 0.7379032258064516,
        };
        var height = Math.Max(0.0, playerHeight - ReservedHeight(layout, scale));
        if (!IsTablet(layout)) height = Math.Min(height, CardHeight(layout));
        var width = Math.Round(height * ratio, MidpointRounding.AwayFromZero);
        var fit = Math.Max(0.0, Math.Floor((deckWidth / 2 - (IsTablet(layout) ? 0 : ArrowReach) - CardGap) / SideReach));
        if (width > fit)
        {
            width = fit;
            height = width / ratio;
        }
        return (width, height);
    }

    public static double CardHeight(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => CardBox(layout, scale, deckWidth, playerHeight).Height;

    public static double CardWidth(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => CardBox(layout, scale, deckWidth, playerHeight).Width;

    public static double StepFor(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => CardWidth(layout, scale, deckWidth, playerHeight) + CardGap;

    public static double Perspective(double scale) => 1400.0 * scale;

    /// <summary>
    /// Brightness does not depend on size, so scale 1 and a zero deck size give the same result as
    /// real sizes.
    /// </summary>
    public static double BoundBrightness(EssentialsLayout layout, double offset, bool light)
        => EssentialsDeck.LinearBrightness(Pose(layout, offset, intro: false, light, 1, 0, 0).Brightness);

    public static EssentialsCardPose Pose(double offset, bool intro, double scale, double deckWidth, double deckHeight)
    {
        return Pose(EssentialsLayout.Desktop, offset, intro, false, scale, deckWidth, deckHeight);
    }

    /// <summary>
    /// This overload uses the fixed design card size and scales the gap with it, whereas PoseIn
    /// passes the measured card and an unscaled gap.
    /// </summary>
    public static EssentialsCardPose Pose(EssentialsLayout layout, double offset, bool intro, bool light, double scale, double deckWidth, double deckHeight)
    {
        return Place(layout, offset, intro, light, scale, deckWidth,
            CardWidth(layout) * scale, CardHeight(layout) * scale, CardGap * scale);
    }

    /// <summary>Same geometry against the lid's real measured card.</summary>
    public static EssentialsCardPose PoseIn(EssentialsLayout layout, double offset, bool intro, bool light, double scale,
        double deckWidth, double playerHeight)
    {
        return Place(layout, offset, intro, light, scale, deckWidth,
            CardWidth(layout, scale, deckWidth, playerHeight), CardHeight(layout, scale, deckWidth, playerHeight), CardGap);
    }

    /// <summary>
    /// A smoothstep weight eases the first slot: offset 0.5 gives weight 0.5, travel of half of
    /// (0.8 card + gap), 95% size, a −6° turn, dark brightness 0.615 and z 95. Each slot past the
    /// first adds only 0.2 card width of travel and removes another 5% of size and 0.08 of
    /// brightness, counting at most 3 extra slots. Offset 2 gives one card plus gap of travel, 85%
    /// size, brightness 0.15 dark or 0.52 light, and z 80.
    /// </summary>
    private static EssentialsCardPose Place(EssentialsLayout layout, double offset, bool intro, bool light, double scale,
        double deckWidth, double cw, double ch, double gap)
    {
        var distance = Math.Abs(offset);
        var sign = offset < 0 ? -1 : 1;

        var spot = Math.Min(distance, 1);
        var beyond = Math.Clamp(distance - 1, 0, 3);
        var weight = spot * spot * (3 - 2 * spot);
        var travel = sign * (spot * (0.8 * cw + gap) + beyond * 0.2 * cw);
        var shrink = 1 - 0.1 * weight - 0.05 * beyond;
        var dim = Math.Max(0, (light ? 1 - 0.4 * weight : 1 - 0.77 * weight) - 0.08 * beyond);

        // The card is fully opaque up to 2.4 slots and fades to zero at 3.4, so offset 3 gives
        // 0.4.
        var opacity = Math.Clamp(FadeEnd - distance, 0, 1);

        // The slot centre is the deck centre plus travel. Subtracting half the shrunk size keeps
        // the card centred as it shrinks, both across the deck and within the band of full card
        // height.
        var left = (deckWidth - cw) / 2 + cw / 2 + travel;
        var top = ch / 2;

        var width = cw * shrink;
        var height = ch * shrink;

        return new EssentialsCardPose(
            left - width / 2,
            top - height / 2,
            width,
            height,
            -sign * TurnDegrees * weight,
            light ? Math.Max(0, 1 - 0.4 * weight - 0.08 * beyond) : dim,
            opacity,
            100 - (int)Math.Floor(10 * distance + 0.5));
    }

    /// <summary>
    /// This is the space left of the centre card, minus the side padding and 32, capped at the
    /// scaled fixed width and never negative. For a 1000-wide desktop deck with a 320 card:
    /// round(680 / 2) − 40 − 32 = 268, which is under the 340 cap and under 300, so IntroCompact is
    /// true at scale 1.
    /// </summary>
    public static double IntroWidth(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
    {
        var card = CardWidth(layout, scale, deckWidth, playerHeight);
        var measured = Math.Round((deckWidth - card) / 2, MidpointRounding.AwayFromZero) - SidePad(layout) - 32;
        return Math.Max(0, Math.Min(IntroFixedWidth(layout) * scale, measured));
    }

    public static bool IntroCompact(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => IntroWidth(layout, scale, deckWidth, playerHeight) < IntroCompactWidth * scale;

    /// <summary>
    /// Offset 0 has no shrink or travel, so this is the centre card's left edge, (deckWidth − card
    /// width) / 2.
    /// </summary>
    public static double CreditLeft(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => PoseIn(layout, 0, intro: false, light: false, scale, deckWidth, playerHeight).Left;

    public static double CreditTop(EssentialsLayout layout, double scale, double deckWidth, double playerHeight)
        => CardHeight(layout, scale, deckWidth, playerHeight) + CreditGap;
}

/// <summary>
/// A read-only pass-through that exposes a pose's values under lowercase names.
/// </summary>
public sealed class EssentialsCardPoseView(
    EssentialsCardPose pose)
{
    public double left => pose.Left;
    public double top => pose.Top;
    public double width => pose.Width;
    public double height => pose.Height;
    public double brightness => pose.Brightness;
    public double opacity => pose.Opacity;
    public int z => pose.Z;
}

/// <summary>
/// Returned by EssentialsSheetPose.Layout: the fitted scale, the height limit for the box, and the
/// top of the credit row.
/// </summary>
public readonly record struct EssentialsSheetLayout(
    double Scale,
    double BoxHeight,
    double CreditTop);

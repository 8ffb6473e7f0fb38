using System;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One card in the deck: where it stands and how. Pure, so the layout is decided before any UI exists.
    /// </summary>
    public readonly record struct EssentialsCardPose(
        double Left,
        double Top,
        double Width,
        double Height,
        double RotateY,
        double Brightness,
        double Opacity,
        int Z);

    public static class EssentialsDeck
    {
        /// <summary>The photo's design size; layouts scale from it.</summary>
        public const double DesktopPhoto = 648;
        public const double DesktopBand = 104;
        public const double DesktopDeckTop = 110;

        public const double PhonePhoto = 430;
        public const double PhoneBand = 72;
        public const double PhoneDeckTop = 74;
        public const double PhoneDeckHeight = 440;

        /// <summary>
        /// The band's side space, gap and thumbnail sizes, summed into DesktopBandWidth below.
        /// </summary>
        public const double DesktopBandPadding = 88;
        public const double DesktopBandGap = 14;
        public const double DesktopThumb = 58;
        public const double DesktopThumbOverlap = 6;

        /// <summary>
        /// The room the band keeps for the track title beside its controls.
        /// </summary>
        public const double DesktopBandTitleRoom = 240;

        /// <summary>
        /// The deck's drag: DragSlop is how far a drag goes before it counts; EndGive damps a drag past the first
        /// or the last card.
        /// </summary>
        public const double DragSlop = 6;
        public const double EndGive = 0.35;

        /// <summary>
        /// The thumbnails the queue strip shows at most, by layout.
        /// </summary>
        public const int StripThumbs = 12;

        public const int TabletStripThumbs = 8;

        public const int PhoneStripThumbs = 5;

        /// <summary>The rung's floor in the light look.</summary>
        public const double LightThumbFloor = 0.25;

        /// <summary>
        /// 3.4 gives 2 * (4 + 3) + 1 = 15 slots; 3.0 gives 13.
        /// </summary>
        public static readonly int DesktopPoolSize = PoolSize(3.4);
        public static readonly int PhonePoolSize = PoolSize(3.0);

        /// <summary>
        /// Twelve steps, one per desktop strip thumbnail; fewer thumbnails sample it by
        /// interpolation.
        /// </summary>
        private static readonly double[] StripFade = [1, 1, 1, 1, 1, 0.8, 0.55, 0.45, 0.35, 0.25, 0.15, 0.05];

        /// <summary>
        /// An sRGB design brightness as linear light.
        /// </summary>
        public static double LinearBrightness(double design) =>
            design <= 0.04045 ? design / 12.92 : System.Math.Pow((design + 0.055) / 1.055, 2.4);

        /// <summary>
        /// The layout's scale: the photo's height against its design size.
        /// </summary>
        public static double Scale(EssentialsLayout layout, double photoHeight) =>
            photoHeight / (layout == EssentialsLayout.Phone ? PhonePhoto : DesktopPhoto);

        /// <summary>
        /// The width the band wants: its padding, gap and title room plus the queue's overlapping thumbnails.
        /// Design units.
        /// </summary>
        public static double DesktopBandWidth(int thumbs) =>
            DesktopBandPadding + DesktopBandGap + DesktopBandTitleRoom + (thumbs > 0
                ? DesktopThumb + (thumbs - 1) * (DesktopThumb - DesktopThumbOverlap)
                : 0);

        /// <summary>
        /// The band's scale: the photo's scale, or larger where the width allows the band's design width, up to 1.
        /// </summary>
        public static double BandScale(double photoScale, double width, int thumbs) =>
            System.Math.Max(photoScale, System.Math.Min(1, width / DesktopBandWidth(thumbs)));

        public static double BandHeight(EssentialsLayout layout, double scale) =>
            (layout == EssentialsLayout.Phone ? PhoneBand : DesktopBand) * scale;

        public static double DeckTop(EssentialsLayout layout, double scale) =>
            (layout == EssentialsLayout.Phone ? PhoneDeckTop : DesktopDeckTop) * scale;

        public static double DeckHeight(EssentialsLayout layout, double scale, double playerHeight) =>
            layout == EssentialsLayout.Phone
                ? PhoneDeckHeight * scale
                : playerHeight - DesktopDeckTop * scale;

        public static double PlayerHeight(double natural, double designPlayer) =>
            System.Math.Max(natural, designPlayer);

        public static double Perspective(EssentialsLayout layout, double scale) =>
            layout == EssentialsLayout.Phone
                ? EssentialsSheetPose.Perspective(scale)
                : EssentialsHeroPose.Perspective(scale);

        public static double Step(EssentialsLayout layout) =>
            layout == EssentialsLayout.Phone ? 292 : EssentialsHeroPose.StepFor(layout);

        public static EssentialsCardPose Pose(
            EssentialsLayout layout,
            double offset,
            bool intro,
            double scale,
            double deckWidth,
            double deckHeight) => layout == EssentialsLayout.Phone
                ? EssentialsSheetPose.Pose(offset, intro, scale, deckWidth, deckHeight, 0, false)
                : EssentialsHeroPose.Pose(layout, offset, intro, false, scale, deckWidth, deckHeight);

        public static EssentialsCardPose Pose(
            EssentialsLayout layout,
            double offset,
            bool intro,
            double scale,
            double deckWidth,
            double deckHeight,
            double drag,
            bool light)
        {
            return layout == EssentialsLayout.Phone
                ? EssentialsSheetPose.Pose(offset, intro, scale, deckWidth, deckHeight, drag, light)
                : Pose(layout, offset, intro, scale, deckWidth, deckHeight);
        }

        /// <summary>
        /// Slots on both sides of the centre plus the centre card; a fraction rounds one side up.
        /// </summary>
        public static int PoolSize(double fadeEnd) =>
            2 * ((int)System.Math.Ceiling(fadeEnd) + (int)System.Math.Floor(fadeEnd)) + 1;

        /// <summary>
        /// The card the window centres on: the index moved by the drag, rounded to the nearest card.
        /// </summary>
        public static int WindowCentre(int index, double drag, double step) =>
            step > 0 ? (int)System.Math.Floor(index - drag / step + 0.5) : index;
        public static int WindowCard(int slot, int centre, int cards) => WindowCard(slot, centre, cards, DesktopPoolSize);
        public static int WindowCard(int slot, int centre, int cards, int pool)
        {
            if (slot < 0 || slot >= pool)
            {
                return -1;
            }
            // Slots wrap modulo the pool, so a slot keeps its card while the window moves; a pool
            // of 15 around card 10 spans cards 3 to 17.
            var low = centre - pool / 2;
            // Added pool keeps the modulo non-negative when slot - low is negative.
            var card = low + ((slot - low) % pool + pool) % pool;
            return card >= 0 && card < cards ? card : -1;
        }
        public static bool DragStarts(double dx) => System.Math.Abs(dx) > DragSlop;

        public static double DragShown(double dx, int index, int count, double step)
        {
            // Dragging toward past the first or last card is damped by EndGive.
            var at_end = (dx > 0 && index <= 0) || (dx < 0 && index >= count - 1);
            // The shown drag never exceeds one card step in either direction.
            return System.Math.Clamp(at_end ? dx * EndGive : dx, -step, step);
        }

        /// <summary>
        /// A leftward drag (negative dx) moves to the next card; a drag within fraction of a step
        /// does not move.
        /// </summary>
        public static int DragCommit(double dx, double step, double fraction) =>
            System.Math.Abs(dx) <= fraction * step ? 0 : dx < 0 ? 1 : -1;
        /// <summary>
        /// True once the strip's height is all that remains of the player above the scroll.
        /// </summary>
        public static bool ScrolledAway(double scroll, double playerHeight, double stripHeight) =>
            scroll >= playerHeight - stripHeight;

        /// <summary>Which card of the phone's window sits at a slot.</summary>
        public static int PhoneWindowCard(int slot, int centre, int cards) => WindowCard(slot, centre, cards, PhonePoolSize);

        /// <summary>
        /// The queue strip's dimming: the strip's fade curve stretched over its thumbnails, interpolated between
        /// its steps.
        /// </summary>
        public static double ThumbOpacity(int i, int thumbs)
        {
            if (thumbs <= 1)
            {
                return 1;
            }
            // With 5 thumbnails, thumbnail 1 sits at 2.75 on the curve, between steps 2 and 3.
            var at = System.Math.Clamp((double)(i * (StripFade.Length - 1)) / (thumbs - 1), 0, StripFade.Length - 1);
            // Capping lo at the last pair lets the final thumbnail read the curve's last value.
            var lo = System.Math.Min((int)System.Math.Floor(at), StripFade.Length - 2);
            return StripFade[lo] + (StripFade[lo + 1] - StripFade[lo]) * (at - lo);
        }

        /// <summary>
        /// The strip's rung opacity: the fade above, but in the light look a rung never goes below LightThumbFloor.
        /// </summary>
        public static double ThumbOpacity(int i, int thumbs, bool light) =>
            light ? System.Math.Max(LightThumbFloor, ThumbOpacity(i, thumbs)) : ThumbOpacity(i, thumbs);

        /// <summary>
        /// A small screen is a phone; otherwise a touch screen is a tablet by orientation and anything else the
        /// desktop.
        /// </summary>
        public static EssentialsLayout LayoutFor(bool smallScreen, bool touch, double width, double height)
        {
            if (!smallScreen)
            {
                // A square touch screen counts as landscape.
                return touch
                    ? width >= height ? EssentialsLayout.TabletLandscape : EssentialsLayout.TabletPortrait
                    : EssentialsLayout.Desktop;
            }
            return EssentialsLayout.Phone;
        }

        /// <summary>
        /// Fewer cards than the layout allows show one thumbnail each.
        /// </summary>
        public static int ThumbCount(EssentialsLayout layout, int cards) =>
            System.Math.Clamp(cards, 0, layout switch
            {
                EssentialsLayout.TabletPortrait
                    or EssentialsLayout.TabletLandscape => TabletStripThumbs,
                EssentialsLayout.Phone => PhoneStripThumbs,
                _ => StripThumbs,
            });

        /// <summary>
        /// A design font size at a scale, rounded to half a point and at least 1.
        /// </summary>
        public static double Font(double designSize, double scale) =>
            System.Math.Max(1, System.Math.Round(designSize * scale * 2) / 2);

        public static string Format(double designSize, double scale, string face, string color) =>
            $"[f:{Font(designSize, scale).ToString(System.Globalization.CultureInfo.InvariantCulture)}-{face}]" +
            $"[c:{color}]";
    }

    /// <summary>
    /// Wheel scrolling over the deck, collected into whole card steps. Travel is dropped after a pause and at
    /// either end of the deck.
    /// </summary>
    public struct DeckScroll
    {
        public const int IdleMs = 300;

        private double _travel;
        private long _lastMs;

        public static double Spacing(double scale) => 160 * scale;

        /// <summary>
        /// Feed one wheel event: pixels, or notches counted as one spacing each. Returns the cards to move by.
        /// </summary>
        public int Feed(double amount, bool pixels, double spacing, int active, int count, long nowMs)
        {
            // A pause longer than IdleMs drops leftover travel, so an old partial scroll does not
            // add to a new one.
            if (nowMs - _lastMs > IdleMs)
            {
                _travel = 0;
            }
            _lastMs = nowMs;
            // No spacing or no cards clears travel and moves nothing, which also guards the loops
            // below.
            if (spacing <= 0 || count <= 0)
            {
                _travel = 0;
                return 0;
            }
            // One notch counts as at most one spacing, whatever its size.
            _travel += pixels ? amount : System.Math.Clamp(amount, -1, 1) * spacing;
            var steps = 0;
            // Steps stop at the last card; travel left over there is dropped below.
            while (_travel >= spacing && active + steps < count - 1)
            {
                _travel -= spacing;
                steps++;
            }
            while (_travel <= -spacing && active + steps > 0)
            {
                _travel += spacing;
                steps--;
            }
            var landed = active + steps;
            // Travel pushing past an end is cleared so reversing responds at once.
            if ((landed >= count - 1 && _travel > 0) || (landed <= 0 && _travel < 0))
            {
                _travel = 0;
            }
            return steps;
        }

        public void End()
        {
            _travel = 0;
        }
    }
}

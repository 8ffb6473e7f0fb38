using System;
using System.Globalization;

namespace Zalsabex.Client.Models
{

    /// <summary>
    /// One intro's reveal: its template and the first/last characters it redacted (both ``-1`` to
    /// clear the window). The range rides along with the template so a newer title never leaves
    /// the old one's window over it.
    /// </summary>
    public readonly record struct DropsIntroChoice(DropsIntroTemplate Template, int First = -1, int Last = -1);

    /// <summary>
    /// The Drops deck's reading of playback: which face a card wears, and what a tap on it does.
    /// </summary>
    public static class DropsDeckRules
    {

        /// <summary>A card's face: plain unless the card is active; an active card held for silence
        /// reads as playing, otherwise the face follows the playback phase.</summary>
        public static DropsCardFace Face(DropsPlaybackPhase phase, bool active, bool heldForSilence = false)
        {
            if (!active)
            {
                return DropsCardFace.Plain;
            }
            // Silence holding beats the phase, so a card still reads as playing even while the
            // phase is Loading or Paused.
            if (heldForSilence)
            {
                return DropsCardFace.Playing;
            }
            return phase switch
            {
                DropsPlaybackPhase.Loading => DropsCardFace.Loading,
                DropsPlaybackPhase.Playing => DropsCardFace.Playing,
                DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended => DropsCardFace.Paused,
                DropsPlaybackPhase.Failed => DropsCardFace.Failed,
                _ => DropsCardFace.Plain
            };
        }

        /// <summary>What a tap on the center does — a pause on a playing card, also while silence holds.</summary>
        public static DropsTap Tap(DropsPlaybackPhase phase, bool heldForSilence = false)
        {
            if (heldForSilence)
            {
                return DropsTap.Pause;
            }
            return phase switch
            {
                DropsPlaybackPhase.Loading or DropsPlaybackPhase.Playing => DropsTap.Pause,
                DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended => DropsTap.Resume,
                _ => DropsTap.None
            };
        }

        /// <summary>The second line under an artist sheet's title: album, and year where Broo knows it.</summary>
        public static string Subtitle(string album, int? year)
        {
            if (album != null && year != null)
            {
                return album + " · " + year;
            }
            // With only one part present it stands alone with no separator; with neither, an empty
            // string.
            return album ?? year?.ToString(CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>The radio face's "{sharer} is sharing", or null when nobody has signed the card — the
        /// app never shows an empty name.</summary>
        public static string Sharer(string username) =>
            string.IsNullOrEmpty(username) ? null : username;

        /// <summary>Milliseconds as minutes and zero-padded seconds, rounded to the nearest second.</summary>
        public static string Duration(long ms)
        {
            // Adding half a second before the integer divide rounds to the nearest second: 1499 ms
            // gives 1, 1500 gives 2. Negative inputs become 0.
            var s = Math.Max(0, (ms + 500) / 1000);
            // 125000 ms gives "2:05"; minutes are not split into hours.
            return (s / 60) + ":" + (s % 60).ToString("00", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>One finished write's result: which target it landed on (``None`` when nothing moved)
    /// and which change landed on it.</summary>
    public readonly struct DropsListenLaterOutcome
    {
        public DropsListenLaterOutcome(DropsListenLaterTarget target, DropsListenLaterChange change)
        {
            Target = target;
            Change = change;
        }

        public DropsListenLaterTarget Target { get; }

        public DropsListenLaterChange Change { get; }
    }

    /// <summary>
    /// Where a card's Listen Later badge points, how a finished write resolves, and which card's
    /// badge to resolve next.
    /// </summary>
    public static class DropsCardLinks
    {
        /// <summary>The write a card's badge stands for: its own track when it has one, else the album
        /// beneath it, else nothing.</summary>
        public static DropsListenLaterTarget ListenLaterTarget(bool trackUsable, bool albumKnown) =>
            trackUsable ? DropsListenLaterTarget.Track :
            albumKnown ? DropsListenLaterTarget.Album :
            DropsListenLaterTarget.None;

        /// <summary>Whether a card has anything for its badge to stand for.</summary>
        public static bool ListenLaterReady(bool trackUsable, bool albumKnown) =>
            ListenLaterTarget(trackUsable, albumKnown) != DropsListenLaterTarget.None;

        /// <summary>What a finished write changes on screen: its target and the way it resolved, or
        /// nothing for a failed write (or a write that named no target).</summary>
        public static DropsListenLaterOutcome ListenLaterOutcome(
            DropsListenLaterTarget target, bool adding, bool succeeded)
        {
            // A failed write or one without a target reports nothing moved, whether adding or
            // removing.
            if (!succeeded || target == DropsListenLaterTarget.None)
            {
                return new DropsListenLaterOutcome(DropsListenLaterTarget.None, DropsListenLaterChange.None);
            }
            return new DropsListenLaterOutcome(target,
                adding ? DropsListenLaterChange.Added : DropsListenLaterChange.Removed);
        }

        /// <summary>Whether a track write that found no track should make the album write instead —
        /// only when adding and the album is known.</summary>
        public static bool FallsBackToAlbum(bool trackNotFound, bool albumKnown, bool adding) =>
            trackNotFound && albumKnown && adding;

        /// <summary>Where to resolve a badge next so ``radius`` unsettled cards each side of focus are
        /// covered — nearest first, the right side winning a tie. -1 when every badge within the
        /// radius is settled.</summary>
        public static int NextToResolve(int focus, ReadOnlySpan<bool> settled, int radius = int.MaxValue)
        {
            if (settled.Length == 0)
            {
                return -1;
            }
            // A focus outside the deck is pulled onto its nearest end, so a stale index still
            // starts the search from a real card.
            focus = Math.Clamp(focus, 0, settled.Length - 1);
            // The loop stops at the deck length or the radius, whichever is smaller. With radius 1
            // and focus 3, only cards 3, 4 and 2 are tried, in that order.
            for (var distance = 0; distance < settled.Length && distance <= radius; distance++)
            {
                var right = focus + distance;
                var left = focus - distance;
                if (right < settled.Length && !settled[right])
                {
                    return right;
                }
                // Distance zero is the focus card itself, already checked as "right"; skipping it
                // here keeps focus from being tested twice. Checking right first is what makes the
                // right side win a tie.
                if (distance > 0 && left >= 0 && !settled[left])
                {
                    return left;
                }
            }
            return -1;
        }

    }

    /// <summary>
    /// The sheet's header tint, picked on the client from the cover it already holds.
    /// </summary>
    public static class DropsHue
    {
        /// <summary>
        /// Dominant hue of a cover's RGB bytes, degrees [0, 360). The vote is hue circular-mean
        /// weighted by chroma — colour's strength, light or dark alike — so a dark saturated cover
        /// minority (a navy lion in a cream wash) speaks instead of the neutral majority, and a
        /// near-neutral cover (average chroma below 4% of the maximum possible) reads no hue.
        /// </summary>
        public static double? Pick(ReadOnlySpan<byte> rgb)
        {
            var sx = 0.0;
            var sy = 0.0;
            var sum = 0.0;
            var pixels = rgb.Length / 3;
            // Trailing bytes that do not make a whole pixel are ignored, matching the pixel count
            // above.
            for (var i = 0; i + 2 < rgb.Length; i += 3)
            {
                var r = rgb[i]; var g = rgb[i + 1]; var b = rgb[i + 2];
                int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
                var chroma = max - min;
                // Grey pixels have no hue and no weight; skipping them also avoids dividing by
                // zero below.
                if (chroma == 0)
                {
                    continue;
                }
                // Sector formula in sixths of a turn, converted to radians: pure red (255,0,0)
                // gives 0, pure green gives 2·π/3, that is 120°.
                var hue = (max == r ? (double)(g - b) / chroma
                    : max == g ? 2 + (double)(b - r) / chroma
                    : 4 + (double)(r - g) / chroma) * Math.PI / 3;
                // Summing chroma-weighted unit vectors rather than hue angles keeps 350° and 10°
                // averaging to 0° instead of 180°.
                sx += chroma * Math.Cos(hue);
                sy += chroma * Math.Sin(hue);
                sum += chroma;
            }
            // Average chroma as a share of the largest possible: 100 pixels with a summed chroma
            // of 1000 give 1000 / 25500 ≈ 0.039, which reads as no hue. Zero pixels returns null
            // before any division can mislead.
            if (pixels == 0 || sum / (pixels * 255.0) < 0.04)
            {
                return null;
            }
            // Atan2 returns (-180, 180]; negatives are lifted into [0, 360).
            var deg = Math.Atan2(sy, sx) * 180.0 / Math.PI;
            return deg < 0 ? deg + 360 : deg;
        }

        /// <summary>
        /// The tint behind the sheet's cover top: the album's hue at a subdued tone (18% saturation,
        /// 12% lightness), or the calm near-black plane when the cover carried no colour.
        /// </summary>
        public static uint Top(double? hue) => Hsl(hue ?? 0, hue != null ? 0.18 : 0, 0.12);

        /// <summary>RGB packed 0xRRGGBB from hsl-to-rgb: C=(1-|2L-1|)·S, X=C·(1-|h' mod 2 - 1|).</summary>
        public static uint Hsl(double h, double s, double l)
        {
            var c = (1 - Math.Abs(2 * l - 1)) * s;
            // Double modulo keeps negative hues in range: -30 becomes 330, giving a sector of 5.5.
            var hp = ((h % 360) + 360) % 360 / 60;
            var x = c * (1 - Math.Abs(hp % 2 - 1));
            double r = 0, g = 0, b = 0;
            if (hp < 1) { r = c; g = x; }
            else if (hp < 2) { r = x; g = c; }
            else if (hp < 3) { g = c; b = x; }
            else if (hp < 4) { g = x; b = c; }
            else if (hp < 5) { r = x; b = c; }
            else { r = c; b = x; }
            // m lifts all three channels to the requested lightness. With zero saturation c is 0,
            // so Top(null) gives r = g = b = 0.12·255 ≈ 31, a near-black grey.
            var m = l - c / 2;
            return (Byte(r + m) << 16) | (Byte(g + m) << 8) | Byte(b + m);
        }

        /// <summary>
        /// Rounding then clamping keeps float drift from leaving the byte range.
        /// </summary>
        private static uint Byte(double v) => (uint)Math.Clamp(Math.Round(v * 255), 0, 255);
    }

    /// <summary>
    /// The sheet's Listen Later badge guard: while a Zalsabex write is in flight another tap is refused.
    /// A new sheet takes the guard over: its write still in flight, and the refusal when asked to
    /// carry it.
    /// </summary>
    public sealed class DropsListenLaterGuard
    {
        /// <summary>A Zalsabex write is in flight.</summary>
        public bool Writing { get; private set; }
        /// <summary>This album's own write came back refused.</summary>
        public bool TrackRefused { get; private set; }
        /// <summary>A tap: refused while a write is in flight, nothing without a target, else a write.</summary>
        public DropsListenLaterTap Tap(bool canWrite)
        {
            // Refusal comes before the target check, so a tap during a write is refused even on a
            // card with nothing to write.
            if (Writing)
            {
                return DropsListenLaterTap.Refused;
            }
            if (!canWrite)
            {
                return DropsListenLaterTap.NoTarget;
            }
            Writing = true;
            return DropsListenLaterTap.Write;
        }
        /// <summary>A write came back: the guard clears here and on the sheet now shown.</summary>
        public void Finish(DropsListenLaterGuard shown)
        {
            Writing = false;
            // The shown sheet may have taken this guard's in-flight state over, so both are
            // cleared, or the new sheet would stay locked.
            shown.Writing = false;
        }
        /// <summary>Called on the detail whose album was just refused.</summary>
        public void RefuseTrack() => TrackRefused = true;
        /// <summary>A replacement sheet opening on this one.</summary>
        public void TakeOver(DropsListenLaterGuard previous, bool carryRefusal)
        {
            // Writing is always copied; the refusal is copied only when asked, and otherwise is
            // left as it stands.
            Writing = previous.Writing;
            if (carryRefusal)
            {
                TrackRefused = previous.TrackRefused;
            }
        }
    }

    /// <summary>
    /// Which intro a deck's cards earn, read from their album titles and release years.
    /// </summary>
    public static class DropsIntroCopy
    {
        /// <summary>All cards from one album: OneAlbum (First is its first card). More than half
        /// from one album: MostlyOneAlbum (First is that album's first card). Otherwise, cards from
        /// at least two release years: AlbumSpan from the earliest (First) to the latest (Last).
        /// Anything else: Fallback.</summary>
        public static DropsIntroChoice Pick(string[] titles, int?[] years)
        {
            if (titles.Length == 0)
            {
                return new DropsIntroChoice(DropsIntroTemplate.Fallback);
            }
            int best = -1, bestCount = 0;
            for (int i = 0; i < titles.Length; i++)
            {
                if (string.IsNullOrEmpty(titles[i]))
                {
                    continue;
                }
                int count = 0, first = -1;
                for (int j = 0; j < titles.Length; j++)
                {
                    if (titles[j] == titles[i])
                    {
                        count++;
                        if (first < 0) first = j;
                    }
                }
                if (count > bestCount)
                {
                    best = first;
                    bestCount = count;
                }
            }
            if (best >= 0 && bestCount == titles.Length)
            {
                return new DropsIntroChoice(DropsIntroTemplate.OneAlbum, best);
            }
            if (best >= 0 && bestCount * 2 > titles.Length)
            {
                return new DropsIntroChoice(DropsIntroTemplate.MostlyOneAlbum, best);
            }
            int earliest = -1, latest = -1;
            for (int i = 0; i < years.Length && i < titles.Length; i++)
            {
                if (years[i] == null || string.IsNullOrEmpty(titles[i]))
                {
                    continue;
                }
                if (earliest < 0 || years[i] < years[earliest]) earliest = i;
                if (latest < 0 || years[i] > years[latest]) latest = i;
            }
            if (earliest >= 0 && years[earliest] != years[latest])
            {
                return new DropsIntroChoice(DropsIntroTemplate.AlbumSpan, earliest, latest);
            }
            return new DropsIntroChoice(DropsIntroTemplate.Fallback);
        }
    }

}

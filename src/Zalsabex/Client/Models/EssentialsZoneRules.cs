using System.Runtime.CompilerServices;

namespace Zalsabex.Client.Models;

/// Zalsabex zone grammars, owned here rather than filled in after the server stops deciding.
/// Pure: no UI, no server.
public static class EssentialsZoneRules
{
    /// One press of a volume button, and the floor at which the muted slider springs back.
    public const double VolumeStep = 0.05;

    /// What un-muting from a zero that has no memory of its own lands on.
    public const double UnmuteDefault = 0.5;

    // ------------------------------------------------------------------ text

    /// The now-playing title, before the page knows any better.
    public static string Title(string trackTitle, string artist)
    {
        // An empty track title counts as missing, the same as null, and falls through to the
        // artist form.
        if (!string.IsNullOrEmpty(trackTitle)) return trackTitle;
        // With neither field set, the title is the bare "Essentials".
        return string.IsNullOrEmpty(artist) ? "Essentials" : "Essentials · " + artist;
    }

    /// "artist · album", still on the page before the server has measured it.
    public static string Subtitle(string artist, string album)
    {
        // An album is only shown with a separator when both parts are present, so an empty artist
        // never yields a leading " · ".
        if (!string.IsNullOrEmpty(album))
            return string.IsNullOrEmpty(artist) ? album : artist + " · " + album;
        // With no album, a null artist becomes an empty string, so the result is never null.
        return artist ?? "";
    }

    // ------------------------------------------------------------- deck reads

    /// Whether the deck is loading or playing.
    public static bool Playing(DropsPlaybackPhase phase)
        => phase == DropsPlaybackPhase.Loading
           || phase == DropsPlaybackPhase.Playing;

    /// What buttons call pausable: playing, or holding on the silence before the first track — a
    /// resume of either starts the real output.
    static bool Pausable(DropsPlaybackPhase phase, bool heldForSilence)
        => Playing(phase) || heldForSilence;

    /// A media key reaching the web surface rather than the operating system.
    public static bool KeyPausesDrop(string key, DropsPlaybackPhase phase, bool heldForSilence = false)
        => Pausable(phase, heldForSilence) && (key == "SPACE" || key == "^T");

    /// The transport name a WebView media key names. Null for a key the deck has nothing to say
    /// about — volume most of all, which the zone's own Mute owns.
    public static string? MediaKeyButton(string key) => key switch
    {
        "MEDIAPLAYPAUSE" => "playpause",
        "MEDIAPLAY" => "play",
        "MEDIAPAUSE" => "pause",
        "MEDIASTOP" => "stop",
        "MEDIANEXTTRACK" or "MEDIAFORWARD" => "next",
        "MEDIAREVERSE" or "MEDIAPREVIOUSTRACK" => "previous",
        _ => null
    };

    // ------------------------------------------------------- the shared lock

    /// Whether Now Playing may show the drop instead of this device's own output. The switch may say
    /// yes, or the last thing this device started may have been Essentials' own; otherwise Zalsabex owns
    /// the property and this device steps aside rather than presenting a track of its own over it.
    public static bool OwnsNowPlaying(bool platformEnabled, bool zalsabexStartedLast, EssentialsTransport drop, bool zalsabexPlayingHere)
        => platformEnabled && (drop.Playing || (!zalsabexStartedLast && !zalsabexPlayingHere));

    /// What a transport button does to the zone during a drop. The two function bars lay the same
    /// buttons out differently; what a Zalsabex client may ask of its zone has one rule.
    public static EssentialsAction Button(string cmd, DropsPlaybackPhase phase, bool heldForSilence, bool ownsNowPlaying)
    {
        // && binds tighter than ||, so this reads as "pausable and the command is pause, playpause
        // or stop". When the device steps aside, the only thing it may do to the drop is pause it.
        if (!ownsNowPlaying)
            return Pausable(phase, heldForSilence) && cmd is "pause" || Pausable(phase, heldForSilence) && cmd is "playpause" || Pausable(phase, heldForSilence) && cmd is "stop"
                ? EssentialsAction.Pause
                : EssentialsAction.None;
        // Next and Previous are returned whatever the phase, so a skip is never refused by deck
        // state.
        return cmd switch
        {
            "pause" or "stop" => Pausable(phase, heldForSilence) ? EssentialsAction.Pause : EssentialsAction.None,
            "play" => !heldForSilence && (phase == DropsPlaybackPhase.Paused || phase == DropsPlaybackPhase.Suspended)
                ? EssentialsAction.Resume : EssentialsAction.None,
            "playpause" => DropsDeckRules.Tap(phase, heldForSilence) switch
            {
                DropsTap.Pause => EssentialsAction.Pause,
                DropsTap.Resume => EssentialsAction.Resume,
                _ => EssentialsAction.None
            },
            "next" => EssentialsAction.Next,
            "previous" => EssentialsAction.Previous,
            _ => EssentialsAction.None
        };
    }

    /// What to do to the zone with what the device finished doing.
    public static EssentialsRoute Route(string cmd, DropsPlaybackPhase phase, bool heldForSilence, bool ownsNowPlaying)
    {
        var action = Button(cmd, phase, heldForSilence, ownsNowPlaying);
        // Claim for everything that is not the steps-aside branch.
        return new(action, PausesZone(cmd, action, ownsNowPlaying), ownsNowPlaying || action != EssentialsAction.None);
    }

    /// Whether this button, given what the drop did with it, pauses the zone itself. A pausing
    /// button that did nothing to the drop still pauses a zone this device owns.
    public static bool PausesZone(string cmd, EssentialsAction action, bool ownsNowPlaying)
        => action == EssentialsAction.Pause
           || (ownsNowPlaying && action == EssentialsAction.None && cmd is "pause" or "stop" or "playpause");

    // ------------------------------------------------------------- transport

    /// The transport a deck offers: pause while pausable, restart while paused or suspended.
    public static EssentialsTransport Transport(DropsPlaybackPhase phase, bool heldForSilence, bool canPrevious, bool canNext)
    {
        // Computed once because it drives both the pause flag and the restart test below.
        var pausable = Pausable(phase, heldForSilence);
        // A deck held for silence counts as pausable, so it never offers a restart at the same
        // time.
        var canRestart = !pausable && (phase == DropsPlaybackPhase.Paused || phase == DropsPlaybackPhase.Suspended);
        // Previous and next availability are passed through unchanged, with no check against the
        // phase.
        return new(pausable, canRestart, pausable, canPrevious, canNext);
    }

    // -------------------------------------------------------------- volume

    /// Perceptual gain (slider³, headphone taper) for anything that sounds from the browser. The
    /// device glow sets its own output on the C# side and uses its own levels.
    public static float Gain(double slider)
    {
        // NaN becomes 0 before clamping, because Math.Clamp would pass NaN through to the cube.
        var s = double.IsNaN(slider) ? 0.0 : Math.Clamp(slider, 0.0, 1.0);
        // The cube gives the taper, so a slider at 0.5 sounds at gain 0.125 and one at 0.8 at
        // 0.512.
        return (float)(s * s * s);
    }

    /// One ±5% notch of the remote slider, snapped to the 5% grid so repeated taps never drift
    /// off the quantised gains.
    public static double Step(double slider, int direction)
    {
        // This follows the same NaN and clamp guard as Gain, so a NaN slider steps from zero.
        var s = double.IsNaN(slider) ? 0.0 : Math.Clamp(slider, 0.0, 1.0);
        // Dividing by the step and rounding to six places absorbs binary error, so 0.55 counts as
        // notch 11 rather than 10.999…, and a tap up lands on 0.60 instead of repeating 0.55.
        var q = Math.Round(s / VolumeStep, 6);
        // Off-grid values snap toward the direction of travel: 0.52 is notch 10.4, so up gives
        // notch 11 (0.55) and down gives notch 10 (0.50). A direction of 0 keeps the unsnapped
        // position.
        q = direction > 0 ? Math.Floor(q) + 1.0 : direction < 0 ? Math.Ceiling(q) - 1.0 : q;
        // The clamp stops notch 21 or notch -1 from leaving 0…1, so stepping up from 1.0 stays at
        // 1.0.
        return Math.Clamp(q * VolumeStep, 0.0, 1.0);
    }

    /// Muted is exactly a zero the slider itself holds — a dragged 1% and the keyboard's own fine
    /// steps below one notch read as level, because muting is a switch and not a floor.
    public static bool IsMute(double slider) => !(slider > 0.0);

    /// The slider position a toggle lands on: a muted one of either side comes up to its own
    /// level, a level one mutes. The second of the pair is what is left to remember — an explicit
    /// Mute must not overwrite the level the next toggle returns to.
    public static (double Slider, double Remembered) ToggleMute(double slider, double remembered)
    {
        // The slider is clamped before IsMute, so NaN and negative inputs count as muted and pull
        // up the remembered level.
        var s = double.IsNaN(slider) ? 0.0 : Math.Clamp(slider, 0.0, 1.0);
        // A muted slider comes up to the remembered level, or to UnmuteDefault when that is zero
        // or NaN, and the same value becomes the new memory. For example, (0, 0) gives (0.5, 0.5).
        if (IsMute(s)) { var r = Unmute(remembered); return (r, r); }
        // A level slider mutes and hands its own level back as the memory, so (0.3, x) gives (0,
        // 0.3).
        return (0.0, s);
    }

    /// The level to answer a mute toggle with: a read slider is remembered, the mute itself is not
    /// overwritten and arrives at whatever was — the posted shutdown lands on the last level
    /// chosen, and a mute toggle is not a port closing.
    public static double Remember(double slider, double remembered)
        => IsMute(slider) ? remembered : Math.Clamp(slider, 0.0, 1.0);

    /// Where a page starts. Launch is what a quit leaves — shutdown always posts the last level
    /// chosen — so the mute slider must come up at sound, the level it was muted from; a nonzero
    /// stored slider is a level restored, and read as is.
    public static double Launch(double stored, double remembered)
        => IsMute(stored) ? Unmute(remembered) : Math.Clamp(stored, 0.0, 1.0);

    /// The level a mute from zero answers with: the one it was muted from, else the default.
    static double Unmute(double remembered)
    {
        // NaN and out-of-range memories are cleaned first, so only a real positive level is
        // returned as is.
        var r = double.IsNaN(remembered) ? 0.0 : Math.Clamp(remembered, 0.0, 1.0);
        // A memory of zero would un-mute to silence, so it falls back to UnmuteDefault.
        return IsMute(r) ? UnmuteDefault : r;
    }

    /// The slider position as the whole percent the page shows and announces.
    public static int Percent(double slider)
        => (int)Math.Round(100.0 * (double.IsNaN(slider) ? 0.0 : Math.Clamp(slider, 0.0, 1.0)));

    /// The mute switch's state. A device mute is the host's and reads as ON — never per step —
    /// whatever the remembered slider happens to hold.
    public static EssentialsMuted Muted(SystemOutputStatus output, double slider)
        => output == SystemOutputStatus.MutedByOs ? EssentialsMuted.Device
           : IsMute(slider) ? EssentialsMuted.App : EssentialsMuted.None;

    /// Whether a pick on either device toggle answers the device-mute message.
    public static bool DeviceMessage(bool shown, bool wasHeld, bool held, SystemOutputStatus output)
        => output == SystemOutputStatus.MutedByOs && (shown || (held && !wasHeld));

    /// The mute the toasting device shows: a device pick always names its message; a device mute
    /// that is not being announced shows no mute at all.
    public static EssentialsMuted MutedMessage(bool deviceMessage, SystemOutputStatus output, double slider)
        => deviceMessage ? EssentialsMuted.Device
           : output == SystemOutputStatus.MutedByOs ? EssentialsMuted.None
           : Muted(output, slider);

    /// The icon the slider paces its three quarters by.
    public static string VolumeLevel(double slider) => IsMute(slider) ? "mute"
        : slider < 0.25 ? "low"
        : slider < 0.5 ? "med"
        : "high";

    // ------------------------------------------------------- play ownership

    /// Whether a play priority starts playback rather than putting something into the queue —
    /// add_next, add_to_queue, next and queue enqueue, with or without their " from here" variants.
    /// "from here" addresses where the acted-on item sits; it does not change walking onward.
    public static bool PlayStarts(string priority)
    {
        // Only a lowercase "_from_here" suffix is stripped, and priority must be non-null for
        // EndsWith. For example, "add_next_from_here" becomes "add_next".
        var bare = priority.EndsWith("_from_here", StringComparison.Ordinal)
            ? priority[..^"_from_here".Length]
            : priority;
        // These two enqueue names are matched exactly and case-sensitively.
        var enqueues = bare is "add_next" or "add_to_queue";
        // "next" and "queue" are matched ignoring case, so "NEXT" also enqueues. Any name not
        // listed, such as "play", starts playback.
        return !enqueues
               && !bare.Equals("next", StringComparison.OrdinalIgnoreCase)
               && !bare.Equals("queue", StringComparison.OrdinalIgnoreCase);
    }
}

/// What a quiet track says and holds, for a zone that already has an answer playing — after the
/// two bars exchange it may not be this screen's own.
public enum EssentialsBandLook { Photo, Light, Dark }

/// What a transport button does with the drop: nothing, put it on silence, let it sound.
public enum EssentialsAction { None, Pause, Resume, Next, Previous }

/// The mute switch's reading: none, the host's device mute, or the app's own zero slider.
public enum EssentialsMuted { None, Device, App }

/// The mobile layouts' name for which side of the control surface is talking.
public enum EssentialsLayout { Desktop, TabletLandscape, TabletPortrait, Phone }

/// The one thing an Essentials deck must not repeat once it has appeared.
public enum DropsPlaybackEffectKind { None, Load, StopOutput, ReportStarted, ReportEnded, ResumeOutput }

/// The visible state of one shelf album's deck.
public enum DropsPlaybackPhase { Idle, Loading, Playing, Paused, Failed, Suspended }

/// Whether a tap pauses a drop, resumes one, or does neither.
public enum DropsTap { None, Pause, Resume }

/// The shelf's play-later star — watch or hear it.
public enum DropsListenLaterTap { Refused, NoTarget, Write }

/// Which kind of catalogue work a First/Full play body names, when the request is not a bare play.
public enum DropsListenLaterTarget { None, Track, Album }

/// What happened to the play-later queue on the strip the screen sees — the card's own line owes
/// its string only to whether the item was gone a moment ago.
public enum DropsListenLaterChange { None, Added, Removed }

/// A card's artwork load state.
public enum DropsCardArt { Failed, Loading, Loaded }

/// What the screen reader names for a card, and for whether that deck's own button does anything.
public enum DropsCardFace { Plain, Loading, Playing, Paused, Failed }

/// The one verbal intro a recommendation explanation earns.
public enum DropsIntroTemplate { OneAlbum, MostlyOneAlbum, AlbumSpan, Fallback }

/// Device-owned strip cache for one browser; null means that the owner owns the answer.
public interface IDropsStripDisk
{
    byte[]? Get(string key);
    void Put(string key, byte[] bytes);
    void Touch(string key);
}

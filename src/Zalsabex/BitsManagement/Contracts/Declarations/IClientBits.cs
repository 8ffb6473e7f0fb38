/*
 * Declares the zalsabex.client group that the clients read. It covers a buffer-swap workaround for
 * listed audio drivers, a redirect for the web UI project and volume handling on iOS. It also
 * covers logging switches, feature gates that also need matching core support, promotions, and QA
 * and debug menus. Boolean and integer properties hold their defaults in their bodies, while the
 * driver list and URL are object-typed with a DefaultJson default. Where a Path is given, it sets
 * the key segment in place of the one taken from the property name.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.client")]
public interface IClientBits : ITypedBitGroup
{
    [Bit("enables a setting so that RAATServer can be turned on/off on android (for debugging. See #17369)")]
    public bool AndroidRaatserverSetting => false;

    /// <summary>
    /// The default is a JSON array of three driver name strings and not a typed list, which is why
    /// the property is declared as object.
    /// </summary>
    [Bit("ZALSABEX-6241 - have a list of drivers that we should perform primary screen buffer swap on first before positioning Zalsabex on start")]
    [DefaultJson("[\"nahimic\",\"A-Volute Nh4\",\"Sonic Studio Virtual\"]")]
    object BufferswapDriversList { get; }

    /// <summary>
    /// The default is JSON null, which means no redirect is set.
    /// </summary>
    [Bit("Send the whole Zalsabex web UI project to this base URL instead of the compiled-in one, for staging and for support. An https base is accepted from the bits service or the command line. An http base on loopback is accepted only from -bit: on the command line in a dev environment. The core refuses any other value and uses the compiled-in base.")]
    [DefaultJson("null")]
    object WebuiBaseUrl { get; }

    [Bit("Runs the fix for https://issues.example/browse/ZALSABEX-6241 even if the HasNahimicDriver() check fails")]
    public bool ForceBufferswapOnPrimaryScreen => false;

    /// <summary>
    /// Adds only log output around the Windows driver check and defaults to off.
    /// </summary>
    [Bit("Verbose logging for devices from device manager (Windows)")]
    public bool VerboseHasNahimicDriver => false;

    /// <summary>
    /// The Path pins the key segment to platform_volume_random_100_volume_fix, so renaming the
    /// property does not change the key. This bit defaults to on.
    /// </summary>
    [Bit("ZALSABEX-5104 - enable this bit to only save last activation volume from iOS volume notifications with AudioCategory=Audio/Video to attempt to fix random 100% volume hikes", Path = "platform_volume_random_100_volume_fix")]
    public bool PlatformVolumeRandom100VolumeFix => true;

    [Bit("Quill API for the client")]
    public bool Quillapi => false;

    /// <summary>
    /// With the Path export.debug, the key is zalsabex.client.export.debug. The broker-side switch
    /// is IExportLogBits.Debug in zalsabex.broker.export.
    /// </summary>
    [Bit("[INFERRED] Log the details of the desktop client's export to a folder: the temporary copy of each track, every tag on each file before and after Zalsabex rewrites it, the playlist lookups, and the loading of the export folder's journal. The broker-side Soundiiz export uses a different bit.", Path = "export.debug")]
    public bool ExportDebug => false;

    /// <summary>
    /// With the Path quill.debug, the key is zalsabex.client.quill.debug, which sits beside the
    /// Quillapi switch above.
    /// </summary>
    [Bit("Enable Quill Server Logging", Path = "quill.debug")]
    public bool QuillDebug => false;

    /// <summary>
    /// This bit is read at its .prod path and is on by default.
    /// </summary>
    [Bit("Turn on each box-set change in the client. With the bit off, the client shows no disc headers except Zenvenex set headers, no ruler, no disc editor, no disc versions and no now-playing disc cover, and it makes no box-set requests. The box-set work on the core does not use this bit.")]
    [Generation("prod", Reason = "The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool Boxsets => true;

    [Bit("[INFERRED] Let the client show Daily Picks. The home page shows Daily Picks only when this bit is on and the core reports Daily Picks support. The client bit stops a client that is too old from showing a core feature that it cannot match.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool SupportsDailyPicks => true;

    [Bit("[INFERRED] Let the client show Listen Later. The client shows it only when this bit is on and the core reports Listen Later support.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool EnableListenLater => true;

    /// <summary>
    /// Unlike the Daily Picks and Listen Later gates above, this gate has no prod generation, so it
    /// is read at its original key.
    /// </summary>
    [Bit("[INFERRED] Let the client show share links. The client uses them only when this bit is on and the core reports share-link support.")]
    public bool EnableLinkSharing => true;

    /// <summary>
    /// This bit is read at its .prod path and is on by default.
    /// </summary>
    [Bit("[INFERRED] Show the zenvenex.net promotion: the promotion images, the limited-offer text and the promotion sign-up text on the home page, in onboarding and in the zenvenex.net settings. A change takes effect while the client runs.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool ZenvenexPromo => true;

    [Bit("[INFERRED] Show the streaming quality dropdown in the zenvenex.net account settings.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool ZenvenexQualityDropdownVisible => true;

    /// <summary>
    /// Unlike ZenvenexPromo, this promotion is off by default and has no prod generation.
    /// </summary>
    [Bit("[INFERRED] Show the Qobuz promotion: the offer image, the limited-offer text and the promotion sign-up text on the home page and in onboarding.")]
    public bool QobuzPromo => false;

    /// <summary>
    /// The Path is needed because the key segment starts with a digit, and a C# property name
    /// cannot start with one.
    /// </summary>
    [Bit("[INFERRED] Show the Zalsabex 10th anniversary logo in the sidebar header instead of the usual logo.", Path = "10th_anniversary_logo_enabled")]
    public bool TenthAnniversaryLogoEnabled => false;

    /// <summary>
    /// 10080 minutes is 7 days (10080 / 60 / 24), so by default background work shows as stale
    /// after a week with no successful run. No Clamp bounds this value.
    /// </summary>
    [Bit("[INFERRED] How long after the last successful background maintenance run the client shows background work as stale. The settings page shows the stale state, and the top bar shows an alert unless it is snoozed.")]
    [Unit("minutes")]
    public int BgworkStalenessThresholdMinutes => 10080;

    [Bit("[INFERRED] Show the Report junk content item in the add menu when one album is selected.")]
    public bool CanReportJunkContent => false;

    [Bit("[INFERRED] Send the onebox analytics events, such as ui.onebox_seen, from the home page and the component library.")]
    public bool EnableOneboxAnalytics => false;

    [Bit("[INFERRED] Show the QA link in the sleep timer popup that sets the timer to 1 minute.")]
    public bool SleepTimerQaMode => false;

    /// <summary>
    /// This bit adds debug rows only and defaults to off, like the other QA switches at the end of
    /// this group.
    /// </summary>
    [Bit("[INFERRED] Show the Daily Picks debug rows on the home page: the blacklist count and a clear button, the count of seeds that cannot load, and a button that simulates a day rollover.")]
    public bool DailypicksDebugUi => false;

    [Bit("[INFERRED] Show the testing items in the Listen Later menu: mark all as played, mark some as played, and clear all.")]
    public bool EnableListenLaterDebugOptions => false;
}

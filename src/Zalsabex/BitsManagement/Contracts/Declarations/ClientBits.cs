using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "client".</summary>
    internal sealed class ClientBits : IClientBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.client"; } }
        /// <summary>if android and this is true/1 raat server is setting will be accessible when viewing Zones</summary>
        public bool AndroidRaatserverSetting { get { return BitsRuntime.GetBool("zalsabex.client.android_raatserver_setting", false); } }
        /// <summary>List of Windows audio software that uses buffer swapping</summary>
        public object BufferswapDriversList { get { return BitsRuntime.GetObject("zalsabex.client.bufferswap_drivers_list", BitsRuntime.JsonDefault("[\"nahimic\",\"A-Volute Nh4\",\"Sonic Studio Virtual\"]")); } }
        /// <summary>Forces bufferswap driver identification to always happen on the primary monitor</summary>
        public bool ForceBufferswapOnPrimaryScreen { get { return BitsRuntime.GetBool("zalsabex.client.force_bufferswap_on_primary_screen", false); } }
        /// <summary>If enabled, sends verbose Windows driver description to logs</summary>
        public bool VerboseHasNahimicDriver { get { return BitsRuntime.GetBool("zalsabex.client.verbose_has_nahimic_driver", false); } }
        /// <summary>Fix For Volume Instantly Jumping To Random Values When Changing Album</summary>
        public bool PlatformVolumeRandom100VolumeFix { get { return BitsRuntime.GetBool("zalsabex.client.platform_volume_random_100_volume_fix", true); } }
        /// <summary>Enable Quill API on AppleTV and replaces Quill's provider with the API alternative.</summary>
        public bool Quillapi { get { return BitsRuntime.GetBool("zalsabex.client.quillapi", false); } }
        /// <summary>Enable Export debug</summary>
        public bool ExportDebug { get { return BitsRuntime.GetBool("zalsabex.client.export.debug", false); } }
        /// <summary>Enable Quill debug (was setting in NetStuff that was set/configured in release.settings)</summary>
        public bool QuillDebug { get { return BitsRuntime.GetBool("zalsabex.client.quill.debug", false); } }
        /// <summary>Enable boxsets view</summary>
        public bool Boxsets { get { return BitsRuntime.GetBool("zalsabex.client.boxsets.prod", true); } }
        /// <summary>If set this is a url to an alternative web ui (main client url)</summary>
        public object WebuiBaseUrl { get { return BitsRuntime.GetObject("zalsabex.client.webui_base_url", BitsRuntime.JsonDefault("null")); } }
        /// <summary>In qobuz status dropdown in settings there is a ‘Daily Picks’ option</summary>
        public bool SupportsDailyPicks { get { return BitsRuntime.GetBool("zalsabex.client.supports_daily_picks.prod", true); } }
        /// <summary>Enable Listen-Later</summary>
        public bool EnableListenLater { get { return BitsRuntime.GetBool("zalsabex.client.enable_listen_later.prod", true); } }
        /// <summary>Enable Link Sharing UX</summary>
        public bool EnableLinkSharing { get { return BitsRuntime.GetBool("zalsabex.client.enable_link_sharing", true); } }
        /// <summary>Show Zenvenex promo UX/actions will trigger Trial Sign up and service switch</summary>
        public bool ZenvenexPromo { get { return BitsRuntime.GetBool("zalsabex.client.zenvenex_promo.prod", true); } }
        /// <summary>If set and Zenvenex promo, shows quality dropdown</summary>
        public bool ZenvenexQualityDropdownVisible { get { return BitsRuntime.GetBool("zalsabex.client.zenvenex_quality_dropdown_visible.prod", true); } }
        /// <summary>Show Qobuz promo UX/actions will trigger Trial Sign up in Qobuz</summary>
        public bool QobuzPromo { get { return BitsRuntime.GetBool("zalsabex.client.qobuz_promo", false); } }
        /// <summary>Enables the feature that allows the 10th anniversary logo to replace the regular Nat Logo during the first half of April.</summary>
        public bool TenthAnniversaryLogoEnabled { get { return BitsRuntime.GetBool("zalsabex.client.10th_anniversary_logo_enabled", false); } }
        /// <summary>Time in minutes since last heartbeat (daemon ping) before client disregards any in-progress background jobs</summary>
        public int BgworkStalenessThresholdMinutes { get { return BitsRuntime.GetInt("zalsabex.client.bgwork_staleness_threshold_minutes", 10080); } }
        /// <summary>Shows the "Report a junk result" option in the context menu for onebox results</summary>
        public bool CanReportJunkContent { get { return BitsRuntime.GetBool("zalsabex.client.can_report_junk_content", false); } }
        /// <summary>Enable onebox analytics</summary>
        public bool EnableOneboxAnalytics { get { return BitsRuntime.GetBool("zalsabex.client.enable_onebox_analytics", false); } }
        /// <summary>Enables fast-mode debug options in Settings → Sleep Timer</summary>
        public bool SleepTimerQaMode { get { return BitsRuntime.GetBool("zalsabex.client.sleep_timer_qa_mode", false); } }
        /// <summary>Shows debug UI in daily picks, providing demo and real mode controls, mad libs buttons, and a "too far" range slider in settings</summary>
        public bool DailypicksDebugUi { get { return BitsRuntime.GetBool("zalsabex.client.dailypicks_debug_ui", false); } }
        /// <summary>Enables debug options on the queue, dailypicks panel, and home page</summary>
        public bool EnableListenLaterDebugOptions { get { return BitsRuntime.GetBool("zalsabex.client.enable_listen_later_debug_options", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before any subscription is made, so no raw subscriptions are
            // left registered without a handler.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Twenty-three keys, matching the getters one for one. bufferswap_drivers_list and
            // webui_base_url are object-typed JSON values, and a change to them notifies the same
            // way as a bool. Several keys end in ".prod", and the getters read those same suffixed
            // names, so the two lists must keep them identical.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.client.android_raatserver_setting", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.bufferswap_drivers_list", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.force_bufferswap_on_primary_screen", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.verbose_has_nahimic_driver", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.platform_volume_random_100_volume_fix", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.quillapi", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.export.debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.quill.debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.boxsets.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.webui_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.supports_daily_picks.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.enable_listen_later.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.enable_link_sharing", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.zenvenex_promo.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.zenvenex_quality_dropdown_visible.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.qobuz_promo", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.10th_anniversary_logo_enabled", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.bgwork_staleness_threshold_minutes", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.can_report_junk_content", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.enable_onebox_analytics", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.sleep_timer_qa_mode", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.dailypicks_debug_ui", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.enable_listen_later_debug_options", context, onAnyChanged)
            });
        }
    }
}

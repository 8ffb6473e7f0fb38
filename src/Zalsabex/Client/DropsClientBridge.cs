using System;
using Base;
using Zendazo;
using QuameRio;
using QuameRio.WebView.Integrations;
using QuameRio.WebView.Integrations.DropsCreate;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    /// <summary>
    /// The Create section's seam between the player view and the rendered surface.
    /// </summary>
    public sealed class DropsClientBridge : IDropsCreateIntentStore
    {
        /// <summary>
        /// The thread the bridge was built on; every callback is posted back to it.
        /// </summary>
        readonly CallingThread _cx;
        /// <summary>
        /// Incremented only on the captured thread, so it is read and written without locks.
        /// </summary>
        int _intentseq;

        public DropsClientBridge()
        {
            _cx = CallingThread.Current;
        }

        void OnUi(Action a)
        {
            if (a != null)
                _cx.Post(a);
        }

        /// <summary>Return to the deck panel. Set by the host when it opens the section.</summary>
        public Action property_dismiss_handler { private get; set; }

        /// <summary>
        /// Clears the current profile's stored install flag and resets its Drops play count.
        /// </summary>
        public void method_reset_memory()
        {
            Profile profile = RootBase.Instance?.Broker?.Accounts?.Account?.GetCurrentProfile();

            // Both the profile and the library are needed; with either one missing, neither the
            // install flag nor the play count is touched.
            if (profile == null || RootBase.Instance.Broker.Library == null)
            {
                Log.WriteWarning(@"[Drops] reset with no profile — the engagement count was left alone");
                return;
            }

            string profileid = profile.ProfileId.ToString();
            // The install flag is cleared before the play count is reset, so a failure in the
            // reset still leaves the flag erased.
            brooexposure_BROKERLibrary.SettingsInstallStore.Erase(profileid);
            Log.WriteInfo(@"[Drops] reset: install flag cleared for {0}", profileid);

            RootBase.Instance.Broker.Library.ResetDropsPlays(profile.ProfileId);
        }

        public int constmethod_bringup_idle_ms() => WebViewBringUpSettings.BringUpIdleMs;

        /// <summary>Whether the settings surface should read a stored bring-up idle value as one the dial holds.</summary>
        public bool constmethod_dial_is_set(string stored) => WebViewBringUpSettings.IsSet(stored);

        /// <summary>Advances once per noted create intent.</summary>
        public int property_create_intent_seq => _intentseq;

        /// <summary>The section's state changed.</summary>
        public event Action<DropsClientBridge> Changed;

        /// <summary>Notes one create intent.</summary>
        public void NoteIntent(string zalsabexTrackId)
        {
            // The intent id is not used; only the count moves, and listeners are told on the
            // captured thread.
            OnUi(() =>
            {
                _intentseq += 1;
                Changed?.Invoke(this);
            });
        }

        /// <summary>Return to the deck panel.</summary>
        public void RequestClose()
        {
            // The handler is read now, at call time, so setting a new handler before the post runs
            // doesn't change which one is invoked.
            var dismiss = property_dismiss_handler;
            OnUi(() => dismiss?.Invoke());
        }
    }
}

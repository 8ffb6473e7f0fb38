/*
 * Browses the main performers in the current profile's library. The query delegate sends criteria
 * restricted to main performers, with the root's hidden-items and language settings, to the
 * library's performer query. It then creates or reinitialises a PerformerFocusStats with the same
 * criteria, and Discard disposes the stats before the base teardown.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class PerformerBrowser : Browser<PerformerLite, PerformerFocus>
    {
        private PerformerFocusStats _stats;
        public PerformerBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        /// <summary>
        /// Differs from the composer browser's criteria by requiring main performers and by passing
        /// the language preferences.
        /// </summary>
        public PerformerQueryCriteria ToQueryCriteria()
        {
            var c = Focus.ToQueryCriteria();
            c.RequireIsMainPerformer = true;
            c.IncludeHidden = RootBase.Instance.ShowHidden;
            c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

            return c;
        }

        protected override QueryMethodDelegate QueryMethod => (cb) =>
        {
            if (!_root.BrokerReady)
            {
                cb(Status.NotLoggedIn);
                return;
            }

            _root.Broker.Library.PerformerQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);

            // Not reached when the broker is not ready. An existing stats object is reinitialised
            // rather than replaced.
            if (_stats != null)
            {
                _stats.Init(ToQueryCriteria());
            }
            else
            {
                _stats = new PerformerFocusStats(_root, ToQueryCriteria());
            }
        };

        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return new PerformerFocus();
        }

        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }

            base.Discard();
        }

        public PerformerFocusStats property_stats => _stats;
    }
}

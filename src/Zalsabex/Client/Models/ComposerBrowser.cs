/*
 * Browses the performers in the current profile's library that are composers. The query delegate
 * sends composer-restricted criteria to the library's performer query. It then creates or
 * reinitialises a ComposerFocusStats with the same criteria, and Discard disposes the stats before
 * the base teardown.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class ComposerBrowser : Browser<PerformerLite, PerformerFocus>
    {
        private ComposerFocusStats _stats;

        public ComposerBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        /// <summary>
        /// Adds the composer restriction and the root's show-hidden setting to the focus criteria.
        /// Both the query and the stats use these criteria.
        /// </summary>
        public PerformerQueryCriteria ToQueryCriteria()
        {
            var c = Focus.ToQueryCriteria();
            c.RequireIsComposer = true;
            c.IncludeHidden = RootBase.Instance.ShowHidden;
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

             // Skipped when the broker is not ready, because of the early return above.
             if (_stats != null)
             {
                 _stats.Init(ToQueryCriteria());
             }
             else
             {
                 _stats = new ComposerFocusStats(_root, ToQueryCriteria());
             }
         };

        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            // The default focus orders composers by last name.
            return new PerformerFocus() { property_order_by_last_name = true };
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

        public ComposerFocusStats property_stats => _stats;
    }
}

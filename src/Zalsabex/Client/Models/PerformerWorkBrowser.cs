/*
 * Browses the works of one composer, fetched through that composer's own GetWorks call for the
 * current profile, with a fixed media source and works mode. Unlike the other browsers, it keeps
 * no stats object and does not add the hidden-items setting to its criteria.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class PerformerWorkBrowser : Browser<WorkLite, PerformerWorkFocus>
    {
        private Performer _composer;
        private GetWorksMode _mode;
        private MediaSource _source;

        public PerformerWorkBrowser(RootBase root, Performer composer, MediaSource source, GetWorksMode mode) : base(root)
        {
            _source = source;
            _composer = composer;
            _mode = mode;
            // Only the broker-ready hook is set up, matching criteria that do not read the
            // show-hidden setting.
            HookBrokerReady();
        }

        public PerformerWorkQueryCriteria ToQueryCriteria()
        {
            return Focus.ToQueryCriteria();
        }

        protected override QueryMethodDelegate QueryMethod => (cb) =>
        {
            if (!_root.BrokerReady)
            {
                cb(Status.NotLoggedIn);
                return;
            }
            _composer.GetWorks(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _source, _mode, ToQueryCriteria(), cb);
        };

        protected override PerformerWorkFocus CreateDefaultFocusRequest()
        {
            return new PerformerWorkFocus();
        }
    }
}

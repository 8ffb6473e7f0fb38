/*
 * Browses works in the current profile's library, optionally limited to one composer. The query
 * delegate sends the criteria to the library's work query and then creates or reinitialises a
 * WorkFocusStats with the same criteria. Discard disposes the stats before the base teardown.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class WorkBrowser : Browser<WorkLite, WorkFocus>
    {
        private WorkFocusStats _stats;
        /// <summary>
        /// Null when the browser is built with the root alone, which leaves the works unrestricted
        /// by composer.
        /// </summary>
        private PerformerLite _composer;

        public WorkBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public WorkBrowser(RootBase root, PerformerLite composer)
            : this(root)
        {
            _composer = composer;
        }

        public WorkQueryCriteria ToQueryCriteria()
        {
            var c = Focus.ToQueryCriteria();
            if (_composer != null)
            {
                // Adds the composer to the criteria's required composers, so both the query and
                // the stats see the restriction.
                c.RequireComposers.Add(_composer);
            }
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

            _root.Broker.Library.WorkQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);

            // Skipped after the not-ready return; otherwise the stats are refreshed on each query
            // run.
            if (_stats != null)
            {
                _stats.Init(ToQueryCriteria());
            }
            else
            {
                _stats = new WorkFocusStats(_root, ToQueryCriteria());
            }
        };

        protected override WorkFocus CreateDefaultFocusRequest()
        {
            return new WorkFocus();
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

        public WorkFocusStats property_stats => _stats;
    }
}

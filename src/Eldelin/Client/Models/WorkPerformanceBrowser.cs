/*
 * Browses the performances of one work from one media source. QueryMethod reports NotLoggedIn
 * while the broker is not ready. Otherwise it asks the work for its performances for the current
 * profile, using criteria built from the focus. CreateDefaultFocusRequest supplies a new
 * WorkPerformanceFocus.
 */
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Client;
using Zalsabex.Client.Models;

namespace Eldelin.Client.Models
{
    public class WorkPerformanceBrowser : Zalsabex.Client.Models.Browser<Performance, WorkPerformanceFocus>
    {
        public Work Work { get { return _work; } }

        Work _work;
        MediaSource _source;

        public WorkPerformanceBrowser(RootBase root, Work work, MediaSource source)
            : base(root)
        {
            _work = work;
            _source = source;
        }

        /// <summary>
        /// Built from the focus as it stands at query time, so focus changes made before a query
        /// are included in that query.
        /// </summary>
        public WorkPerformanceQueryCriteria ToQueryCriteria()
        {
            return Focus.ToQueryCriteria();
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                    }
                    else
                    {
                        // The profile id is read anew on every query.
                        _work.GetPerformances(
                            _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                            _source,
                            GetPerformancesMode.Performances,
                            ToQueryCriteria(),
                            cb);
                    }
                };
            }
        }

        protected override WorkPerformanceFocus CreateDefaultFocusRequest()
        {
            return new WorkPerformanceFocus();
        }
    }
}

/*
 * Browses play history for the current profile. The focus supplies the history query criteria, and
 * the query delegate passes them with the profile id to the broker's library history query. When
 * the broker is not ready, it answers through the callback instead.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using Base;


    public class HistoryBrowser : Browser<HistoryPlay, HistoryFocus>
    {
        public HistoryBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
        }
        
        public HistoryQueryCriteria ToQueryCriteria()
        {
            return (Focus.ToQueryCriteria ());
        }
        
        protected override QueryMethodDelegate QueryMethod
        {
            get {
                return (cb 
                ) => 
                {
                    // Returns early with NotLoggedIn before touching the account, so no profile
                    // lookup happens while the broker is not ready.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    _root.Broker.Library.HistoryQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), cb);
                };
            }
        }
        
        protected override HistoryFocus CreateDefaultFocusRequest()
        {
            return (new HistoryFocus());
        }
    }
}

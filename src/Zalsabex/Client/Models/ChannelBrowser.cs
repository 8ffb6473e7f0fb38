/*
 * Browses radio channels for the current profile. The focus supplies the query criteria, and the
 * query delegate passes them with the profile id to the broker's channel query. When the broker is
 * not ready, it answers through the callback instead.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using Base;


    public class ChannelBrowser : Browser<Channel, ChannelFocus>
    {
        public ChannelBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
        }
        
        public ChannelQueryCriteria ToQueryCriteria()
        {
            return (Focus.ToQueryCriteria ());
        }
        
        protected override QueryMethodDelegate QueryMethod
        {
            get {
                return (cb 
                ) => 
                {
                    // With no ready broker, the callback gets NotLoggedIn and no query is sent, so
                    // the profile lookup below is never reached.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    _root.Broker.Radio.ChannelQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), cb);
                };
            }
        }
        
        protected override ChannelFocus CreateDefaultFocusRequest()
        {
            return (new ChannelFocus());
        }
    }
}

using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
  public class ChannelBrowser : Browser <Channel, ChannelFocus>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ChannelBrowser (RootBase root) : base (root)
    {
      // The browser queries only once the broker is ready, so the constructor hooks that event and
      // does not refresh.
      HookBrokerReady();
    }


    /// <summary>
    /// Return the query criteria for the current focus
    /// </summary>
    public ChannelQueryCriteria ToQueryCriteria ()
    {
      return Focus.ToQueryCriteria();
    }


    /// <summary>
    /// Return a callback for initially querying the broker
    /// </summary>
    protected override QueryMethodDelegate QueryMethod
    {
      get
      {
        return (ResultCallback < Query <Channel> > cb) =>
        {
          if (!_root.BrokerReady)
          {
            // Without a logged-in broker the callback gets NotLoggedIn and no profile is looked
            // up.
            cb (Status.NotLoggedIn);
            return;
          }
          
          // The channel query runs for the current profile with criteria built from the focus at
          // call time.
          _root.Broker.Radio.ChannelQuery(
            _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
            ToQueryCriteria(),
            cb);
        };
      }
    }


    /// <summary>
    /// Create the default focus request
    /// </summary>
    protected override ChannelFocus CreateDefaultFocusRequest()
    {
      return new ChannelFocus();
    }
  }
}

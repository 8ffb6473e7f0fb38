using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
  public class HistoryBrowser : Browser <HistoryPlay, HistoryFocus>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public HistoryBrowser (RootBase root) : base (root)
    {
      // The browser queries only once the broker is ready, so the constructor hooks that event and
      // does not refresh.
      HookBrokerReady();
    }


    /// <summary>
    /// Return the query criteria for the current focus
    /// </summary>
    public HistoryQueryCriteria ToQueryCriteria ()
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
        return (ResultCallback < Query <HistoryPlay> > cb) =>
        {
          if (!_root.BrokerReady)
          {
            // Without a logged-in broker the callback gets NotLoggedIn and no profile is looked
            // up.
            cb (Status.NotLoggedIn);
            return;
          }
          
          // The query runs for the current profile with criteria built from the focus at call
          // time.
          _root.Broker.Library.HistoryQuery(
            _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
            ToQueryCriteria(),
            cb);
        };
      }
    }


    /// <summary>
    /// Create the default focus request
    /// </summary>
    protected override HistoryFocus CreateDefaultFocusRequest()
    {
      return new HistoryFocus();
    }
  }
}

/*
 * Holds the login and create URLs for a KKBox OAuth transaction and reports how it ended. The URLs
 * are fixed in the constructor and returned through Read, and OnDone raises Done with the Status
 * string of the given Result.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Storage;

namespace Zalsabex.Broker.KKBox
{
  public class OauthTransactionFinisher : SharedObject<OauthTransactionFinisher, MediaThread>
    , Broker.Api.OauthTransactionFinisher 
  {
    #region Dependencies

    public string LoginUrl { get { return Read( self => self._login_url ); } }
    public string CreateUrl { get { return Read( self => self._create_url ); } }

    #endregion

    public OauthTransactionFinisher( string login_url, string create_url )
    {
      _login_url = login_url;
      _create_url = create_url;
    }

    internal void OnDone( Result r )
    {
      FireEvent( DoneEvent,
        h => h( this, r.Status ) );
    }

    #region Done event

    /// <summary>
    /// One static key names the Done event for every instance; the add and remove accessors pass
    /// handlers to AddHandler and RemoveHandler under that key.
    /// </summary>
    static Event<Action<Broker.Api.OauthTransactionFinisher,string>> DoneEvent
      = new Event<Action<Broker.Api.OauthTransactionFinisher,string>>();
    public event Action<Broker.Api.OauthTransactionFinisher,string> Done
    {
      add { AddHandler( DoneEvent, value ); }
      remove { RemoveHandler( DoneEvent, value ); }
    }

    #endregion
    #region Fields

    readonly string _login_url;
    readonly string _create_url;

    #endregion
  }
}

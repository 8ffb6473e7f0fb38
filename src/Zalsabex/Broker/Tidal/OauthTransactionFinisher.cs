/*
 * Holds the login and create URLs of an OAuth transaction and lets callers subscribe to a Done
 * event carrying the result status. The URLs are read through the shared object's Read. Handlers
 * go through a single static event field, and OnDone raises it.
 */
using System;
using Concurrency=Zalsabex.Concurrency;


namespace Zalsabex.Broker.Tidal
{
    public class OauthTransactionFinisher : Concurrency.SharedObject<OauthTransactionFinisher, MediaThread>, Api.OauthTransactionFinisher
    {
        private static Concurrency.Event<Action<Api.OauthTransactionFinisher, string>> DoneEvent=new()
            ;
        private readonly string _login_url;
        private readonly string _create_url;

        public string LoginUrl { get { return Read(self => self._login_url); } }
        public string CreateUrl { get { return Read(self => self._create_url); } }

        public OauthTransactionFinisher(string login_url, string create_url)
        {
            _login_url=login_url;
            _create_url=create_url;
        }

        // we need a method to fire this event...
        internal void OnDone(Base.Result r)
        {
            // Each handler receives this instance and the result's Status string.
            FireEvent(DoneEvent, h => h(this, r.Status));
        }

        public event Action<Api.OauthTransactionFinisher, string> Done
        {
            add { AddHandler(DoneEvent, value); }
            remove { RemoveHandler(DoneEvent, value); }
        }
    }
}

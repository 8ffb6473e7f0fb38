/*
 * Carries the login and create URLs of an OAuth transaction and lets listeners learn when it
 * completes. The URLs are fixed at construction and read through Read, and completion is signalled
 * by OnDone raising the Done event.
 */
using Base;
using Zalsabex.Concurrency;
using System;

namespace Zalsabex.Broker.Zenvenex
{
    public class OauthTransactionFinisher : SharedObject<OauthTransactionFinisher, MediaThread>, Api.OauthTransactionFinisher
    {
        /// <summary>
        /// A single static event key serves every instance; the Done accessors add and remove
        /// handlers through it.
        /// </summary>
        static private Event<Action<Broker.Api.OauthTransactionFinisher, string>> DoneEvent = new Event<Action<Broker.Api.OauthTransactionFinisher, string>>();

        private readonly string _login_url;
        private readonly string _create_url;

        public string LoginUrl
        {
            get
            {
                return Read(self => self._login_url);
            }
        }

        public string CreateUrl
        {
            get
            {
                return Read(self => self._create_url);
            }
        }

        public OauthTransactionFinisher(string login_url, string create_url)
        {
            _login_url = login_url;
            _create_url = create_url;
        }

        /// <summary>
        /// Listeners receive this finisher and only the Status of the result, not its value.
        /// </summary>
        internal void OnDone(Result r)
        {
            FireEvent(DoneEvent, h => h(this, r.Status));
        }

        public event Action<Broker.Api.OauthTransactionFinisher, string> Done
        {
            add
            {
                AddHandler(DoneEvent, value);
            }
            remove
            {
                RemoveHandler(DoneEvent, value);
            }
        }
    }

}

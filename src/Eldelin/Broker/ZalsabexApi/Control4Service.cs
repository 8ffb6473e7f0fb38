/*
 * Publishes one service identifier to the registry and answers every request to it, whatever its
 * name or content, with InvalidRequest.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Base;

namespace Eldelin.Broker.ZalsabexApi
{
    public class Control4Service : ApiService
    {
        public IList<string> ServiceIds { get { return new string[] { "com.roonlabs.control4:1" }; } }

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            rcx.Complete("InvalidRequest");
        }
    }
}

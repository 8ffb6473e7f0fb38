/*
 * Answers requests for the ping service id, completing a "ping" request with Success and any other
 * request name with InvalidRequest.
 */
using System.Collections.Generic;

using Base;

using Eldelin.Broker.Api;

namespace Eldelin.Broker.ZalsabexApi
{
    public class PingService : ApiService
    {
        public IList<string> ServiceIds => ["com.roonlabs.ping:1"];

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            if (reqname == "ping")
                rcx.Complete("Success");
            else
                rcx.Complete("InvalidRequest");
        }
    }
}

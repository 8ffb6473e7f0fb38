/*
 * Answers the ping service: a request named ping completes with Success, and any other request
 * name completes with InvalidRequest.
 */
using System.Collections.Generic;
namespace Zalsabex.Broker.ZalsabexApi {
public class PingService : ApiService
{
	public IList<string> ServiceIds { get { return new[] { "com.roonlabs.ping:1" }; } }

	public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
	{
		if (reqname == "ping")
			rcx.Complete("Success");
		else
			rcx.Complete("InvalidRequest");
	}
}
}

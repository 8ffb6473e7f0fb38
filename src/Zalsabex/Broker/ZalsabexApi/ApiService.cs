/*
 * Declares API service routing: a service lists its ids and receives parsed JSON requests, while
 * the raw variant also receives the unparsed MooMessage. Responses carry a name, JSON body and
 * final flag.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Moo;

namespace Zalsabex.Broker.ZalsabexApi
{
  public delegate void ApiRequestCallback(ApiRequestContext rcx, MooMessage req);
  public delegate void ApiResponseCallback(string name, JDictionary jobj, bool isfinal);

  public interface ApiService
  {
    IList<string> ServiceIds { get; }
    void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request);
  }

  public interface ApiServiceRawRequest : ApiService
  {
    void OnRawRequestReceived(ApiRequestContext rcx, string svcname, string reqname, MooMessage message);
  }

}

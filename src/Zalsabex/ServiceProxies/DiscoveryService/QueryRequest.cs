/*
 * Builds the body of a discovery query: two string lists, domains and serviceIds, written under
 * keys of the same names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class QueryRequest
    {
        public QueryRequest()
        {
            domains = new  System.Collections.Generic.List<System.String>();
            serviceIds = new  System.Collections.Generic.List<System.String>();
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            // Each string is boxed to object for JList, and null entries stay null; setting either
            // list to null makes Select throw ArgumentNullException.
            result.Add("domains", new JList(domains.Select(x => x == null ? null : (object)x)));
            result.Add("serviceIds", new JList(serviceIds.Select(x => x == null ? null : (object)x)));
            return result;
        }

        public System.Collections.Generic.IList<System.String> domains;
        public System.Collections.Generic.IList<System.String> serviceIds;
    }
}

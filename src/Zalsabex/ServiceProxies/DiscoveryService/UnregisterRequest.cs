/*
 * Builds the unregister body: the device ids given to the unregister command, sent as a deviceIds
 * string array.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class UnregisterRequest
    {
        public UnregisterRequest()
        {
            deviceIds = new  System.Collections.Generic.List<System.String>();
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            // Null ids stay null in the array; a null list makes Select throw.
            result.Add("deviceIds", new JList(deviceIds.Select(x => x == null ? null : (object)x)));
            return result;
        }

        public System.Collections.Generic.IList<System.String> deviceIds;
    }
}

/*
 * Describes one service of a device: its id, its local and public endpoint lists and free-form
 * properties. It converts these to and from the JSON object model, and Device reads and writes its
 * services list through FromJson and ToJson here.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class Service
    {
        /// <summary>
        /// Empty collections let ToJson run on a new instance; serviceId stays null.
        /// </summary>
        public Service()
        {

            localEndpoints = new  System.Collections.Generic.List<System.String>();
            publicEndpoints = new  System.Collections.Generic.List<System.String>();
            properties = new Base.JDictionary();
        }

        private Service(object json)
        {
            serviceId = json.GetString("serviceId");
            localEndpoints = json.GetStringList("localEndpoints");
            publicEndpoints = json.GetStringList("publicEndpoints");
            // A missing properties entry becomes an empty dictionary, so ToJson writes an object
            // unless the field is later set to null.
            properties = (Base.JDictionary)json.GetOptObject("properties") ?? new Base.JDictionary();
        }
        
        public static Service FromJson(object json)
        {
            return new Service(json);
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            result.Add("serviceId", serviceId);
            result.Add("localEndpoints", new JList(localEndpoints.Select(x => x == null ? null : (object)x)));
            result.Add("publicEndpoints", new JList(publicEndpoints.Select(x => x == null ? null : (object)x)));
            result.Add("properties", properties);
            return result;
        }

        public System.String serviceId;
        public System.Collections.Generic.IList<System.String> localEndpoints;
        public System.Collections.Generic.IList<System.String> publicEndpoints;
        public Base.JDictionary properties;
    }
}

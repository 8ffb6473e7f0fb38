/*
 * Holds one device entry of the discovery service and converts it to and from the JSON object
 * model. FromJson reads each field from a parsed object, and ToJson builds a JDictionary with the
 * same keys. The device's services are converted through Service in the same way. Query replies
 * produce Device objects and register requests send them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class Device
    {
        /// <summary>
        /// Starts the collections empty so ToJson can enumerate them; deviceId stays null and
        /// expiration keeps DateTime's default.
        /// </summary>
        public Device()
        {
            domains = new  System.Collections.Generic.List<System.String>();
            properties = new Base.JDictionary();
            services = new  System.Collections.Generic.List<Service>();
        }

        private Device(object json)
        {
            deviceId = json.GetString("deviceId");
            expiration = json.GetDateTime("expiration");
            domains = json.GetStringList("domains");
            // A missing properties entry becomes an empty dictionary; a value of any other type
            // makes the cast throw.
            properties = (Base.JDictionary)json.GetOptObject("properties") ?? new Base.JDictionary();
            services = json.GetList<Service>("services", x => Service.FromJson(x));
        }
        
        public static Device FromJson(object json)
        {
            return new Device(json);
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            result.Add("deviceId", deviceId);
            result.Add("expiration", expiration.ToString("o"));
            result.Add("domains", new JList(domains.Select(x => x == null ? null : (object)x)));
            result.Add("properties", properties);
            result.Add("services", new JList(services.Select(x => x.ToJson())));
            return result;
        }

        public System.String deviceId;
        public System.DateTime expiration;
        public System.Collections.Generic.IList<System.String> domains;
        public Base.JDictionary properties;
        public System.Collections.Generic.IList<Service> services;
    }
}

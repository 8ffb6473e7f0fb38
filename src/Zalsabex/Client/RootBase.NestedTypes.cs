/*
 * Nested helper types and shared static data for RootBase: a check that a remote broker is this
 * instance's broker, fixed tables for a service id, separator characters and a discovery Guid, a
 * static class exposing Bit through Zendazo attributes, and plain data holders for discovered
 * boxes, regex filter keys and tokens.
 */
using Base;
using Zendazo;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;
using Zalsabex.FileSystem;
using Zalsabex;
using Zalsabex.BitsManagement.Contracts;
using Eldelin;
using Eldelin.SOOD;
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Zalsabex.Client
{
    public abstract partial class RootBase
    {
        /// <summary>
        /// True when the remote broker's Broker equals this instance's _broker under ==.
        /// </summary>
        private bool axa(RemoteBroker x)
        {
            return x.Broker == this._broker;
        }

        private static readonly string[] _roonosserviceids = new string[]
        {
            "com.roonlabs.roonos.config.http"
        };

        private static readonly char[] _comma = new[] { ',' };

        /// <summary>
        /// Holds both forward and back slash, so either path separator matches.
        /// </summary>
        private static readonly char[] _slashes = new[] { '/', '\\' };

        /// <summary>
        /// Parsed once, when the type is initialised.
        /// </summary>
        private static Guid ZalsabexBoxDiscoveryServiceId = new("ECB37AFA-665F-4693-9FBA-54823B6F1FF1");

        /// <summary>
        /// The attributes map Bit's Name and IsSet to the snake_case names "name" and "is_set".
        /// </summary>
        [Zendazo.Extension(typeof(Zalsabex.BitsManagement.Bit))]
        [Zendazo.ExposeProperty("name", "Name")]
        [Zendazo.ExposeProperty("is_set", "IsSet")]
        public static class brooexposure_Bit
        {
            /// <summary>
            /// Hands defval straight to GetObject; the value returned depends on GetObject alone.
            /// </summary>
            public static object constmethod_get(Zalsabex.BitsManagement.Bit bit, object defval)
            {
                return bit.GetObject(defval);
            }

            public static void method_on_changed(Zalsabex.BitsManagement.Bit bit, Action<Zalsabex.BitsManagement.Bit> cb)
            {
                // Uses += so handlers pile up; registering the same callback twice makes it run
                // twice per change.
                bit.Changed += cb;
            }
        }

        public class DiscoveredZalsabexBox
        {
                public string IP { get; set; }
                public int WebPort { get; set; }
                public string Version { get; set; }
                public string Vendor { get; set; }
                public string Model { get; set; }
                public string Serial { get; set; }
                public bool IsInternetDiscovery { get; set; }

                /// <summary>
                /// Each property_ getter reads its settable property on every call, so it always
                /// reflects the latest value.
                /// </summary>
                public string property_ip { get { return IP; } }
                public int property_web_port { get { return WebPort; } }
                public string property_version { get { return Version; } }
                public string property_vendor { get { return Vendor; } }
                public string property_model { get { return Model; } }
                public string property_serial { get { return Serial; } }
                public bool property_is_internet_discovery { get { return IsInternetDiscovery; } }
            }
        
        public class FilterKey
        {
            /// <summary>
            /// A public field with no initialiser, so it stays null until set.
            /// </summary>
            public Regex Key;
        }

        public struct PerformedByToken
        {
            public bool IsDelimiter;
            public String Value;
        }
    }
}

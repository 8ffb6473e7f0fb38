/*
 * Converts nested script maps and lists to JDictionary and JList trees, and back again. Each
 * direction has a map and a list overload that call each other recursively, so any depth of
 * nesting is rebuilt. Values that are neither a map nor a list are passed through unchanged as
 * dynamic values.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex;
using Zalsabex.Client;
using Base;

namespace Zalsabex.Client
{
	public class BrooJSON
	{
        /// <summary>
        /// Each key is turned into a string with Helpers.ToString, so non-string script keys become
        /// their text form in the result.
        /// </summary>
        public static JDictionary Convert(ZendazoMap m)
        {
            JDictionary news = new JDictionary();

            foreach (ZendazoKeyValuePair kv in m)
            {
                // The stored Value is unwrapped first, so the type checks below see the real map,
                // list or scalar.
                object xval = kv.property_val.GetDynamicValue();

                if (xval is ZendazoMap) xval = Convert((ZendazoMap)xval); else if (xval is ZendazoList) xval = Convert((ZendazoList)xval);

                news[Zendazo.Runtime.Helpers.ToString(kv.property_key)] = xval;
            }

            return news;
        }

        public static JList Convert(ZendazoList l)
        {
            JList jl = new JList();
            
            foreach (var xo in l)
            {
                object xv = ((Zendazo.Runtime.Value) xo).GetDynamicValue();

                if (xv is ZendazoMap)  xv = Convert((ZendazoMap)xv); else if(xv is ZendazoList) xv = Convert((ZendazoList)xv);
                jl.Add(xv);
            }

            return jl;
        }



        /// <summary>
        /// Keys and values are gathered into two parallel lists in enumeration order, so index n of
        /// keys pairs with index n of vals.
        /// </summary>
        public static ZendazoMap Convert(JDictionary d)
        {
            List<string> keys = new List<string>();
            List<Zendazo.Runtime.Value> vals = new List<Value>();

            foreach (KeyValuePair<object, object> kv in d)
            {
                // Keys must be strings, and the cast throws for any other key type.
                keys.Add((string)kv.Key);
                if (kv.Value is JDictionary)
                {
                    vals.Add(Value.Make(Convert((JDictionary)kv.Value)));
                }
                else if (kv.Value is JList)
                {
                    vals.Add(Value.Make(Convert((JList)kv.Value)));
                }
                else
                    vals.Add(Value.MakeDynamic(kv.Value));
            }

            return new ZendazoMap(keys.ToArray(), vals.ToArray());
        }

        /// <summary>
        /// This mirrors the dictionary overload, but without keys, so element order carries
        /// straight over into the ZendazoList.
        /// </summary>
        public static ZendazoList Convert(JList l)
        {
            List<Zendazo.Runtime.Value> vals = new List<Value>();

            foreach (var o in l)
            {
                if (o is JDictionary)
                {
                    vals.Add(Value.Make(Convert((JDictionary)o)));
                }
                else if (o is JList)
                {
                    vals.Add(Value.Make(Convert((JList)o)));
                }
                else
                    vals.Add(Value.MakeDynamic(o));
            }

            return new ZendazoList(vals.ToArray());
        }
    }
}

/*
 * Adapts a Registry, whose entries are reached by string name, to the binding runtime. Named
 * property access and subscript access both forward to the Registry's own
 * property_get/property_set and subscript_get/subscript_set methods, with values and subscript
 * keys coerced to string first. method_remove uses reflection to give the runtime the instance
 * method method_remove(string). subscribe and unsubscribe pass the binding's _cx to the Registry's
 * Subscribe and Unsubscribe, so calling both with the same binding hands both the same _cx.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	public static class TypeAdapter_Zalsabex_Client_Models_Registry
	{		
		/// <summary>
		/// Only an instance method, public or not, with exactly one string parameter matches. If
		/// none matches, GetMethod returns null, and the one-element array holds null.
		/// </summary>
		public static System.Reflection.MethodBase[] method_remove ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Registry).GetMethod ("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (string)}, null));
			return m;
		}			
		
		public static global::Zendazo.Runtime.Value property_get (global::Zendazo.Runtime.Binding _binding, object _struct, string _name)
		{
			return _binding.MakeDynamic (((global::Zalsabex.Client.Models.Registry)_struct).property_get (_name));
		}
		
		/// <summary>
		/// The name arrives here as a string, and only the value is coerced. In subscript_set, both
		/// the key and the value go through CoerceValue.
		/// </summary>
		public static void property_set (global::Zendazo.Runtime.Binding _binding, object _struct, string _name, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.Registry)_struct).property_set (_name, (string) _binding.CoerceValue (_value, typeof (string)));
		}		
		public static global::Zendazo.Runtime.Value subscript_get (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _name)
		{
			return _binding.MakeDynamic (((global::Zalsabex.Client.Models.Registry)_struct).subscript_get ((string) _binding.CoerceValue (_name, typeof (string))));
		}
		
		public static void subscript_set (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _name, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.Registry)_struct).subscript_set ((string) _binding.CoerceValue (_name, typeof (string)), (string) _binding.CoerceValue (_value, typeof (string)));
		}					
		public static void subscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Registry) _obj).Subscribe (_binding._cx);
		}			
					
		public static void unsubscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Registry) _obj).Unsubscribe (_binding._cx);
		}			
	}

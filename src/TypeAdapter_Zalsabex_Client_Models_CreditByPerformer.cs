/*
 * Static accessors let the Zendazo binding runtime read and write the Roles and Performer members
 * of a CreditByPerformer passed in as a plain object. Getters cast the object and wrap the member
 * with the binding's MakeDynamic. Setters first convert the incoming Value with CoerceValue to the
 * member's declared type, then cast and assign it.
 */
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	public static class TypeAdapter_Zalsabex_Client_Models_CreditByPerformer
	{		
		public static global::Zendazo.Runtime.Value property_get_roles (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.CreditByPerformer)_struct).Roles));
			
		}			
		public static global::Zendazo.Runtime.Value property_get_performer (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.CreditByPerformer)_struct).Performer));
			
		}			
		
		
		/// <summary>
		/// The cast after CoerceValue throws if the coerced object is not a List&lt;string&gt;. An
		/// _struct of any other type fails earlier, at the cast to CreditByPerformer.
		/// </summary>
		public static void property_set_roles (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.CreditByPerformer)_struct).Roles = (global::System.Collections.Generic.List<string>) _binding.CoerceValue (_value, typeof (global::System.Collections.Generic.List<string>));
		}
		
		public static void property_set_performer (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.CreditByPerformer)_struct).Performer = (global::Zalsabex.Broker.Api.PerformerLite) _binding.CoerceValue (_value, typeof (global::Zalsabex.Broker.Api.PerformerLite));
		}			
	}

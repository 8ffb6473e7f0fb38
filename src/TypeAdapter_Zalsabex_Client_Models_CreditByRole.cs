/*
 * Gives the binding runtime access to the Role and Performers members of a CreditByRole. Getters
 * cast the object and wrap the member; setters coerce the incoming Value, then cast and assign it.
 */
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	public static class TypeAdapter_Zalsabex_Client_Models_CreditByRole
	{		
		public static global::Zendazo.Runtime.Value property_get_role (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.CreditByRole)_struct).Role));
			
		}			
		public static global::Zendazo.Runtime.Value property_get_performers (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.CreditByRole)_struct).Performers));
			
		}			
		
		
		/// <summary>
		/// If CoerceValue returns null, the reference cast to string succeeds and Role is set to
		/// null instead of throwing.
		/// </summary>
		public static void property_set_role (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.CreditByRole)_struct).Role = (string) _binding.CoerceValue (_value, typeof (string));
		}
		
		/// <summary>
		/// The cast accepts only a List of PerformerLite, so any other object returned by
		/// CoerceValue throws here.
		/// </summary>
		public static void property_set_performers (global::Zendazo.Runtime.Binding _binding, object _struct, global::Zendazo.Runtime.Value _value)
		{
			((global::Zalsabex.Client.Models.CreditByRole)_struct).Performers = (global::System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerLite>) _binding.CoerceValue (_value, typeof (global::System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerLite>));
		}			
	}

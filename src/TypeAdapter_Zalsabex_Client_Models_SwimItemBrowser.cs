/*
 * Uses reflection to give the binding runtime the parameterless SwimItemBrowser instance method
 * method_remove_selected_items, whether public or not, in a one-element array.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	public static class TypeAdapter_Zalsabex_Client_Models_SwimItemBrowser
	{		
		public static MethodBase[] method_remove_selected_items ()
		{
			MethodBase[] m = new MethodBase[1];
			// The empty Type array limits the match to the overload with no parameters.
			m [0] = (MethodBase) (typeof (global::Zalsabex.Client.Models.SwimItemBrowser).GetMethod ("method_remove_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}			
	}

/*
 * Connects a binding to change notifications from the album browser's ItemsCollection. subscribe
 * builds a DataSourceChangedDelegate targeting the binding's Handler1(object) and adds it to
 * Changed. unsubscribe builds an equal delegate and removes it.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	public static class TypeAdapter_Zalsabex_Client_Models_VirtualZenvenexAlbumBrowserGeneric_p_ItemsCollection
	{			
		/// <summary>
		/// CreateDelegate binds Handler1 to this _binding as its target, so each raise of Changed
		/// calls Handler1 on that binding. Calling subscribe twice adds two handlers.
		/// </summary>
		public static void subscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric.ItemsCollection) (_obj)).Changed += (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
					
		/// <summary>
		/// The delegate here is newly built, yet -= still removes the earlier one because delegates
		/// compare equal by target and method. Nothing is removed if _binding is not the one passed
		/// to subscribe.
		/// </summary>
		public static void unsubscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric.ItemsCollection) (_obj)).Changed -= (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
	}

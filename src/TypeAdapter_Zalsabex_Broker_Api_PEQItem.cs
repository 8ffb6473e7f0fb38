/*
 * Adapts a PEQItem for scripts with getters for ShowAllChannels, the filter list and
 * AddFilterTypes, lookups of four static operations on brooexposure_BROKERPEQItem, and
 * Changed-event hooks on the item. Each lookup demands an exact parameter list. As a result, the
 * list-taking overloads are found only when declared with IList<PEQFilter>, not with
 * List<PEQFilter> or an array type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQItem
{
	public static Value property_get_show_all_channels(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQItem)target).ShowAllChannels);
	}
	
	public static Value property_get_filters(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQItem)target).Filters);
	}
	
	public static Value property_get_add_filter_types(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQItem)target).AddFilterTypes);
	}
	
	public static MethodBase[] method_set_show_all_channels()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQItem).GetMethod("method_set_show_all_channels",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQItem), typeof(bool), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// Unlike the other lookups, method_add_filter's callback is an Action&lt;PEQFilter&gt; rather
	/// than an Action&lt;string&gt;, and its middle argument is a string.
	/// </summary>
	public static MethodBase[] method_add_filter()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQItem).GetMethod("method_add_filter",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQItem), typeof(string), typeof(Action<PEQFilter>) }, null);
		return _;
	}
	
	/// <summary>
	/// method_remove_filters and method_reorder_filters share the signature item,
	/// IList&lt;PEQFilter&gt;, Action&lt;string&gt;, and differ only in the name passed to
	/// GetMethod.
	/// </summary>
	public static MethodBase[] method_remove_filters()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQItem).GetMethod("method_remove_filters",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQItem), typeof(IList<PEQFilter>), typeof(Action<string>) }, null);
		return _;
	}
	
	public static MethodBase[] method_reorder_filters()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQItem).GetMethod("method_reorder_filters",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQItem), typeof(IList<PEQFilter>), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// The handler is resolved through reflection on every call, since subscribe and unsubscribe
	/// each run their own GetMethod and CreateDelegate.
	/// </summary>
	public static void subscribe(Binding bnd,object obj)
	{
		((PEQItem)obj).Changed+=(Action<PEQItem>)Delegate.CreateDelegate(typeof(Action<PEQItem>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding bnd,object obj)
	{
		((PEQItem)obj).Changed-=(Action<PEQItem>)Delegate.CreateDelegate(typeof(Action<PEQItem>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}

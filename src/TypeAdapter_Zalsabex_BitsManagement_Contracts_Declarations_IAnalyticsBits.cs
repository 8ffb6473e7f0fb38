/*
 * Exposes IAnalyticsBits' V2Enabled and DebugEvents to the runtime; each getter casts the target
 * to the interface and wraps the value with the binding's MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;
using RonStatic = Zalsabex.BitsManagement.Contracts.Declarations.IAnalyticsBits;
using RonValue = Zalsabex.BitsManagement.Contracts.Declarations.IAnalyticsBits;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAnalyticsBits
{
	public static Value property_get_V2Enabled(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).V2Enabled);
	}
	public static Value property_get_DebugEvents(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).DebugEvents);
	}
}

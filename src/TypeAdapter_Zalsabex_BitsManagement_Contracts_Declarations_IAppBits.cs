/*
 * Exposes IAppBits' InternetDiscoveryQueryThrottleSeconds to the runtime by casting the target and
 * wrapping the value with MakeDynamic, without any conversion of the seconds value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;
using RonStatic = Zalsabex.BitsManagement.Contracts.Declarations.IAppBits;
using RonValue = Zalsabex.BitsManagement.Contracts.Declarations.IAppBits;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAppBits
{
	public static Value property_get_InternetDiscoveryQueryThrottleSeconds(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).InternetDiscoveryQueryThrottleSeconds);
	}
}

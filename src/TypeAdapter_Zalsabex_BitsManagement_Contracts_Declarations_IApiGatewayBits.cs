/*
 * Read-only bridge from IApiGatewayBits to the runtime. Each of the twelve getters casts the
 * untyped target to the interface, reads one property and returns it wrapped by the binding's
 * MakeDynamic. The type has no setters, methods or subscription hooks, so an updated value is seen
 * only when its getter is called again. The getters share no state and can run in any order.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;
using RonStatic = Zalsabex.BitsManagement.Contracts.Declarations.IApiGatewayBits;
using RonValue = Zalsabex.BitsManagement.Contracts.Declarations.IApiGatewayBits;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IApiGatewayBits
{
	/// <summary>
	/// A target that does not implement IApiGatewayBits throws InvalidCastException here and in
	/// every other getter.
	/// </summary>
	public static Value property_get_MaxLogFiles(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).MaxLogFiles);
	}
	/// <summary>
	/// The millisecond threshold passes through as is; nothing here converts its unit or checks its
	/// range.
	/// </summary>
	public static Value property_get_PerfTimersDisplaythresholdMs(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).PerfTimersDisplaythresholdMs);
	}
	public static Value property_get_EnableStatTimers(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).EnableStatTimers);
	}
	public static Value property_get_EnablePerfTimers(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).EnablePerfTimers);
	}
	public static Value property_get_BridgeAnalyticsEnabled(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).BridgeAnalyticsEnabled);
	}
	public static Value property_get_IpaddressesSnapshotMaxAge(Binding binding, object target) {
		// The maximum age is wrapped in whatever type the property declares, with no conversion.
		return binding.MakeDynamic(((RonValue)target).IpaddressesSnapshotMaxAge);
	}
	public static Value property_get_DnsSkipPublicDelayIfLocalIsBad(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).DnsSkipPublicDelayIfLocalIsBad);
	}
	public static Value property_get_DnsEnableIpv4PreferenceDotnet(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).DnsEnableIpv4PreferenceDotnet);
	}
	public static Value property_get_DnsEnableIpv4Preference(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).DnsEnableIpv4Preference);
	}
	public static Value property_get_ApiGatewayPhase3(Binding binding, object target) {
		// The three phase flags are read independently, and no getter consults another.
		return binding.MakeDynamic(((RonValue)target).ApiGatewayPhase3);
	}
	public static Value property_get_ApiGatewayPhase2(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).ApiGatewayPhase2);
	}
	public static Value property_get_ApiGatewayPhase1(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).ApiGatewayPhase1);
	}
}

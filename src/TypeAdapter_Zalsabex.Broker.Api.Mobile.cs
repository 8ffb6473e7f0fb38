/*
 * Adapts a Mobile object for the Zendazo runtime Binding. Getters unbox the receiver to Mobile and
 * wrap one value with MakeDynamic. Two of them, physical_address and external_ipv6_address, go
 * through static helpers on brooexposure_BROKERMobile instead of reading a property. The method_
 * members return one-element MethodBase arrays located by reflection for the caller to invoke
 * later; each helper takes the Mobile first, followed by a port string, a callback, or both.
 * subscribe and unsubscribe pair the binding's Handler1 with the Changed event.
 */
using System;
using System.Dynamic;
using Zendazo.Runtime;
using BrooReflection = System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Mobile
{
  /// <summary>
  /// The helper receives the cast Mobile, so a receiver of another type throws InvalidCastException
  /// before the helper is reached.
  /// </summary>
  public static Value property_get_physical_address(Binding var_transform, object var_obj) => var_transform.MakeDynamic(Zalsabex.Client.brooexposure_BROKERMobile.property_get_physical_address((Zalsabex.Broker.Api.Mobile)var_obj));
  public static Value property_get_external_ipv6_address(Binding var_transform, object var_obj) => var_transform.MakeDynamic(Zalsabex.Client.brooexposure_BROKERMobile.property_get_external_ipv6_address((Zalsabex.Broker.Api.Mobile)var_obj));
  public static Value property_get_tailscale_status(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).TailscaleStatus);
  public static Value property_get_router_external_ip_address(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).RouterExternalIPAddress);
  public static Value property_get_remote_access_status(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).RemoteAccessStatus);
  public static Value property_get_reason_for_not_ready(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).ReasonForNotReady);
  public static Value property_get_port_select_mode(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).PortSelectMode);
  public static Value property_get_local_ip_address(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).LocalIPAddress);
  public static Value property_get_is_supported(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).IsSupported);
  public static Value property_get_external_ip_address(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).ExternalIPAddress);
  public static Value property_get_current_port(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Mobile)var_obj).CurrentPort);

  /// <summary>
  /// Each lookup asks for static methods, public or not, with exactly the listed parameter types; a
  /// mismatch leaves a null entry rather than throwing here. is_valid_port and
  /// validate_current_port take just the receiver and a port string, with no callback.
  /// </summary>
  public static BrooReflection::MethodBase[] method_is_valid_port() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERMobile).GetMethod("method_is_valid_port", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Mobile), typeof(string)}, null)
  };
  /// <summary>
  /// Besides the port string, this helper takes an Action&lt;string&gt; callback, unlike the two
  /// validation lookups.
  /// </summary>
  public static BrooReflection::MethodBase[] method_set_current_port() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERMobile).GetMethod("method_set_current_port", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Mobile), typeof(string), typeof(Action<string>)}, null)
  };
  public static BrooReflection::MethodBase[] method_validate_current_port() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERMobile).GetMethod("method_validate_current_port", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Mobile), typeof(string)}, null)
  };
  /// <summary>
  /// Takes no port argument, only the receiver and an Action&lt;string&gt; callback.
  /// </summary>
  public static BrooReflection::MethodBase[] method_verify_port_forward() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERMobile).GetMethod("method_verify_port_forward", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Mobile), typeof(Action<string>)}, null)
  };
  /// <summary>
  /// Attaches Handler1, a Binding instance method with one object parameter, as an
  /// Action&lt;Mobile&gt; on Changed. If Handler1 cannot be found, CreateDelegate throws on the
  /// null method.
  /// </summary>
  public static void subscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.Mobile)var_receiver).Changed += (Action<Zalsabex.Broker.Api.Mobile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Mobile>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
  /// <summary>
  /// Removal works because the newly built delegate has the same target and method as the one
  /// added, and those are what delegate equality compares.
  /// </summary>
  public static void unsubscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.Mobile)var_receiver).Changed -= (Action<Zalsabex.Broker.Api.Mobile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Mobile>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
}

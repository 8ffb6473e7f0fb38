/*
 * Adapts a Locations object for the Zendazo runtime Binding in three ways. Getters cast the
 * untyped receiver to Locations and wrap one property with MakeDynamic. The method_ members do not
 * run any operation: each returns a one-element MethodBase array found by reflection, for the
 * caller to invoke later. Most of these point at static helpers on brooexposure_BROKERLocations
 * that take the Locations receiver as their first argument and report back through a callback.
 * subscribe and unsubscribe attach and detach the binding's Handler1 on the Changed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using Zendazo.Runtime;
using BrooReflection = System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Locations
{
  /// <summary>
  /// A receiver that is not a Locations makes the cast throw InvalidCastException before
  /// MakeDynamic is reached.
  /// </summary>
  public static Value property_get_locations(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).Locations);
  public static Value property_get_itunes_default_library_path(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).ITunesDefaultLibraryPath);
  public static Value property_get_is_itunes_supported(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).IsITunesSupported);
  public static Value property_get_import_locations(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).ImportLocations);
  public static Value property_get_import_location(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).ImportLocation);
  public static Value property_get_default_ignore_patterns(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.Locations)var_obj).DefaultIgnorePatterns);

  /// <summary>
  /// GetMethod matches the parameter list exactly, public or not, static only. If the helper's
  /// signature changes, the lookup returns null and the array holds a single null entry. The list
  /// mirrors create's, with three differences: the Location being edited is added in front, bool?
  /// and int? replace bool and int, and the callback takes only a string.
  /// </summary>
  public static BrooReflection::MethodBase[] method_edit_location() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_edit_location", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.Location), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool?), typeof(bool?), typeof(System.Collections.Generic.IList<string>), typeof(int?), typeof(bool?), typeof(Action<string>)}, null)
  };
  /// <summary>
  /// Unlike edit, the callback here is Action&lt;string, Location&gt;, so the helper can hand back
  /// a Location along with the string; get_storage uses the same callback shape.
  /// </summary>
  public static BrooReflection::MethodBase[] method_create_location() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_create_location", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool), typeof(bool), typeof(System.Collections.Generic.IList<string>), typeof(int), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Location>)}, null)
  };
  /// <summary>
  /// remove_storage, force_scan, disable_storage and enable_storage share one signature: the
  /// receiver, the target Location and an Action&lt;string&gt; callback.
  /// </summary>
  public static BrooReflection::MethodBase[] method_remove_storage() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_remove_storage", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.Location), typeof(Action<string>)}, null)
  };
  public static BrooReflection::MethodBase[] method_force_scan() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_force_scan", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.Location), typeof(Action<string>)}, null)
  };
  public static BrooReflection::MethodBase[] method_disable_storage() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_disable_storage", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.Location), typeof(Action<string>)}, null)
  };
  public static BrooReflection::MethodBase[] method_enable_storage() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_enable_storage", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.Location), typeof(Action<string>)}, null)
  };
  /// <summary>
  /// Takes a FileSystemEntry instead of a Location and can pass a Location back through the
  /// two-argument callback.
  /// </summary>
  public static BrooReflection::MethodBase[] method_get_storage() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Client.brooexposure_BROKERLocations).GetMethod("method_get_storage", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Static | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Locations), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(Action<string, Zalsabex.Broker.Api.Location>)}, null)
  };
  /// <summary>
  /// This is the only lookup that targets Locations itself: an instance method SetImportLocation
  /// taking one Location. The caller must therefore supply the Locations receiver as the invocation
  /// target, not as an argument, and no callback is involved.
  /// </summary>
  public static BrooReflection::MethodBase[] method_set_import_location() => new BrooReflection::MethodBase[]
  {
    typeof(Zalsabex.Broker.Api.Locations).GetMethod("SetImportLocation", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.Instance | BrooReflection::BindingFlags.NonPublic, null, new Type[] {typeof(Zalsabex.Broker.Api.Location)}, null)
  };
  /// <summary>
  /// Adds an Action&lt;Locations&gt; bound to var_transform's Handler1 to Changed. unsubscribe
  /// builds a delegate with the same target and method, which is what lets -= remove it.
  /// </summary>
  public static void subscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.Locations)var_receiver).Changed += (Action<Zalsabex.Broker.Api.Locations>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Locations>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
  public static void unsubscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.Locations)var_receiver).Changed -= (Action<Zalsabex.Broker.Api.Locations>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Locations>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
}

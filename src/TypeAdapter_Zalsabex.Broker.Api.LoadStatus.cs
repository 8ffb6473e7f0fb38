/*
 * Exposes a LoadStatus object to the Zendazo runtime's Binding. Each getter unboxes the untyped
 * receiver to LoadStatus, reads one value and wraps it with the binding's MakeDynamic, so scripts
 * see read-only snake_case properties. Change notification is bridged by attaching the binding's
 * Handler1 to the object's Changed event and detaching it again with an equal delegate.
 */
using System;
using System.Dynamic;
using Zendazo.Runtime;
using BrooReflection = System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_LoadStatus
{
  /// <summary>
  /// Unlike the other getters, loading is not read straight from the object. It is computed by a
  /// static helper on brooexposure_BROKERLoadStatus that receives the same receiver.
  /// </summary>
  public static Value property_get_loading(Binding var_transform, object var_obj) => var_transform.MakeDynamic(Zalsabex.Client.brooexposure_BROKERLoadStatus.property_get_loading((Zalsabex.Broker.Api.LoadStatus)var_obj));
  /// <summary>
  /// Every getter casts var_obj first, so an object of another type throws InvalidCastException
  /// before MakeDynamic runs.
  /// </summary>
  public static Value property_get_sqlite_migration_offer(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).SqliteMigrationOffer);
  public static Value property_get_library_load_incompatible_reason(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).LibraryLoadIncompatibleReason);
  public static Value property_get_is_transport_loading(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsTransportLoading);
  public static Value property_get_is_startup(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsStartup);
  public static Value property_get_is_library_upgrading_database(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsLibraryUpgradingDatabase);
  public static Value property_get_is_library_loading(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsLibraryLoading);
  public static Value property_get_is_library_load_incompatible(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsLibraryLoadIncompatible);
  public static Value property_get_is_library_load_failed(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsLibraryLoadFailed);
  public static Value property_get_is_library_cleaning_database(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsLibraryCleaningDatabase);
  public static Value property_get_is_database_storage_unavailable(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsDatabaseStorageUnavailable);
  public static Value property_get_is_database_corrupt(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsDatabaseCorrupt);
  public static Value property_get_is_backup_in_progress(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.LoadStatus)var_obj).IsBackupInProgress);

  /// <summary>
  /// Handler1 is found by reflection as an instance method of Binding, public or not, with one
  /// object parameter. CreateDelegate binds it to var_transform and accepts it as
  /// Action&lt;LoadStatus&gt;, since an object parameter can take a LoadStatus. If no such method
  /// exists, GetMethod returns null and CreateDelegate throws. Subscribing twice adds two handlers,
  /// so Handler1 then runs twice per Changed.
  /// </summary>
  public static void subscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.LoadStatus)var_receiver).Changed += (Action<Zalsabex.Broker.Api.LoadStatus>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.LoadStatus>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
  /// <summary>
  /// Builds a new delegate with the same target and method as subscribe. Delegates compare equal on
  /// those two, so -= removes one handler added earlier and does nothing if none was added.
  /// </summary>
  public static void unsubscribe(Binding var_transform, object var_receiver) => ((Zalsabex.Broker.Api.LoadStatus)var_receiver).Changed -= (Action<Zalsabex.Broker.Api.LoadStatus>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.LoadStatus>), var_transform, typeof(Binding).GetMethod("Handler1", BrooReflection::BindingFlags.Public | BrooReflection::BindingFlags.NonPublic | BrooReflection::BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
}

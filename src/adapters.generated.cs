/*
 * Exposes members of client model and broker API types to the Zendazo runtime through static
 * adapter classes, one class per exposed type. Each property getter casts the untyped instance to
 * its concrete type, reads a member and wraps the result with binding.MakeDynamic. Each setter
 * converts an incoming Value with binding.CoerceValue, casts it to the target type and assigns it.
 * Each method entry returns a one-element MethodBase array found by reflection, matched on name,
 * binding flags and exact parameter types. Some entries read nothing from the instance type itself
 * and instead route through static helpers on other classes, such as the
 * brooexposure_BROKERPerformer calls.
 */
using System;
using Zendazo.Runtime;
using System.Reflection;
/// <summary>
/// Adapter for WorkDetail: three read-only properties and two methods, all taken from members whose
/// names carry a property_ or method_ prefix on the model itself. The instance argument must be a
/// WorkDetail, or the cast throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkDetail
{
  /// <summary>
  /// Reads the model's property_is_loaded member as is. There is no matching setter, so the runtime
  /// can read this value through this adapter but cannot assign it.
  /// </summary>
  public static Value property_get_is_loaded(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.WorkDetail)instance).property_is_loaded);}
  public static Value property_get_deleted(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.WorkDetail)instance).property_deleted);}
  public static Value property_get_work(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.WorkDetail)instance).property_work);}
  /// <summary>
  /// The empty parameter type array matches only a parameterless method_discard.
  /// BindingFlags.Instance combined with both Public and NonPublic lets a non-public method be
  /// found. If no method matches, GetMethod returns null and that null is what sits in the array.
  /// </summary>
  public static MethodBase[] method_discard() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.WorkDetail).GetMethod("method_discard", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { }, null); return ms; }
  /// <summary>
  /// Lookup is by exact signature, in this order: a WorkBase, then an Action taking two strings,
  /// then an Action taking a WorkBase. If these parameters change on the model and this type array
  /// does not, the lookup finds nothing.
  /// </summary>
  public static MethodBase[] method_load() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.WorkDetail).GetMethod("method_load", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.WorkBase), typeof(global::System.Action<System.String, System.String>), typeof(global::System.Action<Zalsabex.Broker.Api.WorkBase>) }, null); return ms; }
}
/// <summary>
/// Adapter for the broker Work type. Its method is not looked up on Work itself but on the static
/// class brooexposure_BROKERWork, which takes the Work as its first parameter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Work
{
  public static Value property_get_source_work_ids(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Work)instance).SourceWorkIds);}
  public static Value property_get_parts(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Work)instance).Parts);}
  /// <summary>
  /// Unlike its neighbours, this getter casts to WorkLite, so IsExportSupported is read through
  /// that type. The instance must therefore also be convertible to WorkLite.
  /// </summary>
  public static Value property_get_is_export_supported(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.WorkLite)instance).IsExportSupported);}
  public static Value property_get_is_available(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Work)instance).IsAvailable);}
  public static Value property_get_external_work_id(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Work)instance).ExternalWorkId);}
  /// <summary>
  /// BindingFlags.Static is used instead of Instance because the target is a static method. Its
  /// first parameter is the Work and its second is a callback taking a
  /// LocalizedDescriptionContainer.
  /// </summary>
  public static MethodBase[] method_get_localized_description() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERWork).GetMethod("method_get_localized_description", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Work), typeof(global::System.Action<Zalsabex.Broker.Api.LocalizedDescriptionContainer>) }, null); return ms; }
}
/// <summary>
/// Adapter for PerformerDetail. Unlike the WorkDetail adapter, two of its properties are writable,
/// and it exposes an extra method that takes a handler.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerDetail
{
  public static Value property_get_is_loaded(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.PerformerDetail)instance).property_is_loaded);}
  public static Value property_get_deleted(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.PerformerDetail)instance).property_deleted);}
  public static Value property_get_performer(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.PerformerDetail)instance).property_performer);}
  public static Value property_get_date_order_mode(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.PerformerDetail)instance).property_date_order_mode);}
  public static Value property_get_albums_direction(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Client.Models.PerformerDetail)instance).property_albums_direction);}
  /// <summary>
  /// Setter for the date ordering mode. CoerceValue converts the incoming Value towards
  /// AlbumDatePreference, and the result is cast to that enum before being stored in
  /// property_date_order_mode.
  /// </summary>
  public static void property_set_date_order_mode(Binding binding, object instance, Value argument) { ((global::Zalsabex.Client.Models.PerformerDetail)instance).property_date_order_mode = (global::Zalsabex.Broker.Api.AlbumDatePreference) binding.CoerceValue(argument,typeof(global::Zalsabex.Broker.Api.AlbumDatePreference));}
  /// <summary>
  /// Same pattern as the date mode setter, with OrderingDirection as the target type.
  /// </summary>
  public static void property_set_albums_direction(Binding binding, object instance, Value argument) { ((global::Zalsabex.Client.Models.PerformerDetail)instance).property_albums_direction = (global::Zalsabex.Broker.Api.OrderingDirection) binding.CoerceValue(argument,typeof(global::Zalsabex.Broker.Api.OrderingDirection));}
  public static MethodBase[] method_discard() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.PerformerDetail).GetMethod("method_discard", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { }, null); return ms; }
  /// <summary>
  /// Mirrors the WorkDetail load lookup, with PerformerBase in place of WorkBase, both as the first
  /// parameter and as the last callback's type argument.
  /// </summary>
  public static MethodBase[] method_load() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.PerformerDetail).GetMethod("method_load", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.PerformerBase), typeof(global::System.Action<System.String, System.String>), typeof(global::System.Action<Zalsabex.Broker.Api.PerformerBase>) }, null); return ms; }
  /// <summary>
  /// Matches only an overload taking a single parameterless System.Action.
  /// </summary>
  public static MethodBase[] method_register_lazy_handler() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.PerformerDetail).GetMethod("method_register_lazy_handler", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(global::System.Action) }, null); return ms; }
}
/// <summary>
/// Adapter for the broker Performer type, the largest here. Four getters go through static helpers
/// on brooexposure_BROKERPerformer rather than reading a Performer member. It also has subscribe
/// and unsubscribe hooks that receive the binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Performer
{
  /// <summary>
  /// The instance is cast to Performer and handed to a static helper, and whatever that helper
  /// returns is what MakeDynamic wraps. The min year, image and id getters below follow the same
  /// route.
  /// </summary>
  public static Value property_get_max_year_active(Binding binding, object instance) { return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.property_get_max_year_active((global::Zalsabex.Broker.Api.Performer)instance));}
  public static Value property_get_min_year_active(Binding binding, object instance) { return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.property_get_min_year_active((global::Zalsabex.Broker.Api.Performer)instance));}
  public static Value property_get_all_highres_images(Binding binding, object instance) { return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.property_get_all_highres_images((global::Zalsabex.Broker.Api.Performer)instance));}
  public static Value property_get_zalsabex_performer_id(Binding binding, object instance) { return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.property_get_zalsabex_performer_id((global::Zalsabex.Broker.Api.Performer)instance));}
  /// <summary>
  /// Reads Type through PerformerLite rather than Performer, so the instance must be convertible to
  /// PerformerLite.
  /// </summary>
  public static Value property_get_type(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerLite)instance).Type);}
  /// <summary>
  /// From here to the biography getter, each getter reads one Performer property directly and
  /// passes its value unchanged to MakeDynamic.
  /// </summary>
  public static Value property_get_studied_with(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).StudiedWith);}
  public static Value property_get_similar_to(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).SimilarTo);}
  public static Value property_get_sibling_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).SiblingOf);}
  public static Value property_get_relative_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).RelativeOf);}
  public static Value property_get_related_urls(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).RelatedUrls);}
  public static Value property_get_periods(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Periods);}
  public static Value property_get_parent_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).ParentOf);}
  public static Value property_get_metadata_genres(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).MetadataGenres);}
  public static Value property_get_members(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Members);}
  public static Value property_get_member_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).MemberOf);}
  public static Value property_get_married_to(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).MarriedTo);}
  public static Value property_get_local_genres(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).LocalGenres);}
  public static Value property_get_is_available(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).IsAvailable);}
  public static Value property_get_is_associated_with(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).IsAssociatedWith);}
  public static Value property_get_influenced(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Influenced);}
  public static Value property_get_grandparent_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).GrandparentOf);}
  public static Value property_get_grandchild_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).GrandchildOf);}
  public static Value property_get_genres(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Genres);}
  public static Value property_get_founders(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Founders);}
  public static Value property_get_founded(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Founded);}
  public static Value property_get_followed(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Followed);}
  public static Value property_get_external_performer_id(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).ExternalPerformerId);}
  public static Value property_get_edit_genres(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).EditGenres);}
  public static Value property_get_country(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Country);}
  public static Value property_get_conductors(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Conductors);}
  public static Value property_get_conducted(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Conducted);}
  public static Value property_get_composer_similar_to(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).ComposerSimilarTo);}
  public static Value property_get_collaborator_with(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).CollaboratorWith);}
  public static Value property_get_classical_biography(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).ClassicalBiography);}
  public static Value property_get_child_of(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).ChildOf);}
  /// <summary>
  /// The exposed name differs from the member: catalog_numbering_systems reads
  /// CatalogNumberingSystemNames. Renaming either side must therefore be carried over here by hand.
  /// </summary>
  public static Value property_get_catalog_numbering_systems(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).CatalogNumberingSystemNames);}
  public static Value property_get_biography(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).Biography);}
  public static Value property_get_also_performed_as(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Performer)instance).AlsoPerformedAs);}
  /// <summary>
  /// Static lookup on brooexposure_BROKERPerformer, with the same shape as the Work description
  /// lookup: a Performer followed by a callback taking a LocalizedDescriptionContainer.
  /// </summary>
  public static MethodBase[] method_get_localized_biography() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer).GetMethod("method_get_localized_biography", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Performer), typeof(global::System.Action<Zalsabex.Broker.Api.LocalizedDescriptionContainer>) }, null); return ms; }
  /// <summary>
  /// Takes the Performer plus a string argument. method_delete_image below has the identical
  /// parameter list, so the two lookups differ only by method name.
  /// </summary>
  public static MethodBase[] method_set_main_image() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer).GetMethod("method_set_main_image", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Performer), typeof(System.String) }, null); return ms; }
  public static MethodBase[] method_delete_image() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERPerformer).GetMethod("method_delete_image", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Performer), typeof(System.String) }, null); return ms; }
  /// <summary>
  /// The exposed name method_discard maps to Performer's own instance method Destroy, not to a
  /// method called method_discard. Only the parameterless overload of Destroy matches.
  /// </summary>
  public static MethodBase[] method_discard() { var ms = new MethodBase[1]; ms[0] = typeof(global::Zalsabex.Broker.Api.Performer).GetMethod("Destroy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { }, null); return ms; }
  /// <summary>
  /// Forwards the cast instance and the binding's _cx field to the static Subscribe helper.
  /// unsubscribe below passes the same pair to Unsubscribe, so both helpers receive the same object
  /// for a given binding.
  /// </summary>
  public static void subscribe(Binding binding, object instance) { global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.Subscribe((global::Zalsabex.Broker.Api.Performer)instance, binding._cx);  }
  public static void unsubscribe(Binding binding, object instance) { global::Zalsabex.Client.Models.brooexposure_BROKERPerformer.Unsubscribe((global::Zalsabex.Broker.Api.Performer)instance, binding._cx);  }
}
/// <summary>
/// Adapter for Biography: both of its properties are strings, and each can be both read and
/// written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Biography
{
  public static Value property_get_text(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Biography)instance).Text);}
  public static Value property_get_author(Binding binding, object instance) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Biography)instance).Author);}
  /// <summary>
  /// CoerceValue converts the incoming Value towards System.String, and the cast result is stored
  /// in Text. The author setter below does the same for Author.
  /// </summary>
  public static void property_set_text(Binding binding, object instance, Value argument) { ((global::Zalsabex.Broker.Api.Biography)instance).Text = (System.String) binding.CoerceValue(argument,typeof(System.String));}
  public static void property_set_author(Binding binding, object instance, Value argument) { ((global::Zalsabex.Broker.Api.Biography)instance).Author = (System.String) binding.CoerceValue(argument,typeof(System.String));}
}

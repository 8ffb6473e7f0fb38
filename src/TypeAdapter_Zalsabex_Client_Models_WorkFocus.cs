/*
 * Exposes a WorkFocus instance to the Zendazo runtime through static entry points that each
 * receive the target as a plain object and cast it back to WorkFocus. Property getters read one
 * member and pass it, boxed, to Binding.MakeDynamic to build a runtime Value. Property setters run
 * the incoming Value through Binding.CoerceValue for the member's declared type, then assign the
 * result. Method entries invoke nothing themselves: each returns a one-element MethodBase array
 * found by reflection on WorkFocus, by name and exact parameter types. No state is kept between
 * calls, so the entry points have no required order.
 */
using System;
using System.Dynamic;
using Zendazo.Runtime;
using ArgumentException = System.ArgumentException;
using Boolean = System.Boolean;
using Byte = System.Byte;
using Char = System.Char;
using Decimal = System.Decimal;
using Double = System.Double;
using Exception = System.Exception;
using FormatException = System.FormatException;
using Int32 = System.Int32;
using IntPtr = System.IntPtr;
using InvalidOperationException = System.InvalidOperationException;
using MemberInfo = System.Reflection.MemberInfo;
using MethodBase = System.Reflection.MethodBase;
using MethodInfo = System.Reflection.MethodInfo;
using Object = System.Object;
using OverflowException = System.OverflowException;
using SByte = System.SByte;
using Single = System.Single;
using StringComparer = System.StringComparer;
using System.Reflection;
using BindingFlags = System.Reflection.BindingFlags;

/// <summary>
/// Declares no fields. Every member is static and works only on the Binding and target passed to
/// it, so nothing here depends on earlier calls.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkFocus {
  /// <summary>
  /// Every getter follows this shape. The cast throws InvalidCastException when target__ is not a
  /// WorkFocus. The value is boxed to object so that MakeDynamic is called the same way whatever
  /// the member's type. jump_type has no setter in this adapter, so the runtime can read it but not
  /// assign it.
  /// </summary>
  public static Value property_get_jump_type(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_jump_type);
  }

  /// <summary>
  /// The five work_*_filter getters each pair with a setter further down that coerces to String, so
  /// these filters round-trip through the runtime as strings.
  /// </summary>
  public static Value property_get_work_instrumentation_filter(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_work_instrumentation_filter);
  }

  public static Value property_get_work_form_filter(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_work_form_filter);
  }

  public static Value property_get_work_period_filter(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_work_period_filter);
  }

  public static Value property_get_work_composer_filter(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_work_composer_filter);
  }

  public static Value property_get_work_title_filter(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_work_title_filter);
  }

  /// <summary>
  /// numbering_system, order and direction are likewise plain strings on both the get and set side.
  /// The adapter checks no allowed values, so any string that CoerceValue yields is stored as is.
  /// </summary>
  public static Value property_get_numbering_system(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_numbering_system);
  }

  public static Value property_get_order(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_order);
  }

  /// <summary>
  /// The value read here is whatever type the member holds. The matching setter coerces to
  /// Zalsabex.Broker.Api.AlbumDatePreference, so an assigned value must be convertible to that
  /// type.
  /// </summary>
  public static Value property_get_date_order_mode(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_date_order_mode);
  }

  /// <summary>
  /// order_composers_by_last_name and order_by_last_name are two separate Boolean members. Each has
  /// its own getter and setter, and setting one does not touch the other here.
  /// </summary>
  public static Value property_get_order_composers_by_last_name(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_order_composers_by_last_name);
  }

  public static Value property_get_order_by_last_name(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_order_by_last_name);
  }

  public static Value property_get_direction(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_direction);
  }

  /// <summary>
  /// composer_mode, period_mode, instrumentation_mode and form_mode all share one setter type,
  /// Zalsabex.Broker.Api.CriteriaMode, so the same coerced values are valid for all four.
  /// </summary>
  public static Value property_get_composer_mode(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_composer_mode);
  }

  public static Value property_get_period_mode(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_period_mode);
  }

  public static Value property_get_instrumentation_mode(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_instrumentation_mode);
  }

  public static Value property_get_form_mode(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_form_mode);
  }

  /// <summary>
  /// All eight *_count getters, from location_count through performance_count, have no setter in
  /// this adapter, so the runtime sees them as read-only values.
  /// </summary>
  public static Value property_get_location_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_location_count);
  }

  public static Value property_get_composer_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_composer_count);
  }

  public static Value property_get_tag_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_tag_count);
  }

  public static Value property_get_genre_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_genre_count);
  }

  public static Value property_get_period_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_period_count);
  }

  public static Value property_get_instrumentation_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_instrumentation_count);
  }

  public static Value property_get_form_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_form_count);
  }

  /// <summary>
  /// performance_count is the only count with no add_, remove_ or clear_ method entry below. The
  /// other seven counts line up with location, composer, tag, genre, period, instrumentation and
  /// form entries.
  /// </summary>
  public static Value property_get_performance_count(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_performance_count);
  }

  /// <summary>
  /// bans is read-only here as well: no property_set_bans exists, so the runtime cannot assign it
  /// through this adapter.
  /// </summary>
  public static Value property_get_bans(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_bans);
  }

  /// <summary>
  /// classical and favorites are the only Boolean members besides the two last-name flags. Both can
  /// also be written through the Boolean setters further down.
  /// </summary>
  public static Value property_get_classical(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_classical);
  }

  public static Value property_get_favorites(Binding binding__, object target__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    return binding__.MakeDynamic((object)obj__.property_favorites);
  }

  /// <summary>
  /// Every setter follows this shape. The value is coerced first and assigned only after the cast
  /// succeeds. If CoerceValue throws, or its result is not of the target type, the cast or the
  /// coercion throws before assignment, so the member keeps its previous value.
  /// </summary>
  public static void property_set_work_instrumentation_filter(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    // The intermediate (object) cast makes the conversion a runtime type check on whatever
    // CoerceValue returns. For String, a null result passes the cast, so null is stored in the
    // filter.
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_work_instrumentation_filter = coerced__;
  }

  public static void property_set_work_form_filter(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_work_form_filter = coerced__;
  }

  public static void property_set_work_period_filter(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_work_period_filter = coerced__;
  }

  public static void property_set_work_composer_filter(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_work_composer_filter = coerced__;
  }

  public static void property_set_work_title_filter(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_work_title_filter = coerced__;
  }

  public static void property_set_numbering_system(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_numbering_system = coerced__;
  }

  public static void property_set_order(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_order = coerced__;
  }

  public static void property_set_date_order_mode(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    // The cast succeeds only when CoerceValue returns an object of AlbumDatePreference, so the
    // coercion step must produce exactly that type from the incoming Value.
    var coerced__ = (Zalsabex.Broker.Api.AlbumDatePreference)(object)binding__.CoerceValue(newValue__, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    obj__.property_date_order_mode = coerced__;
  }

  public static void property_set_order_composers_by_last_name(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    // System.Boolean is a value type, so this cast unboxes. A null result throws
    // NullReferenceException, and a boxed value of any other type throws InvalidCastException. In
    // both cases the member is left unchanged.
    var coerced__ = (System.Boolean)(object)binding__.CoerceValue(newValue__, typeof(System.Boolean));
    obj__.property_order_composers_by_last_name = coerced__;
  }

  public static void property_set_order_by_last_name(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.Boolean)(object)binding__.CoerceValue(newValue__, typeof(System.Boolean));
    obj__.property_order_by_last_name = coerced__;
  }

  public static void property_set_direction(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.String)(object)binding__.CoerceValue(newValue__, typeof(System.String));
    obj__.property_direction = coerced__;
  }

  public static void property_set_composer_mode(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    // This cast has the same rule for CriteriaMode, shared by the composer, period,
    // instrumentation and form mode setters below.
    var coerced__ = (Zalsabex.Broker.Api.CriteriaMode)(object)binding__.CoerceValue(newValue__, typeof(Zalsabex.Broker.Api.CriteriaMode));
    obj__.property_composer_mode = coerced__;
  }

  public static void property_set_period_mode(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (Zalsabex.Broker.Api.CriteriaMode)(object)binding__.CoerceValue(newValue__, typeof(Zalsabex.Broker.Api.CriteriaMode));
    obj__.property_period_mode = coerced__;
  }

  public static void property_set_instrumentation_mode(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (Zalsabex.Broker.Api.CriteriaMode)(object)binding__.CoerceValue(newValue__, typeof(Zalsabex.Broker.Api.CriteriaMode));
    obj__.property_instrumentation_mode = coerced__;
  }

  public static void property_set_form_mode(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (Zalsabex.Broker.Api.CriteriaMode)(object)binding__.CoerceValue(newValue__, typeof(Zalsabex.Broker.Api.CriteriaMode));
    obj__.property_form_mode = coerced__;
  }

  /// <summary>
  /// classical and favorites take the same Boolean unboxing path as the last-name flags, with the
  /// same exceptions on a null or wrong-typed coerced value.
  /// </summary>
  public static void property_set_classical(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.Boolean)(object)binding__.CoerceValue(newValue__, typeof(System.Boolean));
    obj__.property_classical = coerced__;
  }

  public static void property_set_favorites(Binding binding__, object target__, Value newValue__) {
    var obj__ = (Zalsabex.Client.Models.WorkFocus)target__;
    var coerced__ = (System.Boolean)(object)binding__.CoerceValue(newValue__, typeof(System.Boolean));
    obj__.property_favorites = coerced__;
  }

  /// <summary>
  /// method_get_genre and constmethod_get_genre both look up the name constmethod_get_genre with a
  /// String parameter, so both entries resolve to the same MethodInfo. The same is true of every
  /// method_get_X and constmethod_get_X pair below.
  /// </summary>
  public static MethodBase[] method_get_genre() {
    // With a null binder and an exact Type[], only an overload whose parameter types match exactly
    // is found. Instance excludes static methods, and NonPublic lets private and internal members
    // match. If nothing matches, GetMethod returns null and the array holds one null element
    // rather than being empty.
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_genre", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] constmethod_get_genre() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_genre", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  /// <summary>
  /// Tag lookups use Zalsabex.Broker.Api.TagLite as the parameter type, unlike genre, period,
  /// instrumentation and form, which take String.
  /// </summary>
  public static MethodBase[] method_get_tag() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_tag", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null) };
  }

  public static MethodBase[] constmethod_get_tag() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_tag", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null) };
  }

  public static MethodBase[] method_get_period() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] constmethod_get_period() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_get_instrumentation() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_instrumentation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] constmethod_get_instrumentation() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_instrumentation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_get_form() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_form", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] constmethod_get_form() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_form", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  /// <summary>
  /// Composer lookups take Zalsabex.Broker.Api.PerformerLite. The add and remove composer entries
  /// below use the same type, so all three resolve against one parameter signature.
  /// </summary>
  public static MethodBase[] method_get_composer() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_composer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null) };
  }

  public static MethodBase[] constmethod_get_composer() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_composer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null) };
  }

  /// <summary>
  /// Location lookups take Zalsabex.Broker.Api.Location. That same type is used by
  /// method_add_location and method_remove_location.
  /// </summary>
  public static MethodBase[] method_get_location() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null) };
  }

  public static MethodBase[] constmethod_get_location() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("constmethod_get_location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null) };
  }

  /// <summary>
  /// Each add_ and remove_ entry names itself as the target method and uses the parameter type of
  /// its get_ counterpart. For example, method_remove_location and method_add_location both take
  /// Location.
  /// </summary>
  public static MethodBase[] method_remove_location() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null) };
  }

  public static MethodBase[] method_remove_composer() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_composer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null) };
  }

  public static MethodBase[] method_add_location() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null) };
  }

  public static MethodBase[] method_add_composer() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_composer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null) };
  }

  public static MethodBase[] method_remove_tag() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_tag", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null) };
  }

  /// <summary>
  /// The genre, period, instrumentation and form add and remove entries all take a single String,
  /// matching their get entries.
  /// </summary>
  public static MethodBase[] method_remove_genre() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_genre", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_remove_period() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_remove_instrumentation() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_instrumentation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_remove_form() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_remove_form", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_add_genre() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_genre", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  /// <summary>
  /// method_add_tag mirrors method_remove_tag with a TagLite parameter. It resolves only if
  /// WorkFocus has an instance method of that exact signature.
  /// </summary>
  public static MethodBase[] method_add_tag() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_tag", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null) };
  }

  public static MethodBase[] method_add_period() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_add_instrumentation() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_instrumentation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  public static MethodBase[] method_add_form() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_add_form", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null) };
  }

  /// <summary>
  /// An empty Type[] matches only a parameterless overload named method_clear_locations. An
  /// overload that takes arguments would not be returned. The same applies to the other clear_
  /// entries.
  /// </summary>
  public static MethodBase[] method_clear_locations() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_locations", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  public static MethodBase[] method_clear_composers() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_composers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  public static MethodBase[] method_clear_tags() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_tags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  public static MethodBase[] method_clear_genres() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  public static MethodBase[] method_clear_periods() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_periods", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  public static MethodBase[] method_clear_instrumentations() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_instrumentations", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  /// <summary>
  /// clear_forms completes seven clear_ entries, one for each collection that also has add_ and
  /// remove_ entries. There is none for performances.
  /// </summary>
  public static MethodBase[] method_clear_forms() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clear_forms", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

  /// <summary>
  /// The bookmark save takes a callback of Action&lt;ZendazoMap&gt; rather than returning a map. The
  /// parameter type must match exactly, because a different delegate type makes the lookup return
  /// null.
  /// </summary>
  public static MethodBase[] method_save_for_bookmark() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_save_for_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Action<Zendazo.Runtime.ZendazoMap>) }, null) };
  }

  /// <summary>
  /// method_clone is looked up as a parameterless instance method. Like every entry here, each call
  /// repeats the reflection lookup and allocates a new one-element array; nothing is cached between
  /// calls.
  /// </summary>
  public static MethodBase[] method_clone() {
    return new MethodBase[] { typeof(Zalsabex.Client.Models.WorkFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
  }

}

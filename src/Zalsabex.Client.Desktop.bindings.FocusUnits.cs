/// <summary>
/// Exposes client focus-unit models and tag records to the Zendazo runtime through one static
/// adapter class per exposed type. Getters cast the incoming object to the model type, read a
/// member or call a subscript or static helper, and wrap the result with binding.MakeDynamic.
/// Setters first convert the runtime Value with binding.CoerceValue to the exact property type,
/// then assign it. Method entries return a one-element MethodBase array found by reflection rather
/// than invoking anything. subscribe and unsubscribe attach and detach the binding's Handler1 on a
/// model's Changed event, so each subscribe pairs with an unsubscribe for the same binding and
/// object.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FileFormatsFocusUnit {
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value argument0) {
		// The argument is coerced to a nullable FileFormat before the subscript runs, so the
		// subscript can receive either a format or no value; whatever it returns is passed to
		// MakeDynamic unchanged.
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.FileFormatsFocusUnit).subscript_get((System.Nullable<Zalsabex.Broker.Api.FileFormat>) binding.CoerceValue(argument0, typeof(System.Nullable<Zalsabex.Broker.Api.FileFormat>))));
	}
}
/// <summary>
/// Adapter for the closed generic SetFocusUnit&lt;FileFormat&gt;; because typeof and every
/// parameter-type array name FileFormat, the String and Int32 closings further down need their own
/// copies of these same members.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_FileFormat_l {
	public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding binding, System.Object obj) {
		// Hands property_list straight to MakeDynamic; this adapter does not copy, sort or convert
		// the elements itself.
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.FileFormat>).property_list);
	}
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.FileFormat>).property_count);
	}
	/// <summary>
	/// Returns the method instead of calling it: the single slot holds the instance method
	/// method_add found among public and non-public members with exactly one FileFormat parameter.
	/// If no method matches that name and signature, GetMethod returns null and the slot holds
	/// null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.FileFormat>).GetMethod("method_add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.FileFormat)}, null);
		return methods;
	}
	/// <summary>
	/// Same lookup as method_add but for method_toggle; note the parameter here is plain
	/// FileFormat, not the nullable FileFormat that the FileFormatsFocusUnit subscript takes.
	/// </summary>
	public static System.Reflection.MethodBase[] method_toggle() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.FileFormat>).GetMethod("method_toggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.FileFormat)}, null);
		return methods;
	}
	/// <summary>
	/// Same single-entry lookup for method_remove, with the parameter type again fixed to
	/// FileFormat.
	/// </summary>
	public static System.Reflection.MethodBase[] method_remove() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.FileFormat>).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.FileFormat)}, null);
		return methods;
	}
}
/// <summary>
/// Channel layouts are keyed by string, so unlike the format, bit-depth and sample-rate subscripts
/// the argument is coerced to String rather than to a nullable value type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ChannelLayoutFocusUnit {
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value argument0) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.ChannelLayoutFocusUnit).subscript_get((System.String) binding.CoerceValue(argument0, typeof(System.String))));
	}
}
/// <summary>
/// String closing of SetFocusUnit; the members match the FileFormat adapter except that every type
/// argument and lookup parameter is System.String.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_System_String_l {
	public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<System.String>).property_list);
	}
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<System.String>).property_count);
	}
	/// <summary>
	/// The type array must match exactly, so only a method_add taking one string is found; an
	/// overload with any other parameter type is not returned.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.String>).GetMethod("method_add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.String)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_toggle() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.String>).GetMethod("method_toggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.String)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_remove() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.String>).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.String)}, null);
		return methods;
	}
}
/// <summary>
/// Bits per sample and sample rates both take nullable Int32 keys; the two adapters differ only in
/// the model class the object is cast to.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_BitsPerSampleFocusUnit {
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value argument0) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.BitsPerSampleFocusUnit).subscript_get((System.Nullable<System.Int32>) binding.CoerceValue(argument0, typeof(System.Nullable<System.Int32>))));
	}
}
public static class TypeAdapter_Zalsabex_Client_Models_SampleRatesFocusUnit {
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value argument0) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SampleRatesFocusUnit).subscript_get((System.Nullable<System.Int32>) binding.CoerceValue(argument0, typeof(System.Nullable<System.Int32>))));
	}
}
/// <summary>
/// Int32 closing of SetFocusUnit; its lookups pass typeof(int), so methods declared on
/// SetFocusUnit&lt;T&gt; are resolved with T bound to Int32.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_System_Int32_l {
	public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<System.Int32>).property_list);
	}
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.SetFocusUnit<System.Int32>).property_count);
	}
	/// <summary>
	/// The parameter type listed is Int32 itself, so a value coerced for the nullable-int
	/// subscripts above is a different type from what this method expects.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.Int32>).GetMethod("method_add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Int32)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_toggle() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.Int32>).GetMethod("method_toggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Int32)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_remove() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.SetFocusUnit<System.Int32>).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Int32)}, null);
		return methods;
	}
}
/// <summary>
/// Range unit over nullable ints: Min and Max are read and written directly on the instance, while
/// has_min and has_max come from static helpers on brooexposure_IntRangeFocusUnit.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_IntRangeFocusUnit {
	public static Zendazo.Runtime.Value property_get_has_max(Zendazo.Runtime.Binding binding, System.Object obj) {
		// Uses a direct cast, not as, so an object of another type throws InvalidCastException
		// here instead of reaching the helper as null.
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_IntRangeFocusUnit.property_get_has_max((Zalsabex.Client.Models.IntRangeFocusUnit) obj));
	}
	public static Zendazo.Runtime.Value property_get_has_min(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_IntRangeFocusUnit.property_get_has_min((Zalsabex.Client.Models.IntRangeFocusUnit) obj));
	}
	public static Zendazo.Runtime.Value property_get_min(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.IntRangeFocusUnit).Min);
	}
	public static Zendazo.Runtime.Value property_get_max(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.IntRangeFocusUnit).Max);
	}
	/// <summary>
	/// The property type is nullable Int32, so the coerced value may be either an int or null, and
	/// assigning null is a valid way to clear this bound.
	/// </summary>
	public static void property_set_min(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.IntRangeFocusUnit).Min = (System.Nullable<System.Int32>) binding.CoerceValue(value, typeof(System.Nullable<System.Int32>));
	}
	public static void property_set_max(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.IntRangeFocusUnit).Max = (System.Nullable<System.Int32>) binding.CoerceValue(value, typeof(System.Nullable<System.Int32>));
	}
}
/// <summary>
/// Single-value int unit whose Value is both readable and writable from the runtime.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_IntFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.IntFocusUnit).Value);
	}
	/// <summary>
	/// Value is a plain Int32, so the coerced result must unbox to an int; unboxing a null
	/// reference to Int32 throws NullReferenceException rather than storing zero.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.IntFocusUnit).Value = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
	}
}
/// <summary>
/// Despite the class name ImportDateFocusUnit, every member here casts obj to DateFocusUnit and
/// reads or writes that class's Min and Max, both of type NullDate.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ImportDateFocusUnit {
	public static Zendazo.Runtime.Value property_get_min(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.DateFocusUnit).Min);
	}
	public static Zendazo.Runtime.Value property_get_max(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.DateFocusUnit).Max);
	}
	/// <summary>
	/// Coerces the runtime value to NullDate before assignment; any conversion from script dates
	/// happens inside CoerceValue, not in this adapter.
	/// </summary>
	public static void property_set_min(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.DateFocusUnit).Min = (Zalsabex.NullDate) binding.CoerceValue(value, typeof(Zalsabex.NullDate));
	}
	public static void property_set_max(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.DateFocusUnit).Max = (Zalsabex.NullDate) binding.CoerceValue(value, typeof(Zalsabex.NullDate));
	}
}
/// <summary>
/// These date operations live as static methods on brooexposure_DateFocusUnit that take the
/// DateFocusUnit as their first parameter, so the lookups use BindingFlags.Static and list that
/// type first in each signature.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DateFocusUnit {
	public static System.Reflection.MethodBase[] method_set_year() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		// Matches method_set_year(DateFocusUnit, int); the year is a plain int, while set_min and
		// set_max below take a NullDate as their second parameter.
		methods[0] = typeof(Zalsabex.Client.Models.brooexposure_DateFocusUnit).GetMethod("method_set_year", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.DateFocusUnit), typeof(System.Int32)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_set_max() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.brooexposure_DateFocusUnit).GetMethod("method_set_max", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.DateFocusUnit), typeof(Zalsabex.NullDate)}, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_set_min() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.brooexposure_DateFocusUnit).GetMethod("method_set_min", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.DateFocusUnit), typeof(Zalsabex.NullDate)}, null);
		return methods;
	}
}
/// <summary>
/// Year bounds are non-nullable ints, unlike the nullable bounds of IntRangeFocusUnit, so both
/// setters coerce to Int32 and cannot clear a bound with null.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_YearFocusUnit {
	public static Zendazo.Runtime.Value property_get_min(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.YearFocusUnit).Min);
	}
	public static Zendazo.Runtime.Value property_get_max(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.YearFocusUnit).Max);
	}
	public static void property_set_min(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.YearFocusUnit).Min = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
	}
	public static void property_set_max(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.YearFocusUnit).Max = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
	}
}
/// <summary>
/// Performer, genre, location and tag units expose Value read-only: only a getter is adapted for
/// them, unlike IntFocusUnit and StringFocusUnit which also have property_set_value.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerLiteFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.PerformerLiteFocusUnit).Value);
	}
}
public static class TypeAdapter_Zalsabex_Client_Models_GenreLiteFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.GenreLiteFocusUnit).Value);
	}
}
public static class TypeAdapter_Zalsabex_Client_Models_LocationFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.LocationFocusUnit).Value);
	}
}
public static class TypeAdapter_Zalsabex_Client_Models_StringFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.StringFocusUnit).Value);
	}
	/// <summary>
	/// StringFocusUnit is the only string-valued unit here whose Value can be written; the runtime
	/// value is coerced to String first.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.StringFocusUnit).Value = (System.String) binding.CoerceValue(value, typeof(System.String));
	}
}
public static class TypeAdapter_Zalsabex_Client_Models_TagFocusUnit {
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.TagFocusUnit).Value);
	}
}
/// <summary>
/// Members shared by every focus unit: most are read through the cast instance, is_set goes through
/// a static helper, and Invert and Clear are exposed by reflection.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FocusUnit {
	public static Zendazo.Runtime.Value property_get_is_set(Zendazo.Runtime.Binding binding, System.Object obj) {
		// is_set comes from brooexposure_FocusUnit.property_get_is_set with a direct cast, while
		// is_empty reads IsEmpty on the instance; the two come from different members and neither
		// is derived from the other here.
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_FocusUnit.property_get_is_set((Zalsabex.Client.Models.FocusUnit) obj));
	}
	public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.FocusUnit).Type);
	}
	/// <summary>
	/// PlusMinus is a String on the model and is both readable and writable; the setter below
	/// coerces the runtime value to String.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_plus_minus(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.FocusUnit).PlusMinus);
	}
	public static Zendazo.Runtime.Value property_get_is_empty(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.FocusUnit).IsEmpty);
	}
	public static Zendazo.Runtime.Value property_get_can_toggle(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Client.Models.FocusUnit).CanToggle);
	}
	public static void property_set_plus_minus(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.FocusUnit).PlusMinus = (System.String) binding.CoerceValue(value, typeof(System.String));
	}
	/// <summary>
	/// CanToggle is writable from the runtime after coercion to Boolean; Type and IsEmpty have
	/// getters only.
	/// </summary>
	public static void property_set_can_toggle(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value) {
		(obj as Zalsabex.Client.Models.FocusUnit).CanToggle = (System.Boolean) binding.CoerceValue(value, typeof(System.Boolean));
	}
	public static System.Reflection.MethodBase[] method_invert() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		// Invert and Clear are looked up by their C# names with an empty parameter-type array, so
		// only a parameterless overload matches.
		methods[0] = typeof(Zalsabex.Client.Models.FocusUnit).GetMethod("Invert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methods;
	}
	public static System.Reflection.MethodBase[] method_clear() {
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[0] = typeof(Zalsabex.Client.Models.FocusUnit).GetMethod("Clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methods;
	}
	/// <summary>
	/// Builds a Base.Callback&lt;FocusUnit&gt; delegate whose target is this binding and whose
	/// method is Binding.Handler1, matched by its single object parameter; each raise of Changed
	/// then calls Handler1 on that binding.
	/// </summary>
	public static void subscribe(Zendazo.Runtime.Binding binding, System.Object obj) {
		(obj as Zalsabex.Client.Models.FocusUnit).Changed += (Base.Callback<Zalsabex.Client.Models.FocusUnit>) System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.FocusUnit>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Object)}, null));
	}
	/// <summary>
	/// A new delegate is built rather than reusing the one from subscribe; delegates compare equal
	/// when target and method match, so this one equals the delegate subscribe attached for the
	/// same binding and can be matched for removal.
	/// </summary>
	public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object obj) {
		(obj as Zalsabex.Client.Models.FocusUnit).Changed -= (Base.Callback<Zalsabex.Client.Models.FocusUnit>) System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.FocusUnit>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Object)}, null));
	}
}
/// <summary>
/// Read-only view of TagLite: seven properties are exposed to the runtime, none with a setter, plus
/// change subscription.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TagLite {
	public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).Type);
	}
	public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).Tags);
	}
	public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).SortKey);
	}
	public static Zendazo.Runtime.Value property_get_profile(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).Profile);
	}
	public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).Name);
	}
	public static Zendazo.Runtime.Value property_get_modified_time(Zendazo.Runtime.Binding binding, System.Object obj) {
		// Timestamps go to MakeDynamic as whatever type TagLite declares; no formatting or
		// time-zone conversion happens in this adapter.
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).ModifiedTime);
	}
	public static Zendazo.Runtime.Value property_get_created_time(Zendazo.Runtime.Binding binding, System.Object obj) {
		return binding.MakeDynamic((obj as Zalsabex.Broker.Api.TagLite).CreatedTime);
	}
	/// <summary>
	/// Same pattern as FocusUnit.subscribe, but Changed here is typed System.Action&lt;TagLite&gt;,
	/// so the delegate type given to CreateDelegate differs while the Handler1 target stays the
	/// same.
	/// </summary>
	public static void subscribe(Zendazo.Runtime.Binding binding, System.Object obj) {
		(obj as Zalsabex.Broker.Api.TagLite).Changed += (System.Action<Zalsabex.Broker.Api.TagLite>) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TagLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Object)}, null));
	}
	/// <summary>
	/// Rebuilds an equal Action&lt;TagLite&gt; delegate over the same binding and Handler1 so it
	/// matches the one attached by subscribe.
	/// </summary>
	public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object obj) {
		(obj as Zalsabex.Broker.Api.TagLite).Changed -= (System.Action<Zalsabex.Broker.Api.TagLite>) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TagLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Object)}, null));
	}
}

/*
 * Lets a script runtime reach members of ZendazoList, its ByValue view, MathRandom and
 * CreditRoleFocus through static adapter classes that take the target as an untyped object.
 * Property getters cast the target, read one member and pass the raw value through
 * Binding.MakeDynamic to get a Value. Setters and subscript accessors do the reverse: they run
 * each incoming script Value through Binding.CoerceValue toward the CLR parameter type, then cast
 * and assign. Method entries invoke nothing; each returns a one-element MethodBase array found by
 * name and parameter types among the target type's public and non-public instance methods, and the
 * code that reads the array makes the call. subscribe and unsubscribe attach a Binding's Handler1
 * to a list's Changed event and detach it again.
 */
using System;

/// <summary>
/// Script adapter for Zendazo.Runtime.ZendazoList. Every member is static and receives the target list as
/// an untyped object, so a call with the wrong object type fails with InvalidCastException at the
/// cast, not when the adapter is looked up.
/// </summary>
public static class TypeAdapter_Zendazo_Runtime_ZendazoList
{
    /// <summary>
    /// arg0 is the binding that turns CLR values into script Values; arg1 is the list. No coercion
    /// happens on reads, so whatever type property_by_value has reaches MakeDynamic unchanged.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_by_value(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        // A null arg1 passes the cast and then fails on the member access with
        // NullReferenceException, while any non-list object fails at the cast with
        // InvalidCastException.
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).property_by_value);
        // The cast through object only restates the static type; if MakeDynamic ever returned
        // something that is not a Value, it would fail here at run time rather than at compile
        // time.
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Same read path as property_get_by_value, against property_first; the adapter adds no
    /// empty-list handling of its own, so the result for an empty list is whatever property_first
    /// yields.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_first(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).property_first);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Reads property_last; like the other getters it reads the member once per call, so a script
    /// sees the list's state at the moment of the read.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_last(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).property_last);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Reads property_top. This adapter maps the name top to its own member, separate from
    /// property_last, so the two stay independent here even if the list makes them agree.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_top(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).property_top);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Reads property_count. Changing that member's type changes the Value scripts receive with no
    /// edit needed in this method, because MakeDynamic receives the value as it stands.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).property_count);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Both skip entries, method_skip and constmethod_skip, resolve to constmethod_skip(int), so a
    /// script reaches one implementation under either name.
    /// </summary>
    public static System.Reflection.MethodBase[] method_skip() {
        // The Type array picks the overload: GetMethod matches on the count and types of
        // parameters, so this finds a one-int member and ignores any other arity.
        var arg0 = new System.Type[] { typeof(int) };
        // When no member matches, GetMethod returns null and the array still has length 1 with a
        // null entry; when more than one matches equally it throws AmbiguousMatchException.
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_skip", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Identical lookup to method_skip; editing one without the other would make the two script
    /// names reach different members.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_skip() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_skip", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// take follows skip's pattern: both names end at constmethod_take with a single int parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_take() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_take", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same target as method_take, constmethod_take(int).
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_take() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_take", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// contains takes a Value, so the lookup keys on typeof(Value) rather than a CLR primitive, and
    /// the list receives the script value without conversion to a narrower type.
    /// </summary>
    public static System.Reflection.MethodBase[] method_contains() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_contains", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Mirror of method_contains; both entries return the same member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_contains() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_contains", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// reduce has two parameters, a Value then a Func of two Values returning a Value. The order in
    /// this array must match the declared order: swapping it to Func then Value finds nothing and
    /// yields an array holding null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_reduce() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value), typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value, Zendazo.Runtime.Value>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_reduce", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same two-parameter lookup as method_reduce.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_reduce() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value), typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value, Zendazo.Runtime.Value>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_reduce", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// An empty Type array selects the parameterless member; passing null instead of an empty array
    /// would make GetMethod throw ArgumentNullException.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_first_or_null() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_get_first_or_null", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same parameterless lookup of constmethod_get_first_or_null.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_first_or_null() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_get_first_or_null", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// all takes one predicate, a Func from Value to bool; a member taking a different delegate
    /// type, even one with the same shape, would not match this lookup.
    /// </summary>
    public static System.Reflection.MethodBase[] method_all() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, bool>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_all", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same predicate-typed lookup as method_all.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_all() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, bool>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_all", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// map takes a Func from Value to Value, distinguished from all's Func from Value to bool by
    /// its return type argument.
    /// </summary>
    public static System.Reflection.MethodBase[] method_map() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_map", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_map.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_map() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_map", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// distinct is parameterless, so only the name tells it apart from the other empty-array
    /// lookups in this class.
    /// </summary>
    public static System.Reflection.MethodBase[] method_distinct() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_distinct", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_distinct.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_distinct() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_distinct", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// order_by takes a Func of two Values returning int; the int return type is part of the
    /// delegate type, so the lookup fails if the member declares a different return type there.
    /// </summary>
    public static System.Reflection.MethodBase[] method_order_by() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value, int>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_order_by", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_order_by.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_order_by() {
        var arg0 = new System.Type[] { typeof(System.Func<Zendazo.Runtime.Value, Zendazo.Runtime.Value, int>) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_order_by", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Unlike most entries, reverse targets method_reverse on the list itself and has no
    /// constmethod_ counterpart in this adapter, so scripts reach it under the method_ name only.
    /// </summary>
    public static System.Reflection.MethodBase[] method_reverse() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_reverse", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// flatten takes an int; both flatten entries reach constmethod_flatten.
    /// </summary>
    public static System.Reflection.MethodBase[] method_flatten() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_flatten", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_flatten.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_flatten() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_flatten", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// randomized_seed is keyed by an int, whereas method_randomize_seed is keyed by a MathRandom,
    /// so the two seeded forms take different argument kinds.
    /// </summary>
    public static System.Reflection.MethodBase[] method_randomized_seed() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_randomized_seed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_randomized_seed.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_randomized_seed() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_randomized_seed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Parameterless randomized; both names reach constmethod_randomized.
    /// </summary>
    public static System.Reflection.MethodBase[] method_randomized() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_randomized", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_randomized.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_randomized() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_randomized", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// randomize, clear, remove_at, remove, insert, pop, add and push are exposed only under
    /// method_ names. Each points at a member of the same method_ name (add at method_push) rather
    /// than at a constmethod_ member.
    /// </summary>
    public static System.Reflection.MethodBase[] method_randomize() {
        // The empty array selects the parameterless method_randomize; the seeded form is a
        // separate name with a MathRandom parameter, so the two never compete in one lookup.
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_randomize", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// The parameter type is MathRandom itself, the type whose own adapter appears further down, so
    /// a script passes a MathRandom object here rather than a number.
    /// </summary>
    public static System.Reflection.MethodBase[] method_randomize_seed() {
        var arg0 = new System.Type[] { typeof(Zendazo.Lib.MathRandom) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_randomize_seed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Parameterless clear on the list under its method_ name.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// index_of breaks from its mutating neighbours: the method_ name points at
    /// constmethod_index_of, and a constmethod_ entry exists for it too.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_index_of.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_index_of() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// remove_at takes an int while remove takes a Value; they have different names, so overload
    /// resolution never has to choose between them.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_at() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_remove_at", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// remove is keyed by a Value, matching the element type that contains and index_of also take.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// insert takes an int then a Value, in that order; a member declared as Value then int would
    /// not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_insert() {
        var arg0 = new System.Type[] { typeof(int), typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_insert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// method_insert_consthack points at constmethod_insert_consthack, not at method_insert, so the
    /// two script names reach different members with the same parameter list.
    /// </summary>
    public static System.Reflection.MethodBase[] method_insert_consthack() {
        var arg0 = new System.Type[] { typeof(int), typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_insert_consthack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_insert_consthack.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_insert_consthack() {
        var arg0 = new System.Type[] { typeof(int), typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_insert_consthack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Parameterless pop on the list.
    /// </summary>
    public static System.Reflection.MethodBase[] method_pop() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_pop", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// add resolves to method_push, so method_add and method_push return the same member; changing
    /// method_push's name or parameter type affects both script names.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_push", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same pattern as insert: method_add_consthack points at constmethod_add_consthack, while
    /// plain method_add points at method_push.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_consthack() {
        // Parameter list matches method_add's single Value, but the target is the separate
        // constmethod_add_consthack member.
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_add_consthack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_add_consthack.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_add_consthack() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_add_consthack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Both add_for_listcomp entries reach constmethod_add_for_listcomp with a single Value.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_for_listcomp() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_add_for_listcomp", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_add_for_listcomp.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_add_for_listcomp() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_add_for_listcomp", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Also the target of method_add, so this member serves two script names.
    /// </summary>
    public static System.Reflection.MethodBase[] method_push() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.Value) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("method_push", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// concat takes another ZendazoList, not a Value. The exact-type lookup requires the parameter
    /// type to stay ZendazoList.
    /// </summary>
    public static System.Reflection.MethodBase[] method_concat() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.ZendazoList) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_concat", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_concat, taking a ZendazoList argument.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_concat() {
        var arg0 = new System.Type[] { typeof(Zendazo.Runtime.ZendazoList) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_concat", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Both parameters are int, so the lookup cannot tell their roles apart; only the count of two
    /// selects the member, and swapping the parameters' meaning on the list would go unnoticed
    /// here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_slice() {
        var arg0 = new System.Type[] { typeof(int), typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_slice", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_slice.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_slice() {
        var arg0 = new System.Type[] { typeof(int), typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_slice", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Parameterless to_map; both names reach constmethod_to_map.
    /// </summary>
    public static System.Reflection.MethodBase[] method_to_map() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_to_map", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_to_map.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_to_map() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_to_map", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// to_list has no member of its own here; it resolves to constmethod_clone, so to_list and
    /// clone, four entries in all, return the same member.
    /// </summary>
    public static System.Reflection.MethodBase[] method_to_list() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Also resolves to constmethod_clone.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_to_list() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Points at constmethod_clone, like both to_list entries.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clone() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_clone.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_clone() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Runtime.ZendazoList).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// arg2 is the script-side index. Coercion runs before arg1 is cast, so a Value that cannot
    /// become an int fails in CoerceValue even when arg1 is not a list.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding arg0, System.Object arg1, Zendazo.Runtime.Value arg2) {
        // The (int) cast on the next line relies on this coercion having produced an int for
        // typeof(int).
        var arg2_0 = arg0.CoerceValue(arg2, typeof(int));
        // The list's subscript_get receives a plain int; how negative or too-large indexes behave
        // is up to ZendazoList.subscript_get, not this adapter.
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList)arg1).subscript_get((int)arg2_0));
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// The index is coerced to int but the assigned value is coerced to Value. The steps run as
    /// index, then value, then the target cast, so a failure in either coercion leaves the list
    /// unchanged.
    /// </summary>
    public static void subscript_set(Zendazo.Runtime.Binding arg0, System.Object arg1, Zendazo.Runtime.Value arg2, Zendazo.Runtime.Value arg3) {
        // Coerced first; a bad index stops the call before the value is touched.
        var arg2_0 = arg0.CoerceValue(arg2, typeof(int));
        // Coercing toward Value itself still goes through CoerceValue, so whatever it does for
        // that target type applies before assignment.
        var arg3_0 = arg0.CoerceValue(arg3, typeof(Zendazo.Runtime.Value));
        ((Zendazo.Runtime.ZendazoList)arg1).subscript_set((int)arg2_0, (Zendazo.Runtime.Value)arg3_0);
    }
    
    /// <summary>
    /// Binds Handler1, which takes one object parameter, on this Binding instance to a
    /// DataSourceChangedDelegate. If Handler1 is missing, GetMethod returns null and CreateDelegate
    /// throws ArgumentNullException; if its signature does not fit the delegate type,
    /// CreateDelegate throws ArgumentException.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        ((Zendazo.Runtime.ZendazoList)arg1).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (System.Object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Object) }, null));
    }
    
    /// <summary>
    /// Builds a fresh delegate rather than reusing the one subscribe added. Removal still works
    /// because delegate equality compares target and method, so the same Binding and Handler1
    /// match. Each subscribe adds one entry, so two subscribes need two unsubscribes, and each -=
    /// removes only the last match.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        ((Zendazo.Runtime.ZendazoList)arg1).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (System.Object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Object) }, null));
    }
}

/// <summary>
/// Adapts ZendazoList.ByValue with a subscript getter and no setter, so scripts can read through
/// this view but have no assignment entry here.
/// </summary>
public static class TypeAdapter_Zendazo_Runtime_ZendazoList_p_ByValue
{
    /// <summary>
    /// The key is coerced to Value, not int, so any script value can serve as the subscript; what
    /// counts as a match is decided by ByValue.subscript_get.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding arg0, System.Object arg1, Zendazo.Runtime.Value arg2) {
        // Coercion runs before the cast of arg1, matching the order in the list adapter's
        // subscript_get.
        var arg2_0 = arg0.CoerceValue(arg2, typeof(Zendazo.Runtime.Value));
        // A target that is a plain ZendazoList rather than a ByValue fails this cast with
        // InvalidCastException.
        var result0 = arg0.MakeDynamic(((Zendazo.Runtime.ZendazoList.ByValue)arg1).subscript_get((Zendazo.Runtime.Value)arg2_0));
        return (Zendazo.Runtime.Value)(object)result0;
    }
}

/// <summary>
/// Exposes two MathRandom members, and each method_ entry resolves to the same constmethod_ member
/// as its twin, the same way as skip and take on the list.
/// </summary>
public static class TypeAdapter_Zendazo_Lib_MathRandom
{
    /// <summary>
    /// next_range takes a single int; both names reach constmethod_next_range.
    /// </summary>
    public static System.Reflection.MethodBase[] method_next_range() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Lib.MathRandom).GetMethod("constmethod_next_range", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_next_range.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_next_range() {
        var arg0 = new System.Type[] { typeof(int) };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Lib.MathRandom).GetMethod("constmethod_next_range", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Parameterless next_double; both names reach constmethod_next_double.
    /// </summary>
    public static System.Reflection.MethodBase[] method_next_double() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Lib.MathRandom).GetMethod("constmethod_next_double", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
    
    /// <summary>
    /// Same lookup as method_next_double.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_next_double() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zendazo.Lib.MathRandom).GetMethod("constmethod_next_double", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
}

/// <summary>
/// Script names here do not follow the CLR names one to one: text_filter reads and writes
/// TextFilter, while performers uses property_performers, so renaming either member needs matching
/// edits in both its getter and its setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_CreditRoleFocus
{
    /// <summary>
    /// Reads TextFilter without coercion and hands it to MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zalsabex.Client.Models.CreditRoleFocus)arg1).TextFilter);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// Reads property_performers as it stands; the Value scripts get is whatever MakeDynamic makes
    /// of that list object.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding arg0, System.Object arg1) {
        var result0 = arg0.MakeDynamic(((Zalsabex.Client.Models.CreditRoleFocus)arg1).property_performers);
        return (Zendazo.Runtime.Value)(object)result0;
    }
    
    /// <summary>
    /// The incoming Value is coerced to string, and the (string) cast below is a reference cast, so
    /// a null result from coercion passes through and is assigned as null.
    /// </summary>
    public static void property_set_text_filter(Zendazo.Runtime.Binding arg0, System.Object arg1, Zendazo.Runtime.Value arg2) {
        // Coercion runs before arg1 is cast, so a failing coercion leaves TextFilter unchanged.
        var arg2_0 = arg0.CoerceValue(arg2, typeof(string));
        ((Zalsabex.Client.Models.CreditRoleFocus)arg1).TextFilter = (string)arg2_0;
    }
    
    /// <summary>
    /// The target type is the generic interface IList of PerformerLite, so coercion has to produce
    /// an object implementing that interface or the cast that follows throws InvalidCastException.
    /// </summary>
    public static void property_set_performers(Zendazo.Runtime.Binding arg0, System.Object arg1, Zendazo.Runtime.Value arg2) {
        // Coercing before assignment means a failure leaves the existing performers list in place.
        var arg2_0 = arg0.CoerceValue(arg2, typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>));
        ((Zalsabex.Client.Models.CreditRoleFocus)arg1).property_performers = (System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>)arg2_0;
    }
    
    /// <summary>
    /// Unlike the list adapter's clone, this one targets method_clone on CreditRoleFocus and has no
    /// constmethod_ twin here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clone() {
        var arg0 = new System.Type[] {  };
        var result0 = new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.CreditRoleFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, (Type[])arg0, null) };
        return (System.Reflection.MethodBase[])(object)result0;
    }
}

/*
 * Maps script-level operations onto .NET objects through generated adapter classes found by name
 * in a separate binding assembly. Member access, subscripts, calls and equation subscriptions each
 * reach Binding, which gets or builds the ExposedType for the object's runtime type. That
 * ExposedType looks up and caches delegates over adapter methods with prefixes such as
 * property_get_, method_, constmethod_, subscript_get and subscribe. Arguments flow into .NET
 * through CoerceValue, and results come back through MakeDynamic. Conversions that need generic
 * types, such as arrays, lists, maps, nullables and delegates, go through generated CreateHelpers
 * and DelegateAdapters methods, whose delegates are cached per target type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Zendazo.Runtime
{
    /// <summary>
    /// One instance serves one BrooContext and one binding assembly, and every cache below belongs
    /// to that instance. The ExposedType, create-helper and function-delegate caches are plain
    /// dictionaries that grow on first use of each type and are never cleared.
    /// </summary>
    public class Binding
    {
        /// <summary>
        /// Signature of an adapter's subscribe and unsubscribe methods, which receive this Binding
        /// and the object whose changes should reach equations.
        /// </summary>
        public delegate void EquationSubscriptionDelegate(Binding binding, object obj);

        /// <summary>
        /// Signature of an adapter's property_get method, used for any member name that has no
        /// property_get_&lt;name&gt; method of its own.
        /// </summary>
        public delegate Value FallbackPropertyGetDelegate(Binding binding, object obj, string name);

        public delegate void FallbackPropertySetDelegate(Binding binding, object obj, string name, Value value);

        /// <summary>
        /// Signature of a method_&lt;name&gt; or constmethod_&lt;name&gt; adapter method: it takes
        /// no arguments and returns the .NET methods that make up the script-visible group.
        /// </summary>
        public delegate MethodBase[] MethodDelegate();

        /// <summary>
        /// Signature of a property_get_&lt;name&gt; adapter method; the property name is fixed by
        /// the method name, so only the target object is passed.
        /// </summary>
        public delegate Value PropertyGetDelegate(Binding binding, object obj);

        public delegate void PropertySetDelegate(Binding binding, object obj, Value value);

        /// <summary>
        /// Signature of the subscript_get adapter method; the subscript stays a script Value, so
        /// the adapter does its own conversion.
        /// </summary>
        public delegate Value SubscriptGetDelegate(Binding binding, object obj, Value sub);

        public delegate void SubscriptSetDelegate(Binding binding, object obj, Value sub, Value value);

        /// <summary>
        /// Context that receives change notifications from the Handler methods and supplies named
        /// dependencies to InvokeConstructorStatic.
        /// </summary>
        public readonly BrooContext _cx;

        /// <summary>
        /// Assembly searched for TypeAdapter_ classes, CreateHelpers and DelegateAdapters.
        /// </summary>
        public readonly Assembly _bindingassembly;

        /// <summary>
        /// Builds the adapter class name from Type.ToString(). For example,
        /// System.Collections.Generic.List`1[System.Int32] becomes
        /// TypeAdapter_System_Collections_Generic_List_bt_1l_System_Int32_l, and
        /// Ns.Equation+EquationOptions becomes TypeAdapter_Ns_Equation_p_EquationOptions. Every
        /// other character is copied unchanged.
        /// </summary>
        public static string GetTypeAdapterName(Type typ)
        {
            var adaptername = new System.Text.StringBuilder(64);
            adaptername.Append("TypeAdapter_");
            var str = typ.ToString();
            for (int i = 0; i < str.Length; i++)
            {
                var ch = str[i];
                switch (ch)
                {
                    case '.':               // Type name in different namespace, e.g. ESP.Constraints.OperationConstraint
                        adaptername.Append('_');
                        break;
                    case '+':               // Nested type, e.g. Equation.EquationOptions
                        adaptername.Append("_p_");
                        break;
                    case '`':               // Generic type, e.g. Result`1
                        adaptername.Append("_bt_");
                        break;
                    case '[':               // Array, e.g. Int32[]
                        adaptername.Append("l_");
                        break;
                    case ']':               // Array, e.g. Element[,]
                        adaptername.Append("_l");
                        break;
                    case ',':               // Array, e.g. Element[,]
                        adaptername.Append("_c_");
                        break;
                    default:
                        adaptername.Append(ch);
                        break;
                }
            }
            return adaptername.ToString();
        }

        /// <summary>
        /// Top-level CreateHelpers type of the binding assembly. Assembly.GetType returns null when
        /// no type has that exact full name.
        /// </summary>
        private readonly Type _type_createhelpers;

        /// <summary>
        /// Top-level DelegateAdapters type, or null. In that case MakeFunctionDelegate searches the
        /// assembly by simple name.
        /// </summary>
        private readonly Type _type_delegateadapters;

        /// <summary>
        /// One ExposedType per runtime type, so each type's adapter discovery and delegate caches
        /// are built only once.
        /// </summary>
        private readonly Dictionary<Type, ExposedType> _typeadapters = new Dictionary<Type, ExposedType>();

        /// <summary>
        /// Compiled CreateHelpers delegates keyed by the target type being created.
        /// </summary>
        private readonly Dictionary<Type, Func<Binding, object, object>> _create_delegates = new Dictionary<Type, Func<Binding, object, object>>();

        /// <summary>
        /// Per delegate type, a compiled factory that wraps a script Function in a delegate of that
        /// type.
        /// </summary>
        private readonly Dictionary<Type, Func<Function, Delegate>> _function_delegates = new Dictionary<Type, Func<Function, Delegate>>();
		
		/// <summary>
		/// Handler1 to Handler3 differ only in arity. Each one reports r as changed to the context
		/// and ignores the extra arguments, so any of them can be attached to events with zero, one
		/// or two further parameters.
		/// </summary>
		public void Handler1(object r)
		{
			_cx.NotifyChanged(r);
		}
		
		public void Handler2(object r, object p1)
		{
			_cx.NotifyChanged(r);
		}
		
		public void Handler3(object r, object p1, object p2)
		{
			_cx.NotifyChanged(r);
		}

        /// <summary>
        /// Resolves the two helper classes once. The adapter classes are found lazily per type by
        /// ExposedType.
        /// </summary>
        public Binding(BrooContext cx, Assembly bindingassembly)
        {
            _cx = cx;
            _bindingassembly = bindingassembly;
            _type_createhelpers = _bindingassembly.GetType("CreateHelpers");
            _type_delegateadapters = _bindingassembly.GetType("DelegateAdapters");
        }

        /// <summary>
        /// Memoizes ExposedType by exact runtime type. A derived type gets its own entry even when
        /// it has no adapter of its own, and inherits lookups through the base-type walk in the
        /// ExposedType constructor.
        /// </summary>
        private ExposedType _GetExposedType(Type t)
        {
            ExposedType extype;
            if (_typeadapters.TryGetValue(t, out extype))
                return extype;

            return _typeadapters[t] = new ExposedType(_bindingassembly, t);
        }

        /// <summary>
        /// The helper in CreateHelpers is found by typ.ToString(), else by the name the generated
        /// helpers have (see CreateHelperName), and must be a static method taking (Binding,
        /// object) and returning object. The delegate is cached per type, and a missing helper
        /// throws.
        /// </summary>
        private object _CreateValue(Type typ, object val)
        {
            Func<Binding, object, object> d;
            // A cached delegate means the reflection lookup and CreateDelegate below run only once
            // per target type.
            if (_create_delegates.TryGetValue(typ, out d))
                return d(this, val);

            // The ToString() name is tried first; the ?? falls back to the generated-helper naming
            // scheme only when no method has that exact name.
            var meth = _type_createhelpers.GetMethod(typ.ToString()) ?? _type_createhelpers.GetMethod(CreateHelperName(typ));
            if (meth == null)
                throw new BrooRuntimeException("failed to get create method for " + typ);

            // CreateDelegate binds the static helper directly and throws if its signature is not
            // (Binding, object) to object, so a wrong helper fails here, before anything is
            // cached.
            d = (Func<Binding, object, object>)Delegate.CreateDelegate(typeof(Func<Binding, object, object>), meth);
            _create_delegates[typ] = d;
            return d(this, val);

        }

        /// <summary>
        /// The generated helpers are named after what they make from the element types:
        /// BoxNullableInt (int?), CreateTrackLiteList (IList or IEnumerable of TrackLite),
        /// CreateStringObjectMap (IDictionary of string to object), CopyDoubleArray (double[]),
        /// CopyLongListArray (List&lt;long&gt;[]). A Browser&lt;TItem, TFocus&gt;.Element is named
        /// after its item less "Lite" (CreateAlbumElementList, CreateAlbumLiteVersionsElementList),
        /// or after its focus less "Focus" where that focus narrows the same item
        /// (CreatePerformerWorkElementList for WorkLite with PerformerWorkFocus).
        /// </summary>
        private static string CreateHelperName(Type typ)
        {
            // Strips a suffix from the simple type name if present: Stem(TrackLite, "Lite") is
            // "Track", and Stem(Album, "Lite") stays "Album".
            string Stem(Type t, string suffix) => t.Name.EndsWith(suffix) ? t.Name[..^suffix.Length] : t.Name;
            string Name(Type t)
            {
                // List<T> nests, so List<long> becomes "LongList" and List<long>[] later becomes
                // "CopyLongListArray".
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return Name(t.GetGenericArguments()[0]) + "List";
                // A type nested in a generic class carries the outer class's generic arguments, so
                // for Browser<TItem, TFocus>.Element the arguments at indexes 0 and 1 are TItem
                // and TFocus.
                if (t.IsNested && t.IsGenericType && t.Name == "Element")
                {
                    var item = Stem(t.GetGenericArguments()[0], "Lite");
                    var focus = Stem(t.GetGenericArguments()[1], "Focus");
                    // Example: WorkLite with PerformerWorkFocus gives item "Work" and focus
                    // "PerformerWork". The focus ends with the item, so the name is
                    // "PerformerWorkElement"; with AlbumFocus it would be "AlbumElement".
                    return (focus.EndsWith(item) ? focus : item) + "Element";
                }
                // Only int, long and bool get short names; every other type uses Type.Name, so
                // string gives "String" and object gives "Object".
                return t == typeof(int) ? "Int" : t == typeof(long) ? "Long" : t == typeof(bool) ? "Bool" : t.Name;
            }
            if (typ.IsArray)
                return "Copy" + Name(typ.GetElementType()) + "Array";
            // The GetGenericTypeDefinition call below is reached only when args is non-empty,
            // which means typ is generic.
            var args = typ.IsGenericType ? typ.GetGenericArguments() : Type.EmptyTypes;
            if (args.Length == 1 && typ.GetGenericTypeDefinition() == typeof(Nullable<>))
                return "BoxNullable" + Name(args[0]);
            if (args.Length == 2)
                return "Create" + Name(args[0]) + Name(args[1]) + "Map";
            // A non-generic, non-array type gets its ToString() name back, the same name
            // _CreateValue already tried, so that lookup fails again and throws.
            return args.Length == 1 ? "Create" + Name(args[0]) + "List" : typ.ToString();
        }

        /// <summary>
        /// Calls a constructor and fills its parameters by name, not position: a parameter named
        /// "scope" gets the scope, one named "cx" gets the context, and any other parameter is
        /// looked up as a context dependency under its own name.
        /// </summary>
        public Value InvokeConstructorStatic(MethodBase meth, IScope scope, BrooContext cx)
        {
            var parameterinfos = meth.GetParameters();
            var targ = new object[parameterinfos.Length];
            for (int i = 0; i < parameterinfos.Length; i++)
            {
                var parinfo = parameterinfos[i];
                if (parinfo.Name == "scope")
                    targ[i] = scope;
                else if (parinfo.Name == "cx")
                    targ[i] = cx;
                else
                {
                    object dval = cx.GetDependency(parinfo.Name);
                    // A dependency that resolves to null counts as missing, so a null can never be
                    // injected.
                    if (dval != null)
                        targ[i] = dval;
                    else
                        throw new BrooRuntimeException(string.Format("Can't inject dependency '{0}' into [ZendazoConstructor] of {1}", parinfo.Name, meth.DeclaringType));
                }
            }

            object value;

            // meth must be a ConstructorInfo; the cast throws for any other MethodBase.
            value = ((ConstructorInfo)meth).Invoke(targ);

            // The new object goes through MakeDynamic like any other result, so lists and
            // dictionaries come back wrapped.
            return MakeDynamic(value);
        }

        /// <summary>
        /// Calls meth on the object inside value. Each argument is matched to a parameter by
        /// position only and converted with CoerceValue; names in arglist are not consulted.
        /// </summary>
        public Value InvokeMethodStatic(Value value, MethodBase meth, ArgList arglist)
        {
            var obj = value.GetObject();

            var parameters = meth.GetParameters();
            var targ = new object[arglist.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                targ[i] = CoerceValue(arglist.Values[i], parameters[i].ParameterType);
            }

            return MakeDynamic(meth.Invoke(obj, targ));
        }

        /// <summary>
        /// Runs the subscribe method of every adapter on the object's type chain and interfaces,
        /// not just the first one, so base-type adapters can hook their own change events. A null
        /// object is ignored.
        /// </summary>
        public void Subscribe(object o)
        {
            if (o == null)
                return;

            var typ = o.GetType();
            var extype = _GetExposedType(typ);
            if (extype != null)
            {
                foreach (var del in extype.GetSubscribeDelegates())
                {
                    del(this, o);
                }
            }
        }

        /// <summary>
        /// Appends a list-comprehension element through the list's const add method; any other
        /// receiver throws.
        /// </summary>
        public void AddToZendazoList(object o, Value val)
        {
            if(o is ZendazoList broolist)
                broolist.constmethod_add_for_listcomp(val);
            else
                throw new InvalidOperationException("broolist not a broolist--impossible!");
        }

        /// <summary>
        /// Mirrors Subscribe and runs every adapter's unsubscribe method in the same adapter order.
        /// </summary>
        public void Unsubscribe(object o)
        {
            if (o == null)
                return;

            var typ = o.GetType();
            var extype = _GetExposedType(typ);

            if (extype != null)
            {
                foreach (var del in extype.GetUnsubscribeDelegates())
                {
                    del(this, o);
                }
            }
        }

        /// <summary>
        /// Looks up a name in this order: a named property getter, then a method group (const or
        /// normal, chosen by isconstcontext), then the type's fallback getter. A method group is
        /// returned as a BoundFunction, so it is resolved against argument names only when it is
        /// called.
        /// </summary>
        public Value GetMember(Value value, string name, bool isconstcontext)
        {
            var obj = value.GetObject();
            var type = obj.GetType();
            var extype = _GetExposedType(type);
            if (extype != null)
            {
                var del = extype.GetPropertyGet(name);
                if (del != null)
                    return del(this, obj);

                // In a const context only constmethod_ adapters are searched; a method exposed
                // only as method_ is not visible there and falls through to the fallback getter.
                var group = isconstcontext ? extype.GetConstMethodGroup(name) : extype.GetMethodGroup(name);
                if (group != null)
                    return MakeDynamic(new BoundFunction(this, obj, name, isconstcontext, group));

                var fallback = extype.GetFallbackPropertyGet();
                if (fallback != null)
                    return fallback(this, obj, name);
            }

            // Also reached when no step matched, so a type with no adapters at all fails here.
            throw new PropertyGetterNotFoundException(type, name);
        }

        /// <summary>
        /// Unlike GetMember, method groups are not tried, so a name that exists only as a method
        /// gives false. Failure does not throw; result stays null.
        /// </summary>
        public bool TryGetMember(Value value, string name, bool isconstcontext, out Value result)
        {
            result = null;
            var obj = value.GetObject();
            var type = obj.GetType();
            var extype = _GetExposedType(type);
            if (extype != null)
            {
                var del = extype.GetPropertyGet(name);
                if (del != null)
                {
                    result = del(this, obj);
                    return true;
                }

                var fallback = extype.GetFallbackPropertyGet();
                if (fallback != null)
                {
                    result = fallback(this, obj, name);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the named setter first, then the fallback setter; the assignment itself always
        /// yields UndefinedValue.
        /// </summary>
        public Value SetMember(Value value, string name, Value rhs)
        {
            var obj = value.GetObject();
            var type = obj.GetType();
            var extype = _GetExposedType(type);
            if (extype != null)
            {
                var del = extype.GetPropertySet(name);
                if (del != null)
                {
                    del(this, obj, rhs);
                    return Value.UndefinedValue;
                }

                var fallback = extype.GetFallbackPropertySet();
                if (fallback != null)
                {
                    fallback(this, obj, name, rhs);
                    return Value.UndefinedValue;
                }
            }
            throw new PropertySetterNotFoundException(type, name);
        }

        /// <summary>
        /// Only the first adapter with a subscript_get method is used; the subscript is passed
        /// through unconverted.
        /// </summary>
        public Value GetSubscript(Value value, Value sub)
        {
            var obj = value.GetObject();
            var type = obj.GetType();
            var extype = _GetExposedType(type);
            if (extype != null)
            {
                var del = extype.GetSubscriptGet();
                if (del != null)
                    return del(this, obj, sub);
            }

            throw new SubscriptGetterNotFoundException(type);
        }

        /// <summary>
        /// Mirrors GetSubscript with subscript_set and returns UndefinedValue once the setter has
        /// run.
        /// </summary>
        public Value SetSubscript(Value value, Value sub, Value rhs)
        {
            var obj = value.GetObject();
            var type = obj.GetType();
            var extype = _GetExposedType(type);
            if (extype != null)
            {
                var del = extype.GetSubscriptSet();
                if (del != null)
                {
                    del(this, obj, sub, rhs);
                    return Value.UndefinedValue;
                }
            }
            throw new SubscriptSetterNotFoundException(type);
        }

        /// <summary>
        /// Dispatches on the callee's runtime kind. BoundFunction receives the caller scope,
        /// Function receives the equation, and a .NET delegate receives neither.
        /// </summary>
        public Value Call(Value value, ArgList args, Equation eq = null, Scope callerScope = null)
        {
            var obj = value.GetObject();
            var fn = obj as BoundFunction;
            if (fn != null)
                return fn.Call(args, callerScope);

            var efn = obj as Function;
            if (efn != null)
                return efn.Call(args, eq);

            var dele = obj as Delegate;
            if (dele != null)
            {
                return InvokeDelegate(dele, args);
            }

            // Inside an equation, calling the shared UndefinedValue yields undefined instead of
            // throwing; outside an equation the same call reaches NotCallableException.
            if (eq != null && value == Value.UndefinedValue)
                return Value.UndefinedValue;

            Base.Log.WriteDebug("NOT CALLABLE " + value.GetType() + ": " + value.GetString());
            throw new NotCallableException();
        }

        /// <summary>
        /// Treats the delegate's Invoke method as an instance method. It goes through the same
        /// argument binding as adapter methods, with the delegate as the target and the offset at
        /// 0.
        /// </summary>
        private Value InvokeDelegate(Delegate obj, ArgList args)
        {
            MethodInfo method;

            var typ = obj.GetType();
            if ((method = typ.GetMethod("Invoke")) != null)
                return CallMethod(obj, typ, new MethodGroupMember(method), args);

            throw new MethodNotFoundException(typ, "<invoke>", false);
        }

        /// <summary>
        /// Converts a script Value to an object of typ, for reflection calls and helper arguments.
        /// When no branch matches, control reaches the final ConversionFailedException.
        /// </summary>
        public object CoerceValue(Value val, Type typ)
        {
            var dval = val.GetDynamicValue();

            #region conversion helpers

            // Passes an in-range number through. NaN, anything at or below minvalue, and anything
            // above maxvalue all come back as minvalue before the cast; for Int32, 3e9 gives
            // Int32.MinValue and 5.7 gives 5 after the truncating cast.
            double CheckedConversion(double m, double minvalue, double maxvalue)
            {
                if (m <= minvalue || m > maxvalue || Double.IsNaN(m))
                    return minvalue;
                else
                    return m;
            }

            #endregion

            // object parameters take the underlying dynamic value as is, with no conversion.
            if (typ == typeof(object))
                return dval;

            // Primitive types not listed here, such as UInt32, UInt64 and IntPtr, match no branch
            // and fall through to ConversionFailedException.
            if (typ.IsPrimitive)
            {
                if (typ == typeof(Int32))
                    return (Int32)CheckedConversion(val.GetNumber(), Int32.MinValue, Int32.MaxValue);

                if (typ == typeof(bool))
                    return val.GetBoolean();

                if (typ == typeof(double))
                    return val.GetNumber();

                if (typ == typeof(float))
                    return (float)val.GetNumber();

                if (typ == typeof(Int64))
                    return (Int64)CheckedConversion(val.GetNumber(), Int64.MinValue, Int64.MaxValue);

                if (typ == typeof(Int16))
                    return (Int16)CheckedConversion(val.GetNumber(), Int16.MinValue, Int16.MaxValue);

                if (typ == typeof(UInt16))
                    return (UInt16)CheckedConversion(val.GetNumber(), UInt16.MinValue, UInt16.MaxValue);

                if (typ == typeof(char))
                    return (char)CheckedConversion(val.GetNumber(), Char.MinValue, Char.MaxValue);

                if (typ == typeof(byte))
                    return (byte)CheckedConversion(val.GetNumber(), (double)Byte.MinValue, (double)Byte.MaxValue);

                if (typ == typeof(sbyte))
                    return (sbyte)CheckedConversion(val.GetNumber(), sbyte.MinValue, sbyte.MaxValue);
            }
            else if (typ.IsValueType)
            {
                // The three common nullables are built directly, with undefined mapped to null;
                // the numeric ones truncate through the cast without any range check.
                if (typ == typeof(int?))
                {
                    return (val.IsUndefined ? (int?)null : (int)val.GetNumber());
                }
                else if (typ == typeof(double?))
                {
                    return (val.IsUndefined ? (double?)null : (double)val.GetNumber());
                }
                else if (typ == typeof(bool?))
                {
                    return (val.IsUndefined ? (bool?)null : val.GetBoolean());
                }
                else if (typ.IsEnum)
                {
                    // Enums arrive as their names, matching how MakeDynamic returns them, and are
                    // parsed case-insensitively, so "red" maps to Color.Red. An unknown name makes
                    // Enum.Parse throw.
                    return Enum.Parse(typ, val.GetString(), true);
                }
                else if (typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // Other Nullable<T> types are boxed by a BoxNullable<T> helper. For undefined
                    // it receives null; otherwise it receives the value already coerced to T by a
                    // recursive call.
                    if (val.IsUndefined)
                        return this._CreateValue(typ, null);
                    var elemtype = typ.GetGenericArguments()[0];
                    return _CreateValue(typ, this.CoerceValue(val, elemtype));
                }
                else
                {
                    // Remaining structs convert only when the dynamic value already has a
                    // compatible type; anything else falls through to the final throw.
                    if (dval == null)
                        throw new ConversionFailedException(val, typ);

                    if (typ.IsAssignableFrom(dval.GetType()))
                        return dval;
                }
            }
            else
            {
                // A parameter typed as Value or a subclass gets the script value itself,
                // unconverted.
                if (typeof(Value).IsAssignableFrom(typ))
                    return val;

                // For reference types, an undefined or null dynamic value becomes null, ahead of
                // every later branch, so no parameter of reference type raises a conversion error
                // for it.
                if (dval == null)
                    return null;

                if (typ == typeof(object))
                    return dval;

                // Strings use the Value's own string form, so numbers and booleans are also
                // accepted here.
                if (typ == typeof(string))
                    return val.GetString();

                if (typ.IsAssignableFrom(dval.GetType()))
                    return dval;

                // Any enumerable converts element by element through CoerceAny into an object[]. A
                // Copy<T>Array helper then produces the typed array, for example CopyDoubleArray
                // for double[].
                if (typ.IsArray && dval is System.Collections.IEnumerable)
                {
                    var elemtyp = typ.GetElementType();
                    var ary = new List<object>();
                    foreach (var o in (System.Collections.IEnumerable)dval)
                    {
                        ary.Add(CoerceAny(o, elemtyp));
                    }
                    return _CreateValue(typ, ary.ToArray());
                }

                // ZendazoList to IEnumerable<T> or IList<T> is delegated to a Create<T>List
                // helper, for example CreateTrackLiteList.
                if (dval is ZendazoList
                    && typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return this._CreateValue(typ, dval);

                if (dval is ZendazoList
                    && typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(IList<>)) 
                    return this._CreateValue(typ, dval);

                // A ZendazoList passes through. Any other value is first converted to
                // IList<Value> by its CreateHelpers entry and then wrapped.
                if (typ == typeof(ZendazoList))
                    return dval is ZendazoList ? dval : new ZendazoList((IList<Value>)this._CreateValue(typeof(IList<Value>), dval));

                // ZendazoMap to IDictionary<K,V> goes through a Create<K><V>Map helper, for
                // example CreateStringObjectMap.
                if (dval is ZendazoMap
					 && typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(IDictionary<,>))
					 return this._CreateValue(typ, dval);


				// Delegate parameters accept only script Functions; see CoerceFunctionValue.
				if(typeof(Delegate).IsAssignableFrom(typ))
					return CoerceFunctionValue(val, typ);
            }

			throw new ConversionFailedException(val, typ);
        }

        /// <summary>
        /// Entry point for values that may be raw .NET objects, such as collection elements or the
        /// varargs list in CallMethod: anything not already a Value is wrapped by MakeDynamic
        /// first.
        /// </summary>
        public object CoerceAny(object o, Type typ)
        {
            if (o is Value)
                return CoerceValue((Value)o, typ);
            else
                return CoerceValue(MakeDynamic(o), typ);
        }

        /// <summary>
        /// Only script Functions convert. The generated adapters in DelegateAdapters are named
        /// HandleN, not after the delegate type, and take their arguments as `in` parameters,
        /// which CreateDelegate can't bind: the adapter is the one whose return type and
        /// parameters after the Function are the delegate's, called from a lambda of the
        /// delegate's type that is made once per type.
        /// </summary>
        public object CoerceFunctionValue(Value val, Type typ)
        {
            // Anything other than a Function, including a BoundFunction or an existing .NET
            // delegate, fails to convert.
            var dval = val.GetDynamicValue();
            if(dval is Function)
            {
                // The expression tree is compiled once per delegate type; later conversions only
                // run the cached factory, which makes a new delegate closed over the given
                // Function.
                if (!_function_delegates.TryGetValue(typ, out var make))
                    _function_delegates[typ] = make = MakeFunctionDelegate(typ);
                return make((Function)dval);
            }

            throw new ConversionFailedException( val, typ );
        }

        private Func<Function, Delegate> MakeFunctionDelegate(Type typ)
        {
            // The generated class stands in a namespace, so the name alone may not find it.
            var adapters = _type_delegateadapters ?? Array.Find(_bindingassembly.GetTypes(), t => t.Name == "DelegateAdapters");
            // Invoke describes the delegate's signature.
            var invoke = typ.GetMethod("Invoke");
            // The expected adapter signature is the Function followed by the delegate's
            // parameters; for Action<string> that is (Function, string), with void return.
            var types = invoke.GetParameters().Select(p => p.ParameterType).Prepend(typeof(Function));
            // By-ref parameter types are unwrapped before the comparison, so an adapter taking
            // (Function, in string) matches Action<string>. The first method that matches is
            // taken.
            var meth = adapters?.GetMethods().FirstOrDefault(m => m.ReturnType == invoke.ReturnType
                && m.GetParameters().Select(p => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).SequenceEqual(types));
            if (meth == null)
                throw new MissingBindingException();

            // func is the outer lambda's parameter; the args become the inner lambda's parameters,
            // typed exactly like the delegate's Invoke.
            var func = Expression.Parameter(typeof(Function));
            var args = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var call = Expression.Call(meth, args.Prepend<Expression>(func));
            // Builds f => (delegate of typ)((a1..an) => adapter(f, a1..an)), so compiling happens
            // once here and each call of the factory only allocates a closure.
            return Expression.Lambda<Func<Function, Delegate>>(Expression.Lambda(typ, call, args), func).Compile();
        }

        /// <summary>
        /// Starts a script-side foreach: the .NET enumerator is stored as an opaque Value, and the
        /// two methods below cast it back.
        /// </summary>
        public Value EnumerableGetEnumerator(Value e)
        {
            var enumerable = e.GetObject() as System.Collections.IEnumerable;
            if (enumerable == null)
                throw new InvalidEnumeratorException(e.ToString());

            return Value.Make(enumerable.GetEnumerator());
        }

        /// <summary>
        /// Callers must run EnumeratorMoveNext and get true before reading Current, as IEnumerator
        /// requires; the element comes back through MakeDynamic.
        /// </summary>
        public Value EnumeratorGetCurrent(Value e)
        {
            return MakeDynamic(((System.Collections.IEnumerator)e.GetObject()).Current);
        }

        public bool EnumeratorMoveNext(Value e)
        {
            return ((System.Collections.IEnumerator)e.GetObject()).MoveNext();
        }

        /// <summary>
        /// Binds script arguments to a method chosen by MethodGroup.GetMethod or InvokeDelegate and
        /// invokes it. Positional arguments fill parameters by index, named ones are matched by
        /// name, missing optional ones take their defaults, and trailing varargs are collected into
        /// one array argument.
        /// </summary>
        public Value CallMethod(object obj, Type typ, MethodGroupMember member, ArgList args, Scope callerScope = null)
        {
            PerfCounters.MethodCall();

            var mi = member.MethodInfo;
            var parameters = member.Parameters;
            // Static adapter methods take the target object as an extra first parameter (see
            // _GetParameters), so every slot shifts right by one.
            int offset = mi.IsStatic ? 1 : 0;
            // The array size is target slot, plus effective parameters, plus one slot if the
            // method takes the caller Scope last.
            var targ = new object[offset + parameters.Count + (member.HasCallerScopeParam ? 1 : 0)];

            // The params-array parameter is last and is filled separately below, so it is left out
            // of the per-parameter loop.
            int fixedcount = member.IsVarArgs ? parameters.Count - 1 : parameters.Count;
            for (int i = 0; i < fixedcount; i++)
            {
                var parinfo = parameters[i];
                // A positional argument is used for slot i only when argument i exists and has no
                // name; a named argument at index i sends slot i to the name search instead.
                if (i < args.Length && args.Names[i] == null)
                {
                    targ[offset + i] = CoerceValue(args.Values[i], parinfo.Type);
                }
                else
                {
                    // Linear search over all arguments; the first argument whose name matches
                    // wins, so a duplicated name uses its first occurrence.
                    bool found = false;
                    for (int j = 0; j < args.Length; j++)
                    {
                        if (args.Names[j] == parinfo.Name)
                        {
                            found = true;
                            targ[offset + i] = CoerceValue(args.Values[j], parinfo.Type);
                            break;
                        }
                    }

                    if (!found)
                    {
                        // The default is turned into a Value and coerced like a passed argument,
                        // so a default of 10 for a long parameter becomes 10L.
                        if (parinfo.IsOptional)
                            targ[offset + i] = CoerceValue(MakeDynamic(parinfo.DefaultValue), parinfo.Type);
                        else
                            throw new ArgumentNotFoundException(mi, parinfo.Name);
                    }
                }
            }

            if (member.IsVarArgs)
            {
                var rest = new List<Value>();
                // Every argument from the params position onward is collected. For (a, params
                // rest) called with 1, 2, 3, rest holds 2 and 3, and CoerceAny then turns that
                // List<Value> into the array type through the array branch of CoerceValue.
                for (int k = parameters.Count - 1; k < args.Values.Length; k++)
                {
                    rest.Add(args.Values[k]);
                }
                targ[offset + parameters.Count - 1] = CoerceAny(rest, parameters[parameters.Count - 1].Type);
            }

            // The caller scope goes in the last slot, after all script-visible parameters.
            if (member.HasCallerScopeParam)
                targ[offset + parameters.Count] = callerScope;

            // Static methods are invoked with no instance, and the target travels as argument 0
            // instead.
            if (mi.IsStatic)
            {
                targ[0] = obj;
                return MakeDynamic(mi.Invoke(null, targ));
            }

            return MakeDynamic(mi.Invoke(obj, targ));
        }

        /// <summary>
        /// Converts a .NET result into a script Value. null and Undefined both become
        /// UndefinedValue, numbers and booleans become native Values, enums become their names,
        /// lists and dictionaries are wrapped as live views, and everything else is wrapped by
        /// Value.Make.
        /// </summary>
        public Value MakeDynamic(object value)
        {
            if (value == null)
                return Value.UndefinedValue;

            if (value is Value)
                return (Value)value;

            var typ = value.GetType();
            // string is checked before the collection checks; otherwise its IEnumerable nature
            // could matter further down.
            if (typ == typeof(string))
                return Value.Make((string)value);

            if (typ == typeof(Undefined))
                return Value.UndefinedValue;

            if (typ.IsPrimitive)
            {
                if (typ == typeof(Int32))
                    return Value.Make((Int32)value);

                if (typ == typeof(bool))
                    return Value.Make((bool)value);

                if (typ == typeof(double))
                    return Value.Make((double)value);

                if (typ == typeof(float))
                    return Value.Make((float)value);

                // UInt32 is widened to Int64 so values above Int32.MaxValue keep their magnitude.
                if (typ == typeof(UInt32))
                    return Value.Make((Int64)(UInt32)value);

                if (typ == typeof(UInt16))
                    return Value.Make((UInt16)value);

                if (typ == typeof(Int16))
                    return Value.Make((Int16)value);

                if (typ == typeof(char))
                    return Value.Make((char)value);

                if (typ == typeof(byte))
                    return Value.Make((byte)value);

                if (typ == typeof(sbyte))
                    return Value.Make((sbyte)value);

                if (typ == typeof(Int64))
                    return Value.Make((Int64)value);

                if (typ == typeof(UInt64))
                    return Value.Make((UInt64)value);
            }
            else if (typ.IsValueType)
            {
                if (typ == typeof(int?))
                {
                    var n = (int?)value;
                    return n.HasValue ? Value.Make(n.Value) : Value.UndefinedValue;
                }
                else if (typ == typeof(bool?))
                {
                    var b = (bool?)value;
                    return b.HasValue ? Value.Make(b.Value) : Value.UndefinedValue;
                }
                else if (typ == typeof(double?))
                {
                    var d = (double?)value;
                    return d.HasValue ? Value.Make(d.Value) : Value.UndefinedValue;
                }
                else if (typ.IsEnum)
                {
                    // Enums become their names so that CoerceValue's Enum.Parse can round-trip
                    // them.
                    return Value.Make(value.ToString());
                }
            }
            else
            {
                if (typeof(Value).IsAssignableFrom(typ))
                    return (Value)value;

                // IList is tested before IDictionary, so an object implementing both is exposed as
                // a list. The wrapper keeps the original object, so script changes reach the .NET
                // collection.
                if (value is System.Collections.IList)
                    return new WrappedObjectValue(value, new IListWrapper(this, (System.Collections.IList)value));

                if (value is System.Collections.IDictionary)
                    return new WrappedObjectValue(value, new IDictionaryWrapper(this, (System.Collections.IDictionary)value));
            }

            // Structs and classes with no special case, including primitives not listed above,
            // reach this generic wrapper.
            return Value.Make(value);
        }

        /// <summary>
        /// Script-visible view of one effective parameter. Name is null for parameters without
        /// NamedAttribute, which means they can only be passed positionally.
        /// </summary>
        public class MethodParameterInfo
        {
            public readonly string Name;

            public readonly bool IsOptional;

            public readonly object DefaultValue;

            public readonly Type Type;

            public MethodParameterInfo(string name, Type type)
            {
                Type = type;
                Name = name;
            }

            /// <summary>
            /// Only this constructor marks a parameter optional, so IsOptional implies a
            /// DefaultValue was given, even if that default is null.
            /// </summary>
            public MethodParameterInfo(string name, Type type, object defaultvalue)
            {
                Type = type;
                Name = name;
                DefaultValue = defaultvalue;
                IsOptional = true;
            }
        }

        /// <summary>
        /// One overload inside a MethodGroup, with its parameters already split into positional and
        /// optional lists. CallMethod uses it to bind arguments, and AreArgsOk uses it to accept or
        /// reject a call by argument names.
        /// </summary>
        public class MethodGroupMember
        {
            public readonly MethodInfo MethodInfo;

            /// <summary>
            /// The number of effective parameters, excluding any static target and caller Scope; a
            /// params array counts as one.
            /// </summary>
            public readonly int Arity;

            public readonly bool IsVarArgs;

            public readonly bool HasCallerScopeParam;

            /// <summary>
            /// For static adapter methods the first parameter receives the target object, so it is
            /// removed. This assumes a static method has at least one parameter.
            /// </summary>
            private static ParameterInfo[] _GetParameters(MethodInfo mi)
            {
                if (mi.IsStatic)
                {
                    var info = mi.GetParameters();
                    var arty = new ParameterInfo[info.Length - 1];
                    Array.ConstrainedCopy(info, 1, arty, 0, arty.Length);
                    return arty;
                }
                return mi.GetParameters();
            }

            /// <summary>
            /// At most one of varargs and hascallerscope can be true. A trailing Scope parameter is
            /// detected only when the last parameter is not a params array.
            /// </summary>
            public static ParameterInfo[] GetEffectiveParameters(MethodInfo mi, out bool varargs, out bool hascallerscope)
            {
                var parameters = _GetParameters(mi);

                varargs = false;
                if( parameters.Length > 0 )
                    varargs = parameters[parameters.Length - 1].GetCustomAttributes(typeof(System.ParamArrayAttribute), false).Length > 0;

                hascallerscope = false;
                // A trailing Scope parameter is stripped so it never counts toward arity and is
                // never matched against script arguments.
                if( !varargs && parameters.Length > 0 )
                    hascallerscope = (parameters[parameters.Length - 1].ParameterType == typeof(Zendazo.Runtime.Scope));

                if (hascallerscope)
                {
                    var arty = new ParameterInfo[parameters.Length - 1];
                    Array.ConstrainedCopy(parameters, 0, arty, 0, arty.Length);
                    parameters = arty;
                }

                return parameters;
            }


            /// <summary>
            /// All effective parameters in declaration order. CallMethod indexes it in parallel
            /// with the .NET parameters, so both orders must stay aligned.
            /// </summary>
            public readonly List<MethodParameterInfo> Parameters = new List<MethodParameterInfo>();
 
            /// <summary>
            /// Parameters that must be supplied, in order; a params-array parameter lands here too.
            /// </summary>
            public readonly List<MethodParameterInfo> PositionalParameters = new List<MethodParameterInfo>();

            /// <summary>
            /// NamedAttribute parameters that have defaults; every one of them follows all
            /// positional ones.
            /// </summary>
            public readonly List<MethodParameterInfo> OptionalParameters = new List<MethodParameterInfo>();

            /// <summary>
            /// Keeps two rules as it goes: optional parameters may not be mixed with a params
            /// array, and no positional parameter may follow an optional one. Breaking either
            /// throws InvalidTypeBindingException when the method group is first built.
            /// </summary>
            public MethodGroupMember(MethodInfo mi)
            {
                bool varargs;
                bool hascallerscope;
                var parameters = GetEffectiveParameters(mi, out varargs, out hascallerscope);

                int arity = parameters.Length;

                MethodInfo = mi;
                Arity = arity;
                IsVarArgs = varargs;
                HasCallerScopeParam = hascallerscope;

                for (int i = 0; i < parameters.Length; i++)
                {
                    var param = parameters[i];
                    // Only the first NamedAttribute is read, and it sets both the script name and
                    // any default value.
                    var attrs = param.GetCustomAttributes(typeof(NamedAttribute), false);
                    if (attrs.Length > 0)
                    {
                        var nargattr = (NamedAttribute)attrs[0];
                        if (nargattr.HasDefaultValue)
                        {
                            if (varargs)
                                throw new InvalidTypeBindingException(mi.DeclaringType, "method '" + mi.Name + "' has optional args and varargs");

                            var parminfo = new MethodParameterInfo(nargattr.Name, param.ParameterType, nargattr.DefaultValue);
                            this.Parameters.Add(parminfo);
                            this.OptionalParameters.Add(parminfo);
                        }
                        else
                        {
                            if (this.OptionalParameters.Count > 0)
                                throw new InvalidTypeBindingException(mi.DeclaringType, "method '" + mi.Name + "' has optional args before positional args");

                            var parminfo = new MethodParameterInfo(nargattr.Name, param.ParameterType);
                            this.Parameters.Add(parminfo);
                            this.PositionalParameters.Add(parminfo);
                        }
                    }
                    else
                    {
                        if (OptionalParameters.Count > 0)
                            throw new InvalidTypeBindingException(mi.DeclaringType, "method '" + mi.Name + "' has optional args before positional args");

                        var parminfo = new MethodParameterInfo(null, param.ParameterType);
                        this.Parameters.Add(parminfo);
                        this.PositionalParameters.Add(parminfo);
                    }
                }
            }

            /// <summary>
            /// Overload test by argument names alone; types are not checked here. Each entry in
            /// argnames is the name of one call argument, or null for a positional one. A
            /// positional parameter's name must equal the argument's name, so unnamed parameters
            /// need positional arguments and named non-optional parameters need named ones.
            /// </summary>
            public bool AreArgsOk(string[] argnames)
            {
                // With optionals, the first PositionalParameters.Count arguments bind
                // positionally, and every later argument must be named after some optional
                // parameter. For (x, limit=10): [null] and [null, "limit"] pass, while [null,
                // null] fails.
                if (OptionalParameters.Count > 0)
                {
                    if (argnames.Length < PositionalParameters.Count)
                        return false;

                    for (int i = 0; i < PositionalParameters.Count; i++)
                    {
                        if (Parameters[i].Name != argnames[i])
                            return false;
                    }

                    // Only the presence of each name is checked; a repeated optional name still
                    // passes, and CallMethod then uses its first occurrence.
                    for (int j = PositionalParameters.Count; j < argnames.Length; j++)
                    {
                        if (argnames[j] == null)
                            return false;

                        bool found = false;
                        foreach (MethodParameterInfo parm in OptionalParameters)
                        {
                            if (parm.Name == argnames[j])
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            return false;
                    }
                    return true;
                }
                else if (IsVarArgs)
                {
                    // For varargs, the leading names must match, and every argument after the
                    // positional ones must be unnamed.
                    if (argnames.Length < PositionalParameters.Count)
                        return false;

                    for (int i = 0; i < PositionalParameters.Count; i++)
                    {
                        if (Parameters[i].Name != argnames[i])
                            return false;
                    }

                    for (int j = PositionalParameters.Count; j < argnames.Length; j++)
                    {
                        if (argnames[j] != null)
                            return false;
                    }

                    return true;
                }
                else
                {
                    // Plain methods need exactly Arity arguments, named exactly as their
                    // parameters are.
                    if (Arity != argnames.Length)
                        return false;

                    for (int i = 0; i < Arity; i++)
                    {
                        if (Parameters[i].Name != argnames[i])
                            return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// The set of .NET methods gathered under one script name from every adapter of a type.
        /// Ambiguity is rejected as members are added, so GetMethod can accept the first member
        /// whose argument names fit.
        /// </summary>
        public class MethodGroup
        {
            private List<MethodGroupMember> _members = new List<MethodGroupMember>();

            /// <summary>
            /// adapters[0] is the most specific adapter found and is only used to name the type in
            /// error messages; an empty adapter list gives an empty group.
            /// </summary>
            public MethodGroup(Type[] adapters, string name, bool isconst)
            {
                if (adapters.Length > 0)
                {
                    if (isconst)
                        AddMethods(adapters[0], adapters, "constmethod_" + name);
                    else
                        AddMethods(adapters[0], adapters, "method_" + name);
                }
            }

            public bool IsEmpty
            {
                get
                {
                    return _members.Count == 0;
                }
            }

            /// <summary>
            /// Every adapter contributes, so a base-type adapter's methods join those of the
            /// derived type's adapter under the same name, and the ambiguity rules apply across
            /// them.
            /// </summary>
            private void AddMethods(Type type, Type[] adapters, string realname)
            {
                MethodInfo mi;
                foreach (var adapter in adapters)
                {
                    if ((mi = adapter.GetMethod(realname)) != null)
                    {
                        // The adapter method is static with no parameters and returns the real
                        // methods; each returned MethodBase must be a MethodInfo or the foreach
                        // cast throws.
                        var del = (MethodDelegate)Delegate.CreateDelegate(typeof(MethodDelegate), mi);
                        foreach (MethodInfo method in del())
                        {
                            AddMethod(type, method);
                        }
                    }
                }
            }

            /// <summary>
            /// Rejects an overload that could accept the same argument count as an existing member.
            /// Two members of arity 2, a params member of arity 2 next to a plain one of arity 3,
            /// and two params members all throw.
            /// </summary>
            private void AddMethod(Type type, MethodInfo mi)
            {
                bool varargs;
                bool hascallerscope;

                int arity = MethodGroupMember.GetEffectiveParameters(mi, out varargs, out hascallerscope).Length;

                foreach (var member in _members)
                {
                    // Checked before name matching exists, so equal arity is ambiguous even when
                    // the parameter names differ.
                    if (member.Arity == arity)
                        throw new InvalidTypeBindingException(type, "reference to methods " + member.MethodInfo.Name + " and " + mi.Name + " is ambiguous (1)");

                    // An existing params member already accepts the new member's argument count
                    // (its arity or more), so the new one would overlap.
                    if (member.IsVarArgs && member.Arity <= arity)
                        throw new InvalidTypeBindingException(type, "reference to methods " + member.MethodInfo.Name + " and " + mi.Name + " is ambiguous (2)");

                    // The reverse case: a new params member whose arity is at or below an existing
                    // member's arity.
                    if (varargs && arity <= member.Arity)
                        throw new InvalidTypeBindingException(type, "reference to methods " + member.MethodInfo.Name + " and " + mi.Name + " is ambiguous (3)");

                    if (varargs && member.IsVarArgs)
                        throw new InvalidTypeBindingException(type, "reference to methods " + member.MethodInfo.Name + " and " + mi.Name + " is ambiguous (4)");
                }
                _members.Add(new MethodGroupMember(mi));
            }

            /// <summary>
            /// Members are tried in the order they were added, adapter by adapter, so the adapter
            /// order decides which member is chosen first.
            /// </summary>
            public MethodGroupMember GetMethod(string[] argnames)
            {
                foreach (var method in _members)
                {
                    if (method.AreArgsOk(argnames))
                        return method;
                }
                return null;
            }
        }

        /// <summary>
        /// Script value for obj.name where name is a method group. It captures the target and the
        /// group, so resolution is deferred until the call's argument names are known.
        /// </summary>
        public class BoundFunction : SelfObjectValue
        {
            private Binding _binding;

            private object _obj;

            private MethodGroup _group;

            internal string _name;

            private bool _isconst;

            public BoundFunction(Binding binding, object obj, string name, bool isconst, MethodGroup group)
            {
                _binding = binding;
                _obj = obj;
                _name = name;
                _isconst = isconst;
                _group = group;
            }

            public override string ToString()
            {
                return String.Format("BoundFunction[{0}]", _name);
            }

            /// <summary>
            /// The overload is picked by argument names only, and then CallMethod converts the
            /// values; a chosen member can still fail during conversion.
            /// </summary>
            public Value Call(ArgList args, Scope callerScope = null)
            {
                var member = _group.GetMethod(args.Names);
                if (member != null)
                    return _binding.CallMethod(_obj, _obj.GetType(), member, args, callerScope);

                throw new MethodNotFoundException(_obj.GetType(), _name, _isconst);
            }

        }

        /// <summary>
        /// Adapter lookup for one .NET type. The adapters found are kept in priority order, and
        /// each kind of member delegate is resolved on first request and cached, including the
        /// result "not found".
        /// </summary>
        private class ExposedType
        {
            private Type[] _adapters;

            /// <summary>
            /// The _valid flags are needed because null is a legitimate cached answer for these
            /// single delegates; without them a missing fallback or subscript would be searched for
            /// again on every access.
            /// </summary>
            private bool _fallback_propget_valid = false;
            private FallbackPropertyGetDelegate _fallback_propget;

            private bool _fallback_propset_valid = false;
            private FallbackPropertySetDelegate _fallback_propset;

            private bool _subscriptget_valid = false;
            private SubscriptGetDelegate _subscriptget;

            private bool _subscriptset_valid = false;
            private SubscriptSetDelegate _subscriptset;

            /// <summary>
            /// These stay null until first requested and are never null afterward, because no match
            /// stores the shared empty array.
            /// </summary>
            private EquationSubscriptionDelegate[] _subscribedelegates;
            private EquationSubscriptionDelegate[] _unsubscribedelegates;

            /// <summary>
            /// These dictionaries store null for names with no adapter method, so repeated misses
            /// on the same name skip reflection.
            /// </summary>
            private Dictionary<string, PropertyGetDelegate> _propertygets = new Dictionary<string, PropertyGetDelegate>();
            private Dictionary<string, PropertySetDelegate> _propertysets = new Dictionary<string, PropertySetDelegate>();
            private Dictionary<string, MethodGroup> _constmethods = new Dictionary<string, MethodGroup>();
            private Dictionary<string, MethodGroup> _methods = new Dictionary<string, MethodGroup>();

            /// <summary>
            /// Collects adapters for the type itself, then each base class up to object, then every
            /// interface. Earlier entries win in the single-delegate lookups, so a derived type's
            /// adapter shadows a base-type or interface adapter with the same member.
            /// </summary>
            public ExposedType(Assembly bindingassembly, Type typ)
            {
                var adapters = new List<Type>(8);
                for (var t = typ; t != null; t = t.BaseType)
                {
                    var tn = Binding.GetTypeAdapterName(t);
                    var type = FindAdapter(bindingassembly, tn);
                    if (type != null)
                        adapters.Add(type);
                }

                // GetInterfaces includes interfaces inherited from base classes, so their adapters
                // follow all class adapters.
                foreach (var ifc in typ.GetInterfaces())
                {
                    var type = FindAdapter(bindingassembly, Binding.GetTypeAdapterName(ifc));
                    if (type != null)
                        adapters.Add(type);
                }

                _adapters = adapters.ToArray();
            }

            /// <summary>
            /// Shared by all instances and keyed by assembly, so the full type scan runs at most
            /// once per binding assembly for its stored result.
            /// </summary>
            private static readonly System.Collections.Concurrent.ConcurrentDictionary<Assembly, Dictionary<string, Type>> _namespaced_adapters = new System.Collections.Concurrent.ConcurrentDictionary<Assembly, Dictionary<string, Type>>();

            /// <summary>
            /// Most generated adapters stand in the global namespace; those that some files put in
            /// a namespace are found by their simple name.
            /// </summary>
            private static Type FindAdapter(Assembly bindingassembly, string name)
            {
                // The fast path finds adapters in the global namespace, whose full name equals the
                // generated name.
                var type = bindingassembly.GetType(name);
                if (type != null)
                    return type;
                // Indexes every namespaced TypeAdapter_ type by simple name; TryAdd keeps the
                // first type found when two namespaces share a name.
                var byname = _namespaced_adapters.GetOrAdd(bindingassembly, a =>
                {
                    var d = new Dictionary<string, Type>();
                    foreach (var t in a.GetTypes())
                        if (t.Namespace != null && t.Name.StartsWith("TypeAdapter_"))
                            d.TryAdd(t.Name, t);
                    return d;
                });
                // A missing name gives null, which the constructor skips.
                return byname.GetValueOrDefault(name);
            }

            /// <summary>
            /// Looks for property_get_&lt;name&gt; in adapter order and caches either the delegate
            /// or null for that name.
            /// </summary>
            public PropertyGetDelegate GetPropertyGet(string s)
            {
                PropertyGetDelegate del;
                if (_propertygets.TryGetValue(s, out del))
                    return del;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("property_get_" + s);
                    if (method != null)
                        return _propertygets[s] = (PropertyGetDelegate)Delegate.CreateDelegate(typeof(PropertyGetDelegate), method);
                }

                return _propertygets[s] = null;
            }

            public PropertySetDelegate GetPropertySet(string s)
            {
                PropertySetDelegate del;
                if (_propertysets.TryGetValue(s, out del))
                    return del;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("property_set_" + s);
                    if (method != null)
                        return _propertysets[s] = (PropertySetDelegate)Delegate.CreateDelegate(typeof(PropertySetDelegate), method);
                }

                return _propertysets[s] = null;
            }

            /// <summary>
            /// Same first-match rule as the named getters, but for the catch-all property_get that
            /// receives the name as an argument.
            /// </summary>
            public FallbackPropertyGetDelegate GetFallbackPropertyGet()
            {
                if (_fallback_propget_valid)
                    return _fallback_propget;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("property_get");
                    if (method != null)
                    {
                        _fallback_propget_valid = true;
                        _fallback_propget = (FallbackPropertyGetDelegate)Delegate.CreateDelegate(typeof(FallbackPropertyGetDelegate), method);
                        return _fallback_propget;
                    }
                }

                _fallback_propget_valid = true;
                return _fallback_propget = null;
            }

            public FallbackPropertySetDelegate GetFallbackPropertySet()
            {
                if (_fallback_propset_valid)
                    return _fallback_propset;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("property_set");
                    if (method != null)
                    {
                        _fallback_propset_valid = true;
                        _fallback_propset = (FallbackPropertySetDelegate)Delegate.CreateDelegate(typeof(FallbackPropertySetDelegate), method);
                        return _fallback_propset;
                    }
                }

                _fallback_propset_valid = true;
                return _fallback_propset = null;
            }

            public SubscriptGetDelegate GetSubscriptGet()
            {
                if (_subscriptget_valid)
                    return _subscriptget;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("subscript_get");
                    if (method != null)
                    {
                        _subscriptget_valid = true;
                        _subscriptget = (SubscriptGetDelegate)Delegate.CreateDelegate(typeof(SubscriptGetDelegate), method);
                        return _subscriptget;
                    }
                }

                _subscriptget_valid = true;
                return _subscriptget = null;
            }

            public SubscriptSetDelegate GetSubscriptSet()
            {
                if (_subscriptset_valid)
                    return _subscriptset;

                foreach (var adapter in _adapters)
                {
                    var method = adapter.GetMethod("subscript_set");
                    if (method != null)
                    {
                        _subscriptset_valid = true;
                        _subscriptset = (SubscriptSetDelegate)Delegate.CreateDelegate(typeof(SubscriptSetDelegate), method);
                        return _subscriptset;
                    }
                }

                _subscriptset_valid = true;
                return _subscriptset = null;
            }

            /// <summary>
            /// The group is null both when cached as empty and when newly found empty, so GetMember
            /// can test for null alone; the cache keys are names without the method_ prefix.
            /// </summary>
            public MethodGroup GetMethodGroup(string name)
            {
                MethodGroup group;
                if (_methods.TryGetValue(name, out group))
                    return group;
                group = new MethodGroup(_adapters, name, false);
                if (group.IsEmpty)
                    group = null;
                return _methods[name] = group;
            }

            /// <summary>
            /// Const groups are cached separately, since they are built from constmethod_ adapter
            /// methods.
            /// </summary>
            public MethodGroup GetConstMethodGroup(string name)
            {
                MethodGroup group;
                if (_constmethods.TryGetValue(name, out group))
                    return group;
                group = new MethodGroup(_adapters, name, true);
                if (group.IsEmpty)
                    group = null;
                return _constmethods[name] = group;
            }

            /// <summary>
            /// Unlike the single-delegate lookups, this collects every adapter's subscribe method,
            /// in adapter order.
            /// </summary>
            public EquationSubscriptionDelegate[] GetSubscribeDelegates()
            {
                if (_subscribedelegates == null)
                {
                    var list = new List<EquationSubscriptionDelegate>();
                    foreach (var adapter in _adapters)
                    {
                        MethodInfo method;
                        if ((method = adapter.GetMethod("subscribe")) != null)
                            list.Add((EquationSubscriptionDelegate)Delegate.CreateDelegate(typeof(EquationSubscriptionDelegate), method));
                    }

                    if (list.Count > 0)
                        _subscribedelegates = list.ToArray();
                    else
                        _subscribedelegates = EmptyEquationSubscribeDelegates;
                }

                return _subscribedelegates;
            }

            public EquationSubscriptionDelegate[] GetUnsubscribeDelegates()
            {
                if (_unsubscribedelegates == null)
                {
                    var list = new List<EquationSubscriptionDelegate>();
                    foreach (var adapter in _adapters)
                    {
                        MethodInfo method;
                        if ((method = adapter.GetMethod("unsubscribe")) != null)
                            list.Add((EquationSubscriptionDelegate)Delegate.CreateDelegate(typeof(EquationSubscriptionDelegate), method));
                    }

                    if (list.Count > 0)
                        _unsubscribedelegates = list.ToArray();
                    else
                        _unsubscribedelegates = EmptyEquationSubscribeDelegates;
                }

                return _unsubscribedelegates;
            }

            /// <summary>
            /// Shared empty result so that types without subscribe methods cost nothing on later
            /// calls.
            /// </summary>
            private static EquationSubscriptionDelegate[] EmptyEquationSubscribeDelegates = Array.Empty<EquationSubscriptionDelegate>();
        }
    }
}

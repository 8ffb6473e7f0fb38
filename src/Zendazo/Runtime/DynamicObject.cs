/*
 * Converts between plain CLR values and the runtime's script values in both directions.
 * ValueToObject turns every numeric primitive into a boxed double and passes booleans, strings and
 * other objects through unchanged. ObjectToValue<V> first unwraps a Value to its dynamic payload,
 * then tries these steps in order: an exact or assignable type match, per-target conversions
 * through Helpers, narrow integer targets by way of double, and read-only adapters over ZendazoMap
 * and ZendazoList. If none fits, it throws DynamicMarshalException. The two adapter classes keep
 * the source collection and a Binding, convert elements to the requested type on every read, and
 * turn CLR keys and items back into script form through the binding for lookups.
 */
using Zendazo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zendazo.Runtime
{
    public static class DynamicMarshal
    {
        /// <summary>
        /// Characters become their code as a double, so 'A' gives 65.0. Every numeric overload here
        /// boxes a double, whatever the source width.
        /// </summary>
        public static object ValueToObject(char key)    { return (double)key;}
        public static object ValueToObject(byte key)  { return (double)key;}
        public static object ValueToObject(sbyte key) { return (double)key;}
        public static object ValueToObject(short key)   { return (double)key;}
        public static object ValueToObject(ushort key) { return (double)key; }
        public static object ValueToObject(long key) { return (double)key; }
        public static object ValueToObject(uint key) { return (double)key; }
        public static object ValueToObject(ulong key) { return (double)key; }
        public static object ValueToObject(float key) { return (double)key; }
        public static object ValueToObject(int key) { return (double)key; }
        public static object ValueToObject(bool key) { return key; }
        public static object ValueToObject(string key) { return key; }
        /// <summary>
        /// Overload resolution picks this only when the argument's static type is Value. A Value
        /// passed as object reaches the object overload below and comes back unchanged.
        /// </summary>
        public static object ValueToObject(Value key) { throw new InvalidOperationException(); }
        public static object ValueToObject(object key) { return key; }

        /// <summary>
        /// The binding is used only by the adapter branches; the scalar conversions ignore it, and
        /// nested conversions inside this method call themselves without it.
        /// </summary>
        public static V ObjectToValue<V>(object o, Binding binding = null)
        {
            if (o is Value)
            {
                // Unwrapping happens first, so every later branch sees the payload (string,
                // double, bool or wrapped object) rather than the Value around it.
                o = (o as Value).GetDynamicValue();
            }

            // A null input, or a Value whose dynamic payload is null, yields default(V): null for
            // reference targets and zero for numeric ones, with no exception.
            if (o == null) { return default(V); }

            var fromT = o.GetType();

            if (typeof(V) == fromT)
            {
                return (V)o;
            }

            // This covers base classes and interfaces, so V = object returns any non-null input as
            // it is and never reaches the conversions below.
            if (typeof(V).IsAssignableFrom(fromT))
            {
                return (V)o;
            }

            // in theory, we could accept any type as a string,
            // but we only handle primitive operations at this point.
            if (typeof(V) == typeof(string))
            {
                if (fromT == typeof(bool))
                {
                    return (V)(object)Helpers.ToString((bool)o);
                }
                else if (fromT == typeof(int))
                {
                    return (V)(object)Helpers.ToString((int)o);
                }
                else if (fromT == typeof(double))
                {
                    return (V)(object)Helpers.ToString((double)o);
                }
                else if (fromT == typeof(Value))
                {
                    return (V)(object)Helpers.ToString((Value)o);
                }
                else if (Helpers.IsNumeric(fromT))
                {
                    return (V)(object)Helpers.ToString(Convert.ToDouble(o));
                }
                else
                {
                    // Any other object falls back to its own ToString.
                    return (V)(object)o.ToString();
                }
            }

            if (typeof(V) == typeof(bool))
            {
                if (fromT == typeof(int))
                {
                    return (V)(object)Helpers.ToBoolean((int)o);
                }
                else if (fromT == typeof(double))
                {
                    return (V)(object)Helpers.ToBoolean((double)o);
                }
                else if (fromT == typeof(string))
                {
                    return (V)(object)Helpers.ToBoolean((string)o);
                }
                else if (fromT == typeof(Value))
                {
                    return (V)(object)Helpers.ToBoolean((Value)o);
                }
                else if (Helpers.IsNumeric(fromT))
                {
                    return(V)(object)Helpers.ToBoolean(Convert.ToDouble(o));
                }
                else
                {
                    // A non-numeric, non-string object counts as true unless it is Undefined.
                    return (V)(object)!(o is Undefined);
                }
            }

            if (typeof(V) == typeof(double))
            {
                if (fromT == typeof(int))
                {
                    return (V)(object)Helpers.ToNumber((int)o);
                }
                else if (fromT == typeof(bool))
                {
                    return (V)(object)Helpers.ToNumber((bool)o);
                }
                else if (fromT == typeof(string))
                {
                    return (V)(object)Helpers.ToNumber((string)o);
                }
                else if (fromT == typeof(Value))
                {
                    return (V)(object)Helpers.ToNumber((Value)o);
                }
                else if (Helpers.IsNumeric(fromT))
                {
                    return (V)(object)Convert.ToDouble(o);
                }
                else
                {
                    // The same rule as the boolean case, as a number: Undefined gives 0.0, any
                    // other object 1.0.
                    return (V)(object)(o is Undefined ? 0.0 : 1.0);
                }
            }


            if (typeof(V) == typeof(Value))
            {
                if (o is Value)
                {
                    return (V)(object)(Value)o;
                }
                else if (fromT == typeof(bool))
                {
                    return (V)(object)Value.Make((bool)o);
                }
                else if (fromT == typeof(int))
                {
                    return (V)(object)Value.Make((int)o);
                }
                else if (fromT == typeof(double))
                {
                    return (V)(object)Value.Make((double)o);
                }
                else if (fromT == typeof(Value))
                {
                    return (V)(object)Value.Make((Value)o);
                }
                else if (Helpers.IsNumeric(fromT))
                {
                    return (V)(object)Value.Make(Convert.ToDouble(o));
                }
                else
                {
                    // Objects of other types are wrapped through Value.Make(object), which gives
                    // an ObjectValue.
                    return (V)(object)Value.Make(o);
                }
            }

            // Narrow integer targets are reached only when the input is not already of that type.
            // The input is converted to double first and then cast, which truncates toward zero,
            // so a double 3.9 becomes 3 and -2.5 becomes -2.
            if (typeof(V) == typeof(int))
            {
                return (V)(object)(int)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(uint))
            {
                return (V)(object)(uint)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(short))
            {
                return (V)(object)(short)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(ushort))
            {
                return (V)(object)(ushort)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(byte))
            {
                return (V)(object)(byte)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(sbyte))
            {
                return (V)(object)(sbyte)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(char))
            {
                // Goes through ushort because a char cast expects an integral code, so 65.0
                // becomes 'A'.
                return (V)(object)(char)(ushort)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(long))
            {
                return (V)(object)(long)ObjectToValue<double>(o);
            }
            if (typeof(V) == typeof(ulong))
            {
                return (V)(object)(ulong)ObjectToValue<double>(o);
            }

            // Only the IDictionary<,> interface itself matches, not Dictionary<,> or other
            // implementations. The result is a read-only view whose entries convert on each
            // access and whose keys are looked up through the binding.
            if (o is ZendazoMap && typeof(V).IsGenericType && typeof(V).GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                Type[] kv = typeof(V).GetGenericArguments();
                Type dict_t = typeof(IDictionary_Adapter<,>).MakeGenericType(kv);
                // The adapter is built by reflection, using its (Binding, ZendazoMap) constructor,
                // with the binding as passed in, which may be the default null.
                return (V)(dict_t.GetConstructor(new Type[] { typeof(Binding), typeof(ZendazoMap) }).Invoke(new Object[] { binding, o }));
            }

            if (o is ZendazoList && typeof(V).IsGenericType && typeof(V).GetGenericTypeDefinition() == typeof(IList<>))
            {
                Type[] kv = typeof(V).GetGenericArguments();
                Type list_t = typeof(IList_Adapter<>).MakeGenericType(kv);
                return (V)(list_t.GetConstructor(new Type[] { typeof(Binding), typeof(ZendazoList) }).Invoke(new Object[] { binding, o }));
            }


            // Reached for any target type not covered above, including Dictionary<,> or List<>
            // requested from a script map or list.
            throw new DynamicMarshalException(fromT, typeof(V));
        }
    }

    /// <summary>
    /// Presents a ZendazoList as a read-only IList&lt;T&gt;. Nothing is copied: each read converts
    /// the stored element to T, so two reads of the same index produce separately converted
    /// results. Every mutating member throws NotSupportedException.
    /// </summary>
    public class IList_Adapter<T> : ImmutableScriptObject, IList<T>
    {
        private Binding _binding;
        private ZendazoList _l;

        public IList_Adapter(Binding binding, ZendazoList l)
        {
            _l = l;
            _binding = binding;
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Enumerates with conversion and writes without a bounds check, so a destination
            // shorter than arrayIndex + Count fails with the array's own index exception partway
            // through.
            foreach (var kv in this)
            {
                array[arrayIndex++] = kv;
            }
        }

        public int IndexOf(T item)
        {
            // The item is converted to script form through the binding before searching, so
            // matching follows the stored elements' equality rather than T's; these lookups need a
            // non-null binding.
            return _l._imp.IndexOf(_binding.MakeDynamic(item));
        }

        public T this[int index]
        {
            get
            {
                // An out-of-range index fails in the underlying list before any conversion
                // happens.
                return DynamicMarshal.ObjectToValue<T>(_l._imp[index], _binding);
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public bool Contains(T item)
        {
            return _l._imp.Contains(_binding.MakeDynamic(item));
        }

        public int Count
        {
            get { return _l._imp.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var o in _l._imp)
            {
                yield return DynamicMarshal.ObjectToValue<T>(o, _binding);
            }
        }

        /// <summary>
        /// The non-generic enumerator yields the same converted values, boxed.
        /// </summary>
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var o in _l._imp)
            {
                yield return DynamicMarshal.ObjectToValue<T>(o, _binding);
            }
        }
    }

    /// <summary>
    /// Presents a ZendazoMap as a read-only IDictionary&lt;K,V&gt; with the same lazy conversion as
    /// the list adapter. Keys are converted back to script form through the binding for lookups.
    /// Mutators, Contains(KeyValuePair) and CopyTo all throw NotSupportedException.
    /// </summary>
    public class IDictionary_Adapter<K, V> : ImmutableScriptObject, IDictionary<K, V>
    {
        private Binding _binding;
        private ZendazoMap _m;

        public IDictionary_Adapter(Binding binding, ZendazoMap m)
        {
            _m = m;
            _binding = binding;
        }

        public void Add(K key, V value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(K key)
        {
            throw new NotSupportedException();
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int Count
        {
            get
            {
                return _m._imp.Count;
            }
        }

        public bool ContainsKey(K key)
        {
            // Lookup keys go through _binding.MakeDynamic, so a CLR key matches only if its script
            // form matches a stored key.
            return _m._imp.ContainsKey(_binding.MakeDynamic(key));
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Add(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue(K key, out V value)
        {
            Value val;
            // The stored value is converted only when the key is found; a missing key returns
            // false with default(V).
            if (_m._imp.TryGetValue(_binding.MakeDynamic(key), out val))
            {
                value = DynamicMarshal.ObjectToValue<V>(val, _binding);
                return true;
            }
            value = default(V);
            return false;
        }

        public V this[K key]
        {
            get
            {
                return DynamicMarshal.ObjectToValue<V>(_m._imp[_binding.MakeDynamic(key)], _binding);
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public ICollection<K> Keys
        {
            get
            {
                // Builds a fresh list on every call, so the result is a snapshot that later map
                // changes do not affect. Keys are converted without the binding, unlike values.
                var l = new List<K>();
                foreach (var kv in _m._imp.Keys)
                {
                    l.Add(DynamicMarshal.ObjectToValue<K>(kv));
                }
                return l;
            }
        }

        public ICollection<V> Values
        {
            get
            {
                var l = new List<V>();
                foreach (var kv in _m._imp.Values)
                {
                    l.Add(DynamicMarshal.ObjectToValue<V>(kv, _binding));
                }
                return l;
            }
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (var kv in _m._imp)
            {
                // Each pair is converted as it is yielded: the key without the binding, the value
                // with it.
                yield return new KeyValuePair<K, V>(DynamicMarshal.ObjectToValue<K>(kv.Key), DynamicMarshal.ObjectToValue<V>(kv.Value, _binding));
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var kv in _m._imp)
            {
                // The non-generic enumerator yields DictionaryEntry objects rather than boxed
                // KeyValuePair values.
                yield return new DictionaryEntry(DynamicMarshal.ObjectToValue<K>(kv.Key), DynamicMarshal.ObjectToValue<V>(kv.Value, _binding));
            }
        }
    }
}

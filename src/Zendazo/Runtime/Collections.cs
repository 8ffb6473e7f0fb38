using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zendazo.Runtime
{
    /// <summary>
    /// The arguments of a call: values in order, each with the name it was passed under (null for
    /// a positional argument). Names and Values are exactly Length long.
    /// </summary>
    public class ArgList
    {
        public static readonly ArgList Empty = new ArgList(0);

        private Value[] _values;
        private string[] _names;
        private int _count;

        public ArgList(int capacity)
        {
            _values = capacity == 0 ? Helpers.EmptyValues : new Value[capacity];
            _names = capacity == 0 ? Helpers.EmptyStrings : new string[capacity];
        }

        public int Length { get { return _count; } }

        public Value[] Values
        {
            get
            {
                if (_values.Length != _count)
                    Array.Resize(ref _values, _count);
                return _values;
            }
        }

        public string[] Names
        {
            get
            {
                if (_names.Length != _count)
                    Array.Resize(ref _names, _count);
                return _names;
            }
        }

        public void Push(Value value)
        {
            Push(null, value);
        }

        public void Push(string name, Value value)
        {
            if (_count == _values.Length)
            {
                Array.Resize(ref _values, _count + 1);
                Array.Resize(ref _names, _count + 1);
            }
            _values[_count] = value ?? Value.UndefinedValue;
            _names[_count] = name;
            _count++;
        }
    }

    /// <summary>
    /// A script object whose members never change, so no equation needs to watch it.
    /// </summary>
    public abstract class ImmutableScriptObject : ScriptObject
    {
        internal override bool IsMutable { get { return false; } }
    }

    /// <summary>
    /// An item of a typed data source: the item, the type name (and section) the UI picks its
    /// template by.
    /// </summary>
    public interface TypedValue
    {
        object Value { get; }
        string Type { get; }
        string Section { get; }
    }

    /// <summary>
    /// A data source with no items that never changes.
    /// </summary>
    public class EmptyDataSource : IDataSource
    {
        public int Count { get { return 0; } }

        public object this[int index] { get { return null; } }

        public event DataSourceChangedDelegate Changed { add { } remove { } }
    }

    /// <summary>
    /// A script list. It is also a data source, so a list made by a script can feed a view: the
    /// view reads the items' host values and is told when the list changes.
    /// </summary>
    public class ZendazoList : ScriptObject, IEnumerable<Value>, IDataSource
    {
        internal readonly List<Value> _imp;

        public ZendazoList()
        {
            _imp = new List<Value>();
        }

        public ZendazoList(IEnumerable<Value> values)
        {
            _imp = new List<Value>(values);
        }

        public int Count { get { return _imp.Count; } }

        public Value this[int index] { get { return _imp[index]; } }

        object IDataSource.this[int index] { get { return _imp[index].GetDynamicValue(); } }

        public event DataSourceChangedDelegate Changed;

        private void OnChanged()
        {
            Changed?.Invoke(this);
        }

        public int property_count { get { return _imp.Count; } }

        /// <summary>
        /// First and last item; undefined for an empty list. The top is the last item pushed.
        /// </summary>
        public Value property_first { get { return _imp.Count > 0 ? _imp[0] : Value.UndefinedValue; } }
        public Value property_last { get { return _imp.Count > 0 ? _imp[_imp.Count - 1] : Value.UndefinedValue; } }
        public Value property_top { get { return property_last; } }

        /// <summary>
        /// The list looked up by value: subscripting it with an item gives that item's position,
        /// -1 when the list does not hold it.
        /// </summary>
        public ByValue property_by_value { get { return new ByValue(this); } }

        public class ByValue : ScriptObject
        {
            readonly ZendazoList _list;

            public ByValue(ZendazoList list)
            {
                _list = list;
            }

            public int subscript_get(Value value)
            {
                return _list._imp.IndexOf(value);
            }
        }

        public Value subscript_get(int index)
        {
            return _imp[index];
        }

        public void subscript_set(int index, Value value)
        {
            _imp[index] = value ?? Value.UndefinedValue;
            OnChanged();
        }

        /// <summary>
        /// Appends an item while a list comprehension builds the list.
        /// </summary>
        public void constmethod_add_for_listcomp(Value val)
        {
            _imp.Add(val);
        }

        public void method_push(Value val)
        {
            _imp.Add(val ?? Value.UndefinedValue);
            OnChanged();
        }

        /// <summary>
        /// The consthack members add and insert where the script is in a const context (an
        /// equation building a list); they change the list as add and insert do.
        /// </summary>
        public void constmethod_add_consthack(Value val)
        {
            method_push(val);
        }

        public void constmethod_insert_consthack(int index, Value val)
        {
            method_insert(index, val);
        }

        public void method_insert(int index, Value val)
        {
            _imp.Insert(index, val ?? Value.UndefinedValue);
            OnChanged();
        }

        /// <summary>
        /// Takes the last item off and gives it; undefined (and no change) for an empty list.
        /// </summary>
        public Value method_pop()
        {
            var top = property_top;
            if (_imp.Count > 0)
            {
                _imp.RemoveAt(_imp.Count - 1);
                OnChanged();
            }
            return top;
        }

        public void method_remove(Value val)
        {
            if (_imp.Remove(val))
                OnChanged();
        }

        public void method_remove_at(int index)
        {
            _imp.RemoveAt(index);
            OnChanged();
        }

        public void method_reverse()
        {
            _imp.Reverse();
            OnChanged();
        }

        public void method_clear()
        {
            _imp.Clear();
            OnChanged();
        }

        /// <summary>
        /// Puts the items in a random order; with a MathRandom (math.new_random(seed)) the order
        /// follows its sequence, so one seed gives one order.
        /// </summary>
        public void method_randomize()
        {
            Base.Extensions.Shuffle(_imp);
            OnChanged();
        }

        public void method_randomize_seed(Zendazo.Lib.MathRandom random)
        {
            for (int i = _imp.Count - 1; i > 0; i--)
            {
                int j = random.constmethod_next_range(i + 1);
                (_imp[i], _imp[j]) = (_imp[j], _imp[i]);
            }
            OnChanged();
        }

        /// <summary>
        /// The const members leave the list as it is and give a new list (or a value).
        /// </summary>
        public ZendazoList constmethod_randomized()
        {
            var list = constmethod_clone();
            Base.Extensions.Shuffle(list._imp);
            return list;
        }

        public ZendazoList constmethod_randomized_seed(int seed)
        {
            var list = constmethod_clone();
            list.method_randomize_seed(new Zendazo.Lib.MathRandom(new Random(seed)));
            return list;
        }

        public ZendazoList constmethod_clone()
        {
            return new ZendazoList(_imp);
        }

        public ZendazoList constmethod_skip(int count)
        {
            return new ZendazoList(_imp.Skip(count));
        }

        public ZendazoList constmethod_take(int count)
        {
            return new ZendazoList(_imp.Take(count));
        }

        /// <summary>
        /// The items from start up to (not including) end.
        /// </summary>
        public ZendazoList constmethod_slice(int start, int end)
        {
            return new ZendazoList(_imp.Skip(start).Take(end - start));
        }

        public ZendazoList constmethod_concat(ZendazoList other)
        {
            return new ZendazoList(_imp.Concat(other._imp));
        }

        public ZendazoList constmethod_distinct()
        {
            return new ZendazoList(_imp.Distinct());
        }

        /// <summary>
        /// Items that are lists are replaced by their items, down to depth levels.
        /// </summary>
        public ZendazoList constmethod_flatten(int depth)
        {
            var list = new ZendazoList();
            foreach (var v in _imp)
            {
                if (depth > 0 && v.GetObject() is ZendazoList inner)
                    list._imp.AddRange(inner.constmethod_flatten(depth - 1)._imp);
                else
                    list._imp.Add(v);
            }
            return list;
        }

        public ZendazoList constmethod_map(Func<Value, Value> f)
        {
            return new ZendazoList(_imp.Select(f));
        }

        /// <summary>
        /// A stable sort by the comparison f (negative, zero or positive, as for Comparison).
        /// </summary>
        public ZendazoList constmethod_order_by(Func<Value, Value, int> f)
        {
            return new ZendazoList(_imp.OrderBy(v => v, Comparer<Value>.Create((a, b) => f(a, b))));
        }

        public Value constmethod_reduce(Value initial, Func<Value, Value, Value> f)
        {
            return _imp.Aggregate(initial, f);
        }

        public bool constmethod_all(Func<Value, bool> f)
        {
            return _imp.All(f);
        }

        public bool constmethod_contains(Value val)
        {
            return _imp.Contains(val);
        }

        public int constmethod_index_of(Value val)
        {
            return _imp.IndexOf(val);
        }

        public Value constmethod_get_first_or_null()
        {
            return property_first;
        }

        /// <summary>
        /// A list of key/value pairs (two-item tuples, as a map enumerates) made into a map.
        /// </summary>
        public ZendazoMap constmethod_to_map()
        {
            var map = new ZendazoMap();
            foreach (var v in _imp)
            {
                var pair = (ZendazoTuple)v.GetObject();
                map._imp[pair[0]] = pair[1];
            }
            return map;
        }

        public IEnumerator<Value> GetEnumerator()
        {
            return _imp.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _imp.GetEnumerator();
        }
    }

    /// <summary>
    /// A script map from keys to values; its string keys also read and write as properties.
    /// </summary>
    public class ZendazoMap : ScriptObject, IEnumerable<ZendazoKeyValuePair>
    {
        internal readonly Dictionary<Value, Value> _imp = new Dictionary<Value, Value>();

        public ZendazoMap()
        {
        }

        public ZendazoMap(string[] keys, Value[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                _imp[Value.Make(keys[i])] = values[i];
        }

        public ZendazoMap(Value[] keys, Value[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                _imp[keys[i]] = values[i];
        }

        public int Count { get { return _imp.Count; } }

        /// <summary>
        /// A missing key reads as undefined.
        /// </summary>
        public Value property_get(string name)
        {
            return _imp.TryGetValue(Value.Make(name), out var v) ? v : Value.UndefinedValue;
        }

        /// <summary>
        /// Equations that read the map are not told by the map itself: the caller tells the
        /// context (BrooContext.NotifyChanged) as for any other object.
        /// </summary>
        public void property_set(string name, Value value)
        {
            _imp[Value.Make(name)] = value ?? Value.UndefinedValue;
        }

        public int property_count { get { return _imp.Count; } }

        /// <summary>
        /// A missing key reads as undefined.
        /// </summary>
        public Value subscript_get(Value key)
        {
            return _imp.TryGetValue(key, out var v) ? v : Value.UndefinedValue;
        }

        public void subscript_set(Value key, Value value)
        {
            _imp[key] = value ?? Value.UndefinedValue;
        }

        public bool constmethod_contains(Value key)
        {
            return _imp.ContainsKey(key);
        }

        public Value constmethod_get(Value key)
        {
            return subscript_get(key);
        }

        public ZendazoList constmethod_keys()
        {
            return new ZendazoList(_imp.Keys);
        }

        public ZendazoList constmethod_values()
        {
            return new ZendazoList(_imp.Values);
        }

        public ZendazoMap constmethod_clone()
        {
            return new ZendazoMap(_imp.Keys.ToArray(), _imp.Values.ToArray());
        }

        public void method_clear()
        {
            _imp.Clear();
        }

        public void method_remove(Value key)
        {
            _imp.Remove(key);
        }

        public IEnumerator<ZendazoKeyValuePair> GetEnumerator()
        {
            return _imp.Select(kv => new ZendazoKeyValuePair(kv.Key, kv.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A fixed row of script values.
    /// </summary>
    public class ZendazoTuple : ITuple
    {
        private readonly Value[] _values;

        public ZendazoTuple(Value[] values)
        {
            _values = values;
        }

        protected override object[] InternalValues
        {
            get { return _values.Cast<object>().ToArray(); }
        }

        public Value this[int index] { get { return _values[index]; } }

        public Value subscript_get(int index)
        {
            return _values[index];
        }

        public void subscript_set(int index, Value value)
        {
            _values[index] = value ?? Value.UndefinedValue;
        }
    }

    /// <summary>
    /// What a script sees of a host list: it enumerates the list's items.
    /// </summary>
    public class IListWrapper : IEnumerable
    {
        private readonly Binding _binding;
        private readonly IList _list;

        public IListWrapper(Binding binding, IList list)
        {
            _binding = binding;
            _list = list;
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public override string ToString()
        {
            return "[list " + _list.Count + "]";
        }
    }

    /// <summary>
    /// What a script sees of a host dictionary: it enumerates the dictionary's entries as key/value
    /// pairs.
    /// </summary>
    public class IDictionaryWrapper : IEnumerable
    {
        private readonly Binding _binding;
        private readonly IDictionary _dict;

        public IDictionaryWrapper(Binding binding, IDictionary dict)
        {
            _binding = binding;
            _dict = dict;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (DictionaryEntry e in _dict)
                yield return new ZendazoKeyValuePair(_binding.MakeDynamic(e.Key), _binding.MakeDynamic(e.Value));
        }

        public override string ToString()
        {
            return "[map " + _dict.Count + "]";
        }
    }

    /// <summary>
    /// A script function closed over the scope it was made in.
    /// </summary>
    public class Function : SelfObjectValue
    {
        public readonly BrooContext _cx;
        private readonly Scope _closure;
        private readonly BrooxFunction _def;

        public Function(BrooContext cx, Scope closure, BrooxFunction def)
        {
            _cx = cx;
            _closure = closure;
            _def = def;
        }

        public string Name { get { return _def.Name; } }

        public override string ToString()
        {
            return "[function " + _def.Name + "]";
        }

        /// <summary>
        /// Runs the body in a new scope under the closure. A parameter takes the positional
        /// argument at its index, else the argument of its name, else its default. When called
        /// while an equation evaluates, what the body reads is read by that equation.
        /// </summary>
        public Value Call(ArgList args, Equation eq = null)
        {
            var scope = new Scope(_cx, _closure, _def.Scope, false);
            var names = args.Names;
            var values = args.Values;
            for (int i = 0; i < _def.Params.Length; i++)
            {
                var p = _def.Params[i];
                Value val = null;
                if (i < values.Length && names[i] == null)
                    val = values[i];
                else
                {
                    for (int j = 0; j < names.Length; j++)
                    {
                        if (names[j] == p.Name)
                        {
                            val = values[j];
                            break;
                        }
                    }
                }
                if (val == null)
                    val = new Interpreter(_cx).Run(scope, p.Code, ArgList.Empty, _def.Name + ":" + p.Name, eq);
                scope.Set(p.Name, val);
            }
            return new Interpreter(_cx).Run(scope, _def.Code, args, _def.Name, eq);
        }
    }
}

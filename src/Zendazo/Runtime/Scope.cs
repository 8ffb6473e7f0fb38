using System;
using System.Collections.Generic;

namespace Zendazo.Runtime
{
    /// <summary>
    /// A runtime scope: the variables its descriptor declares plus those set on it, and a parent
    /// that is searched for every name it doesn't hold. Equations that read a variable are told
    /// when the variable is set again.
    /// </summary>
    public class Scope : IScope
    {
        /// <summary>
        /// One variable. A dynamic variable (set from a Func&lt;object&gt;) is read through its
        /// callback on every read and tells no one of changes.
        /// </summary>
        internal sealed class Variable
        {
            public Value Value = Value.UndefinedValue;
            public Func<object> Getter;
            public NotificationList Observers;
        }

        private readonly BrooContext _cx;
        private readonly Scope _parent;
        private readonly BrooxScope _descriptor;
        private readonly bool _isglobal;
        private readonly Dictionary<string, Variable> _vars = new Dictionary<string, Variable>();

        public Scope(BrooContext cx, Scope parent, BrooxScope descriptor, bool isglobal)
        {
            _cx = cx;
            _parent = parent;
            _descriptor = descriptor ?? BrooxScope.Empty;
            _isglobal = isglobal;
            foreach (var entry in _descriptor.Entries)
                _vars[entry.Name] = new Variable();
        }

        public Scope Parent { get { return _parent; } }

        public bool IsGlobal { get { return _isglobal; } }

        public BrooxScope ScopeDescriptor { get { return _descriptor; } }

        public BrooContext Context { get { return _cx; } }

        private Variable Find(string name)
        {
            for (var s = this; s != null; s = s._parent)
            {
                if (s._vars.TryGetValue(name, out var v))
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Reads a variable from this scope or the nearest parent that holds it. Throws for a name
        /// no scope holds.
        /// </summary>
        public Value Get(string name)
        {
            return Get(name, null);
        }

        /// <summary>
        /// As Get; the equation being evaluated (if any) is told of later changes of the variable.
        /// </summary>
        public Value Get(string name, Equation eq)
        {
            var v = Find(name);
            if (v == null)
                throw new BrooRuntimeException("undefined variable: " + name);

            if (v.Getter != null)
                return _cx.Binding.MakeDynamic(v.Getter());

            if (eq != null)
                eq.DependOn(v);
            return v.Value;
        }

        /// <summary>
        /// Assigns to the nearest scope that holds the name; a name no scope holds is declared in
        /// this one. Used by script assignments.
        /// </summary>
        public void Assign(string name, Value value)
        {
            var v = Find(name);
            if (v == null)
                _vars[name] = v = new Variable();
            Store(v, value);
        }

        /// <summary>
        /// Sets the variable in this scope, declaring it here if this scope doesn't hold it yet
        /// (so it shadows a parent's variable of that name).
        /// </summary>
        public void Set(string name, Value value)
        {
            if (!_vars.TryGetValue(name, out var v))
                _vars[name] = v = new Variable();
            Store(v, value ?? Value.UndefinedValue);
        }

        private static void Store(Variable v, Value value)
        {
            v.Getter = null;
            if (ReferenceEquals(v.Value, value))
                return;
            v.Value = value;
            v.Observers.Dirty();
        }

        public void Set(string s, object value)
        {
            Set(s, _cx == null ? Value.MakeDynamic(value) : _cx.Binding.MakeDynamic(value));
        }

        public void Set(string s, bool value)
        {
            Set(s, Value.Make(value));
        }

        public void Set(string s, int value)
        {
            Set(s, Value.Make(value));
        }

        public void Set(string s, double value)
        {
            Set(s, Value.Make(value));
        }

        public void Set(string s, string value)
        {
            Set(s, Value.Make(value));
        }

        public void Set(string s, Func<object> value)
        {
            if (!_vars.TryGetValue(s, out var v))
                _vars[s] = v = new Variable();
            v.Value = Value.UndefinedValue;
            v.Getter = value;
            v.Observers.Dirty();
        }
    }
}

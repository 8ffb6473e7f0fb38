using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zendazo.Runtime
{
    /// <summary>
    /// A script expression bound to the scope it was made in. Its value is computed on demand and
    /// kept until something it read changes: a variable, an object the context is told changed
    /// (BrooContext.NotifyChanged), or another equation. Then it turns dirty, tells its handlers
    /// and the equations that read it, and computes again on the next read.
    /// </summary>
    public class Equation : Value, IEquation
    {
        private readonly BrooContext _cx;
        private readonly Scope _scope;
        private readonly BrooxCode _code;

        private Value _cached;
        private bool _dirty = true;
        private bool _parked;
        private bool _evaluating;

        private readonly List<ValueChangedDelegate> _handlers = new List<ValueChangedDelegate>();
        // Equations that read this one.
        private NotificationList _dependents;
        // What this equation read during its last evaluation.
        private readonly List<KeyValuePair<DependencyType, object>> _dependencies = new List<KeyValuePair<DependencyType, object>>();

        public Equation(BrooContext cx, Scope scope, BrooxCode code)
        {
            _cx = cx;
            _scope = scope;
            _code = code;
        }

        public Scope Scope { get { return _scope; } }

        public bool IsDirty { get { return _dirty; } }

        private bool HasObservers { get { return _handlers.Count > 0 || _dependents.Count > 0; } }

        /// <summary>
        /// The value, computed again when the equation is dirty.
        /// </summary>
        public Value Evaluate()
        {
            if (!_dirty && _cached != null)
                return _cached;

            if (_evaluating)
                throw new BrooRuntimeException("equation depends on itself");

            ReleaseDependencies();
            // Cleared before running, so a change made while it runs turns it dirty again.
            _dirty = false;
            _evaluating = true;
            try
            {
                PerfCounters.EquationEvaluation();
                var v = new Interpreter(_cx).Run(_scope, _code, ArgList.Empty, "equation", this);
                if (v is Equation inner)
                {
                    DependOn(inner);
                    v = inner.Evaluate();
                }
                _cached = v;
            }
            catch
            {
                _dirty = true;
                _cached = null;
                throw;
            }
            finally
            {
                _evaluating = false;
            }

            if (!HasObservers)
                Park();
            return _cached;
        }

        #region dependencies

        internal void DependOn(Scope.Variable v)
        {
            v.Observers = v.Observers.Subscribe(this);
            _dependencies.Add(new KeyValuePair<DependencyType, object>(DependencyType.Variable, v));
        }

        internal void DependOn(Equation other)
        {
            if (ReferenceEquals(other, this))
                return;
            other._dependents = other._dependents.Subscribe(this);
            _dependencies.Add(new KeyValuePair<DependencyType, object>(DependencyType.Equation, other));
        }

        /// <summary>
        /// Strings and value types never change in place, so only other objects are watched.
        /// </summary>
        internal void DependOnObject(object o)
        {
            if (o == null || o is string || o.GetType().IsValueType || o is Primitive || o is Undefined || ReferenceEquals(o, this))
                return;
            _cx.NotificationDispatcher.Subscribe(o, this);
            _dependencies.Add(new KeyValuePair<DependencyType, object>(DependencyType.Object, o));
        }

        private void ReleaseDependencies()
        {
            foreach (var dep in _dependencies)
            {
                switch (dep.Key)
                {
                    case DependencyType.Variable:
                        var v = (Scope.Variable)dep.Value;
                        v.Observers = v.Observers.Unsubscribe(this);
                        break;
                    case DependencyType.Equation:
                        ((Equation)dep.Value).RemoveDependent(this);
                        break;
                    case DependencyType.Object:
                        _cx.NotificationDispatcher.Unsubscribe(dep.Value, this);
                        break;
                }
            }
            _dependencies.Clear();
        }

        private void RemoveDependent(Equation eq)
        {
            _dependents = _dependents.Unsubscribe(eq);
            if (!HasObservers)
                Park();
        }

        #endregion

        /// <summary>
        /// Marks the equation dirty and tells its handlers and the equations that read it, once per
        /// change: an equation already dirty tells no one again.
        /// </summary>
        public void Dirty()
        {
            if (_dirty)
                return;
            _dirty = true;

            foreach (var h in _handlers.ToArray())
                h(this);
            _dependents.Dirty();
        }

        #region parking

        private void Park()
        {
            if (_parked || _cx == null)
                return;
            _parked = true;
            _cx.ParkUnobserved(this);
        }

        internal void Unpark()
        {
            _parked = false;
        }

        /// <summary>
        /// An equation that still has no handler and no reader lets go of what it watches; it
        /// subscribes again when it is next read.
        /// </summary>
        internal void ReleaseIfUnobserved()
        {
            if (HasObservers)
                return;
            ReleaseDependencies();
            _cached = null;
            _dirty = true;
        }

        #endregion

        #region IEquation

        public bool Connect(ValueChangedDelegate eventhandler)
        {
            _handlers.Add(eventhandler);
            return true;
        }

        public void Disconnect(ValueChangedDelegate eventhandler)
        {
            _handlers.Remove(eventhandler);
            if (!HasObservers)
                Park();
        }

        public string GetStringValue() { return Evaluate().GetString(); }
        public double GetNumberValue() { return Evaluate().GetNumber(); }
        public bool GetBooleanValue() { return Evaluate().GetBoolean(); }
        public object GetObjectValue() { return Evaluate().GetDynamicValue(); }

        #endregion

        #region Value

        public override double GetNumber() { return Evaluate().GetNumber(); }
        public override bool GetBoolean() { return Evaluate().GetBoolean(); }
        public override string GetString() { return Evaluate().GetString(); }
        public override object GetObject() { return Evaluate().GetObject(); }
        public override object GetDynamicValue() { return Evaluate().GetDynamicValue(); }

        internal override bool Op_eq_str(string b) { return Evaluate().Op_eq_str(b); }
        internal override bool Op_eq_bool(bool b) { return Evaluate().Op_eq_bool(b); }
        internal override bool Op_eq_double(double b) { return Evaluate().Op_eq_double(b); }
        internal override bool Op_eq_object(object o) { return Evaluate().Op_eq_object(o); }
        internal override bool Op_eq_Value(Value r) { return Evaluate().Op_eq_Value(r); }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        #endregion
    }

    /// <summary>
    /// The equations that read an object. Script objects carry theirs; other objects find theirs
    /// through the dispatcher.
    /// </summary>
    internal sealed class NotificationContainer
    {
        public NotificationList List;
    }

    /// <summary>
    /// Joins objects to the equations that read them. The first equation to read an object runs
    /// the binding's subscribe adapters for it (which hook its change events to
    /// BrooContext.NotifyChanged), the last one to let go runs the unsubscribe adapters.
    /// </summary>
    public class NotificationDispatcher
    {
        private readonly BrooContext _cx;
        private readonly ConditionalWeakTable<object, NotificationContainer> _containers = new ConditionalWeakTable<object, NotificationContainer>();

        public NotificationDispatcher(BrooContext cx)
        {
            _cx = cx;
        }

        private NotificationContainer GetContainer(object o, bool create)
        {
            if (o is ScriptObject so)
            {
                if (so._container == null && create)
                    so._container = new NotificationContainer();
                return so._container;
            }

            if (_containers.TryGetValue(o, out var c))
                return c;
            if (!create)
                return null;
            c = new NotificationContainer();
            _containers.Add(o, c);
            return c;
        }

        internal void Subscribe(object o, Equation eq)
        {
            var c = GetContainer(o, true);
            bool first = c.List.Count == 0;
            c.List = c.List.Subscribe(eq);
            if (first)
                _cx.Binding.Subscribe(o);
        }

        internal void Unsubscribe(object o, Equation eq)
        {
            var c = GetContainer(o, false);
            if (c == null)
                throw new BrooRuntimeException("unmatched unsubscribe");
            c.List = c.List.Unsubscribe(eq);
            if (c.List.Count == 0)
            {
                if (o is ScriptObject so)
                    so._container = null;
                else
                    _containers.Remove(o);
                _cx.Binding.Unsubscribe(o);
            }
        }

        /// <summary>
        /// Turns dirty every equation that read o. No effect when none did.
        /// </summary>
        public void NotifyChanged(object o)
        {
            if (o == null)
                return;
            var c = GetContainer(o, false);
            if (c != null)
                c.List.Dirty();
        }
    }
}

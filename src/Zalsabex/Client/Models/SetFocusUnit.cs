/*
 * Keeps an ordered list of values as a set criterion that is empty when the list has no items. The
 * method_ and property_ members form the scripted surface: add and remove fire OnChanged only when
 * the list actually changes, while toggle always changes the list and always fires. GetAll and
 * property_list hand out the list itself.
 */
using System;
using System.Collections.Generic;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class SetFocusUnit<T> : FocusUnit
    {
        protected List<T> _list = new List<T>();

        public override bool IsSame(FocusUnit o)
        {
            if (!base.IsSame(o))
                return false;
            return EqualUtils.IsEqualTo<T>(_list, ((SetFocusUnit<T>)o)._list);
        }

        public override bool IsEmpty { get { return _list.Count == 0; } }

        public override void Clear()
        {
            // Returning early avoids firing OnChanged when nothing was removed.
            if (IsEmpty)
                return;
            _list.Clear();
            OnChanged();
        }

        public bool method_remove(T t)
        {
            bool b = _list.Remove(t);
            if (b)
                OnChanged();
            return b;
        }

        public int property_count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Removes t if present, otherwise appends it, so two calls with the same item restore the
        /// original list.
        /// </summary>
        public void method_toggle(T t)
        {
            if (!_list.Remove(t))
            {
                _list.Add(t);
            }
            OnChanged();
        }

        public void method_add(T t)
        {
            // The Contains check keeps the list free of repeats and skips OnChanged when t is
            // already present.
            if (!_list.Contains(t))
            {
                _list.Add(t);
                OnChanged();
            }
        }

        public List<T> GetAll()
        {
            // Returns the live list, not a copy, so edits made through it do not fire OnChanged.
            return _list;
        }

        public List<T> property_list
        {
            get
            {
                return _list;
            }
        }

        public void Add(IEnumerable<T> l)
        {
            // Appends without the duplicate check of method_add, so repeats can enter, and
            // OnChanged fires even for an empty sequence.
            _list.AddRange(l);
            OnChanged();
        }

    }

}

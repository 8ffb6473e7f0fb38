/*
 * Merges values from several items into one summary: ObjectMerge and ValueMerge keep a value only
 * while every added value is equal, and ListMerge tracks the union and the intersection of the
 * added lists. These structs are mutable, so Add must be called on the variable or field itself,
 * not on a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Zalsabex.Broker.Music
{
    internal struct ObjectMerge<T> where T : class
    {
        public void Add(T value)
        {
            if (_diffvalues) 
                return;

            if (!_gotvalue)
            {
                _gotvalue = true;
                _value = value;
            }
            else if (!Equals(value, _value))
            {
                _diffvalues = true;
            }
        }

        /// <summary>
        /// Indeterminate both before any Add and after two unequal values; Value is then null.
        /// </summary>
        public bool IsIndeterminate => _diffvalues || !_gotvalue;
        public T Value => IsIndeterminate ? null : _value;

        private bool _gotvalue, _diffvalues;
        private T _value;
    }

    internal struct ValueMerge<T> where T : struct
    {
        public void Add(T value)
        {
            if (_diffvalues)
                return;

            if (!_gotvalue)
            {
                _gotvalue = true;
                _value = value;
            }
            else if (!Equals(value, _value))
            {
                _diffvalues = true;
            }
        }

        public bool IsIndeterminate => _diffvalues || !_gotvalue;
        public T? Value => IsIndeterminate ? (T?)null : _value;

        private bool _gotvalue, _diffvalues;
        private T _value;
    }

    internal struct ListMerge<T>
    {
        public void Add(IEnumerable<T> items)
        { 
            // The first list seeds both sets; later lists only narrow _any, so adding [a,b] and
            // then [b,c] leaves _any as [b].
            if (_all == null)
            {
                _all = new HashSet<T>();
                _any = new HashSet<T>(items);
            }
            else
            {
                _any.IntersectWith(items);
            }

            _all.AddAll(items);
        }

        public IList<T> AnyItems => _any?.ToList() ?? (IList<T>)Array.Empty<T>();
        public IList<T> AllItems => _all?.ToList() ?? (IList<T>)Array.Empty<T>();

        private HashSet<T> _all, _any;
    }

}

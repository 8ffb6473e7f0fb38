/*
 * The abstract base for the focus criteria shown here: it tracks an include/exclude sign ("+" or
 * "-"), a CanToggle flag and a Changed event. Subclasses call OnChanged after each state change;
 * it raises Changed, notifies RootBase about the parent focus, and then keeps membership in sync
 * by removing the unit from its parent when empty and adding it when not. The extension class
 * publishes these members under lower-case names and adds is_set as the negation of IsEmpty.
 */
using System;
using System.Collections.Generic;
using Base;
using Zendazo;

namespace Zalsabex.Client.Models
{
    public abstract class FocusUnit
    {
        /// <summary>
        /// While null, OnChanged only raises Changed and skips both the RootBase notification and
        /// the membership sync.
        /// </summary>
        public BrowserFocus Parent;

        private string _plusminus = "+";
        private bool _cantoggle = true;

        public abstract bool IsEmpty { get; }
        public abstract void Clear();
        /// <summary>
        /// The runtime class name with "FocusUnit" removed, for example RatingFocusUnit gives
        /// "Rating"; Replace removes every occurrence, not only the suffix.
        /// </summary>
        public virtual string Type { get { return GetType().Name.Replace("FocusUnit", ""); } }

        /// <summary>
        /// Units match only when their runtime types are identical and their signs agree;
        /// subclasses rely on this check before casting o.
        /// </summary>
        public virtual bool IsSame(FocusUnit o)
        {
            if (o.GetType() != GetType())
                return false;
            return _plusminus == o._plusminus;
        }

        public virtual void Discard()
        {

        }

        public string PlusMinus
        {
            get
            {
                return _plusminus;
            }
            set
            {
                if (_plusminus == value)
                    return;
                _plusminus = value;
                OnChanged();
            }
        }

        public bool CanToggle
        {
            get
            {
                return _cantoggle;
            }
            set
            {
                if (_cantoggle == value)
                    return;
                _cantoggle = value;
                OnChanged();
            }
        }
        /// <summary>
        /// Any sign other than "-" becomes "-". Unlike the PlusMinus setter this always fires
        /// OnChanged, and it does not consult CanToggle.
        /// </summary>
        public void Invert()
        {
            if (_plusminus == "-")
            {
                _plusminus = "+";
            }
            else
            {
                _plusminus = "-";
            }
            OnChanged();

        }

        public event Callback<FocusUnit> Changed;
        /// <summary>
        /// Changed subscribers run first, then the parent focus is notified, and finally membership
        /// is adjusted from the state after the change.
        /// </summary>
        protected void OnChanged()
        {
            if (Changed != null)
                Changed(this);
            if (Parent != null)
            {
                RootBase.Instance.NotifyChanged(Parent);
                // An emptied unit is removed from its parent; a non-empty one is added, and the
                // Contains check keeps it from being added twice.
                if (IsEmpty)
                    Parent.Remove(this);
                else
                {
                    if (!Parent.Contains(this))
                        Parent.Add(this);
                }
            }
        }
    }

    [Extension(typeof(FocusUnit))]
    [ExposeProperty("plus_minus", "PlusMinus")]
    [ExposeProperty("can_toggle", "CanToggle")]
    [ExposeProperty("is_empty", "IsEmpty")]
    [ExposeMethod("clear", "Clear")]
    [ExposeProperty("type", "Type")]
    [ExposeMethod("invert", "Invert")]
    public static class brooexposure_FocusUnit
    {
        /// <summary>
        /// Published as is_set through the Extension attribute; true whenever the unit holds a
        /// criterion.
        /// </summary>
        public static bool property_get_is_set(FocusUnit fu)
        {
            return !fu.IsEmpty;
        }
    }

}

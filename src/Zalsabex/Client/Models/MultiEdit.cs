using System;
using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Tracks whether all edited items shared one value at load time, and whether they do now.
    /// </summary>
    public class MultiEditScalar
    {
        protected bool _origallsame;
        protected bool _allsame;

        public bool property_mixed
        {
            get { return !_allsame; }
        }

        public void Init(bool allsame)
        {
            _origallsame = _allsame = allsame;
        }
    }

    public class MultiEditRefUnit<T> : MultiEditScalar where T:class
    {
        protected T _origv;
        protected T _v;

        /// <summary>
        /// Both original and current values pass through _Process, so change checks compare
        /// processed values.
        /// </summary>
        public void Init(bool allsame, T v)
        {
            _origallsame = _allsame = allsame;
            _origv = _v = _Process(v);
        }

        public void method_revert()
        {
            Revert();
        }

        public virtual void  Revert()
        {
 	        _allsame = _origallsame;
            _v = _origv;
            RootBase.Instance.NotifyChanged(this);

        }
        public T property_value
        {
            get
            {
                return _v;
            }
            set
            {
                // Setting a value makes every item share it, which ends the mixed state even if
                // the value equals the original.
                _allsame = true;
                _v = _Process(value);
                RootBase.Instance.NotifyChanged(this);
            }
        }

        public virtual bool property_changed
        {
            get
            {
                // Going from mixed to a single value counts as a change even when the value equals
                // the original.
                if (_allsame != _origallsame) return true;

                //_v may be equal to _origv, need still make the check for real
                if (_v == null && _origv != null) return true;
                if (_v != null && _origv == null) return true;

                if (_v == null && _origv == null) return false;
                
                // Uses Equals, so reference types compare by their own equality rather than by
                // identity.
                return !_v.Equals(_origv);
            }
        }

        public void Save(EditRequiredRef<T> e)
        {
            // Mixed values are never written, since there is no single value to send for all
            // items.
            if (!property_changed) return; //guard against nothing changed -> but 'allsame' will still be set 
            if (property_mixed) return; //guard aginst someone accidentally sending an edit
            e.EditValue = _v;
        }

        public void Save(EditOptionalRef<T> e)
        {
            if (!property_changed) return; //guard against nothing changed -> but 'allsame' will still be set 
            if (property_mixed) return; //guard aginst someone accidentally sending an edit

            //we may block the base value from arriving at us after a save, so just guarantee they will get what we think it should be.
            e.ClearEdits = true;
            e.ClearBaseValue = true; 
            e.EditValue = _v;
        }

        protected virtual T _Process(T t)
        {
            return t;
        }

        public virtual bool property_is_valid
        {
            get
            {
                return true;
            }
        }
    }

    public class MultiEditValUnit<T> : MultiEditScalar where T:struct
    {
        protected T _origv;
        protected T _v;

        public void Init(bool allsame, T v)
        {
            _origallsame = _allsame = allsame;
            _origv = _v = _Process(v);
        }

        public void method_revert()
        {
            Revert();
        }

        public virtual void  Revert()
        {
 	        _allsame = _origallsame;
            _v = _origv;
            RootBase.Instance.NotifyChanged(this);

        }
        public T property_value
        {
            get
            {
                return _v;
            }
            set
            {
                _allsame = true;
                _v = _Process(value);
                RootBase.Instance.NotifyChanged(this);
            }
        }

        /// <summary>
        /// Structs cannot be null, so equality alone decides once the shared state matches.
        /// </summary>
        public virtual bool property_changed
        {
            get
            {
                if (_allsame != _origallsame) return true;
                return !_v.Equals(_origv);
            }
        }

        public void Save(EditRequiredVal<T> e)
        {
            if (!property_changed) return; //guard against nothing changed -> but 'allsame' will still be set 
            if (property_mixed) return; //guard aginst someone accidentally sending an edit

            
            e.EditValue = _v;
        }

        public void Save(EditOptionalVal<T> e)
        {
            if (!property_changed) return; //guard against nothing changed -> but 'allsame' will still be set 
            if (property_mixed) return; //guard aginst someone accidentally sending an edit

            //we may block the base value from arriving at us after a save, so just guarantee they will get what we think it should be.
            e.ClearEdits = true;
            e.ClearBaseValue = true;
            e.EditValue = _v;
        }

        protected virtual T _Process(T t)
        {
            return t;
        }

        public virtual bool property_is_valid
        {
            get
            {
                return true;
            }
        }
    }
 
}

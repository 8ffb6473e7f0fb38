/*
 * Collects strings to add and to remove for a multi-value text field. Each add or remove call
 * updates its list and notifies observers; revert empties both lists and property_changed is true
 * while either has entries. The lists are returned by reference and may hold duplicates, and
 * Remove drops only the first match. Save appends both lists to the EditList as they are, with no
 * change check.
 */
using Zalsabex.Broker.Api;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Client.Models
{
    public class MultiStringsEditUnit
    {
        List<string> _adds = new List<string>();
        List<string> _dels = new List<string>();

        public MultiStringsEditUnit()
        {
        }

        public List<string> property_value_adds
        {
            get
            {
                return _adds;
            }
        }

        public List<string> property_value_dels
        {
            get
            {
                return _dels;
            }
        }

        public void method_add_value_adds(string s)
        {
            _adds.Add(s);
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_add_value_dels(string s)
        {
            _dels.Add(s);
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_remove_value_adds(string s)
        {
            _adds.Remove(s);
            RootBase.Instance.NotifyChanged(this);
            
        }

        public void method_remove_value_dels(string s)
        {
            _dels.Remove(s);
            RootBase.Instance.NotifyChanged(this);
        }

        public bool property_changed
        {
            get
            {
                return _adds.Count > 0 || _dels.Count > 0;
            }
        }

        public void method_revert()
        {
            _adds.Clear();
            _dels.Clear();
            RootBase.Instance.NotifyChanged(this);
        }

        public void Save(EditList<string> e)
        {
            e.AddValues.AddAll(_adds);
            e.RemoveValues.AddAll(_dels);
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

/*
 * Collects performers to add and to remove, on top of a list of existing performers that the
 * caller provides. Each add or remove call updates a list and notifies observers; revert empties
 * both lists. Save converts each performer to a long id with the caller's function and appends it
 * to the EditList, with no change check first. Fake performers are kept in the dictionary passed
 * in, so creations here are visible to its other holders.
 */
using Zalsabex.Broker.Api;
using System.Collections.Generic;
using Base;
using System.Linq;

namespace Zalsabex.Client.Models
{
    public class MultiPerformersEditUnit
    {
        /// <summary>
        /// Duplicates are allowed; Remove drops only the first match.
        /// </summary>
        List<PerformerLite> _adds = new List<PerformerLite>();
        List<PerformerLite> _dels = new List<PerformerLite>();
        Dictionary<long, FakePerformer> _fakes;
        List<PerformerLite> _existing;
        public MultiPerformersEditUnit(Dictionary<long, FakePerformer> fakes, List<PerformerLite> existing)
        {
            _fakes = fakes;
            _existing = existing;
        }

        public List<PerformerLite> property_value_adds
        {
            get
            {
                return _adds;
            }
        }

        public List<PerformerLite> property_value_dels
        {
            get
            {
                return _dels;
            }
        }

        public List<PerformerLite> property_existing
        {
            get
            {
                return _existing;
            }
        }

        public void method_add_value_adds(PerformerLite s)
        {
            _adds.Add(s);
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_add_value_dels(PerformerLite s)
        {
            _dels.Add(s);
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_remove_value_adds(PerformerLite s)
        {
            _adds.Remove(s);
            RootBase.Instance.NotifyChanged(this);
            
        }

        public void method_remove_value_dels(PerformerLite s)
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

        /// <summary>
        /// Writes even when both lists are empty, which adds nothing.
        /// </summary>
        public void Save(EditList<long> e, System.Func<PerformerLite, long> convert)
        {
            e.AddValues.AddAll(_adds.Select(x => convert(x)));
            e.RemoveValues.AddAll(_dels.Select(x => convert(x)));
        }

        public virtual bool property_is_valid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reuses the first fake whose Name equals the given one (exact, case-sensitive); otherwise
        /// creates one and stores it under its PerformerId in the shared dictionary.
        /// </summary>
        public PerformerLite method_create_fake(string name)
        {
            FakePerformer newfake = _fakes.Values.Where(p => p.Name == name).FirstOrDefault();
            if (newfake == null)
            {
                newfake = new FakePerformer(name);
                _fakes[newfake.PerformerId] = newfake;
            }
            return newfake;
        }
    }
}

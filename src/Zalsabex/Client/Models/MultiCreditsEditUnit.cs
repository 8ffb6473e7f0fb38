/*
 * Tracks pending credit additions and removals for a multi-item edit, kept apart from the existing
 * credits, and notifies the root after each change. Save converts both pending lists and appends
 * them to an EditList. Fake performers created by name go into the dictionary passed in, so they
 * are shared with its owner.
 */
using System.Collections.Generic;
using Base;
using System.Linq;
using Eldelin;


using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiCreditsEditUnit
    {
        /// <summary>
        /// Shared with the caller; new fakes are written into it so later lookups by the same name
        /// reuse them.
        /// </summary>
        private Dictionary<long, FakePerformer> _fakes;

        /// <summary>
        /// Only exposed for reading; adds and deletes are recorded separately and never applied to
        /// this list here.
        /// </summary>
        private List<Credit> _existing;

        private List<Credit> _adds=new List<Credit>();
        private List<Credit> _dels=new List<Credit>();

        public MultiCreditsEditUnit(Dictionary<long, FakePerformer> fakes, List<Credit> existing)
        {
            _fakes = fakes;
            _existing = existing;
        }

        public List<Credit> property_value_adds
        {
            get
            {
                return _adds;
            }
        }

        public List<Credit> property_value_dels
        {
            get
            {
                return _dels;
            }
        }

        public List<Credit> property_existing
        {
            get
            {
                return _existing;
            }
        }

        public void method_add_value_adds(PerformerLite performer, string role, CreditType category)
        {
            _adds.Add(new Credit(performer, role, category));

            RootBase.Instance.NotifyChanged(this);
        }

        public void method_add_value_dels(Credit s)
        {
            _dels.Add(s);

            RootBase.Instance.NotifyChanged(this);
        }

        public void method_remove_value_adds(Credit s)
        {
            // List.Remove drops only the first equal entry and does nothing if the credit is
            // absent.
            _adds.Remove(s);

            RootBase.Instance.NotifyChanged(this);
        }

        public void method_remove_value_dels(Credit s)
        {
            _dels.Remove(s);

            RootBase.Instance.NotifyChanged(this);
        }

        public bool property_changed
        {
            get
            {
                // Example: one pending add and no deletes gives true; after method_revert both
                // lists are empty and this is false.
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
        /// Each call appends the converted pending credits to e; nothing is cleared here, so the
        /// pending lists remain until method_revert.
        /// </summary>
        public void Save(EditList<CreditEdit> e, System.Func<Credit, CreditEdit> convert)
        {
            e.AddValues.AddAll(_adds.Select(x=>convert(x)));
            e.RemoveValues.AddAll(_dels.Select(x => convert(x)));
        }

        public virtual bool property_is_valid
        {
            get
            {
                return true;
            }
        }

        public PerformerLite method_create_fake(string name)
        {
            // Matching is by exact, case-sensitive name, and the first match in dictionary order
            // is reused instead of creating a duplicate.
            var existing = _fakes.Values.Where(p => p.Name == name).FirstOrDefault();
            if (existing != null) return existing;

            var t = new FakePerformer(name);
            // Keyed by the new performer's PerformerId; an entry with the same id would be
            // overwritten.
            _fakes[t.PerformerId] = t;
            return t;
        }

    }

}

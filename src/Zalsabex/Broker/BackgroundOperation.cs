/*
 * Shared progress record for one background operation, keyed by a fixed name and carrying optional
 * total and completed item counts. Update posts its change as an action. That action skips
 * identical counts, and otherwise writes both fields and raises Changed to subscribers.
 */
using Zalsabex.Concurrency;
using System;

namespace Zalsabex.Broker
{
    public class BackgroundOperation : SharedObject<BackgroundOperation, MiscThread>, Api.BackgroundOperation
    {
        public BackgroundOperation(string keyname, int? total_items, int? completed_items) 
        {
            _keyname = keyname;
            _total_items = total_items;
            _completed_items = completed_items;
        }

        public void Update(int? total_items, int? completed_items)
        {
            Post(() =>
            {
                // The comparison runs inside the posted action, against the counts current when it
                // runs. Null compares equal to null, so Update(null, null) on an instance whose
                // counts are both null fires nothing.
                if (total_items == _total_items && completed_items == _completed_items)
                    return;

                WriteBarrier();
                _total_items = total_items;
                _completed_items = completed_items;
                OnChanged();
            });
        }

        protected override BackgroundOperation Copy()
        {
            // Shallow clone; the fields are a string and nullable ints, so the copy shares nothing
            // mutable with the original.
            return (BackgroundOperation)MemberwiseClone();
        }

        public string KeyName { get { return Read(self => self._keyname); } }
        public int? TotalItems { get { return Read(self => self._total_items); } }
        public int? CompletedItems { get { return Read(self => self._completed_items); } }
        public bool CanDisplayItemCounts { get { return false; } }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, (h) => h(this));
        }

        public event Action<Api.BackgroundOperation> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private static readonly Event<Action<Api.BackgroundOperation>> ChangedEvent = new Event<Action<Api.BackgroundOperation>>();

        private readonly string _keyname;
        private int? _total_items;
        private int? _completed_items;
    }
}

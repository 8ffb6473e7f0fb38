using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Condition bound to one tag; Tag keeps the original and Value may be swapped.
    /// </summary>
    public class TagFocusUnit : FocusUnit
    {

        public TagLite _Tag;
        protected TagLite _Value;
        public TagLite Tag { get { return _Tag; } }

        public TagFocusUnit(TagLite p)
        {
            _Value = p;
            _Tag = p;
            // The tag must be non-null because the constructor subscribes to it.
            _Value.Changed += ev_Changed;
        }

        void ev_Changed(TagLite p)
        {
            OnChanged();
        }

        /// <summary>
        /// Unsubscribes from the current tag, which is the one SetValue keeps subscribed.
        /// </summary>
        public override void Discard()
        {
            base.Discard();
            _Value.Changed -= ev_Changed;

        }

        public TagLite Value { get { return _Value; } }

        /// <summary>
        /// Changes Value and moves the subscription to it; Tag still points at the constructor
        /// argument.
        /// </summary>
        public void SetValue(TagLite p)
        {
            if (_Value == p)
                return;
            _Value.Changed -= ev_Changed;
            _Value = p;
            _Value.Changed += ev_Changed;
            OnChanged();
        }
        public override bool IsSame(FocusUnit o)
        {
            if (!base.IsSame(o))
                return false;
            // Compares the original Tag, not the possibly replaced Value.
            return Tag == ((TagFocusUnit)o).Tag;
        }

        /// <summary>
        /// A tag condition always counts as set, so it is never removed by emptiness.
        /// </summary>
        public override bool IsEmpty { get { return false; } }
        public override void Clear()
        {

        }
    }

}

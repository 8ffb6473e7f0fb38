/*
 * Holds one PerformerLite as a criterion and relays that performer's Changed event to OnChanged,
 * so edits to it refresh the owning focus. The constructor subscribes, SetValue moves the
 * subscription to the new performer, and Discard releases whichever is current. IsEmpty is always
 * false, so Clear has no effect and OnChanged never removes the unit from its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public abstract class PerformerLiteFocusUnit : FocusUnit
    {

        protected PerformerLite _Value;

        public PerformerLiteFocusUnit(PerformerLite p)
        {
            _Value = p;
            _Value.Changed += ev_Changed;
        }

        void ev_Changed(PerformerLite p)
        {
            OnChanged();
        }

        public override void Discard()
        {
            base.Discard();
            // Detaches from the performer currently held, which after SetValue is not the
            // constructor argument.
            _Value.Changed -= ev_Changed;

        }

        public PerformerLite Value { get { return _Value; } }

        /// <summary>
        /// Replacing the value moves the handler to the new performer, so Discard detaches that
        /// one.
        /// </summary>
        public void SetValue(PerformerLite p)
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
            // The cast is valid because base.IsSame already confirmed the runtime types are
            // identical.
            return Value == ((PerformerLiteFocusUnit)o).Value;
        }

        public override bool IsEmpty { get { return false; } }
        public override void Clear()
        {

        }
    }

}

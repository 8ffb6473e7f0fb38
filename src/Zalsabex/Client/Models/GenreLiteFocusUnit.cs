/*
 * Holds a GenreLite as a criterion and forwards that genre's Changed event to OnChanged. SetValue
 * moves the handler to the new genre, so Discard must be called to detach from whichever one is
 * current. IsEmpty is always false, so Clear does nothing and OnChanged only ever adds the unit to
 * its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class GenreLiteFocusUnit : FocusUnit
    {

        protected GenreLite _Value;
        public GenreLite Value { get { return _Value; } }

        public GenreLiteFocusUnit(GenreLite p)
        {
            _Value = p;
            _Value.Changed += ev_Changed;
        }

        void ev_Changed(GenreLite p)
        {
            OnChanged();
        }

        public override void Discard()
        {
            base.Discard();
            // Unsubscribes from _Value, the genre SetValue last subscribed to, not necessarily the
            // constructor argument.
            _Value.Changed -= ev_Changed;

        }

        /// <summary>
        /// Swapping genres moves the event subscription to the new one.
        /// </summary>
        public void SetValue(GenreLite p)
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
            // The cast is valid since base.IsSame already matched the exact runtime type.
            return Value == ((GenreLiteFocusUnit)o).Value;
        }

        public override bool IsEmpty { get { return false; } }
        public override void Clear()
        {

        }
    }

}

/*
 * Holds one AlbumLite as a focus criterion and relays that album's Changed event to
 * FocusUnit.OnChanged, so edits to the album notify the owning focus. The subscription is made in
 * the constructor and moved by SetValue, and Discard releases it. IsEmpty is always false, so
 * Clear does nothing and OnChanged never removes the unit from its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public abstract class AlbumLiteFocusUnit : FocusUnit
    {

        protected AlbumLite _Value;

        public AlbumLiteFocusUnit(AlbumLite p)
        {
            _Value = p;
            _Value.Changed += ev_Changed;
        }

        void ev_Changed(AlbumLite p)
        {
            OnChanged();
        }

        public override void Discard()
        {
            base.Discard();
            // Detaches from the album currently held, which after SetValue is the latest one
            // rather than the constructor argument.
            _Value.Changed -= ev_Changed;

        }

        public AlbumLite Value { get { return _Value; } }

        /// <summary>
        /// Swapping albums moves the event subscription to the new one.
        /// </summary>
        public void SetValue(AlbumLite p)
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
            // The cast cannot fail because base.IsSame already required identical runtime types.
            return Value == ((AlbumLiteFocusUnit)o).Value;
        }

        public override bool IsEmpty { get { return false; } }
        public override void Clear()
        {

        }
    }

}

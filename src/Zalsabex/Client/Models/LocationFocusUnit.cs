/*
 * Wraps a Location and forwards its Changed event to OnChanged. Two fields start out equal:
 * _Location keeps the constructor argument and drives IsSame, while _Value follows SetValue and
 * carries the subscription. The unit is never empty, so Clear has no effect and OnChanged only
 * ever adds it to its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LocationFocusUnit : FocusUnit
    {
        public Location _Location;
        protected Location _Value;
        public Location Location { get { return _Location; } }

        public LocationFocusUnit(Location p)
        {
            _Value = p;
            _Location = p;
            _Value.Changed += ev_Changed;
        }

        void ev_Changed(Location p)
        {
            OnChanged();
        }

        public override void Discard()
        {
            base.Discard();
            // Detaches from _Value, the Location that SetValue last subscribed to.
            _Value.Changed -= ev_Changed;

        }

        public Location Value { get { return _Value; } }

        /// <summary>
        /// Updates Value and moves the event subscription to it; Location stays on the original.
        /// </summary>
        public void SetValue(Location p)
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
            // Compares the constructor-time Location, so two units can match even after SetValue
            // gave them different values.
            return Location == ((LocationFocusUnit)o).Location;
        }

        public override bool IsEmpty { get { return false; } }
        public override void Clear()
        {

        }
    }

}

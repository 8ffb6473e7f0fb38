/*
 * An optional integer min/max range in which either end may be null for an open bound, and the
 * unit is empty only when both are null. Setters fire OnChanged on real changes only. Toggling is
 * off from construction.
 */
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class IntRangeFocusUnit : FocusUnit
    {
        private int? _min;
        private int? _max;

        public IntRangeFocusUnit()
        {
            CanToggle = false;
        }

        public int? Min
        {
            get
            {
                return _min;
            }
            set
            {
                if (_min == value)
                    return;
                _min = value;
                OnChanged();
            }
        }

        public int? Max
        {
            get
            {
                return _max;
            }
            set
            {
                if (_max == value)
                    return;
                _max = value;
                OnChanged();
            }
        }

        public override bool IsSame(FocusUnit o)
        {
            if (!base.IsSame(o))
                return false;
            // The cast holds because base.IsSame already required identical runtime types.
            IntRangeFocusUnit ir = (IntRangeFocusUnit)o;
            if (_min != ir._min) return false;
            if (_max != ir._max) return false;

            return true;
        }

        public override bool IsEmpty { get { return _min == null && _max == null; } }

        public override void Clear()
        {
            // Clearing Min alone leaves the unit non-empty if Max is set; only the second step
            // empties it and lets the parent drop it.
            Min = null;
            Max = null;
        }

    }


}

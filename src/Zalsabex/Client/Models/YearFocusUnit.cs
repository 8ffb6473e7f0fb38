/*
 * An integer year range in which 0 stands for an open bound, so the unit is empty only when both
 * Min and Max are 0. Setters fire OnChanged only on a real change, and Clear resets both ends one
 * after the other.
 */
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class YearFocusUnit : FocusUnit
    {
        private int _min;
        private int _max;

        public int Min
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

        public int Max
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
            YearFocusUnit ir = (YearFocusUnit)o;
            if (_min != ir._min) return false;
            if (_max != ir._max) return false;

            return true;
        }

        /// <summary>
        /// A bound of 0 cannot be told apart from an unset one.
        /// </summary>
        public override bool IsEmpty { get { return _min == 0 && _max == 0; } }

        public override void Clear()
        {
            // Resetting Min alone keeps the unit non-empty while Max is set; only this second step
            // empties it and lets the parent remove it.
            Min = 0;
            Max = 0;
        }

    }


}

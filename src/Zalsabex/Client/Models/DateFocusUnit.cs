/*
 * Keeps an optional NullDate range as a focus criterion, where either end may be null for an open
 * bound and the unit counts as empty only when both are null. Each setter fires OnChanged only
 * when the new date differs, which is what keeps the parent's membership in step. The extension
 * class adds setters that report whether anything changed, plus a helper that fills a whole
 * calendar year.
 */
using System;
using Zendazo;

namespace Zalsabex.Client.Models
{
    public abstract class DateFocusUnit : FocusUnit
    {
        private NullDate _min;
        private NullDate _max;

        public NullDate Min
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

        public NullDate Max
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
            // The cast is valid because base.IsSame already required the same runtime type.
            DateFocusUnit ir = (DateFocusUnit)o;
            if (_min != ir._min) return false;
            if (_max != ir._max) return false;

            return true;
        }

        public override bool IsEmpty { get { return _min == null && _max == null; } }

        public override void Clear()
        {
            // Each setter fires OnChanged on its own, so the unit only reads as empty, and is
            // dropped by its parent, after Max is cleared as well.
            Min = null;
            Max = null;
        }

    }

    [Extension(typeof(DateFocusUnit))]
    public static class brooexposure_DateFocusUnit
    {
        /// <summary>
        /// Returns false and fires nothing when nd equals the current Min; otherwise the Min setter
        /// raises OnChanged and true is returned.
        /// </summary>
        public static bool method_set_min(DateFocusUnit fu, NullDate nd)
        {
            if (fu.Min == nd)
                return false;
            fu.Min = nd;
            return true;

        }

        public static bool method_set_max(DateFocusUnit fu, NullDate nd)
        {
            if (fu.Max == nd)
                return false;
            fu.Max = nd;
            return true;

        }

        /// <summary>
        /// Min is set before Max, and each assignment fires its own OnChanged, so listeners briefly
        /// see the new Min with the old Max. For the year DateTime.Now reports, Max is left null as
        /// an open end; any other year ends on the 31st of month 12.
        /// </summary>
        public static void method_set_year(DateFocusUnit fu, int year)
        {
            fu.Min = new NullDate() { Year = year, Month = 1, Day = 1 };
            if (year == DateTime.Now.Year)
            {
                fu.Max = null;
            }
            else
            {
                fu.Max = new NullDate() { Year = year, Month = 12, Day = 31 };
            }
        }
    }

}

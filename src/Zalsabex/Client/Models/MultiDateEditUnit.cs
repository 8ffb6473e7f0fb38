/*
 * Edits a date shared by one or more items, stored as a NullDate whose parts can be individually
 * empty. Every constructor first sets the required-fields flag through the one-argument
 * constructor, then runs Init. Validity is judged only after a change, and empty dates collapse to
 * null. Save converts the result back to a nullable DateTime.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiDateEditUnit : MultiEditRefUnit<NullDate>
    {
        private bool _allfieldsrequired;

        public MultiDateEditUnit(bool allfieldsrequired, bool allsame, NullDate e):
            this(allfieldsrequired)
        { Init(allsame, e); }

        public MultiDateEditUnit(bool allfieldsrequired, bool allsame):
            this(allfieldsrequired)
        { Init(allsame); }

        /// <summary>
        /// Maps a missing DateTime to null and wraps a present one.
        /// </summary>
        public NullDate _(System.DateTime? d)
        {
            if (!d.HasValue)
            {
                return null;
            }
            return new NullDate(d.Value);
        }
        public MultiDateEditUnit(bool allfieldsrequired, bool allsame, System.DateTime e):
            this(allfieldsrequired)
        { Init(allsame, _(e)); }

        /// <summary>
        /// Saves into a temporary NullDate edit, then copies it over; a null edit value becomes a
        /// null DateTime.
        /// </summary>
        public void Save(EditRequiredVal<System.DateTime> e)
        {
            EditRequiredRef<NullDate> v = new EditRequiredRef<NullDate>();
            base.Save(v);
            e.EditValue = v.EditValue == null ? (System.DateTime?)null : v.EditValue.ToDateTime();
        }

        public MultiDateEditUnit(bool allfieldsrequired)
        {
            _allfieldsrequired = allfieldsrequired;
        }

        public override bool property_is_valid
        {
            get
            {
                // An unchanged value is always valid.
                if (property_changed)
                {
                    // Required mode needs a value with no empty parts that is also valid; optional
                    // mode accepts null, a wholly empty date or a valid one.
                    if (_allfieldsrequired)
                    {
                        if (property_value == null)
                        {
                            return false;
                        }
                        if (!property_value.AnyEmpty && property_value.IsValid)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (property_value == null)
                        {
                            return true;
                        }
                        if (property_value.IsEmpty || property_value.IsValid)
                        {
                            return true;
                        }
                    }

                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Null or fully empty dates are stored as null, so "no date" has one form.
        /// </summary>
        protected override NullDate _Process(NullDate t)
        {
            if (t != null && !t.IsEmpty)
            {
                return t;
            }
            return null;
        }
    }
}

/*
 * Edits a date and time shared by one or more items, kept as a NullDateTime whose parts can be
 * individually empty. Public constructors chain through the private one-argument constructor to
 * set the required flag before Init. Validity applies only after a change: required mode needs
 * every part filled and valid, optional mode also accepts null or all-empty. Save maps the result
 * back to a nullable DateTime.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiDateTimeEditUnit : MultiEditRefUnit<NullDateTime>
    {
        private bool _allfieldsrequired;

        public MultiDateTimeEditUnit(bool allfieldsrequired, bool allsame, NullDateTime e):
            this(allfieldsrequired)
        { Init(allsame, e); }

        public MultiDateTimeEditUnit(bool allfieldsrequired, bool allsame):
            this(allfieldsrequired)
        { Init(allsame); }

        /// <summary>
        /// Maps a missing DateTime to null and wraps a present one.
        /// </summary>
        public NullDateTime _(System.DateTime? d)
        {
            if (!d.HasValue)
            {
                return null;
            }
            return new NullDateTime(d.Value);
        }
        public MultiDateTimeEditUnit(bool allfieldsrequired, bool allsame, System.DateTime e):
            this(allfieldsrequired)
        { Init(allsame, _(e)); }

        /// <summary>
        /// Saves into a temporary edit of NullDateTime, then copies it over, turning null into a
        /// null DateTime.
        /// </summary>
        public void Save(EditRequiredVal<System.DateTime> e)
        {
            EditRequiredRef<NullDateTime> v = new EditRequiredRef<NullDateTime>();
            base.Save(v);
            e.EditValue = v.EditValue == null ? (System.DateTime?)null : v.EditValue.ToDateTime();
        }

        /// <summary>
        /// Private, so subclasses must go through a public constructor that also calls Init.
        /// </summary>
        private MultiDateTimeEditUnit(bool allfieldsrequired)
        {
            _allfieldsrequired = allfieldsrequired;
        }

        public override bool property_is_valid
        {
            get
            {
                if (property_changed)
                {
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
        /// Null or fully empty values become null so every blank reads the same.
        /// </summary>
        protected override NullDateTime _Process(NullDateTime t)
        {
            if (t != null && !t.IsEmpty)
            {
                return t;
            }
            return null;
        }
    }
}

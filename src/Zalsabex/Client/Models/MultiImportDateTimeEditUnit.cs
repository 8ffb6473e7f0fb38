/*
 * Adds to the date-time editor a choice to take the file's creation or modification time instead
 * of a typed value. The two "has" flags are fixed at construction; the two "use" flags exclude
 * each other, and any value passing through _Process clears both. While a use flag is set the unit
 * counts as changed, and it is valid only if that file time exists. Revert clears the flags before
 * the base revert runs.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiImportDateTimeEditUnit : MultiDateTimeEditUnit
    {
        private bool _hfc;
        private bool _hfm;
        private bool _ufc;
        private bool _ufm;

        public MultiImportDateTimeEditUnit(bool hfc, bool hfm, bool allfieldsrequired, bool allsame, System.DateTime e):
            base(allfieldsrequired, allsame, e)
        {
            _hfc = hfc;
            _hfm = hfm;
        }
        public MultiImportDateTimeEditUnit(bool hfc, bool hfm, bool allfieldsrequired, bool allsame):
            base(allfieldsrequired, allsame)
        {
            _hfc = hfc;
            _hfm = hfm;
        }

        public bool property_has_file_creation_datetime
        {
            get
            {
                return _hfc;
            }
        }

        public bool property_has_file_modification_datetime
        {
            get
            {
                return _hfm;
            }
        }

        public bool property_use_file_creation_datetime
        {
            get
            {
                return _ufc;
            }
            // Any assignment, even false, clears the other choice, so at most one use flag is ever
            // set.
            set
            {
                _ufc = value;
                _ufm = false;
                RootBase.Instance.NotifyChanged(this);
            }
        }

        public bool property_use_file_modification_datetime
        {
            get
            {
                return _ufm;
            }
            set
            {
                _ufm = value;
                _ufc = false;
                RootBase.Instance.NotifyChanged(this);
            }
        }

        public override bool property_is_valid
        {
            get
            {
                // A chosen file time is valid only if that time is available; the typed value is
                // then not checked.
                if (_ufc)
                {
                    return _hfc;
                }

                if (_ufm)
                {
                    return _hfm;
                }

                return base.property_is_valid;
            }
        }

        public override bool property_changed
        {
            get
            {
                // Choosing a file time counts as a change even if the typed value is unchanged.
                if (_ufc || _ufm)
                {
                    return true;
                }
                return base.property_changed;
            }
        }

        public override void Revert()
        {
            _ufc = _ufm = false;
            base.Revert();
        }

        /// <summary>
        /// Clears both file-time choices before normal date handling.
        /// </summary>
        protected override NullDateTime _Process(NullDateTime t)
        {
            _ufc = false;
            _ufm = false;
            return base._Process(t);
        }
    }
}

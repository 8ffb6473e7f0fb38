/*
 * A text criterion whose setter trims input and fires OnChanged only when the trimmed text differs
 * from the stored text; null or empty text makes the unit empty.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public abstract class StringFocusUnit : FocusUnit
    {
        protected string _Value;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {

                // Example: "  rock " and "rock" store the same value, so assigning one after the
                // other is ignored; whitespace-only input becomes "" and counts as empty.
                string s = null;
                if (value != null)
                    s = value.Trim();
                if (_Value == s)
                    return;
                _Value = s;
                OnChanged();
            }
        }

        public override bool IsSame(FocusUnit o)
        {
            if (!base.IsSame(o))
                return false;

            return _Value == ((StringFocusUnit)o)._Value;
        }

        public override bool IsEmpty { get { return String.IsNullOrEmpty(_Value); } }

        public override void Clear()
        {
            Value = null;
        }
    }

}

/*
 * A single integer criterion in which 0 means unset. The setter fires OnChanged only on a real
 * change, and Clear assigns 0, so clearing makes the unit empty and lets OnChanged remove it from
 * its parent.
 */
namespace Zalsabex.Client.Models
{
    public abstract class IntFocusUnit : FocusUnit
    {
        protected int _Value;

        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                OnChanged();
            }
        }

        public override bool IsSame(FocusUnit o)
        {
            if (!base.IsSame(o))
                return false;
            // Safe to cast because base.IsSame already required the identical runtime type.
            return _Value == ((IntFocusUnit)o)._Value;
        }

        public override bool IsEmpty { get { return _Value == 0; } }
        public override void Clear()
        {
            Value = 0;
        }

    }

}

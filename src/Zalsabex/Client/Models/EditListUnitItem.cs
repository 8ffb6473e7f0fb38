/*
 * Pairs one list value with a selection flag; every change to the flag notifies both the item and
 * its owning unit so bound views refresh.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class EditListUnitItem<T>
    {
        T _value;
        private bool _selected;
        /// <summary>
        /// Owner passed at construction; typed as object so any unit can serve as parent.
        /// </summary>
        private object _parent;
        public EditListUnitItem(object parent, T v, bool selected)
        {
            _value = v;
            _selected = selected;
            _parent = parent;
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                RootBase.Instance.NotifyChanged(this);
                RootBase.Instance.NotifyChanged(_parent);
            }
        }

        public T Value
        {
            get { return _value; }
        }
    }
}

/*
 * Tracks one list-valued field across several layers (metadata, local file, base, previously saved
 * adds and new adds), wrapping each value in an EditListUnitItem whose Selected flag the user
 * toggles. Init must run first: it fills every layer, marks values found in the saved remove set
 * as unselected and picks the starting preference through _Compute. Change detection compares each
 * item's Selected flag with its starting state, which is derived from the remove set. Save turns
 * selected adds and deselected items into add and remove values on an EditList, converting each
 * value with the caller's function.
 */
using Zalsabex.Broker.Api;
using System.Collections.Generic;
using Base;
using System.Linq;

namespace Zalsabex.Client.Models
{
    public class EditListUnit<T> : ScalarEditUnit where T : class
    {
        protected List<EditListUnitItem<T>> _meta;
        protected List<EditListUnitItem<T>> _file;
        protected List<EditListUnitItem<T>> _newadds;
        protected List<EditListUnitItem<T>> _base;
        protected List<EditListUnitItem<T>> _oldadds;
        /// <summary>
        /// Saved remove values: an item starts selected exactly when its value is absent here, so
        /// "Selected == _removed.Contains(value)" marks an item the user has toggled.
        /// </summary>
        private HashSet<T> _removed;
        /// <summary>
        /// When set, the layer flags depend on whether the layer has items, and change detection
        /// and saving ignore the preference.
        /// </summary>
        bool _onlyaddremove;
        bool _onlyusebase;
        public EditListUnit(bool onlyaddremove, bool onlyusebase = false)
        {
            _onlyaddremove = onlyaddremove;
            _onlyusebase = onlyusebase;
        }
        /// <summary>
        /// All lists are null until this runs, so call it before reading any property; every item
        /// gets this unit as its parent, so toggling one notifies the unit too.
        /// </summary>
        public void Init(EditListInfo<T> e)
        {
            SetLayers(e.HasLocalLayer, e.HasMetadataLayer, e.HasEditLayer);
            _meta = new List<EditListUnitItem<T>>();
            _file = new List<EditListUnitItem<T>>();
            _base = new List<EditListUnitItem<T>>();
            _newadds = new List<EditListUnitItem<T>>();
            _oldadds = new List<EditListUnitItem<T>>();
            _removed = new HashSet<T>();

            if (e.RemoveValues != null)
            {
                _removed.AddAll(e.RemoveValues);
            }

            if (e.MetadataValues != null)
            {
                _meta.AddRange(e.MetadataValues.Select(v => new EditListUnitItem<T>(this, v, !_removed.Contains(v))));
            }

            if (e.LocalValues != null)
            {
                _file.AddRange(e.LocalValues.Select(v => new EditListUnitItem<T>(this, v, !_removed.Contains(v))));
            }

            if (e.BaseValues != null)
            {
                _base.AddRange(e.BaseValues.Select(v => new EditListUnitItem<T>(this, v, !_removed.Contains(v))));
            }

            if (e.AddValues != null)
            {
                _oldadds.AddRange(e.AddValues.Select(v => new EditListUnitItem<T>(this, v, !_removed.Contains(v))));
            }

            // Meta is chosen only with a metadata layer and no local preference; PreferLocalValues
            // falls back to BasePreferLocalValues when null. Example: metadata layer present,
            // PreferLocalValues null, BasePreferLocalValues false gives Meta. _newadds is still
            // empty here, so the second argument is false.
            _Compute(e.HasMetadataLayer && !(e.PreferLocalValues ?? e.BasePreferLocalValues) ? EditUnitChoice.Meta : EditUnitChoice.File, _newadds.Count > 0, _file.Count > 0, _meta.Count > 0);
            // Baseline that property_changed compares against and method_revert restores.
            _origpref = _preference;
        }

        public List<EditListUnitItem<T>> property_value_file
        {
            get
            {
                return _file;
            }
        }

        public List<EditListUnitItem<T>> property_value_meta
        {
            get
            {
                return _meta;
            }
        }

        public List<EditListUnitItem<T>> property_value_base
        {
            get
            {
                return _base;
            }
        }

        public List<EditListUnitItem<T>> property_value_edit
        {
            get
            {
                // Builds a new list on every read; the items in it are shared with the unit, but
                // adding to or removing from the list has no effect on the unit.
                return _newadds.Concat(_oldadds).ToList();
            }
        }

        public List<EditListUnitItem<T>> property_value_adds
        {
            get
            {
                // Keeps items whose Selected differs from membership in the remove set: untoggled
                // old adds, and new adds that are selected and not in that set.
                return _newadds.Concat(_oldadds).Where(v => v.Selected != _removed.Contains(v.Value)).ToList();
            }
        }

        public List<EditListUnitItem<T>> property_value_removes
        {
            get
            {
                // Only base items count here, whatever the preference.
                return _base.Where(v => !v.Selected).ToList();
            }
        }

        public bool property_has_file
        {
            get
            {
                // Always true unless add/remove mode is on; in that mode true only when the layer
                // has values (same for meta and base below).
                return !_onlyaddremove || _file.Count > 0;
            }
        }

        public bool property_has_meta
        {
            get
            {
                return !_onlyaddremove || _meta.Count > 0;
            }
        }

        public bool property_has_base
        {
            get
            {
                return !_onlyaddremove || _base.Count > 0;
            }
        }

        public bool property_has_edit
        {
            get
            {
                return _oldadds.Count + _newadds.Count > 0;
            }
        }

        public EditUnitChoice property_preference
        {
            get
            {
                return _preference;
            }
            set
            {
                // The second argument is true only when Edit is chosen; the layer counts are
                // passed as current sizes.
                _Compute(value, value == EditUnitChoice.Edit, _file.Count > 0, _meta.Count > 0);
            }
        }

        public bool property_changed
        {
            get
            {
                if (_onlyaddremove)
                {
                    // In add/remove mode a toggled item in any stored layer counts as a change,
                    // regardless of preference.
                    if (_base.Concat(_meta).Concat(_file).Concat(_oldadds).Where(v => v.Selected == _removed.Contains(v.Value)).Any())
                    {
                        return true;
                    }
                }
                else
                {
                    // A changed preference alone is enough; otherwise only the preferred layer
                    // plus old adds are checked, and the Edit choice checks neither.
                    if (_preference != _origpref)
                    {
                        return true;
                    }
                    if (property_preference == EditUnitChoice.Meta)
                    {
                        if (_meta.Concat(_oldadds).Where(v => v.Selected == _removed.Contains(v.Value)).Any())
                        {
                            return true;
                        }
                    }
                    else if (property_preference == EditUnitChoice.File)
                    {
                        if (_file.Concat(_oldadds).Where(v => v.Selected == _removed.Contains(v.Value)).Any())
                        {
                            return true;
                        }
                    }
                }

                // Any selected new add is a change in every mode.
                foreach (EditListUnitItem<T> newitem in _newadds)
                {
                    if (newitem.Selected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Restores the starting preference and selection for meta, file and old adds, then drops
        /// all new adds.
        /// </summary>
        public void method_revert()
        {
            _preference = _origpref;
            foreach (EditListUnitItem<T> v in _meta.Concat(_file).Concat(_oldadds))
            {
                v.Selected = !_removed.Contains(v.Value);
            }
            _newadds.Clear();
            RootBase.Instance.NotifyChanged(this);
        }

        public void Save<S>(EditList<S> e, System.Func<T, S> convert)
        {
            // Nothing is written when nothing changed, so an untouched unit leaves the EditList as
            // it is.
            if (!property_changed)
            {
                return;
            }

            // Signals that the values written below replace any earlier edits.
            e.ClearEdits = true;
            // Selected old and new adds are all written as adds, in every mode.
            e.AddValues.AddAll(_oldadds.Concat(_newadds).Where(x => x.Selected).Select(x => convert(x.Value)));
            if (_onlyaddremove)
            {
                // In add/remove mode removes come from the base layer or from meta and file
                // combined, and PreferLocalValue is left untouched.
                if (_onlyusebase)
                {
                    e.RemoveValues.AddAll(_base.Where(x => !x.Selected).Select(x => convert(x.Value)));
                }
                else
                {
                    e.RemoveValues.AddAll(_meta.Concat(_file).Where(x => !x.Selected).Select(x => convert(x.Value)));
                }
                return;
            }

            // Removes come from the base layer, the preferred layer and the new adds; the Edit
            // choice writes no removes.
            if (property_preference == EditUnitChoice.Meta)
            {
                e.RemoveValues.AddAll(_base.Concat(_meta).Concat(_newadds).Where(x => !x.Selected).Select(x => convert(x.Value)));
            }
            else if (property_preference == EditUnitChoice.File)
            {
                e.RemoveValues.AddAll(_base.Concat(_file).Concat(_newadds).Where(x => !x.Selected).Select(x => convert(x.Value)));
            }
            // File sets the local preference and Meta clears it; Edit leaves it as it was.
            if (property_preference == EditUnitChoice.File)
            {
                e.PreferLocalValue = true;
            }
            else if (property_preference == EditUnitChoice.Meta)
            {
                e.PreferLocalValue = false;
            }
        }
    }
}

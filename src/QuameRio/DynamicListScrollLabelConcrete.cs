/*
 * Selection handling for list items. A click toggles one object, while a range click adds or
 * removes every item between the remembered anchor and the clicked object. Each object can first
 * be converted through the selectionobject property, which is evaluated with the object placed in
 * the list's scope, and then through an optional transform. The INFO, DEBUG and WARNING diagnostic
 * hooks have empty bodies.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{

    public partial class DynamicList
    {
       
        /// <summary>
        /// When selectionobject is set, the object is written into the list's scope and the
        /// property's cache is cleared, so the property's value is recomputed for this object.
        /// Otherwise the object is returned unchanged.
        /// </summary>
        private object ConvertSelectionObject(object o)
        {
            if (_selectionobjectprop.IsSet)
            {
                _listscope.Set("selectionobject", o);
                _selectionobjectprop.ClearCache();
                return _selectionobjectprop.Value;
            }
            // else
            return o;
        }

        /// <summary>
        /// Converts the object, applies the optional transform, toggles the result and makes it the
        /// anchor for a later range click.
        /// </summary>
        public void SelectionClickTransform(Selection selection, object o, string type, Func<object,object> transform_fn)
        {
            o = ConvertSelectionObject(o);
            if (transform_fn != null)
            {
                o = transform_fn(o);
            }
            selection.Toggle(o, type);
            selection.LastObject = o;
        }

        public void SelectionClick(Selection selection, object o, string type)
        {
            SelectionClickTransform(selection, o, type, null);
        }

        /// <summary>
        /// Range click. With no anchor, or on the anchor itself, it only toggles; with an anchor of
        /// another type, the selection is cleared first. Otherwise the data is walked in order: the
        /// range starts at whichever end comes first, and every item of the same type up to the
        /// other end is added, or removed when the clicked object was already selected. Example:
        /// with items a b c d, anchor b and d unselected, clicking d swaps the ends at b, then adds
        /// b, c and d and stops at d.
        /// </summary>
        public void SelectionClickRangeTransform(Selection selection, object o, string type, Func<object,object> transform_fn)
        {
            object transformed;
            if (transform_fn != null)
            {
                transformed = transform_fn(ConvertSelectionObject(o));
            } else
            {
                transformed = ConvertSelectionObject(o);
            }
            object lastobj = selection.LastObject;
            if (lastobj == null)
            {
                selection.Toggle(transformed, type);
                selection.LastObject = transformed;
                return;
            }
            if(transformed == lastobj)
            {
                selection.Toggle(transformed, type);
                selection.LastObject = transformed;
                return;
            }
            if(transformed.GetType() != lastobj.GetType()){
                selection.Clear();
                selection.Toggle(transformed, type);
                selection.LastObject = transformed;
                return;
            }
            selection.LastObject = transformed;
            bool isBeforeLast = true;
            // Read before any change: an already-selected target turns the whole range into a
            // removal.
            var becoming = selection.Contains(transformed);
            var targetType = transformed.GetType();
            for (int i = 0; i < _data.Count; i++)
            {
                object nextex = null;
                try {
                    if (transform_fn != null)
                    {
                        nextex = transform_fn(GetData(ConvertSelectionObject(_data[i])));
                    }
                    else
                    {
                        nextex = GetData(ConvertSelectionObject(_data[i]));
                    }
                    
                }
                // it's okay, it happens when the last object is set for the first time.
                catch (Exception)
                {
                }
                if (nextex != null && nextex.GetType() == targetType)
                {
                    if (isBeforeLast)
                    {

                        // Reaching the anchor first swaps the ends, so the walk stops at the
                        // clicked object.
                        if (nextex == lastobj)
                        {
                            isBeforeLast = false;
                            if (becoming)
                            {
                                selection.Remove(nextex);
                            } else
                            {
                                selection.Add(nextex, type);
                            }
                            var swap = lastobj;
                            lastobj = transformed;
                            transformed = swap;
                        }
                        else if (nextex == transformed)
                        {
                            isBeforeLast = false;
                            if (becoming)
                            {
                                selection.Remove(nextex);
                            }
                            else
                            {
                                selection.Add(nextex, type);
                            }
                        }
                    }
                    else 
                    {
                        if (becoming)
                        {
                            selection.Remove(nextex);
                        }
                        else
                        {
                            selection.Add(nextex, type);
                        }
                        if (nextex == lastobj)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public void SelectionClickRange(Selection selection, object o, string type)
        {
            SelectionClickRangeTransform(selection, o, type, null);
        }


        public void method_selection_set_objects(Selection selection, IEnumerable<object> objects, string type, bool selected)
        {
            SelectionSetObjects(selection, objects, type, selected);
        }

        /// <summary>
        /// Adds or removes each converted object, without any transform and without changing the
        /// anchor.
        /// </summary>
        public void SelectionSetObjects(Selection selection, IEnumerable<object> objects, string type, bool selected)
        {
            foreach (var o in objects)
            {
                var converted = ConvertSelectionObject(o);
                if (selected)
                {
                    selection.Add(converted, type);
                } else
                {
                    selection.Remove(converted);
                }
            }
        }

        /// <summary>
        /// Diagnostic hooks with empty bodies; calls to them have no effect.
        /// </summary>
        protected void INFO(string msg)
        {
        }
        protected void DEBUG(string msg)
        {
        }

        protected void WARNING(string msg)
        {
        }
    }
}

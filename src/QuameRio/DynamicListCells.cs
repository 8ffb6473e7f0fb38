/*
 * Models the list's content as Rows of Cells, each Cell tied to one data item and to the
 * CellTemplate chosen by its key. A Cell owns a widget only while realized. Realize takes a
 * RealizedCell from the parent's per-key reuse queue or instantiates the template. Unrealize hides
 * that widget, detaches it and queues it again, so widgets circulate between cells of the same
 * key. Each measured height set through Cell.LastMeasuredHeight updates the template's running
 * average, which becomes the estimate for cells not yet measured. HeightAdjustment records a row's
 * height change during measure so the list can shift its scroll offset afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{
    public partial class DynamicList
    {
        /// <summary>
        /// Holds a template's settings as plain fields so measure and layout read them without
        /// property lookups. DynamicList._Update calls IfDirtyDoClean on every template and
        /// rebuilds the map when any of them reports a change.
        /// </summary>
        public class CellTemplate : IDisposable
        {
            readonly DynamicList _parent;
            readonly Template<RealizedCell> _template;
            readonly string _key;
            DoubleZendazoProperty _heightestimateprop;
            BoolZendazoProperty _virtualizedprop;
            IntZendazoProperty _gridcolumnsprop;
            SizeFZendazoProperty _gridcellspacingprop;
            PaddingZendazoProperty _paddingprop;
            DoubleZendazoProperty _maxwidthprop;
            StringZendazoProperty _gravityprop;
            IntZendazoProperty _pegprop;
            /// <summary>
            /// The declared estimate, grid-fitted. Estimate falls back to it while no positive
            /// height has been measured.
            /// </summary>
            public float HeightEstimate;
            /// <summary>
            /// Sum and count of the positive heights currently registered through NoteMeasured;
            /// their rounded mean is cached in _learnedestimate.
            /// </summary>
            double _measuredsum;
            int _measuredcount;
            float _learnedestimate;
            public bool Virtualized;
            /// <summary>
            /// Cells per row when RecomputeMap packs consecutive items of this template; 1 when the
            /// property is unset.
            /// </summary>
            public int GridColumns;
            public SizeF GridCellSpacing;
            public Padding RowPadding;
            /// <summary>
            /// Row width cap in grid-fitted units, or -1 when unset, which CalculateMaxRowWidth
            /// reads as no cap.
            /// </summary>
            public float MaxRowWidth;
            /// <summary>
            /// Matched by substring for left and right when a row is placed; the unset default
            /// "center" takes the centred branch.
            /// </summary>
            public string RowGravity;
            /// <summary>
            /// Null when unset. A value groups pegged cells, and layout shows only one pinned cell
            /// per number.
            /// </summary>
            public int? Peg;

            /// <summary>
            /// Reads all properties once. A pegged template is never virtualized, whatever the
            /// virtualized property says.
            /// </summary>
            public CellTemplate(DynamicList parent, string key, Template<RealizedCell> template, object heightestimate, object virtualized, object gridcolumns, object gridcellspacing, object padding, object maxwidth, object gravity, object peg)
            {
                _parent = parent;
                _key = key;
                _template = template;
                _heightestimateprop.Set(parent, heightestimate);
                _virtualizedprop.Set(parent, virtualized);
                _gridcolumnsprop.Set(parent, gridcolumns);
                _gridcellspacingprop.Set(parent, gridcellspacing);
                _paddingprop.Set(parent, padding);
                _maxwidthprop.Set(parent, maxwidth);
                _gravityprop.Set(parent, gravity);
                _pegprop.Set(parent, peg);
                Engine engine = parent.Engine;
                float scale = engine.ScaleFactor;
                HeightEstimate = engine.GridFitClosest((float)_heightestimateprop.Value);
                GridColumns = _gridcolumnsprop.IsSet ? _gridcolumnsprop.Value : 1;
                GridCellSpacing = _gridcellspacingprop.IsSet ? _gridcellspacingprop.Value.GridFitClosest(scale) : SizeF.Empty;
                RowPadding = _paddingprop.IsSet ? _paddingprop.Value.GridFitClosest(scale) : Padding.ZeroPadding;
                MaxRowWidth = _maxwidthprop.IsSet ? engine.GridFitClosest((float)_maxwidthprop.Value) : -1f;
                RowGravity = _gravityprop.IsSet ? _gravityprop.Value : "center";
                Peg = _pegprop.IsSet ? _pegprop.Value : (int?)null;
                Virtualized = !Peg.HasValue && _virtualizedprop.Value;
            }

            public string Key
            {
                get
                {
                    return _key;
                }
            }

            // Average of the measured heights once any cell has been measured, else the declared estimate.
            public float Estimate
            {
                get
                {
                    if (_measuredcount <= 0)
                    {
                        return HeightEstimate;
                    }
                    return _learnedestimate;
                }
            }

            /// <summary>
            /// Keeps a running average of measured heights: a cell's old height is removed before
            /// its new one is added, so each cell counts once. Non-positive heights are not
            /// counted. For example, heights 40 and 60 give an estimate of 50.
            /// </summary>
            public void NoteMeasured(float? previous, float? height)
            {
                // The lifted comparison is false for null, so a first measurement (previous null)
                // only adds, and a null height only removes.
                if (previous > 0f)
                {
                    _measuredsum -= previous.Value;
                    _measuredcount--;
                }
                if (height > 0f)
                {
                    _measuredsum += height.Value;
                    _measuredcount++;
                }
                // When the count returns to 0 the cached average is left as it was, but Estimate
                // then returns HeightEstimate instead.
                if (_measuredcount > 0)
                {
                    // Math.Round rounds halves to even, so heights 40 and 61 (mean 50.5) give 50
                    // before grid fitting.
                    _learnedestimate = _parent.Engine.GridFitClosest((float)Math.Round(_measuredsum / _measuredcount));
                }
            }

            /// <summary>
            /// Resets only the sum and count; _learnedestimate keeps its value but is not read
            /// while the count is 0.
            /// </summary>
            void ForgetMeasured()
            {
                _measuredsum = 0;
                _measuredcount = 0;
            }

            public bool IfDirtyDoClean()
            {
                Engine engine = _parent.Engine;
                float scale = engine.ScaleFactor;
                // A new declared estimate drops the learned average so it starts over.
                bool heightestimateDirty = _heightestimateprop.IfDirtyDoClean();
                if (heightestimateDirty)
                {
                    HeightEstimate = _parent.Engine.GridFitClosest((float)_heightestimateprop.Value);
                    ForgetMeasured();
                }
                bool gridcolumnsDirty = _gridcolumnsprop.IfDirtyDoClean();
                if (gridcolumnsDirty)
                {
                    GridColumns = _gridcolumnsprop.IsSet ? _gridcolumnsprop.Value : 1;
                }
                bool gridcellspacingDirty = _gridcellspacingprop.IfDirtyDoClean();
                if (gridcellspacingDirty)
                {
                    GridCellSpacing = _gridcellspacingprop.IsSet ? _gridcellspacingprop.Value.GridFitClosest(scale) : SizeF.Empty;
                }
                bool paddingDirty = _paddingprop.IfDirtyDoClean();
                if (paddingDirty)
                {
                    RowPadding = _paddingprop.IsSet ? _paddingprop.Value.GridFitClosest(scale) : Padding.ZeroPadding;
                }
                bool maxwidthDirty = _maxwidthprop.IfDirtyDoClean();
                if (maxwidthDirty)
                {
                    MaxRowWidth = _maxwidthprop.IsSet ? engine.GridFitClosest((float)_maxwidthprop.Value) : -1f;
                }
                bool gravityDirty = _gravityprop.IfDirtyDoClean();
                if (gravityDirty)
                {
                    RowGravity = _gravityprop.IsSet ? _gravityprop.Value : "center";
                }
                bool pegDirty = _pegprop.IfDirtyDoClean();
                if (pegDirty)
                {
                    Peg = _pegprop.IsSet ? _pegprop.Value : (int?)null;
                }
                // Checked after peg so Virtualized uses the updated peg value.
                bool virtualizedDirty = _virtualizedprop.IfDirtyDoClean();
                if (virtualizedDirty || pegDirty)
                {
                    Virtualized = !Peg.HasValue && _virtualizedprop.Value;
                }
                // The non-short-circuit | merges flags that were each computed above; true tells
                // _Update to rebuild the row map.
                return heightestimateDirty | gridcolumnsDirty | gridcellspacingDirty | paddingDirty | maxwidthDirty | gravityDirty | pegDirty | virtualizedDirty;
            }

            /// <summary>
            /// Realize uses this only when no queued widget of this key exists; Initialize binds
            /// the new instance to the list, the key and the cell.
            /// </summary>
            public RealizedCell Instantiate(Cell cell)
            {
                return _template.Instantiate().Initialize(_parent, _key, cell);
            }

            /// <summary>
            /// Releases only the property bindings. Widgets made from this template are held by
            /// cells or the reuse queues and are disposed there.
            /// </summary>
            public void Dispose()
            {
                _heightestimateprop.Dispose();
                _virtualizedprop.Dispose();
                _gridcolumnsprop.Dispose();
                _gridcellspacingprop.Dispose();
                _paddingprop.Dispose();
                _maxwidthprop.Dispose();
                _gravityprop.Dispose();
                _pegprop.Dispose();
            }
        }

        /// <summary>
        /// One data item placed in a row. RecomputeMap matches on its item reference to carry a
        /// realized cell across rebuilds.
        /// </summary>
        public class Cell : IDisposable
        {
            readonly DynamicList _parent;
            readonly CellTemplate _template;
            readonly string _section;
            Row _row;
            int _cellindex;
            RealizedCell _instance;
            readonly object _item;
            /// <summary>
            /// Null until the cell is first measured with its widget visible. After that, Height
            /// and OnMeasure use it instead of the estimate.
            /// </summary>
            float? _lastMeasuredHeight;
            /// <summary>
            /// Height used for row sizing. It starts as the estimate at construction; OnMeasure
            /// then rewrites it with the measured height or, for unmeasured cells, the current
            /// estimate.
            /// </summary>
            public float CachedHeight;

            /// <summary>
            /// Starts from the template's current estimate until the cell is measured.
            /// </summary>
            public Cell(DynamicList parent, CellTemplate template, string section, Row row, int cellindex, object item)
            {
                _parent = parent;
                _template = template;
                _section = section;
                _row = row;
                _cellindex = cellindex;
                _item = item;
                // A snapshot of the estimate. Later estimate changes reach an unmeasured cell only
                // when OnMeasure skips it and rewrites CachedHeight.
                CachedHeight = _template.Estimate;
            }

            /// <summary>
            /// Carries a realized cell into a rebuilt map with its widget and measured height
            /// intact.
            /// </summary>
            public void Reuse(Row row, int cellindex)
            {
                // Only the row and index change; template, section and item stay fixed for the
                // cell's life.
                _row = row;
                _cellindex = cellindex;
            }

            public Row Row
            {
                get
                {
                    return _row;
                }
            }

            public int CellIndex
            {
                get
                {
                    return _cellindex;
                }
            }

            public CellTemplate Template
            {
                get
                {
                    return _template;
                }
            }

            public string Section
            {
                get
                {
                    return _section;
                }
            }

            public bool IsRealized
            {
                get
                {
                    return _instance != null;
                }
            }

            public RealizedCell RealizedCell
            {
                get
                {
                    return _instance;
                }
            }

            public object Item
            {
                get
                {
                    return _item;
                }
            }

            public float? LastMeasuredHeight
            {
                get
                {
                    return _lastMeasuredHeight;
                }
                set
                {
                    // NoteMeasured must see the old value before it is replaced; swapping these
                    // lines would pass the new height as both previous and current.
                    _template.NoteMeasured(_lastMeasuredHeight, value);
                    _lastMeasuredHeight = value;
                }
            }

            /// <summary>
            /// A realized but hidden widget counts as 0 height; an unrealized cell uses its last
            /// measurement or the estimate.
            /// </summary>
            public float Height
            {
                get
                {
                    if (IsRealized)
                    {
                        if (_instance.Widget.Visible)
                        {
                            return _instance.Widget.MeasuredHeight + _instance.Margin.TotalHeight;
                        }
                        return 0f;
                    }
                    return LastMeasuredHeight ?? _template.Estimate;
                }
            }

            /// <summary>
            /// Takes a pooled widget of the same key before creating a new one, and binds a fresh
            /// ctx to it each time.
            /// </summary>
            public RealizedCell Realize()
            {
                if (_instance != null)
                {
                    return _instance;
                }
                // Queues are keyed by template key, so a pooled widget is only handed to a cell of
                // the same template. Initialize rebinds it and re-applies its stored child
                // properties.
                if (_parent._key_to_reusable_realizedcell.TryGetValue(_template.Key, out var queue) && queue.Count > 0)
                {
                    _instance = queue.Dequeue();
                    _instance.Initialize(_parent, _template.Key, this);
                }
                else
                {
                    _instance = _template.Instantiate(this);
                }
                // A new context is created on every realize, so a reused widget never keeps the
                // previous cell's ctx.
                var context = new CellContext(_parent, this);
                _instance.Scope.Set("ctx", context);
                context.Item = _item;
                // The widget is a child of the list only while realized; Unrealize removes it
                // again.
                _parent.AddChild(_instance.Widget);
                return _instance;
            }

            /// <summary>
            /// The widget is hidden and queued by key instead of disposed, and its ctx is cleared
            /// so it stops tracking the item.
            /// </summary>
            public void Unrealize()
            {
                if (_instance != null)
                {
                    // Cleared so the next cell that takes this widget does not start out pegged.
                    if (_instance.Widget.Pegged)
                    {
                        _instance.Widget.Pegged = false;
                    }
                    _parent.RemoveChild(_instance.Widget);
                    // Hidden while pooled. Once the widget is realized again, OnMeasure sets
                    // HideOverride on every pass.
                    _instance.Widget.HideOverride = true;
                    if (!_parent._key_to_reusable_realizedcell.TryGetValue(_template.Key, out var queue))
                    {
                        queue = new Queue<RealizedCell>();
                        _parent._key_to_reusable_realizedcell[_template.Key] = queue;
                    }
                    queue.Enqueue(_instance);
                    _instance.Scope.Set("ctx", Value.UndefinedValue);
                    _instance = null;
                }
            }

            /// <summary>
            /// Disposing a cell never destroys its widget. It only returns the widget to the pool,
            /// which DisposeReusableCellCache empties.
            /// </summary>
            public void Dispose()
            {
                Unrealize();
            }
        }

        /// <summary>
        /// A run of consecutive cells of one template. RecomputeMap assigns Cells after
        /// construction, and during a rebuild it sets the slots of carried-over cells to null.
        /// </summary>
        public class Row : IDisposable
        {
            readonly DynamicList _parent;
            public Cell[] Cells;
            /// <summary>
            /// Tallest cell height from the last measure pass, 0 before the first pass.
            /// ReduceScrollAdjustIfPossible skips a change from 0 because PreviousHeight is not
            /// positive.
            /// </summary>
            public float CachedHeight;
            /// <summary>
            /// Position in _rows; the padding helpers look up neighbouring rows by it.
            /// </summary>
            public int RowIndex { get; set; }

            public float Height
            {
                get
                {
                    // Max over cells throws on an empty row; rows built by RecomputeMap always
                    // hold at least one cell.
                    return Cells.Max(x => x.Height);
                }
            }

            public Row(DynamicList parent, int rowindex)
            {
                _parent = parent;
                RowIndex = rowindex;
            }

            public void Dispose()
            {
                foreach (var cell in Cells)
                {
                    if (cell != null)
                    {
                        cell.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Instance produced from a cell template, carrying its own scope where the list sets ctx.
        /// Each AddChild call replaces Widget, so the last child added is the one the list lays
        /// out.
        /// </summary>
        [ZendazoObject(ScopeVariables = new string[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
        public class RealizedCell
        {
            DynamicList _parent;
            public LayoutSizeZendazoProperty SizeProp;
            public StringZendazoProperty GravityProp;
            public PaddingZendazoProperty MarginProp;
            // Raw child property values from AddChild, kept until Initialize supplies the owning
            // list and applies them.
            object _margin;
            object _gravity;
            object _size;
            public Widget Widget { get; private set; }
            public IScope Scope { get; private set; }
            public string Key { get; private set; }
            public Cell Cell { get; private set; }

            [ZendazoConstructor]
            public RealizedCell(IScope scope)
            {
                Scope = scope;
            }

            public RealizedCell Initialize(DynamicList parent, string key, Cell cell)
            {
                _parent = parent;
                Key = key;
                Cell = cell;
                // A null raw value means the property was not given, so it is not set.
                if (_margin != null)
                {
                    MarginProp.Set(_parent, _margin);
                }
                if (_gravity != null)
                {
                    GravityProp.Set(_parent, _gravity);
                }
                if (_size != null)
                {
                    SizeProp.Set(_parent, _size);
                }
                return this;
            }

            [ZendazoChildObject(Count = ChildCount.OneOrMore)]
            public void AddChild(Widget w,
                [BrooChildProperty("margin", Type = typeof(Padding))] object margin,
                [BrooChildProperty("gravity", Type = typeof(string))] object gravity,
                [BrooChildProperty("size", Type = typeof(NullSize))] object size)
            {
                w.EnsureSelfNode();
                Widget = w;
                _margin = margin;
                _gravity = gravity;
                _size = size;
            }

            // Each property is cleaned into its own variable so that all three are cleaned.
            public bool IfDirtyDoClean()
            {
                bool sizeDirty = SizeProp.IfDirtyDoClean();
                bool gravityDirty = GravityProp.IfDirtyDoClean();
                bool marginDirty = MarginProp.IfDirtyDoClean();
                return sizeDirty | gravityDirty | marginDirty;
            }

            // Full destruction, including the widget. It is reached from the reuse cache disposal,
            // not from Cell.Dispose.
            public void Dispose()
            {
                MarginProp.Dispose();
                GravityProp.Dispose();
                SizeProp.Dispose();
                Widget.Dispose();
            }

            public string Gravity
            {
                get
                {
                    return GravityProp.Value;
                }
            }

            // Snapped to device pixels at the current scale factor on every read.
            public Padding Margin
            {
                get
                {
                    return MarginProp.Value.GridFitClosest(_parent.Engine.ScaleFactor);
                }
            }
        }

        /// <summary>
        /// Snapshot that OnMeasure queues for each row whose height changed;
        /// ReduceScrollAdjustIfPossible drains the queue.
        /// </summary>
        class HeightAdjustment
        {
            public float ScrollOffset;
            /// <summary>
            /// Content y of the row's top when it was measured, stored together with the scroll
            /// offset and load band of that pass.
            /// </summary>
            public float Y;
            public float LoadMinY;
            public float LoadMaxY;
            public float PreviousHeight;
            public float NewHeight;
            public int RowIndex;

            /// <summary>
            /// Positive when the row grew.
            /// </summary>
            public float Adjustment
            {
                get
                {
                    // For example, a row going from 80 to 120 gives 40.
                    return NewHeight - PreviousHeight;
                }
            }

            public HeightAdjustment(int rowindex, float scrolloffset, float miny, float maxy, float y, float prevheight, float newheight)
            {
                RowIndex = rowindex;
                ScrollOffset = scrolloffset;
                LoadMinY = miny;
                LoadMaxY = maxy;
                Y = y;
                PreviousHeight = prevheight;
                NewHeight = newheight;
            }

            public override string ToString()
            {
                return $"row {RowIndex}, offset {ScrollOffset}, y {Y}, newH-prevH: {NewHeight} - {PreviousHeight} = {NewHeight - PreviousHeight}";
            }
        }
    }
}

/*
 * Virtualized list widget: each data item becomes a cell drawn by the template its key selects,
 * and consecutive cells of one template are grouped into grid rows that a flickable scrolls.
 * _Update applies property changes and calls RecomputeMap to rebuild _rows, keeping realized cells
 * whose items are the same objects. OnMeasure realizes and measures only cells near the viewport,
 * uses cached or estimated heights elsewhere and queues the rows whose height changed;
 * ReduceScrollAdjustIfPossible turns those into scroll corrections. OnLayout reads the cached row
 * heights, pins pegged cells, fills the per-item offset cache and runs delayed jumps.
 */
using System;
using Base;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using Zendazo;
using Zendazo.Runtime;
namespace QuameRio
{
    [ZendazoObject("dynamiclistwidget")]
    public partial class DynamicList : RawContainer
    {
        /// <summary>
        /// Scope given to the constructor; ConvertSelectionObject writes each selected object into
        /// it as "selectionobject" before it re-reads the selection property.
        /// </summary>
        private IScope _listscope;
        IDataSource _data;
        /// <summary>
        /// _dataprop holds the assigned data source; _Update copies it into _data and moves the
        /// Changed handler from the old source to the new one.
        /// </summary>
        DataSourceZendazoProperty _dataprop;
        /// <summary>
        /// Peg start, read as a float screen y: OnLayout and PeggedHeightAtOffset pin cells of
        /// pegged templates starting at this position.
        /// </summary>
        DoubleZendazoProperty _pegstart;
        ReferenceObjectZendazoProperty<object> _selectionobjectprop;
        /// <summary>
        /// Viewport span from the last measure or layout. Together with _lastcontentsheight it
        /// bounds the scroll methods, whose end position is _lastcontentsheight -
        /// _lastscreenheight.
        /// </summary>
        float _lastscreenheight;
        float _lastx;
        float _lasty;
        float _lastw;
        /// <summary>
        /// Set by evc_datachanged so that _Update rebuilds the row map even when the data source
        /// object itself is unchanged.
        /// </summary>
        bool _forcerecomputemap;
        float _lastcontentsheight;
        /// <summary>
        /// Upper scroll bound computed in OnMeasure. It is also the denominator for the scroll
        /// label positions and the EndOffset of the last label section.
        /// </summary>
        float _maxoffset;
        /// <summary>
        /// Content-space window set in OnMeasure, from 20% of a viewport above the scroll offset to
        /// 120% below it. Virtualized cells outside it are unrealized, and height adjustments are
        /// judged against it.
        /// </summary>
        float _load_miny;
        float _load_maxy;

        /// <summary>
        /// Searches every cell of every row for the realized cell that owns the widget and returns
        /// null when none does. Null cells and cells without a realized cell are passed over.
        /// </summary>
        internal RealizedCell FindRealizedCell(Widget widget)
        {
            foreach (var row in _rows)
            {
                foreach (var cell in row.Cells)
                {
                    if (cell?.RealizedCell?.Widget == widget)
                    {
                        return cell.RealizedCell;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The template key decides which CellTemplate renders an item. Anything other than a
        /// ZendazoMap or TypedValue throws, so data sources must yield only those two kinds.
        /// </summary>
        static string GetKey(object item)
        {
            if (item is ZendazoMap)
            {
                return ((ZendazoMap) item).property_get("type").GetString();
            }
            else if (item is TypedValue)
            {
                return ((TypedValue) item).Type;
            }
            else
            {
                throw new InvalidOperationException("can't get type from " + item);
            }
        }

        /// <summary>
        /// Unlike GetKey and GetData this never throws. Items that are neither a map nor a
        /// TypedValue with a Section get a null section.
        /// </summary>
        static string GetSection(object item)
        {
            if (item is ZendazoMap)
            {
                return ((ZendazoMap) item).property_get("section").GetString();
            }
            else if (item is TypedValue && ((TypedValue)item).Section != null)
            {
                return ((TypedValue) item).Section;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts the value a cell displays: the map's "value" property or TypedValue.Value.
        /// Other item kinds throw, which SelectionClickRangeTransform catches item by item.
        /// </summary>
        static object GetData(object item)
        {
            if (item is ZendazoMap)
            {
                return ((ZendazoMap)item).property_get("value").GetObject();
            }
            else if (item is TypedValue)
            {
                return ((TypedValue)item).Value;
            }
            else
            {
                throw new InvalidOperationException("can't get data from " + item);
            }
        }
        /// <summary>
        /// Rebuilds _rows from _data. Realized cells of the old map are indexed by item reference,
        /// and an item still present keeps its Cell, which is detached from its old row and moved
        /// with Reuse so its widget survives. Consecutive items that resolve to the same template
        /// share a row until it holds GridColumns cells. For example, with template A at 3 columns
        /// and B at 1, the items A A A A B give the rows [A A A] [A] [B].
        /// </summary>
        void RecomputeMap()
        {
            // The pooled realized cells are set aside under a fresh dictionary while the old rows
            // are disposed, then merged back by key, appending to any queue that appeared in the
            // meantime, so neither set of pooled cells is lost.
            var reusableCellCache = _key_to_reusable_realizedcell;
            _key_to_reusable_realizedcell = new Dictionary<string, Queue<RealizedCell>>();
            HashSet<Cell> removedOldCells = new();
            Dictionary<object, Cell> itemAndCellFromOldList = new Dictionary<object, Cell>(new ReferenceEqualityComparer<object>());
            
            // index old rows and cells by item (which is a reference to the object, not the value), so we can match the rows and cells up with the new `_data` list
            foreach (var oldRow in _rows)
            {
                foreach (var oldCell in oldRow.Cells)
                {
                    removedOldCells.Add(oldCell);
                    // Only realized cells are indexed. An unrealized old cell is never reused, and
                    // its item gets a new Cell below.
                    if (oldCell.IsRealized)
                    {
                        itemAndCellFromOldList[oldCell.Item] = oldCell;
                    }
                }
            }
            // A null _data counts as zero items. The try block ends this scan early at the first
            // index whose indexer throws ArgumentException.
            for (int i = 0; i < (_data?.Count ?? 0); i++)
            {
                try {
                    object item = _data[i];
                    
                    if (itemAndCellFromOldList.TryGetValue(item, out Cell oldCell))
                    {
                        // The cell's slot in its old row is nulled, so the old row no longer
                        // references the reused cell when the old rows are disposed below.
                        removedOldCells.Remove(oldCell);
                        var cellsOfOldRow = oldCell.Row.Cells;
                        for (int j = 0; j < cellsOfOldRow.Length; j++)
                        {
                            if (cellsOfOldRow[j] == oldCell)
                            {
                                cellsOfOldRow[j] = null;
                                break;
                            }
                        }
                    }
                        
                } catch(ArgumentException) {
                    break;
                }
            }
            // Old rows are disposed only after every carried-over cell has been detached from
            // them.
            foreach(var x in _rows)
            {
                x.Dispose();
            }
            // The old row count serves only as a starting capacity.
            List<Row> rows = new List<Row>(_rows.Length);
            // Resizes the per-item offset cache to the new data count. Cells index it by data
            // index.
            ClearOffsetCaches();
            foreach (KeyValuePair<string, Queue<RealizedCell>> kvp in reusableCellCache)
            {
                if (_key_to_reusable_realizedcell.TryGetValue(kvp.Key, out var queue))
                {
                    foreach (RealizedCell x in kvp.Value)
                    {
                        queue.Enqueue(x);
                    }
                }
                else
                {
                    _key_to_reusable_realizedcell[kvp.Key] = kvp.Value;
                }
            }
            // Grouping state: currentRow and currentCells hold the row being filled, and
            // previousTemplate is the template of the last placed item. A skipped item leaves all
            // three unchanged, so A, unknown, A still fill one row.
            int rowCount = 0;
            Row currentRow = null;
            CellTemplate previousTemplate = null;
            var currentCells = new List<Cell>();
            for (int i = 0; i < (_data?.Count ?? 0); i++)
            {
                object item = _data[i];
                string key = GetKey(item);
                string section = GetSection(item);
                // Items with an unknown key produce no cell; cell indexes still use the data
                // index, so later cells keep lining up with their items. The empty key is
                // skipped without a warning.
                if (!_templates.TryGetValue(key, out var template))
                {
                    if (key != "")
                    {
                        Base.Log.WriteWarning("[broo/dynamiclist] template '"+key+"' not found, skipping item");
                    }
                    continue;
                }
                else
                {
                    Row row = null;
                    // An item joins the current row only when it uses the same template object and
                    // the row has fewer than GridColumns cells; otherwise the filled row is closed
                    // and a new one is started. A Row is created only right before its first cell
                    // is added, so no row ends with an empty Cells array, and the padding helpers
                    // read Cells[0].
                    if (template == previousTemplate && currentCells.Count < template.GridColumns)
                    {
                        row = currentRow;
                    }
                    else
                    {
                        if (currentRow != null)
                        {
                            currentRow.Cells = currentCells.ToArray();
                            currentCells.Clear();
                        }
                        // CellIndex is the item's data index across the whole list, not the
                        // position within a row.
                        row = new Row(this, rowCount++);
                        rows.Add(row);
                    }
                    Cell cell;
                    // The same item object as a realized old cell: the cell is moved to the new
                    // row and data index and keeps its realized widget.
                    if (itemAndCellFromOldList.TryGetValue(item, out cell))
                    {
                        cell.Reuse(row, i);
                    }
                    else
                    {
                        cell = new Cell(this, template, section, row, i, item);
                    }

                    // Cells of non-virtualized templates are realized as soon as they are built.
                    // Virtualized ones wait for OnMeasure to find them near the viewport.
                    if (!cell.Template.Virtualized)
                    {
                        cell.Realize();
                    }
                    
                    currentCells.Add(cell);
                    currentRow = row;
                    previousTemplate = template;
                }
            }
            // Closes the last row, which the loop leaves open.
            if (currentRow != null)
            {
                currentRow.Cells = currentCells.ToArray();
                currentCells.Clear();
            }
            // _rows is swapped in as a whole once every row has been built.
            _rows = rows.ToArray();
        }

        /// <summary>
        /// Writes the row and cell map through INFO, whose body is empty in this class, so the dump
        /// emits nothing.
        /// </summary>
        void DumpMap(string where)
        {
            INFO("-----[ "+ where +" ]-------------------------------------");

            foreach (var row in _rows)
            {
                INFO($"    Row RowIndex={row.RowIndex}");
                foreach (var cell in row.Cells)
                {
                    INFO($"        Cell CellIndex={cell.CellIndex}");
                    INFO("             Template:");
                    INFO("                 Key="+cell.Template.Key);
                    INFO("                 Section=" + cell.Section);
                    INFO($"                 HeightEstimate={cell.Template.HeightEstimate}");
                    INFO($"                 Virtualized={cell.Template.Virtualized}");
                    INFO($"             IsRealized={cell.IsRealized}");
                    if (cell.IsRealized)
                    {
                        INFO($"                 ReallyVisible={cell.RealizedCell.Widget.ReallyVisible}");
                        INFO($"                 MeasuredHeight={cell.RealizedCell.Widget.MeasuredHeight}");
                    }
                }
            }

            INFO("-----------------------------------------------------");
        }


        /// <summary>
        /// Logs each row's top y, template key and heights by replaying the vertical padding
        /// arithmetic of OnLayout: the list's top padding, the first row's above padding, then each
        /// row's height plus its below padding and the next row's above padding. Output goes
        /// through INFO.
        /// </summary>
        void PrintRowsWithTemplateNameAndHeights(string where)
        {
            INFO("-----[ "+ where +" ]-------------------------------------");

            INFO($"_pegstart: {(float)_pegstart.Value}");
            INFO($"_lasty: {_lasty}");

            float y = 0f;
            Padding dynamiclistPadding = GetPadding();
            y += dynamiclistPadding.Top;
            INFO($"dynamiclistPadding.Top: {dynamiclistPadding.Top}");
            if (_rows.Length > 0 && CalculateRowPaddingAboveRowAtIndex(0) > 0)
            {   
                INFO($"padding: {CalculateRowPaddingAboveRowAtIndex(0)}");
                y += CalculateRowPaddingAboveRowAtIndex(0);
            }
            
            for (int i = 0; i < _rows.Length; i++)
            {
                var row = _rows[i];
                string name = row.Cells.Length > 0 ? row.Cells[0].Template.Key : "emptyrow";
                int ci = row.Cells.Length > 0 ? row.Cells[0].CellIndex : -1;
                INFO($"{row.RowIndex}: {ci}: {y}f: |{name}| key.GetType():({name.GetType()}): {row.Height} (actual) {row.CachedHeight} (cached)");
                y += row.Height;
                float rowpadding = CalculateRowPaddingBelowRowAtIndex(row.RowIndex);
                if ((i+1) < _rows.Length)
                {
                    rowpadding += CalculateRowPaddingAboveRowAtIndex(i + 1);
                }
                y += rowpadding;
                INFO($"padding: {rowpadding}");
            }
            y += dynamiclistPadding.Bottom;
            INFO($"dynamiclistPadding.Bottom: {dynamiclistPadding.Bottom}");
            INFO($"total content height: {y}");
            INFO("-----------------------------------------------------");
        }
        /// <summary>
        /// These script-facing setters only store the value in the Zendazo property. _Update picks
        /// up the change through IfDirtyDoClean on the next update.
        /// </summary>
        [ZendazoPropertyAttribute("pegstart")]
        public object _pegstarteq { set { _pegstart.Set(this, value); } }
        [ZendazoPropertyAttribute("data")]
        public object _datasourceeq { set { _dataprop.Set(this, value); } }

        public IDataSource property_data { get { return _data; } }
        /// <summary>
        /// Changed handler on the data source. It marks the data property dirty and forces a map
        /// rebuild in the next _Update, because the source object is the same and would not count
        /// as different there.
        /// </summary>
        void evc_datachanged(IDataSource d)
        {
            _forcerecomputemap = true;
            _dataprop.ForceDirty(this);
            RequestLayout();
        }
        /// <summary>
        /// Grid-fitted top margin of the scroll label track, applied by _Update from
        /// _scrollbartopmarginprop. Labels and ruler discs are placed below it.
        /// </summary>
        float _scrollbartopmargin;
        DoubleZendazoProperty _scrollbartopmarginprop;
        [ZendazoProperty("scrollbartopmargin", Type=typeof(double))]
        public object scrollbartopmargin { set { _scrollbartopmarginprop.Set(this, value); } }
        /// <summary>
        /// Lower bound for _maxoffset in OnMeasure, so the list can scroll at least this far even
        /// when the content is shorter. It is grid-fitted in _Update.
        /// </summary>
        float _minimummaxoffset;
        DoubleZendazoProperty _minimummaxoffsetprop;
        [ZendazoProperty("minimummaxoffset", Type = typeof(float))]
        public object minimummaxoffset { set { _minimummaxoffsetprop.Set(this, value); } }
        /// <summary>
        /// Scrolls to a fraction of the scrollable range, clamped to 0..1, and cancels any pending
        /// jump return. For example, content 2000 and viewport 500 with a value of 0.5 scroll to
        /// 0.5 * 1500 = 750.
        /// </summary>
        public float property_reset_percent_position
        {
            set
            {
                _returnToJumpIndexAfterHeightAdjustments = false;
                float percentage = value;
                if (percentage < 0f)
                {
                    percentage = 0f;
                }
                if (percentage > 1f)
                {
                    percentage = 1f;
                }

                _flickable.ScrollTo(0f, percentage * (_lastcontentsheight - _lastscreenheight));
            }
        }
        /// <summary>
        /// Refreshes the scroll handle size and position and the highlighted label from the current
        /// offset.
        /// </summary>
        private void OffsetChanged()
        {
            CalculateScrollHandleSizeAndPosition();
            CalculateHighlightedLabel();
        }
        /// <summary>
        /// Setting this scrolls immediately along the axis chosen by _scrolldirection and cancels
        /// any pending return to a jump target.
        /// </summary>
        public float property_scroll_position
        {
            get
            {
                return _scrolloffset;
            }
            set
            {
                _returnToJumpIndexAfterHeightAdjustments = false;
                if (_scrolldirection == "vertical")
                {
                    _flickable.ScrollTo(0, value);
                }
                else
                {
                    _flickable.ScrollTo(value, 0);
                }
            }
        }
        /// <summary>
        /// Sums the row heights, taking the cached height and falling back to Height when it is 0.
        /// Row and list padding are left out, so the result can be less than the measured content
        /// height.
        /// </summary>
        public float property_estimated_content_height
        {
            get
            {
                return _rows.Sum(x => x.CachedHeight != 0f ? x.CachedHeight : x.Height);
            }
        }
        public float property_scroll_handle_percent_size
        {
            get
            {
                return _scroll_handle_percent_size;
            }
        }
        public float property_scroll_handle_percent_position
        {
            get
            {
                return _scroll_handle_percent_position;
            }
        }
        /// <summary>
        /// Offset as tracked in _scrolloffset; property_raw_position below asks the flickable for
        /// its position instead.
        /// </summary>
        public float property_raw_offset
        {
            get
            {
                return _scrolloffset;
            }
        }
        public float property_raw_position
        {
            get
            {
                if (_scrolldirection == "vertical")
                {
                    return _flickable.Position.Y;
                }
                else
                {
                    return _flickable.Position.X;
                }
            }
        }
        /// <summary>
        /// Maps each template key to its CellTemplate; AddTemplate fills it. RecomputeMap looks
        /// items up here, and _Update rebuilds the map when any template reports itself dirty.
        /// </summary>
        Dictionary<string, CellTemplate> _templates = new Dictionary<string, CellTemplate>();

        /// <summary>
        /// Current rows in display order. Every row holds at least one cell.
        /// </summary>
        Row[] _rows = Array.Empty<Row>();
        /// <summary>
        /// Smallest non-zero height among rows with a realized cell in the last layout. It restarts
        /// from the first such row on each layout.
        /// </summary>
        float _lastMinimumRowHeightOnScreen = 1f;
        /// <summary>
        /// Scroll handle size and position as fractions of the track, recomputed by
        /// CalculateScrollHandleSizeAndPosition.
        /// </summary>
        float _scroll_handle_percent_size = 0.01f;
        float _scroll_handle_percent_position = 0.01f;
        /// <summary>
        /// Pool of realized cells for each template key. It is emptied and disposed when the list
        /// is hidden or disposed.
        /// </summary>
        Dictionary<string, Queue<RealizedCell>> _key_to_reusable_realizedcell = new Dictionary<string, Queue<RealizedCell>>();

        /// <summary>
        /// Row height changes recorded in OnMeasure, each with the offset and load window of that
        /// pass. ReduceScrollAdjustIfPossible drains it, except while an animation that cannot
        /// shift is running.
        /// </summary>
        Queue<HeightAdjustment> _unprocessedHeightAdjustments = new Queue<HeightAdjustment>();
        /// <summary>
        /// Content offset of each item's row top, indexed by data index; null means not yet known.
        /// OnLayout writes every entry it passes, and ClearOffsetCaches resets the cache when sizes
        /// or heights change.
        /// </summary>
        float?[] _offsetForItemAtIndex = Array.Empty<float?>();

        public HashSet<string> TemplatesWhichHaveHadHeightEstimateWarningsEmitted = new HashSet<string>();

        /// <summary>
        /// Keeps the scope for selection conversion, then sets up scrolling from the engine.
        /// </summary>
        [ZendazoConstructor]
        public DynamicList(Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "dynamiclistwidget")
        {
            _listscope = scope;

            InitScrolling(engine);
        }

        /// <summary>
        /// Layout size for a realized cell's widget: the cell's SizeProp, grid-fitted to the scale
        /// factor. A null cell, or a width of -3f, gets fill width and automatic height instead.
        /// </summary>
        private LayoutSize _GetChildSize(RealizedCell rcell)
        {
            if (rcell != null)
            {
                if (rcell.SizeProp.Value.Width == -3f)
                {
                    return LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto);
                }
                return rcell.SizeProp.Value.GridFitClosest(Engine.ScaleFactor);
            }
            return LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto);
        }

        /// <summary>
        /// Registers a cell template under its key. A key that is not a string registers nothing,
        /// and a repeated key replaces the earlier template. The other child properties go to
        /// CellTemplate unchanged.
        /// </summary>
        [ZendazoChildObject("template", Count = ChildCount.ZeroOrMore)]
        public void AddTemplate(Template<RealizedCell> template,
            [BrooChildProperty("key", Type = typeof(string), Required = true)] object key,
            [BrooChildProperty("heightestimate", Type = typeof(double))] object heightestimate,
            [BrooChildProperty("virtualized", Type = typeof(bool))] object virtualized,
            [BrooChildProperty("gridcolumns", Type = typeof(int))] object gridcolumns,
            [BrooChildProperty("gridcellspacing", Type = typeof(SizeF))] object gridcellspacing,
            [BrooChildProperty("rowpadding", Type = typeof(Padding))] object padding,
            [BrooChildProperty("maxwidth", Type = typeof(SizeF))] object maxwidth,
            [BrooChildProperty("gravity", Type = typeof(string))] object gravity,
            [BrooChildProperty("peg", Type = typeof(int))] object peg
            )
        {
            // Validate key
            string k = key as string;
            if (k != null)
            {
                _templates[k] = new CellTemplate(this, k, template, heightestimate, virtualized, gridcolumns, gridcellspacing, padding, maxwidth, gravity, peg);
            }
        }

        /// <summary>
        /// Measures a child with the given width constraint and an unspecified height, so the child
        /// chooses its own height. The size comes from the child's RealizedCell properties when it
        /// has them.
        /// </summary>
        void MezzMeasureChild(Widget child, Padding childMargin, Mezz w, Mezz h, RectangleF clip)
        {
            if (child != null)
            {
                RealizedCell rcell = child.ChildProperties as RealizedCell;
                var childSize = _GetChildSize(rcell);
                Mezz.MeasureChild(child, childMargin, childSize, w, 0, Mezz.Unspecified, 0, clip);
            }
        }

        private float ScrollOffset
        {
            get
            {
                return _scrolloffset;
            }
        }

        /// <summary>
        /// Scroll offset minus _overpos. It drives the children's translation and the load window,
        /// while ScrollOffset drives the height-adjustment math and the label ranges.
        /// </summary>
        private float TotalScrollOffset
        {
            get
            {
                return _scrolloffset - _overpos;
            }
        }

        /// <summary>
        /// Width available to a row: the view width minus the list's horizontal padding, capped by
        /// the template's max row width when that is not negative. For example, width 400 with
        /// padding 16 + 16 gives 368; a max of 300 caps it to 300, and a max of -1 leaves 368.
        /// </summary>
        private float CalculateMaxRowWidth(float viewWidth,float maxRowWidth,Padding dynamiclistPadding) {
            float calculation = viewWidth - dynamiclistPadding.TotalWidth;
            if (maxRowWidth >= 0)
            {
                return Math.Min(calculation, maxRowWidth);
            }
            else
            {
                return calculation;
            }
        }

        /// <summary>
        /// Width of a full row, assuming every column is as wide as this cell's widget plus
        /// margins. For a measured width of 100, margins 5 + 5, 3 columns and spacing 8 this gives
        /// 110 * 3 + 8 * 2 = 346. An unrealized cell gives 0.
        /// </summary>
        private float CalculateActualRowContentWidth(Cell cell)
        {
            if (cell.RealizedCell == null)
            {
                return 0f;
            }
            var cspacing = cell.Template.GridCellSpacing;
            var actualw = cell.RealizedCell.Margin.TotalWidth + cell.RealizedCell.Widget.MeasuredWidth;
            var columns = cell.Template.GridColumns;
            return (actualw * columns) + cspacing.Width * (columns - 1);
        }

        /// <summary>
        /// Splits a row's width into equal child widths after removing the row padding, the spacing
        /// between columns and every child's margins. For example, width 300, padding 10 + 10, 2
        /// columns, spacing 10 and margins 5 + 5 give (300 - 20 - 10 - 20) / 2 = 125.
        /// </summary>
        private float CalculateWidthOfOneChildInRow(float rowWidth, int columns, float cellspacing, Padding rowpadding, Padding childmargin)
        {
            return (rowWidth - rowpadding.TotalWidth - ((columns - 1) * cellspacing) - (columns * childmargin.TotalWidth)) / columns;
        }

        /// <summary>
        /// X of an item inside a space that starts at leftEdgeX. Left gravities add the left
        /// margin, right gravities put the item's right margin at the space's right edge, and any
        /// other value, including null, centres it. For a space of 100 and an item of 40, centring
        /// gives 30 and right gravity with margin 5 gives 55.
        /// </summary>
        private float GetPositionOfItemInSpace(float leftEdgeX,string gravity,  Padding margin, float itemwidth,float spacewidth)
        {
            if (gravity == "topleft" || gravity == "middleleft" || gravity == "bottomleft")
            {
                return leftEdgeX + margin.Left;
            }
            else if (gravity == "topright" || gravity == "middleright" || gravity == "bottomright")
            {
                return leftEdgeX + ( spacewidth - (margin.Right + itemwidth));
            }
            return (leftEdgeX + (spacewidth/2))-((itemwidth)/2);
        }

        /// <summary>
        /// Space above row i: its template's RowPadding.Top, or half the grid's vertical cell
        /// spacing when the row above uses the same template. An out-of-range index gives 0, which
        /// covers an empty list. Combined with the below helper, two rows of one template are
        /// separated by the full spacing, matching CalculatePaddingBetweenRowAndNextRowAtIndex.
        /// </summary>
        private float CalculateRowPaddingAboveRowAtIndex(int i)
        {
            if (i < _rows.Length && i >= 0)
            {
                CellTemplate rowTemplate = _rows[i].Cells[0].Template;
                if (i - 1 < 0)
                {
                    return rowTemplate.RowPadding.Top;
                }
                else
                {
                    CellTemplate aboveRowTemplate = _rows[i-1].Cells[0].Template;
                    if (rowTemplate == aboveRowTemplate)
                    {
                        return rowTemplate.GridCellSpacing.Height / 2f;
                    }
                    return rowTemplate.RowPadding.Top;
                }
            }
            return 0;
        }

        /// <summary>
        /// Mirror of the helper above for the space below row i: the bottom padding, or half the
        /// cell spacing when the next row uses the same template.
        /// </summary>
        private float CalculateRowPaddingBelowRowAtIndex(int i)
        {
            if (i < _rows.Length && i >= 0)
            {
                CellTemplate rowTemplate = _rows[i].Cells[0].Template;
                if (i+1 >= _rows.Length)
                {
                    return rowTemplate.RowPadding.Bottom;
                }
                else
                {
                    CellTemplate belowRowTemplate = _rows[i+1].Cells[0].Template;
                    if (rowTemplate == belowRowTemplate)
                    {
                        return rowTemplate.GridCellSpacing.Height / 2f;
                    }
                    return rowTemplate.RowPadding.Bottom;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gap between row i and row i + 1. It needs a next row, which OnMeasure checks before
        /// calling. Rows of different templates get the first row's bottom padding plus the next
        /// row's top padding.
        /// </summary>
        private float CalculatePaddingBetweenRowAndNextRowAtIndex(int i)
        {
            Row row = _rows[i];
            Row nextRow = _rows[i+1];
            CellTemplate rowTemplate = row.Cells[0].Template;
            CellTemplate nextRowTemplate = nextRow.Cells[0].Template;
            if (rowTemplate == nextRowTemplate)
            {
                return rowTemplate.GridCellSpacing.Height;
            }
            return rowTemplate.RowPadding.Bottom + nextRowTemplate.RowPadding.Top;
        }

        /// <summary>
        /// X of a realized cell's widget. The template's gravity places the row first: a substring
        /// of "left" or "right" decides, otherwise the row is centred in x..x+w without padding.
        /// The column offset is columnIndex times the cell pitch (margins + widget width +
        /// spacing), and the cell's own gravity places the widget in its slot. For example, x 0, w
        /// 400, centred, row width 346 and pitch 118 start column 1 at 27 + 118 = 145.
        /// </summary>
        private float CalculateCellXPosition(Cell cell,Padding dynamiclistPadding,float w, float x,int columnIndex=0,int row=-1)
        {
            _ = cell.Template.GridColumns;
            Padding rowpadding = cell.Template.RowPadding;
            float cellspacing = cell.Template.GridCellSpacing.Width;
            string templateGravity = cell.Template.RowGravity;
            string realizedCellGravity = cell.RealizedCell.Gravity;
            Widget widget = cell.RealizedCell.Widget;
            Padding margin = cell.RealizedCell.Margin;
            _ = CalculateMaxRowWidth(w, cell.Template.MaxRowWidth, dynamiclistPadding);
            float rw = CalculateActualRowContentWidth(cell);

            // the below gravity logics places the row first in a container by deciding where the X coordinate of the row will lie.
            float ax = x;
            if (templateGravity.Contains("left"))
            {
                ax = x + dynamiclistPadding.Left + rowpadding.Left;
            }
            else if (templateGravity.Contains("right"))
            {
                ax = x + w - rw - dynamiclistPadding.Right - rowpadding.Right;
            }
            else
            {
                ax = (x + w / 2) - rw / 2;
            }
            float xOfThisCell = margin.Left + widget.MeasuredWidth + margin.Right + cellspacing;
            // the below gravity logics places the cell inside the row by deciding where the X coordinate of the two children would lie.
            float pox = ax + (xOfThisCell * columnIndex);
            float itemsw = margin.Left + widget.MeasuredWidth + margin.Right;
            float xPositionOfThisCellInSpaceOfTotalowSize = GetPositionOfItemInSpace(pox, realizedCellGravity, margin, widget.MeasuredWidth, itemsw);
            return xPositionOfThisCellInSpaceOfTotalowSize;
        }

        // _rows (of Row which has Cells of Cell)
        //    each Cell will be one template (one widget)
        protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
        {
            // UpdateScrollOffset runs before the load window below is taken from the scroll
            // offset.
            UpdateScrollOffset();
            Engine engine = Engine;
            
            Padding dynamiclistPadding = GetPadding();
            float accWidth = dynamiclistPadding.TotalWidth;
            // Example: a total offset of 1000 and a viewport span of 800 load content from 840 to
            // 1960, before grid fitting.
            _load_miny = engine.GridFitClosest(TotalScrollOffset - (h.Span*0.2f)); // measure the contents that appear somewhat 20% offscreen in the negative direction
            _load_maxy = engine.GridFitClosest(TotalScrollOffset + (h.Span*1.2f)); // and somewhat 20% offscreen on the other end.

            // accheight tracks the top of the current row in content space. It starts after the
            // list's top padding and the first row's above padding.
            float accheight = engine.GridFitClosest(dynamiclistPadding.Top + CalculateRowPaddingAboveRowAtIndex(0));
            int rowsMeasuredSoFar = 0;
            bool heightAdjustment = false;
            for (int i = 0; i < _rows.Length; i++)
            {
                Row row = _rows[i];
                float maxCellheight = 0f;
                int columnIndex = 0;
                float rw = 0f;

                // Kept to detect whether this row's height changes in this pass.
                var previousRowsMeasuredHeight = row.CachedHeight;

                SizeF cspacing = SizeF.Empty;
                foreach (var cell in row.Cells)
                {
                    // Row width and cell spacing come from the first cell, since all cells in a
                    // row share one template.
                    if (columnIndex == 0)
                    {
                        rw = CalculateMaxRowWidth(w.Span, cell.Template.MaxRowWidth, dynamiclistPadding);
                        cspacing = cell.Template.GridCellSpacing;
                    }
                    bool peg = cell.Template.Peg.HasValue;
                    // A cell is loaded when its row overlaps the load window, tested with the row
                    // top and the cell's own height.
                    bool shouldmeasure = accheight <= _load_maxy && accheight + cell.Height >= _load_miny;
                    // setting hideOverride === true makes us not show the widget either here or in Layout
                    if (!cell.Template.Virtualized || peg || shouldmeasure)
                    {
                        RealizedCell rcell = cell.Realize();
                        Widget widget = rcell.Widget;
                        // An invisible widget is not measured and adds no height; its cached
                        // height is left as it was.
                        if (widget.Visible)
                        {
                            // Each child gets an exact width, its equal share of the row. The
                            // child decides its own height.
                            var wid = CalculateWidthOfOneChildInRow(rw, cell.Template.GridColumns, cspacing.Width, cell.Template.RowPadding, rcell.Margin);
                            Mezz ww = Mezz.Exactly(wid);
                            MezzMeasureChild(widget, Padding.ZeroPadding, ww, h, clip);

                            var actualh = widget.MeasuredHeight + rcell.Margin.TotalHeight;
                            cell.LastMeasuredHeight = actualh;

                            if (actualh > maxCellheight)
                            {
                                maxCellheight = actualh;
                            }

                            cell.CachedHeight = actualh;
                        }
                        // Realized cells outside the window stay realized but are hidden. Pegged
                        // cells are never hidden here.
                        widget.HideOverride = !(peg || shouldmeasure);
                    }
                    else
                    {
                        // don't realize virtualized cells until we know it's okay - we don't want to instantiate a bunch of widgets if we're scrolled to the miiddle, for example.
                        if (!cell.LastMeasuredHeight.HasValue)
                        {
                            cell.CachedHeight = cell.Template.Estimate;
                        }
                        if (cell.CachedHeight > maxCellheight)
                        {
                            maxCellheight = cell.CachedHeight;
                        }
                        cell.Unrealize();
                    }
                    columnIndex++;
                }
                // A row is as tall as its tallest cell.
                var thisRowsMeasuredHeight = row.CachedHeight = maxCellheight;
                // Any row whose height changed makes the offset caches stale; they are cleared
                // after the pass.
                if (thisRowsMeasuredHeight != previousRowsMeasuredHeight && !heightAdjustment)
                {
                    heightAdjustment = true;
                    
                }
                
                // if the previous calculated height differs from the recent calculated height, then we should take action to return to the previous position upon next layout.
                // because the first item onscreen may have just inflated, repositioning all subsequent items to go further down the screen 
                // (because they are measured on the fly and positioned on the basis of how many elements are above them. Not specifically on the basis of what index they are.)
                if (previousRowsMeasuredHeight != thisRowsMeasuredHeight)
                {
                    // The adjustment records the row top together with the scroll offset and load
                    // window of this pass, so its effect can be judged later against the offset at
                    // processing time.
                    _unprocessedHeightAdjustments.Enqueue(new HeightAdjustment(row.RowIndex, ScrollOffset, _load_miny, _load_maxy, accheight, previousRowsMeasuredHeight, thisRowsMeasuredHeight));
                }

                // accWidth ends as the widest row plus the list padding, or the padding alone when
                // there are no rows.
                var maxCellWidth = rw+dynamiclistPadding.TotalWidth;
                if (maxCellWidth > accWidth)
                {
                    accWidth = maxCellWidth;
                }

                // Between rows the full gap to the next row is added. The last row gets only its
                // height here, and its bottom padding is added after the loop.
                if ((rowsMeasuredSoFar + 1) < _rows.Length)
                {
                    accheight = engine.GridFitClosest(accheight + maxCellheight + CalculatePaddingBetweenRowAndNextRowAtIndex(rowsMeasuredSoFar));
                }
                else
                {
                    accheight = engine.GridFitClosest(accheight + maxCellheight);
                }
                rowsMeasuredSoFar += 1;
            }
            // With no rows the below-padding helper returns 0 for index -1, so an empty list
            // measures as its top and bottom padding.
            accheight = engine.GridFitClosest(accheight + CalculateRowPaddingBelowRowAtIndex(_rows.Length-1) + dynamiclistPadding.Bottom);
            float maxw = accWidth;
            float maxh = accheight;

            MeasureLabelChildren(w, h, clip);
            float resolvedWidth = Mezz.Resolve(maxw, w, engine);
            float resolvedHeight = Mezz.Resolve(maxh, h, engine);

            // Compared with the sizes recorded by the previous measure or layout.
            bool sizeChanged = (_lastw != resolvedWidth || _lastscreenheight != resolvedHeight);
            SetMeasureSize(resolvedWidth, resolvedHeight);

            var previousmaxoffset = _maxoffset;
            // Candidate scroll bound: the content height past the viewport, but never below
            // minimummaxoffset.
            var maybe = Math.Max(_minimummaxoffset, accheight - h.Span);
            bool jumptoend = false;
            // If the offset lies at least one viewport beyond the new bound, the bound is taken as
            // is and the list jumps to the end when the bound moved. Otherwise the bound is kept
            // at least at the current offset, so a position inside the old range is not cut off.
            // For example, with span 800 and a new bound of 1500, offset 3000 gives bound 1500 and
            // a jump, and offset 2000 gives bound 2000.
            if (_scrolloffset - maybe >= h.Span)
            {
                _maxoffset = maybe;
                if (previousmaxoffset != _maxoffset)
                {
                    jumptoend = true;
                }
            }
            else
            {
                _maxoffset = Math.Max(_scrolloffset, maybe);
            }
            // Vertical range 0.._maxoffset; the flickable may bounce up to half the list's height
            // past it.
            _flickable.SetRange(0, 0, Size.Width, _maxoffset);
            _flickable.SetBounceLimit(0, Size.Height / 2);
            if (jumptoend)
            {
                _flickable.ScrollTo(0, _maxoffset);
            }
            // Height changes recorded above are applied to the scroll position before the actual
            // position is read back.
            ReduceScrollAdjustIfPossible();
            // The two values from GetY are added together and used as the flickable's actual
            // position in the checks below.
            _flickable.GetY(out float dontcare, out float y);

            // Offsets are stale when the viewport changed size or any row height changed; OnLayout
            // refills them.
            if (sizeChanged || heightAdjustment)
            {
                ClearOffsetCaches();
            }
            
            // if the size of the resolution has changed and our current scroll position is or has been past the end of the scrollable area (computed by `_flickable.GetY()`),
            // go back to the end of the content.
            if (sizeChanged && (dontcare + y > _maxoffset))
            {
                _flickable.ScrollToIfStopped(0, _maxoffset);
            }

            // We need to call GetY() to ask the flickable where it is, rather than using the _scrolloffset, because any running animations will affect the reading of the last `ScrollOffset` property.
            float wantedoffset = Math.Max(0,Math.Min(_scrolloffset, _maxoffset));
            float finalactualoffset = dontcare + y;
            // A correction is made only when the flickable is stopped, its position differs from
            // the clamped target, and y exceeds the viewport span.
            if (finalactualoffset != (wantedoffset) && y > h.Span)
            {
                _flickable.ScrollToIfStopped(0, wantedoffset);
            }
            // Stored for the scroll methods, the scroll handle and the label positions.
            _lastcontentsheight = accheight;
            _lastscreenheight = h.Span;
            _lastw = w.Span;
        }
        /// <summary>
        /// Positions realized cells in content space. The children node is translated by y -
        /// TotalScrollOffset, so a widget laid out at content y appears shifted up by the scroll
        /// offset. Rows are walked with the same padding rules as OnMeasure, and each item's row
        /// top is written into the offset cache. Pegged cells that would scroll above the peg start
        /// are pinned there, with their layout deferred. After the rows, labels and then the
        /// deferred pegged cells are laid out, and a waiting jump is tried.
        /// </summary>
        protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
        {
            Padding dynamiclistPadding = GetPadding();
            base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
            Engine engine = Engine;
            int childZ = z + BaseThickness + 1;
            // Recorded for the scroll methods, the peg math in PeggedHeightAtOffset and the next
            // measure's size check.
            _lastscreenheight = h;
            _lastx = x;
            _lasty = y;
            _lastw = w;
            bool foundVisibleElement = false;
            EnsureChildrenNode();
            Nodes.Children.Transform = GlMatrix.NewTranslate(0f, engine.GridFitClosest(y - TotalScrollOffset), 0f);
            Nodes.Children.MarkDirty();
            CalculateScrollHandleSizeAndPosition();

            var prevpegstarts = new Dictionary<int, float>();
            // Peg start converted from screen to content space: content y = screen y - y +
            // TotalScrollOffset.
            var nextpegstart = (float)_pegstart.Value + TotalScrollOffset - y;
            // Start for a peg number. It is fixed once a cell of that number has been pinned in
            // this pass; otherwise it is the running next start, which grows as pinned cells
            // stack.
            float peg_start(int pegn)
            {
                if (prevpegstarts.TryGetValue(pegn, out float ps))
                {
                    return ps;
                }
                return nextpegstart; // else
            }
            // Deferred layouts of pegged cells with their peg numbers, resolved after all rows are
            // placed.
            var displacements = new List<(int, System.Action<bool>)>();


            float topy = dynamiclistPadding.Top;
            int rowCount = 0;
            foreach (Row row in _rows)
            {
                bool foundVisibleChild = false;
                int columnIndex = 0;
                // The cached offset is the row top before its above padding.
                // IndexAndOffsetAndHeightOfFirstCellPassingFilter computes the same point, and
                // here it is grid-fitted.
                float innermostTopRowCellYPosition = topy;
                topy = engine.GridFitClosest(topy + CalculateRowPaddingAboveRowAtIndex(rowCount));
                foreach (Cell cell in row.Cells)
                {
                    // Cached by CellIndex, which is the data index; the array is sized by data
                    // count.
                    _offsetForItemAtIndex[cell.CellIndex] = innermostTopRowCellYPosition;
                    // Only realized cells are placed. A realized cell counts for the row's height
                    // tracking below even if its widget is not really visible.
                    if (cell.IsRealized)
                    {
                        RealizedCell rcell = cell.RealizedCell;
                        Widget widget = rcell.Widget;
                        foundVisibleChild = true;
                        if (widget.ReallyVisible)
                        {
                            float xx = engine.GridFitClosest(CalculateCellXPosition(cell,dynamiclistPadding,w,x, columnIndex,rowCount));
                            float yy = engine.GridFitClosest(topy + rcell.Margin.Top);
                            bool thislayoutSkipped = false;
                            if (cell.Template.Peg.HasValue)
                            {
                                var pegn = cell.Template.Peg.Value;
                                var ps = peg_start(pegn);
                                // A pegged cell whose top is above its peg start plus its height
                                // is in the peg zone. If its top is above the start, it is pinned
                                // there and the next start moves below it; inside the zone it
                                // keeps its position. Example: with start 100 and height 40, a top
                                // at 60 moves to 100 and the next start becomes 140, while a top
                                // at 120 stays at 120.
                                if (yy < (ps + cell.CachedHeight)) 
                                {
                                    // check prev pos
                                    if (yy < ps)
                                    {
                                        prevpegstarts[pegn] = ps;
                                        yy = Engine.GridFitDown(ps + rcell.Margin.Top);
                                        nextpegstart = ps + cell.CachedHeight;
                                    }
                                    // The layout is captured in a closure and run after all rows,
                                    // once it is known whether a later cell of the same peg
                                    // replaces this one. Pegged is set either way.
                                    displacements.Add((pegn, (visible) =>
                                    {
                                        if (visible)
                                        {
                                            widget.Layout(xx, yy, childZ, widget.MeasuredWidth, widget.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                                        }

                                        if (!widget.Pegged)
                                        {
                                            widget.Pegged = true;
                                        }
                                    }));
                                    thislayoutSkipped = true;
                                }
                            }
                            if (!thislayoutSkipped)
                            {
                                widget.Layout(xx, yy, childZ, widget.MeasuredWidth, widget.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                                // A cell laid out normally loses its pegged state.
                                if (widget.Pegged)
                                {
                                    widget.Pegged = false;
                                }
                            }
                        }
                    }
                    columnIndex += 1;
                }
                // Next row top: this row's cached height plus its below padding, grid-fitted.
                topy = engine.GridFitClosest(topy + row.CachedHeight + CalculateRowPaddingBelowRowAtIndex(rowCount));
                rowCount += 1;
                // Rows with a realized cell and a non-zero height feed the smallest row height
                // seen in this layout.
                if (foundVisibleChild)
                {
                    if (row.CachedHeight > 0)
                    {
                        if (foundVisibleElement)
                        {
                            _lastMinimumRowHeightOnScreen = Math.Min(_lastMinimumRowHeightOnScreen, row.CachedHeight);
                        }
                        else
                        {
                            foundVisibleElement = true;
                            _lastMinimumRowHeightOnScreen = row.CachedHeight;
                        }
                    }

                }
            }
            // Labels are laid out before the deferred pegged cells.
            OnLayoutLabels(x, y, childZ, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

            if (displacements.Count > 0)
            {
                var seenpegs = new List<int>();
                // Walking backwards, the first entry seen for each peg number is the lowest pinned
                // cell, and it is laid out. Earlier cells of the same peg are only marked as
                // pegged and are not laid out.
                for (int i = displacements.Count - 1; i >= 0; i -= 1)
                {
                    var (pegnum, visiblefn) = displacements[i];
                    if (seenpegs.Contains(pegnum))
                    {
                        visiblefn(false);
                    }
                    else
                    {
                        seenpegs.Add(pegnum);
                        visiblefn(true);
                    }
                }
            }
            EnsureSelfNode();
            var newrect = new RectangleF(x, y, w, h);
            // The scissor clips drawing to the list's own rectangle. The node is marked dirty only
            // when the rectangle changes.
            if (Nodes.Self.Scissor != newrect)
            {
                Nodes.Self.Scissor = newrect;
                Nodes.Self.MarkDirty();
            }
            // A jump requested earlier runs here, after this layout has refilled the offset cache.
            JumpToIndexAndOffsetIfDataCountSufficient();
        }

        /// <summary>
        /// Makes the offset cache match the data count: a new array of nulls when the count
        /// differs, otherwise every entry is set to -1.
        /// </summary>
        void ClearOffsetCaches()
        {
            int dataCount = _data?.Count ?? 0;
            if (_offsetForItemAtIndex == null || dataCount != _offsetForItemAtIndex.Length)
            {
                _offsetForItemAtIndex = new float?[dataCount];
            }
            else
            {
                for (int i = 0; i < dataCount; i++)
                {
                    _offsetForItemAtIndex[i] = -1;
                }
            }
        }

        /// <summary>
        /// Disposes every pooled realized cell and empties the queues. The keys remain, so later
        /// pooling reuses the same queues.
        /// </summary>
        void DisposeReusableCellCache()
        {
            int disposed = 0;
            foreach (var queue in _key_to_reusable_realizedcell.Values)
            {
                foreach (RealizedCell realizedCell in queue)
                {
                    realizedCell.Dispose();
                    disposed++;
                }
                queue.Clear();
            }
            Base.Log.WriteTrace($"DisposeReusableCellCache: {Name}, {disposed} disposed from cache.");
        }

        /// <summary>
        /// Tears down the rows, the properties, the data subscriptions, the labels and the
        /// templates, with the cell pool disposed last.
        /// </summary>
        protected override void _Dispose()
        {
            base._Dispose();
            foreach (Row x in _rows)
            {
                x.Dispose();
            }
            _rows = Array.Empty<Row>();

            _dataprop.Dispose();
            _scrollbartopmarginprop.Dispose();
            _minimummaxoffsetprop.Dispose();
            _pegstart.Dispose();
            _selectionobjectprop.Dispose();
            _labeldataprop.Dispose();
            _showlabelsprop.Dispose();
            _rulermodeprop.Dispose();
            _rulerlabelgapprop.Dispose();
            Widget.ReleaseData(ref _data, evc_datachanged);
            Widget.ReleaseData(ref _labeldata, evc_labeldatachanged);
            foreach (var label in _labels)
            {
                label.Dispose();
            }
            _labels.Clear();
            foreach (var template in _templates.Values)
            {
                template.Dispose();
            }
            DisposeReusableCellCache();
        }

        /// <summary>
        /// Scroll correction for one row's height change, judged by where the row top y and its old
        /// bottom lay relative to the load window start and the scroll offset. The cases below
        /// cannot combine as long as LoadMinY is not greater than ScrollOffset. Example: with miny
        /// 840 and offset 1000, a row at 100 growing from 50 to 80 ends above the window and gives
        /// +30. A row at 800 shrinking from 300 to 200 crosses the offset and gives -min(100, 200)
        /// = -100.
        /// </summary>
        private float ScrollAdjustmentForHeightAdjustment(HeightAdjustment ha, string where = "")
        {
            float adjustment = 0f;
            float scrolloffset = ha.ScrollOffset;
            float y = ha.Y;
            float previousHeight = ha.PreviousHeight;
            float newHeight = ha.NewHeight;
            float miny = ha.LoadMinY;
            float maxy = ha.LoadMaxY;
            
            // > Is the top edge of the cell at or before the scrolloffset? Does the bottom edge end up above the scrolloffset? => Adjust with (NewHeight - PreviousHeight)
            //   `--_`--_`--_`--_`--_`--_`--_
            //      *************
            //      *-----------*
            //      *-----------*
            //      *    offset *
            //      *           *
            //      *************

            if(y < miny && (y + previousHeight) < miny)
            {
                adjustment += newHeight - previousHeight;
            }

            // > is the top edge above the scrolloffset? is the bottom edge on or below the scrolloffset? => it wasn't clipping the scrolloffset before, but now it is. Adjust with -min((PreviousHeight - NewHeight), abs(scrolloffset-y))
            //      ***                  ***
            //      *X*                  *-*
            // `====*X*==`==`==`==>  `===*-*===`==`==`==`==
            // `===*X*===`==`==`==`==`===*-*===`==`==`==`==
            //     *X*                  *-*
            //     *.*                  *.*
            //     *.*                  *.*
            //      ***                  ***
            if(y < miny && (y + previousHeight) > miny && (y+previousHeight) < scrolloffset)
            {
                adjustment += newHeight-previousHeight;
            }
            
            // A row that crosses the offset and shrank pulls the offset up, by at most the
            // distance from its top to the offset.
            if(y < miny && (y + previousHeight) > scrolloffset && newHeight < previousHeight)
            {
                adjustment -= Math.Min(previousHeight - newHeight, scrolloffset - y);
            }
            // > is bottom edge below scrolloffset, is top edge above scrolloffset? => we measured it incorrectly before. Adjust with NewHeight-PreviousHeight
            if(y > miny && (y + previousHeight) < scrolloffset )
            {
                adjustment += newHeight-previousHeight;
            }
            return adjustment;
        }
        
        /// <summary>
        /// Workaround to the FlickableBase's 'ShiftBy()` method not being useful for correcting fast animation or any animation at all from the looks of it.
        /// Simply do it manually if we have enough content size to prevent the user from noticing some abrupt scrolloffset changes.
        /// </summary>
        private void ReduceScrollAdjustIfPossible()
        {
            bool isanimating = !_flickable.IsStopped();
            // While an animation that cannot shift is running, queued adjustments are kept for a
            // later pass and only the jump return is tried.
            if (isanimating && !_flickable.CanShift)
            {
                ReturnToJumpIndexAndOffsetAfterHeightAdjustments();
                return;
            }
            

            float adjustment = 0f;
            while(_unprocessedHeightAdjustments.Count > 0)
            {
                
                var ha = _unprocessedHeightAdjustments.Dequeue();
                // A row with no previous height was not laid out before, so it adds no correction.
                if (ha.PreviousHeight <= 0)
                {
                    continue;
                }

                // An adjustment that was zero at recording time is dropped. Otherwise it is
                // recomputed with the current offset and load window, keeping the row's y and
                // heights.
                if (ScrollAdjustmentForHeightAdjustment(ha) == 0)
                {
                    continue;
                }
                var ha2 = new HeightAdjustment(ha.RowIndex, ScrollOffset, _load_miny, _load_maxy, ha.Y, ha.PreviousHeight, ha.NewHeight);
                adjustment += ScrollAdjustmentForHeightAdjustment(ha2);
            }
            // While a jump return is pending the summed correction is not applied; the drained
            // adjustments are dropped, and the jump below sets the position from the offset cache
            // instead.
            if (adjustment != 0 && !_returnToJumpIndexAfterHeightAdjustments)
            {
                // A stopped flickable is moved directly; a running animation is shifted by the
                // same amount instead.
                if (!isanimating)
                {
                    _flickable.ScrollToIfStopped(0, _scrolloffset + adjustment);
                }
                else
                {
                    _flickable.ShiftBy(0, adjustment);
                }
            }
            ReturnToJumpIndexAndOffsetAfterHeightAdjustments();
        }

        /// <summary>
        /// Reacts to a dirty scroll offset: it notifies listeners, applies pending height
        /// corrections, requests layout and updates the children for the scroll.
        /// </summary>
        private void UpdatePosition()
        {
            _NotifyChanged();
            ReduceScrollAdjustIfPossible();
            RequestLayout();
            UpdateChildrenOnScroll(this);
        }

        /// <summary>
        /// Applies state changes once per update: the scroll position first, then label properties,
        /// templates, the data source, margins and peg start. A map rebuild, if anything asked for
        /// one, comes last so that it sees the new data and templates.
        /// </summary>
        protected override void _Update()
        {
            base._Update();
            
            if (_scrolloffsetdirty)
            {
                _scrolloffsetdirty = false;
                UpdatePosition();
            }
            _UpdateScrollLabels();
            Engine engine = Engine;
            
            // OK, so you need to scroll through a list of fields for each one and call IfDirtyDoClean(), just calling IfDirtyDoClean() on the first one won't set the other ones.
            
            bool recomputeMap = false;
            foreach (CellTemplate template in _templates.Values)
            {
                // The clean call is the left operand of ||, so it runs for every template even
                // after one has already asked for a rebuild.
                recomputeMap = template.IfDirtyDoClean() || recomputeMap;
            }

            if (_dataprop.IfDirtyDoClean())
            {
                // Compared before _data is replaced. The Changed handler is then moved from the
                // old source to the new one.
                var different = !Object.Equals(_dataprop.Value, _data);
                if (_data != null)
                {
                    _data.Changed -= evc_datachanged;
                }
                _data = _dataprop.Value;
                if (_data != null)
                {
                    _data.Changed += evc_datachanged;
                }
                // A Changed event on the same source sets _forcerecomputemap, which also triggers
                // the rebuild.
                if (different || _forcerecomputemap)
                {
                    recomputeMap = true;
                }
            }
            if (_scrollbartopmarginprop.IfDirtyDoClean())
            {
                // Grid-fitted before comparing, so a change smaller than the pixel grid causes no
                // layout.
                float nextmargin = engine.GridFitClosest((float) _scrollbartopmarginprop.Value);
                if (nextmargin != _scrollbartopmargin)
                {
                    _scrollbartopmargin = nextmargin;
                    RequestLayout();
                }
            }
            if (_minimummaxoffsetprop.IfDirtyDoClean())
            {
                float nextmin = engine.GridFitClosest((float) _minimummaxoffsetprop.Value);
                if (nextmin != _minimummaxoffset)
                {
                    _minimummaxoffset = nextmin;
                    RequestLayout();
                }
            }

            // A new peg start changes only positions, not the map, so a layout request is enough.
            if (_pegstart.IfDirtyDoClean())
            {
                RequestLayout();
            }
            if (recomputeMap)
            {
                RecomputeMap();
                RequestLayout();
            }
        }

        /// <summary>
        /// When the list becomes hidden, the pooled cells are disposed instead of kept.
        /// </summary>
        protected override void OnVisibilityChanged()
        {
            if (!Visibility)
            {
                DisposeReusableCellCache();
            }
            base.OnVisibilityChanged();
        }

        /// <summary>
        /// A child that shows or hides can change row heights, so layout is requested.
        /// </summary>
        protected override void OnChildVisibilityChanged(Widget child)
        {
            RequestLayout();
        }

        /// <summary>
        /// User-driven scrolls go through these two helpers, which cancel any pending return to a
        /// jump target.
        /// </summary>
        private void UserScrollTo(float x, float y)
        {
            _returnToJumpIndexAfterHeightAdjustments = false;
            _flickable.ScrollTo(x, y);
        }
        private void UserSmoothScrollTo(float x, float y)
        {
            _returnToJumpIndexAfterHeightAdjustments = false;
            _flickable.SmoothScrollTo(x, y);
        }

        /// <summary>
        /// Maps a scalar offset onto the scroll axis named by _scrolldirection.
        /// </summary>
        private (float, float) OffsetToXY(float offset)
        {
            if (_scrolldirection == "vertical")
            {
                return (0, offset);
            }
            else
            {
                return (offset, 0);
            }
        }
        private void UserScrollToOffset(float offset)
        {
            var (x, y) = OffsetToXY(offset);
            UserScrollTo(x, y);
        }
        private void UserSmoothScrollToOffset(float offset)
        {
            var (x, y) = OffsetToXY(offset);
            UserSmoothScrollTo(x, y);
        }

        public void method_scroll_to(int offset)
        {
            UserScrollToOffset(offset);
        }
        public void method_smooth_scroll_to(int offset)
        {
            UserSmoothScrollToOffset(offset);
        }

        public void method_scroll_to_start()
        {
            UserScrollTo(0, 0);
        }

        /// <summary>
        /// The end position is the content height minus the viewport height from the last measure
        /// or layout.
        /// </summary>
        public void method_scroll_to_end()
        {
            UserScrollToOffset(_lastcontentsheight - _lastscreenheight);
        }

        /// <summary>
        /// Scrolls one viewport down, capped at the end; page up mirrors this with a floor of 0.
        /// </summary>
        public void method_scroll_page_down()
        {
            UserScrollToOffset(Math.Min(_scrolloffset + _lastscreenheight, _lastcontentsheight - _lastscreenheight));
        }

        public void method_scroll_page_up()
        {
            UserScrollToOffset(Math.Max(_scrolloffset - _lastscreenheight, 0));
        }

        /// <summary>
        /// A row step is a fixed 30 units, not the height of a row.
        /// </summary>
        public void method_scroll_row_down()
        {
            UserScrollToOffset(Math.Min(_scrolloffset + 30, _lastcontentsheight - _lastscreenheight));
        }

        public void method_scroll_row_up()
        {
            UserScrollToOffset(Math.Max(_scrolloffset - 30, 0));
        }

        /// <summary>
        /// Relative scroll clamped to 0..end. For example, offset 900 with delta 300 and end 1000
        /// scrolls to 1000.
        /// </summary>
        public void method_scroll_by(float delta)
        {
            UserScrollToOffset(Math.Max(0, Math.Min(_scrolloffset + delta, _lastcontentsheight - _lastscreenheight)));
        }

        /// <summary>
        /// Replays the peg stacking of OnLayout for a hypothetical scroll offset, in screen space
        /// (_lasty + row top - offset), using Height values rather than cached heights. For each
        /// peg number only the last entry counts, and only when its row top lies above the offset.
        /// If any peg was hit, the distance from the list's top to the peg start is added, and the
        /// result is never negative. Example: one pegged cell 50 high above the offset, peg start
        /// 120, _lasty 100: 50 + 20 = 70.
        /// </summary>
        float PeggedHeightAtOffset(float offset)
        {
            Padding dynamiclistPadding = GetPadding();
            // This function returns how much extra space a given offset should have beyond it. Giving us the ability to make the user not notice that the page snapped to an edge, a "peg", during a scroll animation.
            var prevpegstarts = new Dictionary<int, float>();
            float nextpegstart = (float)_pegstart.Value;
            float peg_start(int pegn)
            {
                if (prevpegstarts.TryGetValue(pegn, out float ps))
                {
                    return ps;
                }
                return nextpegstart; // else
            }
            var displacements = new List<(int, float, bool)>();

            float topy = 0;
            topy += dynamiclistPadding.Top;
            int rowCount = 0;
            foreach (Row row in _rows)
            {
                topy += CalculateRowPaddingAboveRowAtIndex(rowCount);
                foreach (Cell cell in row.Cells)
                {
                    if (cell.IsRealized)
                    {
                        RealizedCell rcell = cell.RealizedCell;
                        if (rcell.Widget.Visible)
                        {
                            // Screen y of the cell if the list were scrolled to offset.
                            float yy = Engine.GridFitClosest(_lasty + topy - offset + rcell.Margin.Top);

                            if (cell.Template.Peg.HasValue)
                            {
                                int pegn = cell.Template.Peg.Value;
                                float refps = peg_start(pegn);
                                float heightOfThisCell = cell.Height;
                                bool visible = topy < offset;
                                // Stacks pinned cells the same way as OnLayout: a cell above the
                                // start moves the next start below itself.
                                if (yy < refps)
                                {
                                    prevpegstarts[pegn] = refps;
                                    nextpegstart = refps + heightOfThisCell;
                                    displacements.Add((pegn, heightOfThisCell, visible));
                                }
                                else if (yy < (refps + heightOfThisCell))
                                {
                                    displacements.Add((pegn, heightOfThisCell, visible));
                                }
                            }
                        }
                    }
                }
                topy += row.Height;
                topy += CalculateRowPaddingBelowRowAtIndex(rowCount);
                rowCount += 1;
            }
            float displacement = 0;
            if (displacements.Count > 0)
            {
                var seenpegs = new List<int>();
                for (int i = displacements.Count - 1; i >= 0; i -= 1)
                {
                    var (pegnum, peght, visible) = displacements[i];
                    if (!seenpegs.Contains(pegnum))
                    {
                        if (visible)
                        {
                            displacement += peght;
                        }
                        seenpegs.Add(pegnum);
                    }
                }
                if (seenpegs.Count > 0)
                {
                    displacement += (((float) _pegstart.Value) - _lasty);
                }
            }
            displacement = Math.Max(0, displacement);
            return displacement;
        }
        /// <summary>
        /// Helper function to find if the height, offset, and index of our cell. This is to solve a language design problem related to returning multiple values from a function.
        /// </summary>
        /// <param name="cellFunc">Filter function to be called for every cell in the list, in order, until the filter function returns true or our function returns false.</param>
        /// <param name="cellClipsOffsetFunc">Filter function to be called for every cell in the list, in order, until the filter function returns true or our function returns false.
        /// Takes a numeric 'offset' and numeric 'height' as arguments.</param>
        /// <param name="foundOffset">The filter function provided will also set a numeric to the provided 'offset' value, representing the distance from the top of the list to the top of the cell. However, if the filter function fails, the value is undefined.</param>
        /// <param name="foundHeight">The filter function provided will also set a numeric to the provided 'height' value, representing the height of the found cell. However, if the filter function fails, the value is undefined.</param>
        bool IndexAndOffsetAndHeightOfFirstCellPassingFilter(Func<Cell, bool> cellFunc, Func<float, float, bool> cellClipsOffsetFunc, out int foundIndex, out float foundOffset,out float foundHeight, string where = null)
        {
            Padding dynamiclistPadding = GetPadding();

            float offset = 0;
            bool success = false;
            foundIndex = 0;
            foundHeight = 0;
            offset += dynamiclistPadding.Top;
            foreach (Row row in _rows)
            {
                float acceptableHeightValue = 0f;
                if (cellClipsOffsetFunc != null)
                {
                    acceptableHeightValue = CalculateRowPaddingAboveRowAtIndex(row.RowIndex) + row.CachedHeight + CalculateRowPaddingBelowRowAtIndex(row.RowIndex);
                }
                foreach (Cell cell in row.Cells)
                {
                    if ((cellClipsOffsetFunc != null && cellClipsOffsetFunc(offset, 
                        
                                acceptableHeightValue) ) || 
                        (cellFunc != null && cellFunc(cell)) )
                    {
                        success = true;
                        foundIndex = cell.CellIndex;
                        break;
                    }
                }
                if (success)
                {
                    foundHeight = CalculateRowPaddingAboveRowAtIndex(row.RowIndex) + row.CachedHeight + CalculateRowPaddingBelowRowAtIndex(row.RowIndex);
                    break;
                }
                offset += CalculateRowPaddingAboveRowAtIndex(row.RowIndex);
                offset += row.CachedHeight;
                offset += CalculateRowPaddingBelowRowAtIndex(row.RowIndex);
            }
            foundOffset = offset;
            return success;
        }
        
        /// <summary>
        /// <para>This function answers the question: "How far is it from the top of the list to this cell at this cell index?"</para>
        /// <para>Pros/Cons: This function is memoized, so no, this is not an O(N) operation by default,
        ///                  HOWEVER, due to our choice of implementation, we can't tell you what exactly the peg start is for this index, until the cells before this index are measured or have cached heights.
        ///                  This limitation means that your widget is going to go to the index +initial peg start for you. Turning initial peg start to 0 will get our estimated heights to match the real heights, but you'll be stuck with the initial starts.
        ///                  This is a compromise I made to keep everything performant and simple</para>
        /// </summary>
        private float OffsetForItemAtIndex(int searchIndex)
        {
            if (_offsetForItemAtIndex == null || searchIndex < 0 || searchIndex >= _offsetForItemAtIndex.Length)
            {
                return -1;
            }
            if (_offsetForItemAtIndex[searchIndex] is float cached_offset)
            {
                return cached_offset;
            }
            if(IndexAndOffsetAndHeightOfFirstCellPassingFilter(
                (c) => c.CellIndex >= searchIndex,
                null,
                out var index,
                out float offset,
                out float height,
                null)
            )
            {
                _offsetForItemAtIndex[searchIndex] = offset;
                return offset;
            }
            return 0;
        }

        /// <summary>
        /// Data index of the first row whose padded extent contains the scroll offset; 0 when none
        /// does.
        /// </summary>
        public int method_index_of_cell_at_top_of_screen()
        {
            if (!IndexAndOffsetAndHeightOfFirstCellPassingFilter(null, (cellOffset, cellHeight) =>
            {
                return cellOffset <= _scrolloffset && cellOffset + cellHeight >= _scrolloffset;
            }, out int foundIndex, out float foundOffset, out float foundHeight, "topofscreen"))
            {
                return 0;
            }
            if (foundIndex < 0)
            {
                return 0;
            }

            return foundIndex;

        }
        /// <summary>
        /// Distance from that row's top to the scroll offset. When no row matches, foundOffset is
        /// the content end, so the difference is negative and 0 is returned.
        /// </summary>
        public float method_offset_of_cell_at_top_of_screen()
        {
            IndexAndOffsetAndHeightOfFirstCellPassingFilter(null, (cellOffset, cellHeight) =>
            {
                return cellOffset <= _scrolloffset && cellOffset + cellHeight >= _scrolloffset;
            }, out int foundIndex, out float foundOffset, out float foundHeight);
            if ((_scrolloffset - foundOffset) < 0)
            {
                return 0;
            }
            return _scrolloffset - foundOffset;

        }

        public float method_content_height()
        {
            return _lastcontentsheight;
        }

        /// <summary>
        /// Scrolls so the item's row sits just below any pinned cells: the pegged height at that
        /// offset is subtracted, then the result is capped at the end. It goes through
        /// UserScrollTo, so a pending jump return is cancelled.
        /// </summary>
        public void method_jump_to_index(int jumpindex)
        {
            float focus = OffsetForItemAtIndex(jumpindex);
            float peg_displace = PeggedHeightAtOffset(focus);
            focus -= peg_displace;
            if (focus > _lastcontentsheight - _lastscreenheight)
            {
                focus = _lastcontentsheight - _lastscreenheight;
            }
            UserScrollTo(0, focus+0);
        }

        /// <summary>
        /// Like method_jump_to_index with an extra offset, but it scrolls only when the result is
        /// above -1. It calls the flickable directly, so the jump-return flag stays set.
        /// </summary>
        private void JumpToIndexAndOffset(int index, float offsetFromIndex)
        {
            float focus = OffsetForItemAtIndex(index);
            focus += offsetFromIndex;
            float peg_displace = PeggedHeightAtOffset(focus);
            focus -= peg_displace;
            if(focus > -1)
            {
                if (focus > _lastcontentsheight - _lastscreenheight)
                {
                    focus = _lastcontentsheight - _lastscreenheight;
                }
                _flickable.ScrollTo(0, focus + 0);
            }
        }
        
        /// <summary>
        /// Re-applies the delayed jump after height corrections for as long as the return flag is
        /// set and the first jump has happened. The data, the offset cache and the content height
        /// must all be large enough for the target.
        /// </summary>
        void ReturnToJumpIndexAndOffsetAfterHeightAdjustments()
        {
            if (_returnToJumpIndexAfterHeightAdjustments && 
                !_delayedJumpWaiting &&
                _data != null && 
                _data.Count > _delayedJumpIndex && 
                _offsetForItemAtIndex != null && 
                _offsetForItemAtIndex.Length > _delayedJumpIndex && 
                _lastcontentsheight >= _delayUntilContentHeight)
            {
                JumpToIndexAndOffset(_delayedJumpIndex, _delayedJumpOffsetFromIndex);
            }
        }
        
        /// <summary>
        /// Performs the delayed jump once, from OnLayout, as soon as the data, offset cache and
        /// content height are large enough. Clearing the waiting flag hands over to the repeated
        /// return above.
        /// </summary>
        void JumpToIndexAndOffsetIfDataCountSufficient()
        {
            if (_delayedJumpWaiting && 
                _data != null && 
                _data.Count > _delayedJumpIndex && 
                _offsetForItemAtIndex != null && 
                _offsetForItemAtIndex.Length > _delayedJumpIndex && 
                _lastcontentsheight >= _delayUntilContentHeight)
            {
                JumpToIndexAndOffset(_delayedJumpIndex, _delayedJumpOffsetFromIndex);
                _delayedJumpWaiting = false;
            }
        }
        
        /// <summary>
        /// Jumps to an index after all height adjustments are calculated.
        /// </summary>
        public void method_jump_to_index_and_offset_when_available(int jumpindex, float offset, float minimumcontentheight)
        {
            // Clears the offset cache so the next layout recomputes the offsets. The return flag
            // set below stays on until a user scroll clears it, so the list keeps returning to the
            // target as heights settle.
            ClearOffsetCaches();
            _delayedJumpWaiting = true;
            _delayedJumpIndex = jumpindex;
            _delayedJumpOffsetFromIndex = offset;
            _delayUntilContentHeight = minimumcontentheight; 
            _returnToJumpIndexAfterHeightAdjustments = true;
        }

        /// <summary>
        /// Scrolls to the first row that uses the template, clamped to 0.._maxoffset. An unknown
        /// key resolves to the content end.
        /// </summary>
        public void method_scroll_to_template(string key)
        {
            float offset = Math.Min(method_offset_of_template(key), _maxoffset);
            offset = Math.Max(offset, 0);
            UserScrollTo(0, offset);
        }

        /// <summary>
        /// Same, but scrolls to the bottom edge of that row including its paddings.
        /// </summary>
        public void method_scroll_to_template_end(string key)
        {
            float offset = Math.Min(method_offset_of_template_bottom_edge(key), _maxoffset);
            offset = Math.Max(offset, 0);
            UserScrollTo(0, offset);
        }

        public void method_smooth_scroll_to_template(string key)
        {
            float offset = Math.Min(method_offset_of_template(key), _maxoffset);
            offset = Math.Max(offset, 0);
            UserSmoothScrollTo(0, offset);
        }

        /// <summary>
        /// True when that row's bottom edge lies above the scroll offset.
        /// </summary>
        public bool method_template_is_above_screen(string key)
        {
            float keyOffsetBottom = method_offset_of_template_bottom_edge(key);
            return keyOffsetBottom < ScrollOffset;
        }
        
        /// <summary>
        /// Top of the first row that uses the key, minus the pegged height at that offset so the
        /// row is not hidden under pinned cells.
        /// </summary>
        public float method_offset_of_template(string key)
        {
            IndexAndOffsetAndHeightOfFirstCellPassingFilter((c) => c.Template.Key == key, null,out var index, out float offset, out float height);
            float peg_displace = PeggedHeightAtOffset(offset);
            return offset - peg_displace;
        }
        
        public float method_offset_of_template_bottom_edge(string key)
        {
            IndexAndOffsetAndHeightOfFirstCellPassingFilter((c) => c.Template.Key == key, null,out var index, out float offset, out float height);
            float peg_displace = PeggedHeightAtOffset(offset);
            return offset - peg_displace + height;
        }

        /// <summary>
        /// <para>Gets the index of the first of a cell with a template of the selected key.</para>
        /// <para>If no cell uses the template, the return value is -1.</para>
        /// </summary>
        public int method_index_of_template(string key)
        {
            if (!IndexAndOffsetAndHeightOfFirstCellPassingFilter((c) => c.Template.Key == key, null,out var index, out float offset, out float height))
            {
                return -1;
            }
            return index;
        }
    }
}

/*
 * Shows a vertically scrolling list of rows bound to an IDataSource, keeping only enough row
 * widgets to cover the viewport and rebinding them as the scroll position moves. FixRowHeights
 * precomputes each row's height and running bottom edge in pixels. The flickable owns the scroll
 * position, and its changes are only read back in _Update, which turns the offset into a first
 * visible index plus an offset (UpdatePosition) and rotates the recycled rows to match
 * (SetScrollPosition). OnMeasure creates row widgets on demand, and OnLayout places them, their
 * separators, the scroll handle and a floating row used for drag reordering. Touch and wheel input
 * goes to the flickable unless it lands on the shown scroll handle, and the selection helpers
 * toggle single items or ranges in data order.
 */
using System;
using System.Collections.Generic;


using Zendazo;

namespace  QuameRio
{
    /// <summary>
    /// The two names listed here are the ones this class writes into the list scope before
    /// re-reading an expression: row_height_index in FixRowHeights and selectionobject in
    /// ConvertSelectionObject.
    /// </summary>
    [ZendazoObject("list", ScopeNoDepsVariables = new string[] { "row_height_index", "selectionobject"})]
    public class ListWidget : RawContainer
    {
        // Holds the scroll position and handles flinging and bounce. Every scroll request in this
        // class goes through ScrollTo, SmoothScrollTo or Swipe on it.
        private FlickableBase _flickable;
        private bool _sbhandleshown;

        // Number of valid entries in _rowheights. The array is over-allocated, so bounds checks
        // use this count, not the array's Length.
        private int _rowheights_count;
		private   IScope _listscope;
		private   System.IDataSource _data;
		private   ListChildProperties _dragrowchild;
		private   float _sepsize;
		private   float _spacing;
		private   ScrollIndicator _scrollindicator;
		private   string _separatorname;
		
		// These properties can be set explicitly. While spacing, separator or scrollhandle is
		// unset, OnStylePropertyChanged supplies the style's value instead.
		StringZendazoProperty _separatorprop;
		DoubleZendazoProperty _spacingprop; 
		DoubleZendazoProperty _rowheightprop;
		DoubleZendazoProperty _eachrowheightprop;
		ReferenceObjectZendazoProperty<object> _selectionobjectprop;
		DataSourceZendazoProperty _dataprop;
		StringZendazoProperty _handleprop;
		
		#region properties interface
			
        [ZendazoProperty("disablebounce")] 
        public bool _disablebounce {get; set;}

        [ZendazoProperty("flingaction")] 
        public IAction  FlingAction {get; set;}

        [ZendazoProperty("spacing", Type=typeof(double))] 
        public    object __spacingprop {set { _spacingprop.Set(this, value); }}

        [ZendazoProperty("separator", Type=typeof(string))] 
        public    object Separator {set { _separatorprop.Set(this, value); }}

        [ZendazoProperty("noscroll")]
		public   bool _noscroll {get; set;}

        [ZendazoProperty("data")] 
		public   object _datasourceeq { set { _dataprop.Set(this, value); } }
		
        public   IDataSource property_data {get{return _data;}}

        [ZendazoProperty("scrollindicator")]
		public   string __scrollindicator
		{
			set
			{
				// Matching is case-insensitive, and any other text throws. The value always also
				// marks the handle as shown, because hover mode only toggles that flag on mouse
				// enter and leave.
				if(value.ToLower()=="never")
				{
					_scrollindicator=ScrollIndicator.Never;
				}
				else if(value.ToLower()=="always")
				{
					_scrollindicator=ScrollIndicator.Always;
					_sbhandleshown=true;
				}
				else if(value.ToLower()=="hover")
				{
					_scrollindicator=ScrollIndicator.Hover;
				}
				else
				{
					throw new Exception("invalid scrollindicator value: "+value);
				}
			}
		}

        public   float ScrollableViewItemCount
        {get{return Size.Height;}}

        public   float ScrollableTotalItemCount
        {get{return _scrollabletotalitemcount;}}

        [ZendazoProperty("scrollhandle", Type=typeof(string))] 
        public   object __handleprop {set { _handleprop.Set(this, value); }}

        [ZendazoProperty("rowheight", Type=typeof(double))] 
		public   object _rowheighteq { set { _rowheightprop.Set(this, value); } }

        [ZendazoProperty("eachrowheight", Type=typeof(double))] 
		public   object _eachrowheighteq{ set { _eachrowheightprop.Set(this, value); } }

        [ZendazoProperty("selectionobject")] 
		public   object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }

		#endregion
		
		internal FlickableBase ApiFlickable{get{return _flickable;}}
		
		// Index of the first row in the viewport, written by SetScrollPosition. The setter
		// notifies only when the value actually changes.
		public int property_scroll_index {get{return _scrollidx;} 
            set
            {
                if(_scrollidx==value){return;}
                _scrollidx=value;
                _NotifyChanged();
            }}
		// How far the first row is scrolled past the top: the negation of the offset given to
		// SetScrollPosition.
		public float property_scroll_index_offset {get{return _scrollrowoffset;} 
		    set
            {
                if(_scrollrowoffset==value){return;}
                _scrollrowoffset=value;
                _NotifyChanged();
            }}
		// Total content height in units, including padding. It stays -1 until FixRowHeights runs
		// with data.
		private   float _scrollabletotalitemcount=-1;
        // Viewport height captured in OnLayout, -1 before the first layout.
        private   float _scrollableviewitemcount=-1;

        [ZendazoChildObject("row", Count=ChildCount.OneOrMore)]
        public void AddRowTemplate(Template<ListRowTemplateInstance> template)
        {
            // Only the last template added is kept, and every recycled row and the drag row are
            // instances of it.
            _template = template;
        }

        [ZendazoConstructor]
        public ListWidget(Engine engine, LoadContext loadcontext, IScope scope)
        :base(engine, loadcontext, "list")
        {
            _listscope=scope;
            _flickable=FlickableBuilder.New(engine, this);
            // Scrolls on the vertical axis only. Flickable changes are not applied here:
            // ev_flickable_changed just marks the widget dirty so that _Update reads the new
            // position.
            _flickable.EnableScrolling(false, true);
            _flickable.Changed+=ev_flickable_changed;
            _flickable.FastFling+=(a, b)=>RunFlingAction();
            // Row heights are cached in pixels, so a scale change has to recompute them.
            engine.ScaleFactorChanged+=EngineOnScaleFactorChanged;
        }

        private void EngineOnScaleFactorChanged()
        {
            FixRowHeights();
        }

        protected override void _Dispose()
        {
            base._Dispose();
            Widget.ReleaseData(ref _data, evc_datachanged);
            Engine.ScaleFactorChanged-=EngineOnScaleFactorChanged;
            // A drag still in progress at disposal would otherwise leave the repeating auto-scroll
            // timer firing.
            if(_dragtimer!=0)
            {
                _engine.Timers.Remove(_dragtimer);
                _dragtimer=0;
            }
        	
            _separatorprop.Dispose();
            _spacingprop.Dispose();
            _rowheightprop.Dispose();
            _eachrowheightprop.Dispose();
            _selectionobjectprop.Dispose();
            _dataprop.Dispose();
            _handleprop.Dispose();
        }

        private void RunFlingAction()
        {
            if(FlingAction != null)
            {
                // Each run gets a fresh scope from the action.
                FlingAction.CreateScope().Run();
            }
        }

        protected override void OnStylePropertyChanged()
        {
            base.OnStylePropertyChanged();
            
            // Style values apply only while scrollhandle is not set explicitly. Comparing names
            // avoids rebuilding the draw node when the style returns the same handle.
            if(!_handleprop.IsSet)
            {
                var str = Style.GetScrollBarHandle(_styleproperty.Value, State);

                if(str!=_handlename)
                {
                    _handlename=str;
                    _handle=DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, str), State, _handle, Nodes.Self);
                    RequestLayout();
                }
            }
            
            if(!_spacingprop.IsSet)
            {
                // Spacing is fitted to the engine grid. Forcing the rowheight property dirty makes
                // the next _Update run FixRowHeights with the new gap.
                var newspacing=Engine.GridFitClosest((float)Style.GetSpacing(_styleproperty.Value, State));

                if(newspacing!=_spacing)
                {
                    _spacing=newspacing;
                    _rowheightprop.ForceDirty(this);
                }
            }

            if(!_separatorprop.IsSet)
            {
                var newsep=Style.GetSeparator(_styleproperty.Value, State);

                if(_separatorname!=newsep)
                {
                    _separatorname=newsep;

                    _UpdateSepNodes(Drawable.Parse(_loadcontext, newsep));

                    _rowheightprop.ForceDirty(this);
                }
            }
        }

        private void _UpdateSepNodes(Drawable sepdrawable)
        {
            // The separator's intrinsic height becomes _sepsize. Row gaps everywhere use the
            // larger of spacing and separator height, so a tall separator widens the gaps.
            var newsepsize=Engine.GridFitClosest(sepdrawable.IntrinsicSize.Height);
            if(_sepsize!=newsepsize)
            {
                _sepsize=newsepsize;
            }

            // Rebuilds the separator node of every child after the first, passing each existing
            // node back to CreateHelper.
            if(_children.Count>1)
            {
                int i=1;
                while(i<_children.Count)
                {
                    var chp=(ListChildProperties)_children.Items[i++].ChildProperties;
                    chp.sepnode=DrawNode.CreateHelper(this, sepdrawable, State, chp.sepnode, Nodes.Self);
                }
            }
        }

        public   float property_scroll_position
        {
            get{return _flickable.Position.Y;}
            set
            {
                // Setting the position explicitly cancels any restore armed by
                // method_restore_scroll_after_reload, so that restore cannot override it later.
                _pendingScrollRestore = null;
                _restoreArmedDataRef = null;
                _flickable.ScrollTo(0, value);
            }
        }

        // Content left below the viewport. For example, total 500, position 300 and view 150 give
        // 50; property_is_at_end becomes true once this reaches zero or less.
        public   float property_scroll_position_from_end { get{return Engine.GridFitClosest(_scrollabletotalitemcount - _flickable.Position.Y - _scrollableviewitemcount);} }

        public   float property_scroll_height { get{return _scrollabletotalitemcount;} }

        public   float property_scroll_view_height { get{return _scrollableviewitemcount;} }

        public   bool property_is_at_start { get{return property_scroll_position <= 0.0f;} }

        public   bool property_is_at_end { get{return property_scroll_position_from_end <= 0.0f;} }

        public   bool property_is_stopped { get{return _flickable.IsStopped();} }

        // Recycled row widgets in display order, kept by SetScrollPosition at consecutive data
        // indices starting at _rows[0].ctx.Index.
        List<ListChildProperties>   _rows=  new List<ListChildProperties>();
		// One entry per data index: the row height and the running bottom edge, both in pixels,
		// where each row after the first first adds the gap. Heights 40, 40, 40 with a gap of 4
		// give accumulated values 40, 84, 128.
		_RowHeightInfo[]   _rowheights=  new _RowHeightInfo[16];
		
		// Limits for the drag row in content units, set by method_drag_row. By default the top
		// limit is 0 and there is no bottom limit.
		float   _drag_min=  0.0f;
		float   _drag_max=  float.MaxValue;
		float   _dragrowheight;

		// Data index being dragged, or -1 when no drag is active. OnMeasure and OnLayout skip this
		// index among the normal rows.
		int   _dragidx=  -1;
        // Index where the dragged row would drop, recomputed on every OnLayout from the rows the
        // drag row has passed.
        int   _dragnewidx=-1;
        // Set only around the AddRow call in method_start_drag_row, so that AddRow stores the new
        // widget as the drag row instead of appending it to _rows.
        bool _createdragrowchild;
        private float _current_dragy;
        private float _extra_dragy;
        // Each auto-scroll tick moves one eighth of the distance the drag row sticks out of the
        // viewport, rounded up.
        const int   DRAG_SCROLL_DIVISOR=8;
        // Id of the repeating drag auto-scroll timer, or 0 when no timer runs.
        private int _dragtimer;
        int     _scrollidx;
        private float   _scrollrowoffset;
		// _scrolloffset is the grid-fitted offset last read from the flickable. _oldscrolloffset
		// and _oldovery hold the values UpdatePosition last acted on, so unchanged positions can
		// be skipped.
		private float   _scrolloffset;
		private float   _oldscrolloffset;
        // Overscroll read from the flickable and negated in _Update. OnLayout adds it to the row
        // offset so that the rows follow a bounce.
        private float _overy;
        private float   _oldovery;
        private bool    _scrolloffsetdirty;
        private bool    _flickabledirty;
        // _scrollbartouch marks a touch that began on the handle strip. _scrollbarpaged marks that
        // such a touch paged instead of grabbing the handle, so later moves of that touch do
        // nothing.
        private bool    _scrollbartouch;
        private bool    _scrollbarpaged;
        // Set once a touch move has started scrolling, so later moves of the same touch skip the
        // direction check. It is cleared on touch done and on cancel.
        private bool _touchScrolling;
        private bool    _cancelmove;
        // Distance from the touch point to the handle top, so the handle keeps its position
        // relative to the finger while dragged.
        private float   _ytouchoff;
		// Half the drag row height: how far the drag row may stick past a viewport edge while more
		// content lies beyond it.
		float   _dragrowoverlap     =>  _dragrowheight/2;
		
	    protected   override    bool    NeedsHitTest =>  !_noscroll;
		// Handle top and height from the last layout, used to decide whether a touch on the strip
		// hit the handle.
		private float _handle_y;
		private float _handle_h;
		// Offset of the first visible row, zero or negative; a row scrolled 12 units past the top
		// gives -12.
		private float _yoffset;

        #region drag
		
        // Drag row position in viewport units. The touch position is moved into content space,
        // clamped to _drag_min.._drag_max, then moved back, with _extra_dragy subtracted once
        // more. Because the clamp happens in content space, the limits stay fixed to the same rows
        // while the list auto-scrolls.
        float   _dragy {get{return Math.Max(_drag_min, Math.Min(_drag_max, _scrolloffset+_current_dragy+(_dragrowheight-_extra_dragy))) - (_scrolloffset+(_dragrowheight-_extra_dragy)+_extra_dragy);}}
        // Scrolling up is wanted only when not already at the top. Scrolling down is wanted
        // whenever the drag row's bottom passes the viewport bottom, and _ev_drag_scroll caps that
        // at the last offset.
        bool    IsDragYNeedingToScrollUp    =>  _dragy < 0 && _scrolloffset!=0;
        bool    IsDragYNeedingToScrollDown  =>  _dragy+_dragrowheight > Size.Height;

        public void method_start_drag_row(int idx, int y, int extray)
        {
            // Ends any flick in progress so the list does not keep moving under the drag.
            _flickable.TouchDone(null);

            _dragidx=idx;
            _dragnewidx=idx;

            // The drag row widget is created on first use and reused afterwards; only its index
            // and data change.
            if(_dragrowchild==null)
            {
                _createdragrowchild=true;
                var item=_template.Instantiate();
                AddRow(item.Scope, item.Widget);
                _createdragrowchild=false;
            }
            else
            {
                _dragrowchild.ctx.Index=_dragidx;
            }

            _dragrowchild.ctx.Data=_data[_dragidx];
            // Height in units: the cached pixel height divided by the scale factor.
            _dragrowheight=(_rowheights[_dragidx].heightPixels/Engine.ScaleFactor);

            _current_dragy=y;
            _extra_dragy=extray;

            Dirty();
            RequestLayout();
        }
		
        public void method_drag_row(int y)
        {method_drag_row(y, 0, int.MaxValue);}

        // _drag_min becomes the start of row minidx (bottom of row minidx-1 plus the gap) and
        // _drag_max the bottom of row maxidx, both in content units. An index past the known rows
        // drops that limit. The one-argument overload passes 0 and int.MaxValue.
        public void method_drag_row(int y, int minidx, int maxidx)
		{
		    var engine=Engine;
		    
		    if(minidx==0){_drag_min=0.0f;}
            else if(minidx<_rowheights_count)
            {
                _drag_min=engine.ConvertFromPixels(_rowheights[minidx-1].accumulatedHeightPixels)+_spacing;
            }
            else
            {
                _drag_min=0.0f;
            }
            
            if(maxidx<_rowheights_count)
            {
                _drag_max=engine.ConvertFromPixels(_rowheights[maxidx].accumulatedHeightPixels);
            }
            else
            {
                _drag_max=float.MaxValue;
            }

	    	// Stores the touch position after the same clamp used by _dragy, without its final
	    	// _extra_dragy term, so the layout and the timer see a bounded value.
	    	_current_dragy=Math.Max(_drag_min, Math.Min(_drag_max, _scrolloffset+y+(_dragrowheight-_extra_dragy))) - (_scrolloffset+(_dragrowheight-_extra_dragy));

		    if(IsScrollable)
		    {
		        if(IsDragYNeedingToScrollUp || IsDragYNeedingToScrollDown)
		        {
		            // A single 50 ms repeating timer scrolls while the drag row sits past an edge,
		            // and it is removed as soon as the row is back inside.
		            if(_dragtimer==0){_dragtimer=_engine.Timers.AddRepeating(50, _ev_drag_scroll);}
		        }
		        else
		        {
		            if(_dragtimer!=0)
		            {
		                _engine.Timers.Remove(_dragtimer);
		                _dragtimer=0;
		            }
		        }
		    }

		    Dirty();
		    RequestLayout();
		}
		
        // True when the content (bottom of the last row plus top and bottom padding) is taller
        // than the widget. With no rows, only the padding counts.
        bool    IsScrollable =>  _rowheights_count==0 ? (GetPadding().TotalHeight>Size.Height) : (Engine.ConvertFromPixels(_rowheights[_rowheights_count-1].accumulatedHeightPixels)+GetPadding().TotalHeight)>Size.Height;

        private void _ev_drag_scroll(long now)
        {
            if(IsScrollable == false)
            {
                return;
            }
            
            if(IsDragYNeedingToScrollUp)
            {
                // Example: a drag row 20 units above the top gives -ceil(-20/8) = -(-2) = 2 units
                // up per tick, capped so the offset never goes below zero.
                var amt=-(float)Math.Ceiling(_dragy/DRAG_SCROLL_DIVISOR);

                if(amt>0)
                {
                    if(amt>_scrolloffset){amt=_scrolloffset;}

                    _flickable.ScrollTo(0.0f, _scrolloffset-amt);
                }
            }
            else if(IsDragYNeedingToScrollDown)
            {
                // Example: a drag row 20 units past the bottom scrolls ceil(20/8) = 3 units per
                // tick, capped at the last scroll offset.
                var amt=_dragy+_dragrowheight-Size.Height;
                amt=(float)Math.Ceiling(amt/DRAG_SCROLL_DIVISOR);

                if(amt>0)
                {
                    var max=GetLastScrollOffset();

                    if(_scrolloffset+amt>max)
                    {
                        amt=max-_scrolloffset;
                    }

                    if(amt!=0)
                    {
                        _flickable.ScrollTo(0.0f, _scrolloffset+amt);
                    }
                }
            }
        }

        // Returns the drop index from the last layout without ending the drag.
        public int method_pre_end_drag_row()
		{return _dragnewidx;}

        public int method_end_drag_row()
		{
    		if(_dragtimer!=0)
	    	{
		    	_engine.Timers.Remove(_dragtimer);
			    _dragtimer=0;
		    }
		    // The drag row widget is only hidden, so the next drag reuses it. The returned index
		    // is where the item should move.
		    _dragrowchild.widget.HideOverride=true;
		    _dragidx=-1;
		    Dirty();
		    RequestLayout();
            return _dragnewidx;
		}

        #endregion
		
        public void method_scroll_to_start()
        {_flickable.ScrollTo(0, 0);}
        
        public void method_scroll_to_end()
        {_flickable.ScrollTo(0, GetLastScrollOffset());}

        // Both paging methods move by one viewport height. Page down is clamped to the last offset
        // and page up to zero.
        public void method_scroll_page_down()
        {_flickable.SmoothScrollTo(0, Math.Max(0.0f, Math.Min(_scrolloffset+Size.Height, GetLastScrollOffset())));}

        public void method_scroll_page_up()
        {_flickable.SmoothScrollTo(0, Math.Max(0.0f, _scrolloffset-Size.Height));}

        // Immediate scroll by delta units, clamped between zero and the last scroll offset.
        public void method_scroll_by(float delta)
        {_flickable.ScrollTo(0, Math.Max(0.0f, Math.Min(_scrolloffset+delta, GetLastScrollOffset())));}

        public void method_scroll_row_down()
        {
            // When the first visible index is at or past the last row, this goes to the end.
            // Otherwise the target is the bottom of the current first row plus the gap and the top
            // padding, which is where the next row starts.
            if(_scrollidx>=_rowheights_count)
            {
                _flickable.SmoothScrollTo(0, GetLastScrollOffset());
            }
            else
            {
                var spacing=Math.Max(_spacing, _sepsize);
                var offset=Engine.ConvertFromPixels(_rowheights[_scrollidx].accumulatedHeightPixels)+spacing+1+GetPadding().Top;
                _flickable.SmoothScrollTo(0, Math.Max(0.0f, Math.Min(offset, GetLastScrollOffset())));
            }
        }

        public void method_scroll_row_up()
        {
            // At index 0 or 1 this scrolls to the top. Otherwise it targets the bottom edge of row
            // _scrollidx-2 plus the top padding.
            if (_scrollidx <= 1)
            {
                _flickable.SmoothScrollTo(0, 0);
            }
            else
            {
                var offset=Engine.ConvertFromPixels(_rowheights[_scrollidx-2].accumulatedHeightPixels)+GetPadding().Top;
                _flickable.SmoothScrollTo(0, offset);
            }
        }
        
        public void method_jump_to_index(int idx)
        {
            // Places the bottom of row idx-1 plus the top padding at the top of the view, so the
            // gap before row idx shows above it, never past the last offset. Indexes past the data
            // go to the end.
            if(idx == 0)
            {
                _flickable.ScrollTo(0, 0);
                return;
            }
            else if(idx < _rowheights_count)
            {
                _flickable.ScrollTo(0, Math.Min(GetLastScrollOffset(), Engine.ConvertFromPixels(_rowheights[idx-1].accumulatedHeightPixels)+GetPadding().Top));
            }
            else
            {
                _flickable.ScrollTo(0, GetLastScrollOffset());
            }
        }

        public void method_scroll_to_index(int idx)
        {
            // Same target as method_jump_to_index, but animated through SmoothScrollTo.
            if(idx == 0)
            {
                _flickable.SmoothScrollTo(0, 0);
                return;
            }
            else if(idx < _rowheights_count)
            {
                _flickable.SmoothScrollTo(0, Math.Min(GetLastScrollOffset(), Engine.ConvertFromPixels(_rowheights[idx-1].accumulatedHeightPixels)+GetPadding().Top));
            }
            else
            {
                _flickable.SmoothScrollTo(0, GetLastScrollOffset());
            }
        }

        // A negative index goes to the top and one past the data goes to the end. If idx is
        // already the first visible row, it is only re-aligned when partly scrolled off. Otherwise
        // it scrolls only when the row's top is above the view or below its middle: in a 200-unit
        // view a row starting at 150 scrolls, one at 80 does not.
        public void method_ensure_index_is_visible_top_half(int idx)
        {
            if(idx <= 0)
            {
                _flickable.ScrollTo(0, 0);
            }
            else if(idx >= _rowheights_count)
            {
                _flickable.ScrollTo(0, GetLastScrollOffset());
            }
            else
            {
                var pad=GetPadding();
                
                var rheight=Engine.ConvertFromPixels(_rowheights[idx-1].accumulatedHeightPixels);
                
                if(idx==_scrollidx)
                {
                    if(_scrollrowoffset!=0)
                    {
                        _flickable.ScrollTo(0, Math.Min(GetLastScrollOffset(), rheight+pad.Top));
                    }
                }
                else
                {
                    var inview=(rheight-_scrolloffset+pad.Top);
                    
                    if(inview<0 || inview>Size.Height/2)
                    {
                        _flickable.ScrollTo(0, Math.Min(GetLastScrollOffset(), rheight+pad.Top));
                    }
                }
            }
        }

        // Pending index, applied and cleared in the next _Update after the row heights are fixed.
        int?    _lazy_user_scroll_index;
        public void method_lazy_jump_to_index(int idx)
        {
            _lazy_user_scroll_index=idx;
            Dirty();
        }

        // Arms a restore that _Update applies only once the bound source is a different, non-empty
        // object from the one bound now. A reload that swaps the source therefore returns to pos,
        // and setting property_scroll_position cancels the restore.
        public void method_restore_scroll_after_reload(float pos)
        {
            _pendingScrollRestore = pos;
            _restoreArmedDataRef = _data;
        }

        float? _pendingScrollRestore;
        System.IDataSource _restoreArmedDataRef;
        private DrawNode _handle;
        private string _handlename;
        private Template<ListRowTemplateInstance> _template;

        public void AddRow(IScope scope, Widget c)
        {
            // The flag decides the name and starting index: the drag row is named drag and gets
            // _dragidx, and other rows get their position in _rows.
            c._name2 = _createdragrowchild ? "drag" : _rows.Count.ToString();

            var ctx=new ListRowItemCtx(_loadcontext.BrooContext, _createdragrowchild ? _dragidx : _rows.Count, this);
            var chp=new ListChildProperties{widget=c, ctx=ctx, scope=scope};
            c.ChildProperties=chp;

            AddChild(c);

            // A separator node is only created once a separator name is known.
            if(_separatorname!=null)
            {
                chp.sepnode=DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, _separatorname), State, chp.sepnode, Nodes.Self);
            }

            if(_createdragrowchild)
            {
                _dragrowchild=chp;
            }
            else
            {
                _rows.Add(chp);
            }

            // Exposes the row context to the row template's scope as ctx.
            scope.Set("ctx", (object)ctx);
        }

        // Applies deferred changes in a fixed order. Data, spacing and separator come first
        // because they feed FixRowHeights. The pending restore and lazy jump follow, because they
        // need current heights and GetLastScrollOffset. The flickable position is read last and
        // turned into the first visible row by UpdatePosition.
        protected override void _Update()
        {base._Update();
        
            var engine=Engine;

            // _fixrows is set by OnPaddingChanged, so a padding change also recomputes heights
            // here.
            var rheightdirty=_fixrows;
            _fixrows=false;
            
            if(_dataprop.IfDirtyDoClean())
            {
    		    // Moves the Changed subscription from the old source to the new one before
    		    // rebinding the rows.
    		    if(_data!=null)
	    		{
		    		_data.Changed-=evc_datachanged;
			    }
			    _data=_dataprop.Value;
			    if(_data!=null)
			    {
				    _data.Changed+=evc_datachanged;
				}
				rheightdirty=true;
			    
				RefreshRows();

				RequestLayout();
            }

            if(_spacingprop.IfDirtyDoClean())
            {
                var v=engine.GridFitClosest((float)_spacingprop.Value);
                if(v!=_spacing)
                {
                    _spacing=v;
    				rheightdirty=true;
                }
            }

            if(_separatorprop.IfDirtyDoClean())
            {
                var val=_separatorprop.Value;

                if(_separatorname!=val)
                {
                    _separatorname=val;
                    _UpdateSepNodes(Drawable.Parse(_loadcontext, val));

					rheightdirty=true;
				}
            }
            // The per-row height expression depends on row_height_index, so its cached value is
            // dropped before the dirty check.
            _eachrowheightprop.ClearCache();
            rheightdirty=_eachrowheightprop.IfDirtyDoClean() || rheightdirty;
            rheightdirty=_rowheightprop.IfDirtyDoClean() || rheightdirty;

            if(rheightdirty)
			{
			    FixRowHeights();

                RequestLayout();
			}

            // Fires only when data is present and differs from the source captured when the
            // restore was armed. Marking the flickable dirty makes the block below pick up the new
            // position in this same pass.
            if(_pendingScrollRestore != null && _data != null && _data.Count > 0 && _data != _restoreArmedDataRef)
            {
                var pos = _pendingScrollRestore.Value;
                _pendingScrollRestore = null;
                _restoreArmedDataRef = null;
                _flickable.ScrollTo(0, pos);
                _flickabledirty = true;
            }

            if(_handleprop.IfDirtyDoClean())
            {
                var val=_handleprop.Value;

                if(val!=_handlename)
                {
                    _handlename=val;
                    _handle=DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, val), State, _handle, Nodes.Self);
                    RequestLayout();
                }
            }

			if(_lazy_user_scroll_index!=null)
			{
			    // we do this lazyly after the first layout so that we don't reach scroll values that aren't valid yet
			    var idx=_lazy_user_scroll_index.Value;
			    
                // Same targets as method_jump_to_index.
                if(idx == 0)
                {
                    _flickable.ScrollTo(0, 0);
                }
                else if(idx < _rowheights_count)
                {
                    _flickable.ScrollTo(0, Math.Min(GetLastScrollOffset(), engine.ConvertFromPixels(_rowheights[idx-1].accumulatedHeightPixels)+GetPadding().Top));
                }
                else
                {
                    _flickable.ScrollTo(0, GetLastScrollOffset());
                }
			    
			    _lazy_user_scroll_index=null;
			}

            if(_flickabledirty)
            {
                _flickabledirty=false;

                _flickable.GetY(out var scrolloffset, out var overy);
                // Values are grid-fitted before the comparison, so motion below the grid does not
                // trigger updates.
                scrolloffset=engine.GridFitClosest(scrolloffset);
                overy=engine.GridFitClosest(overy);
                overy=-overy;

                // When nothing changed, this still forces UpdatePosition and returns, which skips
                // the _scrolloffsetdirty step below for this pass.
                if(scrolloffset==_scrolloffset && _overy==overy)
                {
                    UpdatePosition(true);
                    
                    return;
                }

                _scrolloffset=scrolloffset;
                _overy=overy;
                _NotifyChanged();
                
                _scrolloffsetdirty=true;
            }

            if(_scrolloffsetdirty)
            {
                _scrolloffsetdirty=false;
                
                UpdatePosition();
            }
        }

        // Rebuilds _rowheights for every data item, then the total height and the flickable range.
        // Each row's height is the rowheight property or, when eachrowheight is set, that
        // expression re-evaluated with row_height_index set to the row. Without data nothing is
        // updated, not even _rowheights_count.
        private void FixRowHeights()
        {
            var engine = Engine;
            var count = (_data==null ? 0 : _data.Count);
            
            // The array is reallocated to count+16 both when it is too small and when more than
            // 500 entries would be spare; 1000 entries for 10 rows shrink to 26.
            if(_rowheights.Length-count > 500)
            {
                Array.Resize(ref _rowheights, count+16);
            }
            else
            if(_rowheights.Length<count)
            {
                Array.Resize(ref _rowheights, count+16);
            }

            if(_data!=null)
            {
                _rowheights_count=count;

                // The gap between rows, in pixels: the larger of spacing and separator height.
                var spacing = engine.ConvertToPixels(Math.Max(_spacing, _sepsize));

                var lastaccum=0;

                var myheight=engine.ConvertToPixels((float)_rowheightprop.Value);
                
                var eachheight = _eachrowheightprop.IsSet;
                
                for(var i=0; i<count; i++)
                {
                    if(eachheight)
                    {
                        _listscope.Set("row_height_index", i);
                        _eachrowheightprop.ClearCache();
                        myheight=engine.ConvertToPixels((float)_eachrowheightprop.Value);
                    }
                    
                    lastaccum+=myheight;

                    if(i>0)
                    {
                        lastaccum+=spacing;
                    }

                    _rowheights[i]=new _RowHeightInfo{heightPixels=myheight, accumulatedHeightPixels=lastaccum};
                }

                var oldscrollabletotalitemcount=_scrollabletotalitemcount;
                
                // Total height in units: the bottom of the last row plus all padding. With zero
                // rows it is only the padding.
                _scrollabletotalitemcount = count==0 ? 0.0f : engine.ConvertFromPixels(_rowheights[count-1].accumulatedHeightPixels);

                _scrollabletotalitemcount += GetPadding().TotalHeight;
                
                if(oldscrollabletotalitemcount!=_scrollabletotalitemcount){_NotifyChanged();}

                var crossscroll=0.0f;
                if(_handle!=null && !_noscroll)
                {
                    crossscroll=SB_GetCrossSize();
                }

                // The scroll range is the total minus the widget height, never negative, and the
                // width leaves room for the handle.
                _flickable.SetRange(0, 0, (Size.Width-crossscroll), Math.Max(_scrollabletotalitemcount-Size.Height, 0));
                
                _flickable.SetBounceLimit(0, Size.Height/2);
            }
        }

        public override void OnPaddingChanged()
        {
            // Padding moves every row and changes the total, so heights are rebuilt on the next
            // _Update while the first visible row is recomputed now.
            _fixrows=true;
            base.OnPaddingChanged();
            UpdatePosition(true);
        }

        void evc_datachanged(IDataSource d)
        {
            // Rebinds data on the existing rows and forces the next _Update to recompute heights;
            // the scroll offset itself is left as it is.
            RefreshRows();

            _rowheightprop.ForceDirty(this);
        }
		
        #region touch
		
        private void ev_flickable_changed()
        {
            // Only flags the change; _Update reads and grid-fits the new position.
            _flickabledirty=true;
            Dirty();
            _NotifyChanged();
        }

        // Clamps _scrolloffset into 0 .. last scroll offset and finds the row the offset falls in.
        // It works in pixels after removing the top padding, and each row counts its height plus
        // the gap, except the last. Rows of 40 with a gap of 4 and offset 100: 100-44 = 56, 56-44
        // = 12, and 12 < 44 stops at row 2, giving SetScrollPosition(2, -12). An unchanged offset
        // returns early unless force is set, but an overscroll change still requests layout.
        private void UpdatePosition(bool force=false)
        {
            var scrollableheightpixels=GetLastScrollOffset();

            if(_scrolloffset<0){_scrolloffset=0;}
            if(_scrolloffset>scrollableheightpixels){_scrolloffset=scrollableheightpixels;}
            
            if(_oldscrolloffset==_scrolloffset)
            {
                if(_overy!=_oldovery)
                {
                    RequestLayout();
                }

                if(force==false)
                {
                    return;
                }
            }

            _oldscrolloffset=_scrolloffset;
            _oldovery=_overy;

            // Offset zero puts row 0 right after the top padding.
            if(_scrolloffset==0)
            {
                SetScrollPosition(0, GetPadding().Top);
            }
            else
            {
                var engine=Engine;
                var spacing = engine.ConvertToPixels(Math.Max(_spacing, _sepsize));
                
                var soffset=engine.ConvertToPixels(_scrolloffset-GetPadding().Top);

                var i=0;
                for(; i<_data.Count; i++)
                {
                    var h=_rowheights[i].heightPixels;

                    if(i != _data.Count-1)
                    {
                        h += spacing;
                    }
                    
                    if(soffset<h){break;}

                    soffset-=h;
                }
                
                SetScrollPosition(i, -engine.ConvertFromPixels(soffset));
            }
        }

        // Keeps the recycled rows on consecutive indices from idx. When the new window overlaps
        // the current one, rows are rotated from one end to the other and only the moved rows get
        // a new Index and Data; otherwise every row is reassigned. Rows showing 5..9 with idx 3:
        // the last two rows move to the front as 4, then 3.
        private void SetScrollPosition(int idx, float yoffset)
        {
            property_scroll_index = idx;
            property_scroll_index_offset = -yoffset;
            
            _yoffset = yoffset;
            
            var ok=false;
            if(_rows.Count == 0) // first run
            {
                ok=true;
            }
            else if(idx==_rows[0].ctx.Index)
            {
                ok=true;
            }
            else if(idx < _rows[0].ctx.Index)
            {
                if(idx + _rows.Count > _rows[0].ctx.Index)
                {
                    while(_rows[0].ctx.Index != idx)
                    {
                        var t=_rows[_rows.Count-1];
                        var ii=_rows[0].ctx.Index-1;

                        _rows.RemoveAt(_rows.Count-1);
                        _rows.Insert(0, t);
                        
                        t.ctx.Index = ii;
                        // Indices past the data get null data; OnMeasure hides rows it does not
                        // reach.
                        t.ctx.Data  = _data!=null && ii < _data.Count ? (object)_data[ii] : null;
                    }
                    ok=true;
                }
            }
            else
            {
                // Moving forward overlaps when idx is not past the current last row's index.
                if(idx <= _rows[_rows.Count-1].ctx.Index)
                {
                    while(_rows[0].ctx.Index != idx)
                    {
                        var t=_rows[0];
                        var ii=_rows[_rows.Count-1].ctx.Index+1;
                        
                        _rows.RemoveAt(0);
                        _rows.Add(t);
                        
                        t.ctx.Index = ii;
                        t.ctx.Data  = _data!=null && ii < _data.Count ? (object)_data[ii] : null;
                    }
                    ok=true;
                }
            }

            if(ok==false)
            {
                var i=0;
                while(i<_rows.Count)
                {
                    var t=_rows[i++];
                    
                    if(t.ctx.Index!=idx)
                    {
                        t.ctx.Index=idx;
                        
                        t.ctx.Data  = _data!=null && idx < _data.Count ? (object)_data[idx] : null;
                    }
                    
                    idx++;
                }
            }
            
            RequestLayout();
        }

        private void RefreshRows()
        {
            // Rows keep their index, and each gets the item now at that index, or null past the
            // new count.
            var cnt=_data==null ? 0 : _data.Count;
            
            foreach(var row in _rows)
            {
                var idx=row.ctx.Index;
                if(idx < cnt)
                {
                    row.ctx.Data=_data[idx];
                }
                else
                {
                    row.ctx.Data=null;
                }
            }
        }

        #endregion

        public   override    void    MouseWheel(MouseWheelEvent ev)
        {
            if(_noscroll)
            {
                return;
            }
            
            if(ev.HandledVertical)
            {
                return;
            }
            
            if(ev.Direction==EventDirection.Horizontal)
            {
                return;
            }
            
            // Wheel deltas are negated into swipe direction. Line deltas count 30 units per line,
            // and pixel deltas pass through truncated to int. Clearing VerticalLines and setting
            // HandledVertical mark the wheel input as consumed.
            var vlines=-ev.VerticalLines;

            // With bounce disabled, wheel input that would push past either end is dropped and the
            // event is left unhandled.
            if(_disablebounce)
            {
                if(_flickable.YIsAtStart && vlines > 0)
                {
                    return;
                }

                if(_flickable.YIsAtEnd && vlines < 0)
                {
                    return;
                }
            }
            
            var offset=ev.IsPixels ? (int)vlines : (int)(vlines*30);

            _flickable.Swipe(0, offset, ev.Phase);
            
            ev.VerticalLines=0;
            ev.HandledVertical=true;
        }

        // Largest valid scroll offset: the top of the last row that can be first visible, plus how
        // far into it the list scrolls. It may rebuild row heights through FindLastScrollPoint.
        // Taking one unit as one pixel, five rows of 40 with a gap of 4 in a 100-unit view give
        // lastindex 2 and lastoffset 32, so 84 + 32 = 116, the total of 216 minus the view.
        private float GetLastScrollOffset()
        {
            FindLastScrollPoint(out var lastidx, out var lastoffset);
            return Engine.GridFitClosest((lastidx==0 ? 0.0f : Engine.ConvertFromPixels(_rowheights[lastidx-1].accumulatedHeightPixels))+GetPadding().Top+lastoffset);
        }

        private bool _fixrows=true;
        // Walks rows from the end, subtracting each row plus gap from the viewport height less the
        // bottom padding, and stops at the row that does not fully fit. With noscroll, with no
        // data, or when all rows fit, both outputs stay 0. It first cleans dirty row-height
        // properties and reruns FixRowHeights when needed, so it is usable before _Update.
        void FindLastScrollPoint(out int lastindex, out float lastoffset)
        {
            if(_noscroll)
            {
                lastindex=0;
                lastoffset=0;
                return;
            }
            var cnt=_data==null ? 0 : _data.Count;

            var dirty=_rowheightprop.IfDirtyDoClean();
            dirty = _eachrowheightprop.IfDirtyDoClean() || dirty;
            if(dirty || cnt > _rowheights_count)
            {
                FixRowHeights();
            }

            if(cnt==0)
            {
                lastindex=0;
                lastoffset=0;
                return;
            }
            
            var engine=Engine;
            var spacing = engine.ConvertToPixels(Math.Max(_spacing, _sepsize));
            var remainder=engine.ConvertToPixels(Size.Height-GetPadding().Bottom);

            lastindex=0;
            lastoffset=0;
            
            for(int i=cnt-1; i>=0; i--)
            {
                var h=_rowheights[i].heightPixels;

                if(i != _rowheights_count)
                {
                    h += spacing;
                }
                
                if(remainder <= h)
                {
                    lastindex=i;
                    lastoffset=engine.ConvertFromPixels(h-remainder);
                    break;
                }

                remainder -= h;
            }
        }

        private float SB_GetCrossSize()
        {
            // Width reserved for the handle, or 0 without one.
            if(_handle==null){return 0.0f;}
            
            return Engine.GridFitClosest(_handle.Drawable.IntrinsicSize.Width);
        }

        #region touch
        // Horizontal or noscroll touches go to the base class. While the handle is shown, a touch
        // within the handle's width from the right edge belongs to the scroll strip and does not
        // start a flick.
        public override void PreviewTouchStart(TouchStartEvent ev)
        {
            if (_noscroll || ev.Direction == EventDirection.Horizontal)
            {
                base.PreviewTouchStart(ev);
                return;
            }

            if(_sbhandleshown == true && _handle!=null)
            {
                if(ev.X-Location.X >= Size.Width-SB_GetCrossSize())
                {
                    _scrollbartouch=true;
                    _scrollbarpaged=false;

                    return;
                }
            }
            
            _scrollbartouch=false;
            _flickable.TouchStart(ev);
        }

        public override void TouchStart(TouchStartEvent ev, Action cancelchildren)
        {
            if(ev.Direction == EventDirection.Horizontal)
            {
                return;
            }

            // On the handle this records the grab offset; above or below it, it pages once, and
            // _scrollbarpaged keeps later moves from dragging. The event is blocked so the rows do
            // not see it.
            if(_scrollbartouch)
            {
                if(ev.Y>=_handle_y && ev.Y<_handle_y+_handle_h)
                {
                    _ytouchoff=_handle_y-ev.Y;
                }
                else if(ev.Y<_handle_y)
                {
                    method_scroll_page_up();
                    RunFlingAction();
                    _scrollbarpaged = true;
                }
                else
                {
                    method_scroll_page_down();
                    RunFlingAction();
                    _scrollbarpaged = true;
                }
                ev.Block=true;
            }
        }

        public override void PreviewTouchDone(TouchDoneEvent ev)
        {
            if (_noscroll || ev.Direction == EventDirection.Horizontal)
            {
                base.PreviewTouchDone(ev);
            }
            else if(_scrollbartouch == false)
            {
                _flickable.TouchDone(ev);
            }

            _touchScrolling=false;
        }

        // A null direction counts as vertical.
        private static bool EventDirectionAlignsWithWidgetDirection(EventDirection? direction)
        {
            return direction == null || direction == EventDirection.Vertical;
        }

        // Until the list has started scrolling, non-vertical or noscroll moves go to the base
        // class. A handle drag maps the handle top proportionally onto the scroll range: with a
        // 100-unit view and a 20-unit handle, a top at 40 of 80 scrolls to half of total minus
        // view, 200 for a total of 500.
        public override void PreviewTouchMove(TouchMoveEvent ev)
        {
            if (_touchScrolling == false)
            {
                if (_noscroll || !EventDirectionAlignsWithWidgetDirection(ev.Direction))
                {
                    base.PreviewTouchMove(ev);
                    return;
                }
            }

            if(_scrollbartouch)
            {
                ev.Block=true;
                if(_scrollbarpaged == false)
                {
                    var handle_h_max=Size.Height - _handle_h;

                    var p=ev.Y+_ytouchoff-Location.Y;

                    p=Math.Min(Math.Max(0, p), handle_h_max);

                    var pos=(p/handle_h_max)*(ScrollableTotalItemCount-ScrollableViewItemCount);
                    if(pos>=ScrollableTotalItemCount-ScrollableViewItemCount)
                    {
                        pos=ScrollableTotalItemCount-ScrollableViewItemCount;
                    }

                    if(pos<0){pos=0;}
                    
                    _flickable.ScrollTo(0, pos);
                    
                    RunFlingAction();
                }
            }
            else
            {
                // The flickable decides whether this move becomes a scroll; if so, TouchMove
                // cancels the children's touch and blocks the event.
                _cancelmove=_flickable.CheckTouchMove(ev);
            }
        }

        public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
        {
            if (_touchScrolling == false)
            {
                if (_noscroll || !EventDirectionAlignsWithWidgetDirection(ev.Direction))
                {
                    return;
                }
            }

            if(_scrollbartouch==false)
            {
                _touchScrolling=true;

                _flickable.DoTouchMove(ev);
                if(_cancelmove)
                {
                    cancelchildren();
                    ev.Block=true;
                }
            }
        }

        public   override    void    TouchCancel()
        {
            // Resets the touch-scrolling state and cancels any flick.
            _touchScrolling=false;
            base.TouchCancel();
            _flickable.TouchCancel();
        }
        #endregion

        public override bool CanScrollInDirection(EventDirection dir)
        {return dir == EventDirection.Vertical;}

        public   override void   MouseEnter()
        {
            // In hover mode the handle is marked shown only while the mouse is over the list, and
            // OnLayout also requires content taller than the view.
            if(_scrollindicator == ScrollIndicator.Hover && !_noscroll)
            {
                _sbhandleshown=true;
                RequestLayout();
            }

            base.MouseEnter();
        }

        public   override void   MouseLeave()
        {
            if(_scrollindicator == ScrollIndicator.Hover && !_noscroll)
            {
                _sbhandleshown=false;
                RequestLayout();
            }

            base.MouseLeave();
        }
        
        // Instantiates rows as needed until rows starting at _yoffset fill the available height or
        // the data ends, then hides the unused ones. Each row is measured at its exact cached
        // height, with the width reduced by the handle and only left and right padding applied.
        // The dragged index is skipped, adds no height, and is measured separately. The reported
        // size is width 10 and the total content height, resolved against the constraints.
        protected   override    void    OnMeasure(Mezz w, Mezz h, RectangleF clip)
        {
            var engine=Engine;
            
            var spacing=Math.Max(_spacing, _sepsize);

            var renderx = _yoffset;
            
            var datacount = (_data == null ? 0 : _data.Count);

            var itemidx=_scrollidx;

            var pad=GetPadding();
            pad=new Padding(0, pad.Left, 0, pad.Right);

            var maxsize=h.Span;

            var sbcross=0.0f;
            if(_scrollindicator != ScrollIndicator.Never)
            {
                if(_handle != null)
                {
                    if(!_noscroll)
                    {
                        sbcross=SB_GetCrossSize();
                    }
                }
            }
            
            var rowidx=0;
            
            while(renderx < maxsize)
            {
                if(itemidx >= datacount)
                {
                    break;
                }
                
                if(rowidx>=_rows.Count)
                {
                    var item=_template.Instantiate();
                    AddRow(item.Scope, item.Widget);
                    // AddRow numbered the new row by its position in _rows, so its index and data
                    // are corrected to the item it shows.
                    _rows[_rows.Count-1].ctx.Index=itemidx;
                    _rows[_rows.Count-1].ctx.Data=_data[itemidx];
                }
                
                float myheight = 0.0f;

                // skip dragging row because we will measure it separately
                if(itemidx != _dragidx)
                {
                    _rows[rowidx].widget.HideOverride=false;
                    myheight=engine.ConvertFromPixels(_rowheights[itemidx].heightPixels);
                    Mezz.MeasureChild(_rows[rowidx].widget, pad, LayoutSize.New((float)LayoutSize.Fill, (float)LayoutSize.Fill), w, sbcross, Mezz.Exactly(myheight), 0, clip);
                }
                else
                {
                    _rows[rowidx].widget.HideOverride=true;
                }
                
                // The gap is added only between rows, never before the first.
                if(rowidx!=0)
                {
                    if(myheight != 0)
                    {
                        myheight += spacing;
                    }
                }
                itemidx++;
                rowidx++;

                renderx += myheight;
            }

            if(_dragidx >= 0)
            {
                _dragrowchild.widget.HideOverride=false;
                float myheight=engine.ConvertFromPixels(_rowheights[_dragidx].heightPixels);
            
                Mezz.MeasureChild(_dragrowchild.widget, pad, LayoutSize.New((float)LayoutSize.Fill, (float)LayoutSize.Fill), w, sbcross, Mezz.Exactly(myheight), 0, clip);
                
                if(_dragidx!=0)
                {
                    myheight += spacing;
                }
                renderx += myheight;
            }

            while(rowidx < _rows.Count)
            {
                _rows[rowidx++].widget.HideOverride=true;
            }

            SetMeasureSize(Mezz.Resolve(10, w, engine), Mezz.Resolve(_scrollabletotalitemcount, h, engine));
        }

        // A reference type, so array slots stay null until FixRowHeights fills them.
        class   _RowHeightInfo
        {
            public  int heightPixels;
            public  int accumulatedHeightPixels;
        }

        // Updates the flickable range from the real height, pulls the scroll back when content
        // shrank below the view, and places rows from _yoffset plus overscroll. Separators go
        // between rows and are hidden before the first row and below the view. During a drag, rows
        // between the dragged index and the drag row shift by the drag height plus gap to open a
        // slot, and _dragnewidx records the landing index.
        protected   override    void    OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
        {
            var spacing=Math.Max(_spacing, _sepsize);
            
            base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
            
            var engine=Engine;
            
            var pad=GetPadding();

            var renderx = x+pad.Left;
            var renderz = z + BaseThickness + 1;
            
            var sbcross=0.0f;
            if(_scrollindicator != ScrollIndicator.Never)
            {
                if(_handle != null)
                {
                    if(!_noscroll)
                    {
                        sbcross=SB_GetCrossSize();
                    }
                }
            }

            var vr=_scrollableviewitemcount;
            _scrollableviewitemcount=h;

            _flickable.SetRange(0, 0, (w-sbcross), Math.Max(_scrollabletotalitemcount-h, 0));
            
            _flickable.SetBounceLimit(0, engine.GridFitClosest(h/2));

            // When the content below the offset is shorter than the view (total 300, offset 250,
            // view 100), the list scrolls to total minus view (200), or to 0 if everything fits.
            if(engine.GridCompare(_scrollabletotalitemcount-_scrolloffset, h) < 0)
            {
                if(_scrolloffset!=0)
                {
                    if(_scrollabletotalitemcount < h)
                    {
                        _flickable.ScrollTo(0, 0);
                    }
                    else
                    {
                        _flickable.ScrollTo(0, _scrollabletotalitemcount-h);
                    }
                    
                    _scrolloffsetdirty=false;
                    UpdatePosition();
                }
            }
            
            if(vr!=_scrollableviewitemcount)
            {
                _NotifyChanged();
            }

            var renderx2=engine.GridFitUp(_yoffset+_overy);
            var renderx2save=renderx2;

            var datacount = (_data == null ? 0 : _data.Count);

            var itemidx=_scrollidx;

            var firstIdx=true;

            _dragnewidx=-1;
            
            foreach(var item in _rows)
            {
                if(itemidx < datacount)
                {
                    var rowpixelheight=engine.ConvertFromPixels(_rowheights[itemidx].heightPixels);

                    if(firstIdx || renderx2 >= h)
                    {
                        firstIdx=false;
                        
                        if(item.sepnode!=null){item.sepnode.Hide();}
                    }
                    else
                    {
                        if(item.sepnode!= null)
                        {
                            var sepy=Engine.GridFitClosest((spacing-_sepsize)/2);
                            
                            if(sepy<0){sepy=0;}
                            
                            item.sepnode.Show(Nodes.Self, x, y+renderx2+sepy, w-sbcross, _sepsize, renderz);
                        }
                        renderx2 += spacing;
                    }
                    
                    // skip dragging row because we will render it separately
                    if(_dragidx>=0)
                    {
                        if(itemidx != _dragidx)
                        {
                            // A row above the dragged one whose midpoint is at or below the drag
                            // row's top moves down, and the first such row becomes the drop index.
                            if(itemidx < _dragidx && renderx2+(rowpixelheight/2) >= _dragy)
                            {
                                item.widget.Layout(renderx, _dragrowheight+spacing+y+renderx2, renderz, w-pad.TotalWidth-sbcross, rowpixelheight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

                                if(_dragnewidx==-1)
                                {
                                    _dragnewidx=itemidx;
                                }
                            }
                            else if(itemidx > _dragidx && renderx2+(rowpixelheight/2) <= _dragy+_dragrowheight)
                            {
                                // A row below the dragged one whose midpoint is at or above the
                                // drag row's bottom moves up. The last such row, plus any
                                // zero-height rows right after it, sets the drop index.
                                item.widget.Layout(renderx, y+renderx2-(_dragrowheight+spacing), renderz, w-pad.TotalWidth-sbcross, rowpixelheight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                                _dragnewidx=itemidx;
                                var tt=itemidx+1;
                                while(tt<datacount && _rowheights[tt].heightPixels==0)
                                {
                                    ++tt;
                                    ++_dragnewidx;
                                }
                            }
                            else
                            {
                                item.widget.Layout(renderx, y+renderx2, renderz, w-pad.TotalWidth-sbcross, rowpixelheight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                            }
                        }
                    }
                    else
                    {
                        item.widget.Layout(renderx, y+renderx2, renderz, w-pad.TotalWidth-sbcross, rowpixelheight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                    }
                    
                    renderx2 += rowpixelheight;
                }
                else
                {
                    if(item.sepnode!=null){item.sepnode.Hide();}
                }
                
                itemidx++;
            }

            // When no row was displaced, the row drops back where it started.
            if(_dragnewidx==-1){_dragnewidx=_dragidx;}

            if(_dragidx >= 0)
            {
                                
                float mindragy;
                // At offset zero the drag row may not rise above the first row's position. Once
                // scrolled, it may overlap the top edge by half its height, and likewise the
                // bottom edge unless at the last offset. In a list that fits, its bottom stays
                // within the content.
                if(_scrolloffset==0){mindragy=renderx2save;}
                else{mindragy=Math.Max(renderx2save, -_dragrowoverlap);}

                float maxdragy;
                
                if(IsScrollable)
                {
                    maxdragy=Size.Height-_dragrowheight;
                    if(_scrolloffset != GetLastScrollOffset())
                    {
                        maxdragy+=_dragrowoverlap;
                    }
                }
                else
                {
                    maxdragy=_scrollabletotalitemcount-_dragrowheight;
                }
                var dragy=_dragy;
                if(dragy < mindragy){dragy=mindragy;}
                else if(dragy > maxdragy){dragy=maxdragy;}

                _dragrowchild.widget.Layout(renderx, y+dragy, renderz, w-pad.TotalWidth-sbcross, _dragrowchild.widget.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
            }
            
            EnsureSelfNode();
            
            RectangleF newclip;
            if(_noscroll)
            {
                newclip=RectangleF.All;

                if(_handle != null)
                {
                    _handle.Hide();
                }
            }
            else
            {
                // The handle is drawn when the indicator is always on, or when it is shown and the
                // content overflows; otherwise it is hidden.
                if(_scrollindicator == ScrollIndicator.Always || (_sbhandleshown && _scrollabletotalitemcount > _scrollableviewitemcount))
                {
                    ScrollPanel.SetHandlePosition(SB_GetCrossSize(),
                                                  _handle, BaseThickness, Nodes.Self, _scrollabletotalitemcount, _scrollableviewitemcount,
                                                  true, _scrolloffset, _overy, h/2, 
                                                  x, y, w, h, out _handle_y, out _handle_h);
                }
                else if(_handle!=null)
                {
                    _handle.Hide();
                }
                // Scrolling lists clip children to their own bounds, while noscroll lists do not
                // clip.
                newclip=new RectangleF(x, y, w, h);
            }


            // The scissor is reassigned and the node marked dirty only on an actual change.
            if(Nodes.Self.Scissor != newclip)
            {
                Nodes.Self.Scissor=newclip;
                Nodes.Self.MarkDirty();
            }
        }
        
        #region selection
		
        private object ConvertSelectionObject(object o)
        {
            // With selectionobject set, each row object is mapped by evaluating that property with
            // the row object placed in the list scope as selectionobject.
            if(_selectionobjectprop.IsSet)
            {
                _listscope.Set("selectionobject", o);
                _selectionobjectprop.ClearCache();
                return _selectionobjectprop.Value;
            }
            else
            {
                return o;
            }
        }

        public   void    SelectionClick(Selection selection, object o, string type)
        {
            o=ConvertSelectionObject(o);
            
            selection.Toggle(o, type);
            
            selection.LastObject=o;
        }

        // Toggles the whole range between the last clicked object and this one, inclusive and in
        // data order. Whether the range is added or removed follows whether the clicked object is
        // already selected. Objects are compared with == on object, so by reference. With no
        // previous object, or the same one, only that object toggles.
        public   void    SelectionClickRange(Selection selection, object o, string type)
        {
            var toadd=ConvertSelectionObject(o);

            var lastobj=selection.LastObject;

            if(lastobj==null || toadd==lastobj)
            {
                selection.Toggle(toadd, type);
                
                selection.LastObject=toadd;
            }
            else
            {
                selection.LastObject=toadd;

                var isadd=true;
                
                int i=0;
                
                var inselection=selection.Contains(toadd);
                
                while(i<_data.Count)
                {
                    var it=ConvertSelectionObject(_data[i++]);
                    if(isadd)
                    {
                        if(it==lastobj)
                        {
                            isadd=false;
                            if(inselection){selection.Remove(it);}
                            else{selection.Add(it, type);}
                            
                            // Whichever endpoint appears first starts the range, and the swap
                            // makes the loop stop at the other one.
                            var tmp=lastobj; lastobj=toadd; toadd=tmp;
                        }
                        else
                        if(it==toadd)
                        {
                            isadd=false;
                            if(inselection){selection.Remove(it);}
                            else{selection.Add(it, type);}
                        }
                    }
                    else
                    {
                        if(inselection){selection.Remove(it);}
                        else{selection.Add(it, type);}
                        
                        if(it==lastobj)
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}

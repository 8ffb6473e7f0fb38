/*
 * Section labels drawn along the scroll track. The label data source holds one entry per section,
 * a map or a DynamicListSection with a label, short label, section name and item count, and one
 * Label widget is instantiated per entry. On each layout, RecomputeScrollLabelStatuses turns the
 * counts into each section's first data index and content offset. OnLayoutLabels places labels at
 * their section's fraction of _maxoffset and hides overlapping ones, keeping the larger section,
 * and CalculateHighlightedLabel marks the section at the scroll offset and sets the handle text.
 * Ruler mode swaps in OnLayoutRulerLabels and CalculateRulerCurrent.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{
    public partial class DynamicList
    {
        #region ScrollLabels

        /// <summary>
        /// <para>Used to keep track of a section and its scroll offsets and close in on the perfect scroll offsets,</para>
        /// <para>so we can snap a highlighted label between one and the other as it becomes redundant.</para>
        /// </summary>
        class ScrollLabelStatus 
        {
            /// <summary>
            /// Data index of the section's first item: the sum of the counts of all sections before
            /// it.
            /// </summary>
            public int StartIndex;
            /// <summary>
            /// Content offset of that item, from the offset cache. EndOffset is the next section's
            /// start, or _maxoffset for the last section.
            /// </summary>
            public float StartOffset;
            public float EndOffset;
            /// <summary>
            /// Item count from the label data; in the regular layout a count of 0 hides the label.
            /// </summary>
            public int Count;
            public override string ToString()
            {
                return $"{Label}, {StartIndex}: Count:{Count} Showing:{Showing}, StartOffset: {StartOffset}, EndOffset: {EndOffset}";
            }

            public string Label = "";
            public string ShortLabel = "";
            /// <summary>
            /// Cleared when the label is hidden by overlap or has no items. Only showing labels can
            /// be highlighted.
            /// </summary>
            public bool Showing = true;

        }

        /// <summary>
        /// Script object exposed to each label as "ctx". Data holds the label's entry from the
        /// label data.
        /// </summary>
        public class LabelContext : ScriptObject
        {
            DynamicList _parent;
            Label _label;
            object _data;
            public LabelContext(DynamicList parent, Label label)
            {
                _parent = parent;
                _label = label;
            }
            public BrooContext BrooContext
            {
                get
                {
                    return _parent._loadcontext.BrooContext;
                }
            }
            public DynamicList property_parent
            {
                get
                {
                    return _parent;
                }
            }
            public object property_data
            {
                get
                {
                    return _data;
                }
            }
            public object Data
            {
                get
                {
                    return _data;
                }
                set
                {
                    // Equal values are ignored; a real change is reported through the Broo
                    // context's NotifyChanged.
                    if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
                    {
                        return;
                    }
                    _data = value;
                    BrooContext.NotifyChanged(this);
                }
            }
        }

        /// <summary>
        /// One scroll label: its widget and its layout properties. The child properties arrive in
        /// AddChild before the parent is known, so Initialize applies them to the Zendazo
        /// properties once the list is set.
        /// </summary>
        [ZendazoObject(ScopeVariables = new string[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
        public class Label
        {
            DynamicList _parent;
            public int Index;
            public LayoutSizeZendazoProperty SizeProp;
            public StringZendazoProperty GravityProp;
            public PaddingZendazoProperty MarginProp;
            object _margin;
            object _gravity;
            object _size;
            public Widget Widget { get; private set; }
            public IScope Scope { get; private set; }
            public LabelContext LabelContext { get; private set; }
            public BrooContext BrooContext
            {
                get
                {
                    return _parent._loadcontext.BrooContext;
                }
            }

            [ZendazoConstructor]
            public Label(IScope scope)
            {
                Scope = scope;
            }

            public Label Initialize(DynamicList parent)
            {
                _parent = parent;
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
                LabelContext = new LabelContext(parent, this);
                Scope.Set("ctx", LabelContext);
                return this;
            }

            // Each call replaces the stored widget and properties, so the last child added is the
            // one used.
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

            // Non-short-circuit | so all three properties are cleaned in one call.
            public bool IfDirtyDoClean()
            {
                bool sizeDirty = SizeProp.IfDirtyDoClean();
                bool gravityDirty = GravityProp.IfDirtyDoClean();
                bool marginDirty = MarginProp.IfDirtyDoClean();
                return sizeDirty | gravityDirty | marginDirty;
            }

            public string Gravity
            {
                get
                {
                    return GravityProp.Value;
                }
            }

            public Padding Margin
            {
                get
                {
                    return MarginProp.Value.GridFitClosest(_parent.Engine.ScaleFactor);
                }
            }

            // Removes the widget from the list before disposing it, then clears ctx in the scope.
            public void Dispose()
            {
                MarginProp.Dispose();
                GravityProp.Dispose();
                SizeProp.Dispose();
                _parent.RemoveChild(Widget);
                Widget.Dispose();
                Scope.Set("ctx", Value.UndefinedValue);
            }
        }

        /// <summary>
        /// Only the template is kept; the other child properties are not read here.
        /// </summary>
        [ZendazoChildObject("scrolllabel", Count = ChildCount.One)]
        public void AddScrollLabelTemplate(Template<Label> template,
            [BrooChildProperty("peg", Type = typeof(int))] object peg,
            [BrooChildProperty("margin", Type = typeof(Padding))] object margin,
            [BrooChildProperty("gravity", Type = typeof(string))] object gravity,
            [BrooChildProperty("size", Type = typeof(NullSize))] object size)
        {
            _labeltemplate = template;
        }
        

        private Template<Label> _labeltemplate;

        private IDataSource _labeldata;
        DataSourceZendazoProperty _labeldataprop;
        [ZendazoProperty("labeldata")]
        public object _labeldatasourceeq { set { _labeldataprop.Set(this, value); } }
        public IDataSource property_labeldata { get { return _labeldata; } }
        /// <summary>
        /// Labels are rebuilt from the data on every layout, so a change only needs a new layout.
        /// </summary>
        void evc_labeldatachanged(IDataSource d)
        {
            RequestLayout();
        }


        bool _showlabels;
        BoolZendazoProperty _showlabelsprop;
        [ZendazoProperty("showlabels", Type = typeof(bool))]
        public object showlabels { get { return _showlabels; } set { _showlabelsprop.Set(this, value); } }

        public string property_scroll_handle_label { get { return _scrollHandleLabel; } }
        public string property_scroll_handle_label_date_short { get { return _scrollHandleShortLabel; } }

        /// <summary>
        /// <para>Returns the short label unless it begins with a digit, in which case it returns '#'.</para>
        /// </summary>
        public string property_scroll_handle_label_short { get {
            if (!string.IsNullOrEmpty(_scrollHandleShortLabel) && char.IsDigit(_scrollHandleShortLabel[0]))
            {
                return "#";
            }
            else
            {
                return _scrollHandleShortLabel;
            }
        } }
        /// <summary>
        /// Null when no template is set or instantiation yields nothing.
        /// </summary>
        private Label CreateLabel()
        {
            return _labeltemplate?.Instantiate()?.Initialize(this);
        }
        /// <summary>
        /// Returning false stops AddLabelsIfNeeded when no label can be made. A label without a
        /// widget throws instead.
        /// </summary>
        private bool AddLabel()
        {
            Label label = CreateLabel();
            if (label == null)
            {
                return false;
            }
            if (label.Widget == null)
            {
                throw new InvalidOperationException("label with no widget");
            }
            AddChild(label.Widget);
            _labels.Add(label);
            return true;
        }

        /// <summary>
        /// This function attempts to read a property meant to correspond with an int 'count' called "item_count" from an item in our section.
        /// </summary>
        private int CountForLabelSection(int sectionIndex)
        {
            if (_labeldata == null)
            {
                return 0;
            }
            // Null data gives 0 and an index out of range gives -1. A map whose item_count string
            // does not parse, or any other kind of entry, gives 0.
            int retCount = -1;
            if (sectionIndex >= _labeldata.Count || sectionIndex < 0)
            {
                return retCount;
            }
            var ms = _labeldata[sectionIndex];
            if (ms is ZendazoMap dictionary)
            {
                if (dictionary.property_get("item_count") != null)
                {
                    if (dictionary.property_get("item_count").GetString() != null && int.TryParse(dictionary.property_get("item_count").GetString(), out retCount))
                    {
                        return retCount;
                    }
                }
            }
            else if (ms is DynamicListSection section)
            {
                return section.ItemCount;
            }
            return 0;
        }

        /// <summary>
        /// Toggles on or off the highlight of the label data at the given section index.
        /// </summary>
        private void HighlightLabelSection(int sectionIndex, bool enabled = true)
        {
            if (_labeldata == null)
            {
                return;
            }
            // An index of -1, meaning no highlight, is ignored here.
            if (sectionIndex >= _labeldata.Count || sectionIndex < 0)
            {
                
                return;
            }
            var ms = _labeldata[sectionIndex];

            if (ms is ZendazoMap dictionary)
            {
                dictionary.property_set("highlighted", Value.MakeDynamic(enabled));
            }
            else if (ms is DynamicListSection section)
            {
                section.Highlighted = enabled;
                // In ruler mode the section object is also reported as changed through the Broo
                // context.
                if (_rulermode)
                {
                    _loadcontext.BrooContext.NotifyChanged(section);
                }
            }
        }

        /// <summary>
        /// Label text for an entry: a map's label property or the section's Label. It is null
        /// without data, and a fixed error text when the index is past the end.
        /// </summary>
        private string LabelForScrollLabelAtIndex(int brooindex)
        {
            if (_labeldata == null)
            {
                return null;
            }
            int index = brooindex;
            if (index >= _labeldata.Count)
            {
                return "scroll label error";
            }
            var model = _labeldata[index] as ZendazoMap;

            if (model is ZendazoMap dictionary) { 
                return dictionary.property_get("label").GetString(); 
            }
            else if (_labeldata[index] is DynamicListSection section)
            {
                return section.Label;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as above for the short label.
        /// </summary>
        private string ShortLabelForScrollLabelAtIndex(int brooindex)
        {
            if (_labeldata == null)
            {
                return null;
            }
            int index = brooindex;
            if (index >= _labeldata.Count)
            {
                return "scroll label error";
            }
            var model = _labeldata[index] as ZendazoMap;

            if (model is ZendazoMap dictionary) {
                return dictionary.property_get("shortlabel").GetString(); 
            }
            else if (_labeldata[index] is DynamicListSection section)
            {
                return section.ShortLabel;
            }
            return null;
        }

        /// <summary>
        /// Section name of a label entry. It is null without data, for an out-of-range index, and
        /// for other kinds of entry.
        /// </summary>
        private string SectionNameForLabelDataAtIndex(int labelIndex)
        {
            if (_labeldata == null)
            {
                return null;
            }

            if (labelIndex >= _labeldata.Count || labelIndex < 0)
            {
                return null;
            }
            var model = _labeldata[labelIndex] as ZendazoMap;
            if (model is ZendazoMap dictionary)
            {
                return dictionary.property_get("section").GetString();
            }
            else if (_labeldata[labelIndex] is DynamicListSection section)
            {
                return section.Section;
            }
            return null;
        }

        
        void SetScrollHandleLabel(string newLabel, string newShortLabel)
        {
            _scrollHandleLabel = newLabel;
            _scrollHandleShortLabel = newShortLabel;
            _NotifyChanged();
        }

        void PrintSectionData()
        {
            if (_labeldata == null)
            {
                return;
            }
            INFO("PrintSectionData START =======");
            for (int i=0;i < _labeldata.Count; i ++)
            {
                string label = LabelForScrollLabelAtIndex(i);
                string section = SectionNameForLabelDataAtIndex(i);
                int count = CountForLabelSection(i);
                INFO($"Label, Section, Count: '{label}', '{section}', {count}");
            }
            INFO("PrintSectionData END =======");
        }

        void PrintScrollLabelStatusList(List<ScrollLabelStatus> list)
        {
            INFO($"PrintScrollLabelStatusList: {list.Count}");
            foreach(var status in list)
            {
                INFO(status.ToString());
            }
        }

        /// <summary>
        /// Points the label's ctx at the label data entry with index labelindex and returns false
        /// when there is no such label. The warnings go through WARNING, which does nothing.
        /// </summary>
        bool CopyLabelBrooDataIntoLabelIndex(int brooindex, int labelindex)
        {
            if (labelindex >= _labels.Count)
            {
                return false;
            }

            var label = _labels[labelindex];
            if (label.Widget == null)
            {
                WARNING("CopyLabelBrooDataIntoLabelIndex: NULL widget");
            }
            if (label.LabelContext == null)
            {
                WARNING("CopyLabelBrooDataIntoLabelIndex: NULL LabelContext");
            }
            label.LabelContext.Data = _labeldata[labelindex];
            return true;
        }
        /// <summary>
        /// Creates labels until there is one per data entry, and stops early if none can be made.
        /// </summary>
        void AddLabelsIfNeeded()
        {
            if (_labeldata == null)
            {
                return;
            }
            // ADDING LABELS IF NEEDED
            while (_labels.Count < _labeldata.Count)
            {
                if (!AddLabel())
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Disposes labels from the end until there are no more labels than data entries; with no
        /// data, all are removed.
        /// </summary>
        void RemoveExcessLabels()
        {
            int labelstoremove = _labeldata == null ? 0 : _labeldata.Count;
            while (_labels.Count > labelstoremove)
            {
                _labels[_labels.Count - 1].Dispose();
                _labels.RemoveAt(_labels.Count - 1);
            }
        }
        void CopyAllLabelBrooDataIntoLabels()
        {
            if (_labeldata == null)
            {
                return;
            }
            for (int i = 0; i < _labeldata.Count; i++)
            {
                CopyLabelBrooDataIntoLabelIndex(i, i);
            }
        }
        /// <summary>
        /// Removes, adds, then copies the data, so labels and data entries match one to one before
        /// the statuses are built.
        /// </summary>
        void RegenerateAndPopulateLabels()
        {
            RemoveExcessLabels();
            AddLabelsIfNeeded();
            CopyAllLabelBrooDataIntoLabels();
        }
        /// <summary>
        /// Visible label widgets are measured with the list's own constraints during OnMeasure.
        /// </summary>
        protected void MeasureLabelChildren(Mezz w, Mezz h, RectangleF clip)
        {
            foreach (var label in _labels)
            {
                Widget child = label.Widget;
                if (child != null && child.Visible)
                {
                    MezzMeasureChild(child, Padding.ZeroPadding, w, h, clip);
                }
            }
        }
        List<Label> _labels = new List<Label>();

        /// <summary>
        /// -1 means no label is highlighted.
        /// </summary>
        int _highlightLabelIndex = -1;
        string _scrollHandleLabel = "";
        string _scrollHandleShortLabel = "";
        /// <summary>
        /// Status objects from the previous layout, handed out again by
        /// RecomputeScrollLabelStatuses before any new ones are created.
        /// </summary>
        Queue<ScrollLabelStatus> _reusableScrollLabelStatuses = new Queue<ScrollLabelStatus>();
        List<ScrollLabelStatus> _labelStatuses = new List<ScrollLabelStatus>();
        /// <summary>
        /// Finds the section range that contains the scroll offset and highlights it. A showing
        /// match raises the counter twice, so the walk stops at the first showing match; a hidden
        /// match raises it once, so the walk can go on to a second match, and the handle label ends
        /// as the last match's label. With no match the handle label is cleared. A changed index
        /// unhighlights the old section and highlights the new one.
        /// </summary>
        private void CalculateHighlightedLabel()
        {
            if (_rulermode)
            {
                CalculateRulerCurrent();
                return;
            }
            int oldindex = _highlightLabelIndex;
            _highlightLabelIndex = -1;
            int foundSectionHeaderOnTopOfScreenReductionForUIClarity = 0;
            bool seenLabelStatus = false;
            for (int i = 0; i < _labelStatuses.Count; i++)
            {
                ScrollLabelStatus labelStatus = _labelStatuses[i];
                if (ScrollOffset >= labelStatus.StartOffset && ScrollOffset < labelStatus.EndOffset)
                {
                    seenLabelStatus = true;
                    if (labelStatus.Showing)
                    {
                        _highlightLabelIndex = i;
                        foundSectionHeaderOnTopOfScreenReductionForUIClarity += 1;
                    }
                    if (_scrollHandleLabel != labelStatus.Label)
                    {
                        SetScrollHandleLabel(labelStatus.Label, labelStatus.ShortLabel);
                    }
                    if (++foundSectionHeaderOnTopOfScreenReductionForUIClarity > 1)
                    {
                        //We found 2 sections simultaneously overlapping the same region. We shouldn't display too many/any of their subsections on the screen,
                        // so we break here to save performance.

                        break;
                    }
                }
            }
            if (!seenLabelStatus)
            {
                SetScrollHandleLabel("", "");
            }
            if (_highlightLabelIndex != oldindex)
            {
                HighlightLabelSection(oldindex, false);
                HighlightLabelSection(_highlightLabelIndex);
                RequestLayout();
            }
        }

        /// <summary>
        /// The handle position is the offset over the scrollable range, and the size is the
        /// viewport over the content height. Offset 500, content 3000 and viewport 1000 give 0.25
        /// and 0.333. Listeners are notified only when a value changes.
        /// </summary>
        private void CalculateScrollHandleSizeAndPosition()
        {
            float pos = ScrollOffset / (_lastcontentsheight - _lastscreenheight);
            float size = _lastscreenheight / _lastcontentsheight;
            if ( pos != _scroll_handle_percent_position || size != _scroll_handle_percent_size)
            {
                _scroll_handle_percent_position = pos;
                _scroll_handle_percent_size = size;
                _NotifyChanged();
            }
        }

        /// <summary>
        /// Rebuilds one status per label. Start indexes are running sums of the counts, so counts
        /// 3, 5, 2 give 0, 3, 8. Start offsets come from OffsetForItemAtIndex and reflect only the
        /// offsets cached so far; an index past the cache gives -1.
        /// </summary>
        private void RecomputeScrollLabelStatuses()
        {
            RegenerateAndPopulateLabels();

            // CALCULATING SCROLL LABELS
            _labelStatuses.ForEach(s => _reusableScrollLabelStatuses.Enqueue(s));
            _labelStatuses.Clear();
            int kw = 0;
            for (int j = 0; j < _labels.Count; j++)
            {
                int newcount = CountForLabelSection(j);
                var bob = _reusableScrollLabelStatuses.Count > 0 ? _reusableScrollLabelStatuses.Dequeue() : new ScrollLabelStatus();
                bob.StartIndex = kw;
                bob.Count = newcount;
                string section = SectionNameForLabelDataAtIndex(j);
                bob.StartOffset = OffsetForItemAtIndex(bob.StartIndex);
                bob.Label = LabelForScrollLabelAtIndex(j);
                bob.ShortLabel = ShortLabelForScrollLabelAtIndex(j);
                _labelStatuses.Add(bob);
                kw += bob.Count;
            }
        }

        /// <summary>
        /// Places each label on the track at its section's start offset as a fraction of
        /// _maxoffset. For example, StartOffset 1000, _maxoffset 4000, height 800 and top margin 40
        /// put the label at y + 0.25 * 760 + 40 = y + 230. Labels with a count of 0 or an invisible
        /// widget are marked as not showing.
        /// </summary>
        protected void OnLayoutLabels(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
        {
            if (_rulermode)
            {
                OnLayoutRulerLabels(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                return;
            }

            RecomputeScrollLabelStatuses();

            Padding dynamiclistPadding = GetPadding();
            var xPositions = new List<float>();
            var yPositions = new List<float>();
            var bublengths = new List<float>();
            for (int i = 0; i < _labels.Count; i++)
            {
                Label label = _labels[i];
                Widget child = label.Widget;

                float newy = 0;
                float newx = 0;
                ScrollLabelStatus labelStatus = _labelStatuses[i];
                if (child != null && child.Visible && labelStatus.Count != 0)
                {
                    Padding childMargin = label.Margin;
                    float childw = child.MeasuredWidth + childMargin.TotalWidth;

                    // The label's slot is its own width plus margins at the list's right edge; its
                    // gravity places it within the slot.
                    float rightedge = x + w - childw;
                    newx = GetPositionOfItemInSpace(rightedge, label.Gravity, label.Margin, child.MeasuredWidth, childw);
                    
                    newx = Engine.GridFitClosest(newx);
                
                    newy = y + ((labelStatus.StartOffset / _maxoffset) * (h-_scrollbartopmargin)) + (float)_scrollbartopmargin;
                    newy = Engine.GridFitClosest(newy);
                }
                if (child != null && child.Visible && labelStatus.Count != 0)
                {
                    xPositions.Add(newx);
                    yPositions.Add(newy);
                    bublengths.Add(child.MeasuredHeight);
                    _labelStatuses[i].Showing = true;
                }
                else
                {
                    xPositions.Add(newx);
                    yPositions.Add(newy);
                    bublengths.Add(0);
                    _labelStatuses[i].Showing = false;
                }
            }

            // after everyone's been measured, setup the end offsets
            if (_labelStatuses.Count > 0)
            {
                _labelStatuses[_labelStatuses.Count - 1].EndOffset = _maxoffset;
            }
            for (int j=_labelStatuses.Count-1;j > 0; j--)
            {
                _labelStatuses[j-1].EndOffset = _labelStatuses[j].StartOffset;
            }

            // Overlap pass with two cursors, a lower label and a higher one. If the lower label
            // ends above the higher one's top, the lower cursor moves on. Otherwise the label with
            // the smaller count is hidden (the higher one on a tie) and its cursor moves on.
            // Hidden labels are skipped by either cursor.
            int currentLabelImBeingStoppedFromMoving = 0;
            int currentLabelDisplacing = 0;
            while (
                // iterate for as long as we have section labels between...
                currentLabelImBeingStoppedFromMoving < _labels.Count
                && currentLabelDisplacing < _labels.Count 
                // ...and the relevant label statuses
                && currentLabelImBeingStoppedFromMoving < _labelStatuses.Count
                && currentLabelDisplacing < _labelStatuses.Count
                )
            {
                if (currentLabelImBeingStoppedFromMoving >= currentLabelDisplacing)
                {
                    currentLabelDisplacing += 1;
                    continue;
                }
                if (!_labelStatuses[currentLabelImBeingStoppedFromMoving].Showing)
                {
                    currentLabelImBeingStoppedFromMoving += 1;
                    continue;
                }
                if(!_labelStatuses[currentLabelDisplacing].Showing)
                {
                    currentLabelDisplacing += 1;
                    continue;
                }
                if (yPositions[currentLabelImBeingStoppedFromMoving] + bublengths[currentLabelImBeingStoppedFromMoving] < yPositions[currentLabelDisplacing])
                {
                    currentLabelImBeingStoppedFromMoving += 1;
                }
                else
                {
                    if (_labelStatuses[currentLabelImBeingStoppedFromMoving].Count >=
                        _labelStatuses[currentLabelDisplacing].Count)
                    {
                        _labelStatuses[currentLabelDisplacing].Showing = false;
                        currentLabelDisplacing += 1;
                    }
                    else
                    {
                        _labelStatuses[currentLabelImBeingStoppedFromMoving].Showing = false;
                        currentLabelImBeingStoppedFromMoving += 1;
                    }
                }
            }
            for (int i = 0; i < _labels.Count; i++)
            {
                var child = _labels[i].Widget;
                if (child != null)
                {
                    // Hidden labels are laid out far off screen with zero size instead of being
                    // removed.
                    if (_labelStatuses == null || i >= _labelStatuses.Count || !_labelStatuses[i].Showing || !child.Visible || !_showlabels)
                    {
                        child.Layout(-1000, -1000, z, 0, 0, 0, 0, clipx, clipy, clipw, cliph);

                    }
                    else
                    {
                        child.Layout(xPositions[i], yPositions[i], z, child.MeasuredWidth, child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

                    }
                }
            }

            // The highlight is recomputed after the showing flags are final, because only showing
            // labels can be highlighted.
            CalculateHighlightedLabel();


        }

        /// <summary>
        /// Applies label-related property changes from _Update. The label data always requests
        /// layout; the other properties request it only when their value actually changed.
        /// </summary>
        void _UpdateScrollLabels()
        {
            if (_labeldataprop.IfDirtyDoClean())
            {
                if (_labeldata != null)
                {
                    // The Changed handler moves from the old label source to the new one.
                    _labeldata.Changed -= evc_labeldatachanged;
                }
                if (_labeldataprop.Value == null)
                {
                    _labeldata = null;
                }
                else
                {
                    _labeldata = _labeldataprop.Value;
                    if (_labeldata != null)
                    {
                        _labeldata.Changed += evc_labeldatachanged;
                    }
                }
                RequestLayout();
            }
            if (_showlabelsprop.IfDirtyDoClean())
            {
                bool sl = _showlabelsprop.Value;
                if (sl != _showlabels)
                {
                    _showlabels = sl;
                    RequestLayout();
                    _NotifyChanged();
                }
            }

            if (_rulermodeprop.IfDirtyDoClean())
            {
                bool rm = _rulermodeprop.Value;
                if (rm != _rulermode)
                {
                    _rulermode = rm;
                    RequestLayout();
                    _NotifyChanged();
                }
            }

            if (_rulerlabelgapprop.IfDirtyDoClean())
            {
                float gap = (float)_rulerlabelgapprop.Value;
                if (gap != _rulerlabelgap)
                {
                    _rulerlabelgap = gap;
                    RequestLayout();
                }
            }
        }

        [ZendazoProperty("rulermode", Type = typeof(bool))]
        public object rulermode
        {
            get { return _rulermode; }
            set { _rulermodeprop.Set(this, value); }
        }

        [ZendazoProperty("rulerlabelgap", Type = typeof(double))]
        public object rulerlabelgap { set { _rulerlabelgapprop.Set(this, value); } }

        private bool _rulermode;
        private BoolZendazoProperty _rulermodeprop;

        private float _rulerlabelgap;
        private DoubleZendazoProperty _rulerlabelgapprop;

        /// <summary>
        /// Default disc gap for keys that are not years when rulerlabelgap is not positive.
        /// </summary>
        private const float RulerDiscGap = 70f;

        /// <summary>
        /// Ruler state exposed to scripts: whether the viewport centre lies within the sections,
        /// whether the scroll offset is inside the section stretch, and whether every candidate
        /// disc is visible.
        /// </summary>
        private bool _rulerInTracks;
        private bool _rulerInStretch;
        private bool _rulerFlagRedundant;
        private bool _rulerDragging;
        private bool _rulerShown;
        private int _rulerPointerDowns;
        public bool property_ruler_in_tracks { get { return _rulerInTracks; } }
        public bool property_ruler_flag_redundant { get { return _rulerFlagRedundant; } }

        /// <summary>
        /// Notifies listeners only in ruler mode.
        /// </summary>
        public bool property_ruler_dragging
        {
            get { return _rulerDragging; }
            set
            {
                if (value == _rulerDragging) return;
                _rulerDragging = value;
                if (_rulermode) _NotifyChanged();
            }
        }
        /// <summary>
        /// Requests layout only in ruler mode; discs are drawn only while this is true.
        /// </summary>
        public bool property_ruler_shown
        {
            get { return _rulerShown; }
            set
            {
                if (value == _rulerShown) return;
                _rulerShown = value;
                if (_rulermode) RequestLayout();
            }
        }
        public int property_ruler_pointer_downs { get { return _rulerPointerDowns; } }
        /// <summary>
        /// Counts pointer presses and notifies listeners in ruler mode; outside ruler mode it does
        /// nothing.
        /// </summary>
        private void NoteRulerPointerDown()
        {
            if (!_rulermode) return;
            _rulerPointerDowns += 1;
            _NotifyChanged();
        }

        private const float RulerThumbHeight = 44f;

        /// <summary>
        /// Slack above the first section's start that still counts as inside the stretch.
        /// </summary>
        private const float RulerJumpSlack = 4f;

        private bool RulerThumbFixed { get { return _rulermode && _showlabels; } }

        /// <summary>
        /// Scroll so the given label's section is shown.
        /// </summary>
        public void method_jump_to_label(string label)
        {
            foreach (var status in _labelStatuses)
            {
                if (status.Label == label)
                {
                    method_jump_to_index(status.StartIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// A section gets a disc only when it has items and a non-empty label.
        /// </summary>
        private static bool IsDiscStatus(ScrollLabelStatus st) { return st.Count > 0 && !string.IsNullOrEmpty(st.Label); }

        // Ruler layout: place each section's label disc against the track at
        // that section's scroll position.
        private void OnLayoutRulerLabels(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
        {
            RecomputeScrollLabelStatuses();

            if (_labelStatuses.Count > 0) _labelStatuses[_labelStatuses.Count - 1].EndOffset = _maxoffset;
            for (int i = _labelStatuses.Count - 1; i > 0; i -= 1) _labelStatuses[i - 1].EndOffset = _labelStatuses[i].StartOffset;

            float trackTop = y + _scrollbartopmargin;
            float trackSpan = h - _scrollbartopmargin;
            float thumbHeight = Math.Min(property_handle_height, trackSpan);
            // Scrollable range, at least 1 so that the division below never divides by zero.
            float discsDesired = Math.Max(1f, _lastcontentsheight - _lastscreenheight);
            // Each disc is centred where the thumb sits when scrolled to its section.
            float[] candidateDesired = new float[_labels.Count];
            var candidates = new List<int>();
            string candidateKey = null;
            bool keysAreYears = true;
            float minHeight = float.MaxValue;
            for (int i = 0; i < _labels.Count && i < _labelStatuses.Count; i += 1)
            {
                var st = _labelStatuses[i];
                st.Showing = false;
                var disc = _labels[i].Widget;
                if (disc == null || !disc.Visible || !IsDiscStatus(st)) continue;
                float desired = Math.Max(0, Math.Min(1, st.StartOffset / discsDesired));
                // Disc centre: where the thumb's centre sits when scrolled to the section's start.
                // For example, track top 40, span 760, thumb 44 and a quarter of the range give 40
                // + 0.25 * 716 + 22 = 241.
                candidateDesired[i] = trackTop + desired * (trackSpan - thumbHeight) + thumbHeight / 2;
                if (disc.MeasuredHeight > 0) minHeight = Math.Min(minHeight, disc.MeasuredHeight);
                var key = SectionNameForLabelDataAtIndex(i) ?? "";
                // Consecutive statuses with the same section name produce one candidate, the first
                // of them; the later ones still get a desired position.
                if (key == candidateKey) continue;
                candidateKey = key;
                // Keys count as years only if every candidate key has four characters that parse
                // as an integer.
                if (key.Length != 4 || !int.TryParse(key, out _)) keysAreYears = false;
                candidates.Add(i);
            }
            if (minHeight == float.MaxValue) minHeight = 0f;
            // Year keys are thinned with rulerlabelgap, or 1.5 times the smallest disc height when
            // that is not positive. Other keys are anchored with rulerlabelgap or RulerDiscGap,
            // using the label text.
            var shown = keysAreYears
                ? RulerThinning.Thin(candidates, candidateDesired, _rulerlabelgap > 0 ? _rulerlabelgap : minHeight * 1.5f)
                : RulerThinning.Anchor(candidates, candidateDesired, (_rulerlabelgap > 0 ? _rulerlabelgap : RulerDiscGap),
                    (ix) => _labelStatuses[ix].Label);
            foreach (int i in shown) _labelStatuses[i].Showing = true;

            _rulerInStretch = RulerScrollInStretch();
            // Screen y of the last disc section's end; a disc reaching below it is not drawn.
            float listBottom = float.MaxValue;
            for (int i = _labelStatuses.Count - 1; i >= 0; i -= 1)
                if (IsDiscStatus(_labelStatuses[i])) { listBottom = y + _labelStatuses[i].EndOffset - TotalScrollOffset; break; }

            int visibleDiscs = 0;
            for (int i = 0; i < _labels.Count; i += 1)
            {
                Label label = _labels[i];
                Widget disc = label.Widget;
                if (disc == null) continue;
                bool show = i < _labelStatuses.Count && _labelStatuses[i].Showing && disc.Visible && _showlabels;
                // Disc top, centred on its desired y and clamped to stay inside the track.
                float desiredY = show ? Math.Max(trackTop, Math.Min(trackTop + trackSpan - disc.MeasuredHeight, candidateDesired[i] - disc.MeasuredHeight / 2)) : 0;
                // A disc is only drawn where its whole bubble stays above the end of the last section.
                bool outside = show && desiredY + disc.MeasuredHeight > listBottom;
                if (show && !outside) visibleDiscs += 1;
                // Discs are drawn only while the scroll offset is inside the section stretch and
                // the ruler is shown. All others move off screen with zero size.
                if (!show || outside || !_rulerInStretch || !_rulerShown)
                    disc.Layout(-1000, -1000, z, 0, 0, 0, 0, clipx, clipy, clipw, cliph);
                else
                {
                    Padding childMargin = label.Margin;
                    float childw = disc.MeasuredWidth + childMargin.TotalWidth;
                    float rightedge = x + w - childw;
                    float newx = Engine.GridFitClosest(GetPositionOfItemInSpace(rightedge, label.Gravity, label.Margin, disc.MeasuredWidth, childw));
                    // Screen y converted to the list's content coordinates, matching the
                    // translation of the children.
                    float newy = desiredY - y + TotalScrollOffset;
                    disc.Layout(newx, Engine.GridFitClosest(newy), z, disc.MeasuredWidth, disc.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
                }
            }
            // Redundant when the keys are not years and every candidate disc is visible.
            bool redundant = !keysAreYears && candidates.Count > 0 && visibleDiscs == candidates.Count;
            if (redundant != _rulerFlagRedundant)
            {
                _rulerFlagRedundant = redundant;
                _NotifyChanged();
            }
            CalculateRulerCurrent();
        }

        /// <summary>
        /// True when the scroll offset lies between the first disc section's start, less its pegged
        /// height and RulerJumpSlack, and the last disc section's end. It is false when there are
        /// no disc sections.
        /// </summary>
        private bool RulerScrollInStretch()
        {
            ScrollLabelStatus first = null, last = null;
            foreach (var st in _labelStatuses) { if (!IsDiscStatus(st)) continue; if (first == null) first = st; last = st; }
            if (first == null) return false;
            float pegged = PeggedHeightAtOffset(first.StartOffset);
            return ScrollOffset >= first.StartOffset - pegged - RulerJumpSlack && ScrollOffset <= last.EndOffset;
        }

        /// <summary>
        /// Ruler counterpart of CalculateHighlightedLabel, measured at the viewport centre: offset
        /// 1000 with viewport 800 gives 1400. The current section is the last disc section starting
        /// at or before that point, or else the first one. The handle label is set only while the
        /// centre lies within the sections, and the highlight goes to the first showing status with
        /// the current section's name. A change in the stretch state requests layout.
        /// </summary>
        private void CalculateRulerCurrent()
        {
            ScrollLabelStatus first = null, last = null, current = null;
            float refoffset = ScrollOffset + _lastscreenheight / 2f;
            foreach (var st in _labelStatuses)
            {
                if (!IsDiscStatus(st)) continue;
                if (first == null) first = st;
                last = st;
                if (st.StartOffset <= refoffset) current = st;
            }
            bool inTracks = first != null && refoffset >= first.StartOffset && refoffset <= last.EndOffset;
            if (current == null) current = first;
            if (inTracks != _rulerInTracks)
            {
                _rulerInTracks = inTracks;
                _NotifyChanged();
            }
            if (RulerScrollInStretch() != _rulerInStretch) RequestLayout();
            string label = inTracks && current != null ? current.Label : "";
            string sl = inTracks && current != null ? current.ShortLabel : "";
            if (label != _scrollHandleLabel) SetScrollHandleLabel(label, sl);
            int old = _highlightLabelIndex;
            _highlightLabelIndex = -1;
            if (current != null)
            {
                string currentsec = SectionNameForLabelDataAtIndex(_labelStatuses.IndexOf(current));
                for (int i = 0; i < _labelStatuses.Count; i++)
                    if (_labelStatuses[i].Showing && SectionNameForLabelDataAtIndex(i) == currentsec) { _highlightLabelIndex = i; break; }
            }
            if (_highlightLabelIndex != old) { HighlightLabelSection(old, false); HighlightLabelSection(_highlightLabelIndex); }
        }
        #endregion
    }
}

/*
 * Builds a label's text from a data source. The "format" expression is evaluated once for each
 * item, with the scope variable "ctx" set to that item, and the non-empty results are joined by
 * the separator between the prefix and the suffix. Property changes and data-change events only
 * set _textdirty, and _Update rebuilds the text once before running the base update. Each
 * clickable item is wrapped in a region named after its 1-based position, and OnClickArgs maps a
 * clicked region back to its item to fill the click arguments.
 */
using System;
using System.Text;

using Zendazo;
using QuameRio;

using Base;
using Caltevia;

namespace QuameRio
{
    [ZendazoObject("wordlist",
                ScopeNoDepsVariables = new string[] { "ctx" })]
    public class WordlistWidget : LabelBase
    {
        #region Fields

        IScope            _eqscope;

        StringZendazoProperty _prefixprop;
        StringZendazoProperty _suffixprop;
        StringZendazoProperty _format;
        BoolZendazoProperty  _sensitive;

        bool         _textdirty;

        // Starts as a comma followed by two spaces. Because this is a plain field and not a
        // tracked property, its setter marks the text dirty directly.
        string       _separator = ",  ";

        IDataSource  _data;

        DataSourceZendazoProperty _dataprop;

        #endregion

        #region Constructor and destructor

        [ZendazoConstructor]
        public
        WordlistWidget(Engine engine, IScope scope, LoadContext loadcontext)
            : base(engine, loadcontext, "wordlist")
        {
            __formattedprop = true;
            _forceregions = true;
            // Kept so that _LayoutText can set "ctx" for each item before it reads the format.
            _eqscope = scope;
        }

        protected override void
        _Dispose()
        {
            base._Dispose();
            ReleaseData(ref _data, evc_datachanged);

            _prefixprop.Dispose();
            _suffixprop.Dispose();

            _dataprop.Dispose();
            _sensitive.Dispose();
            _format.Dispose();
        }

        #endregion

        #region Methods

        [ZendazoProperty("prefix", Type=typeof(string))]
        public    object  __prefixprop { set { _prefixprop.Set(this, value); } }

        [ZendazoProperty("suffix", Type=typeof(string))]
        public    object  __suffixprop { set { _suffixprop.Set(this, value); } }

        [ZendazoProperty("separator", Type=typeof(string))]
        public    string separator { set {
            _separator = value;
            _textdirty = true;
            Dirty();
            RequestLayout();
        } }

        [ZendazoProperty("format", Type = typeof(string), Required = true)]
        public    object  _formateq { set { _format.Set(this,value); } }

        [ZendazoProperty("itemsensitivity", Type = typeof(bool))]
        public    object   _sensitiveeq { set { _sensitive.Set(this, value); } }

        [ZendazoProperty("data", Required = true)]
        public    object  _datasourceeq { set { _dataprop.Set(this,value); } }

        void
        evc_datachanged(IDataSource d)
        {
            _textdirty = true;
            Dirty();
        }

        protected override void
        _Update()
        {
            if (_prefixprop.IfDirtyDoClean()) _textdirty = true;
            if (_suffixprop.IfDirtyDoClean()) _textdirty = true;

            // The old source is unsubscribed before the swap, so only the current source can mark
            // the text dirty.
            if (_dataprop.IfDirtyDoClean()) {
                if (_data != null) _data.Changed -= evc_datachanged;
                if (_dataprop.Value == null) _data = null;
                else {
                    _data = _dataprop.Value;
                    if (_data != null) _data.Changed += evc_datachanged;
                }
                _textdirty = true;
            }

            _format.ClearCache();
            if (_format.IfDirtyDoClean()) _textdirty = true;

            // Rebuilding here, after all the property checks, turns several changes in one update
            // into a single text rebuild and layout request.
            if (_textdirty) {
                _textdirty = false;
                _LayoutText();
                RequestLayout();
            }

            base._Update();
        }

        protected override bool
        NeedsHitTest { get { return true; } }

        void
        _LayoutText()
        {
            if (_data == null) {
                property_text = "";
                return;
            }

            var str = new StringBuilder();
            if (_prefixprop.Value != null)
                str.Append(_prefixprop.Value);

            for (int i = 0; i < _data.Count; i++) {
                _eqscope.Set("ctx", _data[i]);
                // Both caches are cleared after "ctx" is set, so each item's format and
                // sensitivity are evaluated against that item and not the previous one.
                _format.ClearCache();
                _sensitive.ClearCache();
                var fomtat = _format.Value?.Trim();
                if (!string.IsNullOrEmpty(fomtat)) {
                    if(i > 0) str.Append(_separator);
                    // For example, three items formatted as "a", "b" and "c", with itemsensitivity
                    // unset, give "[r:_WIDX_1]a[/],  [r:_WIDX_2]b[/],  [r:_WIDX_3]c[/]". With
                    // itemsensitivity false, the same items appear without region tags, so clicks
                    // on them find no item region.
                    if(!_sensitive.IsSet || _sensitive.Value) str.Append("[r:" + $"_WIDX_{i + 1}]" + fomtat + "[/]");
                    else str.Append(fomtat);
                }
            }

            if(_suffixprop.Value != null)
                str.Append(_suffixprop.Value);

            property_text = str.ToString();
        }

        protected override void
        OnClickArgs(IScope s, TouchDoneEvent ev)
        {
            base.OnClickArgs(s, ev);

            var region = FindRegion(ev.Hits.GetHit(this));
            // Click coordinates in the arguments are made relative to the widget's real location.
            // Clicks that miss an item region set ev.Block to false and produce no item arguments.
            GetRealLocation(out float bx, out float by);
            if (region != null && region.Name.StartsWith("_WIDX_", StringComparison.Ordinal)) {
                // A region named "_WIDX_3" gives the suffix "3" and the index 2, undoing the
                // 1-based naming from _LayoutText.
                var index = Convert.ToInt32(region.Name.Substring(6)) - 1; // Offset for notation

                // An index outside the current data still produces arguments, but with null data.
                if(index >= _data.Count || index < 0) {
                    s.Set("args", new wordlistclickeventargs(ev, this, ev.Shifted, ev.X - bx, ev.Y - by, null, region));
                    return;
                }
                s.Set("args", new wordlistclickeventargs(ev, this, ev.Shifted, 
                                                        ev.X - bx, ev.Y - by, _data[index], region));
            } else ev.Block = false;
        }



        #endregion

        #region wordlistclickeventargs

        // Click arguments extended with the clicked item, or null when the index is out of range,
        // and with the region name, or null when no region was given.
        public class wordlistclickeventargs : clickeventargs
        {
            object      _data;
            FontRegion _region;

            public
            wordlistclickeventargs(UIEvent ev, Widget self, bool shifted, float x, float y, object data, FontRegion region)
                : base(ev, self, shifted, x, y)
            {
                _data = data;
                _region = region;
            }

            public object
            property_data { get { return _data; } }

            public string
            property_region { get { return _region != null ? _region.Name : null; } }
        }

        #endregion
    }
}

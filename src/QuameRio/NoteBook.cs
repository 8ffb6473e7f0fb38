/*
 * Acts as a tabbed container that keeps its pages in a ListDataSource and tracks the selected page
 * by index. Each item template is instantiated, and its widget is added as a child with
 * "_notebookctx" bound to this notebook in the template scope. A default selection, taken from the
 * first page marked default or from method_select_page_by_data, is held in _default. It is applied
 * during _Update after all pages are updated. Changing CurrentIndex notifies listeners and runs
 * ChangeAction.
 */
using System;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject("_notebook")]
    public class NoteBook : WrapperContainer
    {
        /// <summary>
        /// Pending index that the next _Update applies through property_current_index and then
        /// clears.
        /// </summary>
        int? _default = null;
        private ListDataSource<NoteBookPage> _pages = new ListDataSource<NoteBookPage>();
        /// <summary>
        /// -1 means no selection. property_current_page returns null for it and for any index
        /// outside the page list.
        /// </summary>
        private int _currentidx = -1;

        [ZendazoConstructor]
        public NoteBook(Engine engine, LoadContext loadcontext, IScope scope)
            : base(engine, loadcontext, "_notebook")
        {

        }

        [ZendazoChildObject("_uitemplate", Count = ChildCount.OneOrMore)]
        public void AddItemTemplate(Template<NoteBookTemplate> template)
        {
            var head = template.Instantiate();
            base.AddChild(head.Widget);
            head.Scope.Set("_notebookctx", this);
        }


        public int property_current_index
        {
            get { return _currentidx; }
            set { CurrentIndex = value; }
        }

        public int CurrentIndex
        {
            get
            {
                return _currentidx;
            }
            set
            {
                // Assigning the current index again is a no-op: there is no notification and no
                // ChangeAction.
                if (_currentidx == value)
                    return;

                _currentidx = value;
                _NotifyChanged();
                RunChangeAction();
            }
        }

        public NoteBookPage property_current_page
        {
            get
            {
                if (_currentidx < 0 || _currentidx >= _pages.Count)
                    return null;
                return _pages[_currentidx];
            }
        }

        public ListDataSource<NoteBookPage> property_pages
        {
            get
            {
                return _pages;
            }
        }

        protected override void _Dispose()
        {
            base._Dispose();
            foreach (var p in _pages)
                p.Dispose();
            _pages.Clear();
        }

        /// <summary>
        /// Picks the first page whose data equals o, using o.Equals, so o must not be null. It sets
        /// both CurrentIndex and _default, so the next _Update reassigns the same index, which
        /// changes nothing. If no page matches, the selection stays as it is.
        /// </summary>
        public void method_select_page_by_data(object o)
        {
            for (int i = 0; i < _pages.Count; ++i)
            {
                if (o.Equals(_pages[i].property_data))
                {
                    _default = i;
                    CurrentIndex = i;
                    return;
                }
            }
        }

        [ZendazoChildObject("page", Count = ChildCount.ZeroOrMore)]
        public void AddChild(NoteBookPage c)
        {
            _pages.Add(c);
            // Only the first default page counts. If pages 0 and 2 are both marked default,
            // _default becomes 0.
            if (c.IsDefault && ! _default.HasValue)
                _default = _pages.Count - 1;
            _NotifyChanged();
        }

        protected override void _Update()
        {
            base._Update();
            int n = 0;
            // Pages are updated before the pending default is applied.
            while (n < _pages.Count)
                _pages[n++].Update();
            if( _default.HasValue ) {
                property_current_index = _default.Value;
                _default = null;
            }
        }

        [ZendazoProperty("changeaction")]
        public IAction ChangeAction { get; set; } = null;

        void RunChangeAction()
        {
            if (ChangeAction != null)
            {
                var scope = ChangeAction.CreateScope();
                scope.Set("args", new uieventargs(null, this));
                scope.Run();
            }
        }
    } // class
}

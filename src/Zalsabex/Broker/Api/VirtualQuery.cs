/*
 * Defines a paged, selectable view over a result set. VirtualQueryElement wraps one row with its
 * selected flag, and VirtualQuery hands out rows page by page through the Page event after a page
 * is retained by number, with ReleasePage as its counterpart. Selection changes and index lookups
 * are asynchronous and report through callbacks, while GetSelected returns the chosen rows as the
 * base type. API_LITE is the row type in pages, API_BASE the type handed back for selections.
 */
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
/// <summary>
/// Each row's IsSelected can change without the row being replaced, so a view listens to its
/// Changed event.
/// </summary>
[Remoting.ByRef]
public interface VirtualQueryElement<DATATYPE> {
    bool IsSelected { get; }
    DATATYPE Data { get; }
    event System.Action<VirtualQueryElement<DATATYPE>> Changed;
}

[Remoting.ByRef]
public interface VirtualQuery<API_LITE, API_BASE>: System.IDisposable {
    int Count { get; }
    int SelectedCount { get; }

    /// <summary>
    /// Page data is pushed through this event; RetainPage and ReleasePage only report through their
    /// callbacks whether the request went through.
    /// </summary>
    event System.Action<VirtualQuery<API_LITE, API_BASE>, int, IList<VirtualQueryElement<API_LITE>>> Page;
    void RetainPage(int pagen, Base.ResultCallback cb_result);
    void ReleasePage(int pagen, Base.ResultCallback cb_result);

    event System.Action<VirtualQuery<API_LITE, API_BASE>> Changed;
    /// <summary>
    /// Kept apart from Changed so listeners can tell a content change from a change to counts or
    /// selection.
    /// </summary>
    event System.Action<VirtualQuery<API_LITE, API_BASE>> DataChanged;

    /// <summary>
    /// Returns the base type, not the element wrappers shown in pages.
    /// </summary>
    void GetSelected(Base.ResultCallback<IList<API_BASE>> cb_result);

    void SelectAll(Base.ResultCallback cb_result);
    void SelectNone(Base.ResultCallback cb_result);
    void Select(IEnumerable<VirtualQueryElement<API_LITE>> elements, Base.ResultCallback cb_result);
    void Deselect(IEnumerable<VirtualQueryElement<API_LITE>> elements, Base.ResultCallback cb_result);

    /// <summary>
    /// Both index lookups hand back an int position through the callback named index.
    /// </summary>
    void NumericIndexOf(int value, Base.ResultCallback<int> index);
    void AlphaIndexOf(string value, AlphaIndexOfMode mode, Base.ResultCallback<int> index);

    void AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> chars);
    void AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index);

    /// <summary>
    /// isrange tells the implementation to treat the toggle as a range selection rather than a
    /// single row.
    /// </summary>
    void SelectToggle(VirtualQueryElement<API_LITE> api_e, bool isrange, Base.ResultCallback cb_result);

    /// <summary>
    /// val is the selected state given to the range from api_e1 to api_e2.
    /// </summary>
    void SelectRange(VirtualQueryElement<API_LITE> api_e1, VirtualQueryElement<API_LITE> api_e2, bool val, Base.ResultCallback cb_result);

    DataList<VirtualQuerySection> Sections { get; }
}

}

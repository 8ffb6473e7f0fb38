/*
 * Contracts for a details browser with lazy loading and multi-selection, the items it holds, and a
 * grouped variant that exposes groups and a total item count. Each item carries its index, a
 * selection flag and a load state with matching boolean checks, and points back to its browser.
 * Selection can be set all at once, cleared, set over a range between two items, or toggled from
 * one item with a range flag.
 */
using System;

namespace Eldelin.Client.Models
{
    public interface IDetailsBrowser
    {
        LoadState           LoadState { get; }
        void                Discard();

        IDataSource         Items { get; }
        void                LazyLoad(int index);

        int                 SelectedCount { get; }
        bool                AllSelected { get; }
        IDataSource         SelectedItems { get; }
        void                SelectAll();
        void                SelectNone();
        void                SelectRange(IDetailsBrowserItem item1, IDetailsBrowserItem item2, bool val);
        void                SelectToggle(IDetailsBrowserItem item1, bool isrange);
    }

    public interface IDetailsBrowserItem
    {
        void                    Discard();

        int                     Index { get; }
        void                    SetSelected(bool selected);
        bool                    IsSelected { get; }

        Zalsabex.Broker.Api.BrowserItemLoadState     LoadState { get; }
        bool                    IsUnloaded { get; }
        bool                    IsLoading { get; }
        bool                    IsLoaded { get; }
        bool                    IsFailed { get; }

        IDetailsBrowser         Browser { get; }
    }

    public interface IGroupedDetailsBrowser
    {
        void                    Discard();

        IDataSource             Groups { get; }
        int                     ItemCount { get; }        
    }
}

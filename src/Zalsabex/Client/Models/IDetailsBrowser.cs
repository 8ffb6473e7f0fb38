/*
 * Contract for a browser over an indexed item list, with load state, lazy loading by index, and
 * selection tracked through counts, a selected-items source, and select-all, range and toggle
 * operations.
 */
using Zendazo;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public interface IDetailsBrowser
	{
		LoadState LoadState { get; }

        void Discard();

        IDataSource Items { get; }

        void LazyLoad(int index);

        int SelectedCount { get; }
        bool AllSelected { get; }

        IDataSource SelectedItems { get; }

        void SelectAll();

        void SelectNone();

        void SelectRange(IDetailsBrowserItem item1, IDetailsBrowserItem item2, bool val);

        void SelectToggle(IDetailsBrowserItem item1, bool isrange);
    }
} // ns

using System;
using System.Linq;

using Zendazo;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	// In the DetailsBrowser world, we use the term loaded to refer to the index loads which put
	// data in the DetailsBrowserItem. Loading a DetailsBrowserItem turns it into something else,
	// like an Album, and this something else has its own Load method. This is distinct from
	// the DetailsBrowserItem Failure and Load. We keep that mental distinction here.
	// DetailsBrowserItem.Load belongs to the DetailsBrowser item, Album.Load belongs to the Album item.
	public interface IDetailsBrowserItem
	{
		void Discard();

		int Index { get; }

		void SetSelected(bool selected);

		bool IsSelected { get; }

		BrowserItemLoadState LoadState { get; }

		bool IsUnloaded { get; }

		bool IsLoading { get; }

		bool IsLoaded { get; }

		bool IsFailed { get; }

		IDetailsBrowser Browser { get; }
	}
} // ns

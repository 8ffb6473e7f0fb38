using System;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.ZalsabexApi
{
	/// <summary>
	/// A track as the extension API names it: its zalsabex track id (a sooid string) and whether
	/// it is shown in the UI. DecodeBasicUnchecked resolves the id through the library's drops
	/// lookup (library track first, else the streaming collections) without looking at
	/// visibleInUi; callers check that themselves.
	/// </summary>
	public class TrackRef
	{
		public string roontrackid;
		public bool visibleInUi;
		readonly Zalsabex.Broker.Api.Library _library;

		public TrackRef(Zalsabex.Broker.Api.Library library, string roontrackid, bool visibleInUi)
		{
			_library = library;
			this.roontrackid = roontrackid;
			this.visibleInUi = visibleInUi;
		}

		public void DecodeBasicUnchecked(ResultCallback<TrackLite> cb_result)
		{
			_library.GetDropsTrack(roontrackid, cb_result);
		}
	}
}

/*
 * Finds album metadata from tocs and file tag dictionaries, or from a user-typed album and artist.
 * It also fetches matching editions or streaming works; every call answers through a callback.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Metadata
	{
		// Accessors
		// --- State ---
		// Methods
		void AutomaticSearch(IEnumerable<IList<int>> tocs, IEnumerable<IDictionary<string, string>> files, ResultCallback<MetadataSearchResult> cb_result);
		void UserSearch(string album, string artist, ResultCallback<MetadataSearchResult> cb_result);
		void GetMatchingEditions(long albumid, IEnumerable<IDictionary<string, string>> files, ResultCallback<IList<MatchingEdition>> cb_result);
		/// <summary>
		/// Exposed beside GetStreamingWorkLites so a caller can test for it first.
		/// </summary>
		bool SupportsGetStreamingWorkLites
		{
			get;
		}
		void GetStreamingWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result);
		// Events
	}
	#endregion
}

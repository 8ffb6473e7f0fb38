/*
 * Summary of a performer query result: a filtered total plus histogram lists that bucket matched
 * performers by type, years, album count, location, genre and period. It is disposable and raises
 * change notifications through IChanged. Tag, place and country histograms exist both as
 * properties and as text-filtered asynchronous lookups.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef] 
	public partial interface PerformerQueryInfo : IDisposable, IChanged<PerformerQueryInfo>
	{   
		int FilteredTotalCount { get; }

		DataList<HistogramItem<PerformerType>> Types { get; }
		DataList<HistogramItem<int>> YearsActive { get; }
		DataList<HistogramItem<int>> YearsAlive { get; }
		DataList<HistogramItem<int>> AlbumCount { get; }
		DataList<HistogramItem<Location>> Locations { get; }
		DataList<HistogramItem<GenreLite>> AllGenres { get; }
		DataList<HistogramItem<GenreLite>> ToplevelGenres { get; }
		DataList<HistogramItem<string>> Periods { get; }

		/// <summary>
		/// Each Get method narrows a facet by a text filter and hands the histogram list to the
		/// callback instead of returning it.
		/// </summary>
		void GetComposerTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result);
		void GetPerformerTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result);
		void GetBirthPlaces(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result);
		void GetDeathPlaces(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result);
		void GetCountries(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result);
		void GetGenres(string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result);

		DataList<HistogramItem<TagLite>> ComposerTags { get; }
		DataList<HistogramItem<TagLite>> PerformerTags { get; }
		DataList<HistogramItem<string>> BirthPlaces { get; }
		DataList<HistogramItem<string>> DeathPlaces { get; }
		DataList<HistogramItem<string>> Countries { get; }
	}
}

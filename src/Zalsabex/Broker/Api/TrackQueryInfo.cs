/*
 * Reports facet statistics for a track query as histograms and paired yes/no counts. Six Get
 * methods take a text filter and deliver HistogramItem lists through a ResultCallback, while the
 * properties hold facet histograms directly. As an IDisposable, whoever holds it disposes it when
 * finished.
 */
using Zalsabex.Broker.Remoting;
using System;
using Base;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TrackQueryInfo : IDisposable, IChanged<TrackQueryInfo>
    {
        /// <summary>
        /// Each Get method takes a textfilter string; the matching Composers, Performers,
        /// Production, Tags, Labels and AllGenres properties below take no filter argument.
        /// </summary>
        void GetPerformers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
        void GetProduction(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
        void GetComposers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
        void GetTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result);
        void GetLabels(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result);
        void GetGenres(string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result);

        DataList<HistogramItem<PerformerLite>> Composers { get; }
        DataList<HistogramItem<PerformerLite>> Performers { get; }
        DataList<HistogramItem<PerformerLite>> Production { get; }
        DataList<HistogramItem<TagLite>> Tags { get; }
        DataList<HistogramItem<string>> Labels { get; }
        /// <summary>
        /// Histograms are typed by facet value: double for LoudnessRange, int for years, bitrates,
        /// ratings, sample rates and bit depths, NullDate for import and play dates.
        /// </summary>
        DataList<HistogramItem<double>> LoudnessRange { get; }
        DataList<HistogramItem<GenreLite>> AllGenres { get; }
        /// <summary>
        /// Genres appear twice, as AllGenres and as ToplevelGenres.
        /// </summary>
        DataList<HistogramItem<GenreLite>> ToplevelGenres { get; }
        DataList<HistogramItem<int>> LossyBitRate { get; }
        DataList<HistogramItem<int>> Years { get; }
        DataList<HistogramItem<NullDate>> ImportDate { get; }
        DataList<HistogramItem<NullDate>> PlayDate { get; }
        DataList<HistogramItem<int>> Ratings { get; }
        DataList<HistogramItem<Location>> Locations { get; }
        DataList<HistogramItem<FileFormat>> FileFormat { get; }
        DataList<HistogramItem<int>> SampleRate { get; }
        DataList<HistogramItem<int>> BitsPerSample { get; }
        DataList<HistogramItem<string>> ChannelLayout { get; }

        /// <summary>
        /// Boolean facets come as count pairs, for example IsMQACount with NotIsMQACount.
        /// </summary>
        int IsMQACount { get; }
        int NotIsMQACount { get; }

        int IsPickCount { get; }
        int NotIsPickCount { get; }

        /// <summary>
        /// A single total rather than a yes/no pair.
        /// </summary>
        int FilteredTotalCount { get; }

        int IsLiveCount { get; }
        int NotIsLiveCount { get; }
        int HasLyricsCount { get; }
        int NotHasLyricsCount { get; }
        DataList<HistogramItem<int>> PlayCounts { get; }
    }
}

/*
 * Defines the by-value types that carry autocomplete and instant-search results, plus a per-task
 * timing trace. UnifiedAutocompleteSearchResults bundles a result list with an InstantSearchEvent.
 * InstantSearchEvent.ToJDictionary flattens the event and calls InstantSearchResult.ToJDictionary
 * for each result, which reads the wrapped AutocompleteResult to choose id, titles and result
 * type. SearchTrace keeps start and end times per task name in a concurrent dictionary, so
 * Start(name) must come before Finish(name). TopSearchResult and AutocompleteResult each hold one
 * of several entity kinds, and their ToString picks the first non-null kind and throws when none
 * is set.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Metadata;

#endregion

namespace Zalsabex.Broker.Api;
using System.Collections;

/// <summary>
/// Different front-ends need to assemble search results in different ways. This class provides a way
/// to tell the front-end about the various matches without having to know all the details of our server domain.
/// </summary>
[ByVal]
public sealed class UnifiedAutocompleteSearchResults
{
    public DataList<AutocompleteResult> AutocompleteResults { get; set; }
    public InstantSearchEvent InstantSearchEvent { get; set; }
    public SearchResultState SearchResultState { get; set; }
}

[ByVal]
public sealed class InstantSearchEvent
{
    /// <summary>
    /// Defaults to "control" and is written as "test_group".
    /// </summary>
    public string TestGroup { get; set; } = "control";

    public string Query { get; set; }

    public IList<string> Collections { get; set; }

    public long ResponseTimeInMs { get; set; }

    public DateTime? SeeAllResultsClickedTimestampUtc { get; set; }

    public IList<InstantSearchResult> Results { get; set; }

    public DateTime StartTimeUtc { get; set; }

    public DateTime? EnterPressedTimestampUtc { get; set; }

    public string EventResolution { get; set; }

    public SearchCloudTrace CloudTrace { get; set; }

    public SearchTrace ClientTrace { get; set; }

    public bool IsClassical { get; set; }

    /// <summary>
    /// Builds a snake_case dictionary; a null Results stays null because of the null-conditional
    /// Select. StartTimeUtc, CloudTrace and ClientTrace are not written themselves; StartTimeUtc
    /// only serves as the base for the optional timestamp offsets below.
    /// </summary>
    public JDictionary ToJDictionary()
    {
        var dictionary = new JDictionary
        {
            { "query", Query },
            { "collections", Collections },
            { "is_classical", IsClassical},
            { "response_time_in_ms", ResponseTimeInMs },
            { "results", Results?.Select(x => x.ToJDictionary()).ToArray() },
            { "event_resolution", EventResolution },
            { "test_group", TestGroup },
        };

        // Each timestamp key is added only when set, as a double millisecond offset from
        // StartTimeUtc, e.g. start 12:00:00.000 and click 12:00:01.250 gives 1250; a timestamp
        // before the start gives a negative value.
        if (SeeAllResultsClickedTimestampUtc.HasValue)
        {
            dictionary["see_all_results_clicked_time_ms"] = (SeeAllResultsClickedTimestampUtc.Value - StartTimeUtc).TotalMilliseconds;
        }

        if (EnterPressedTimestampUtc.HasValue)
        {
            dictionary["enter_pressed_time_ms"] = (EnterPressedTimestampUtc.Value - StartTimeUtc).TotalMilliseconds;
        }

        return dictionary;
    }
}

/// <summary>
/// This datastructure captures details about how long a search request takes e.g. how long it takes to make an SQL query,
/// how long it takes to build a dictionary etc. We use this to make decisions about how to optimize search latency.
/// </summary>
[ByVal]
public class SearchTrace
{
    /// <summary>
    /// Set once in the constructor; TotalElapsedInMs measures from it, independent of any per-task
    /// entries.
    /// </summary>
    private readonly DateTime traceStartTime;
    /// <summary>
    /// Maps task name to (start, end); end holds DateTime.MaxValue while the task is running. The
    /// concurrent dictionary lets several threads start and finish tasks on one trace.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<DateTime, DateTime>> startAndEndTimeByTask = new System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<DateTime, DateTime>>();

    public SearchTrace()
    {
        traceStartTime = DateTime.UtcNow;
    }

    /// <summary>
    /// Returns 0 for an unknown task; a task started but not finished reports the span up to
    /// DateTime.MaxValue, a very large number.
    /// </summary>
    public long this[string taskName]
    {
        get { return this.GetTimeSpanTotalMilliseconds(taskName); }
    }

    public long TotalElapsedInMs
    {
        get
        {
            // The cast truncates fractional milliseconds, so 12.9 ms reads as 12.
            var delta = DateTime.UtcNow - traceStartTime;
            return (long)delta.TotalMilliseconds;
        }
    }

    private long GetTimeSpanTotalMilliseconds(string taskName)
    {
        if (!startAndEndTimeByTask.TryGetValue(taskName, out var startAndEndTime))
        {
            return 0;   // task not found
        }

        var delta = startAndEndTime.Item2 - startAndEndTime.Item1;
        return (long)delta.TotalMilliseconds;
    }

    /// <summary>
    /// Static factory whose clock starts now; it shares its name with the instance Start(taskName),
    /// which times one task inside an existing trace.
    /// </summary>
    public static SearchTrace Start()
    {
        return new SearchTrace();
    }

    /// <summary>
    /// Overwrites any earlier entry with the same name, so starting a task twice restarts its timer
    /// and drops the old end time.
    /// </summary>
    public void Start(string taskName)
    {
        startAndEndTimeByTask[taskName] = Tuple.Create(DateTime.UtcNow, DateTime.MaxValue);
    }

    /// <summary>
    /// Keeps the recorded start and stamps the end with now; a second Finish moves the end later.
    /// Without a prior Start it only logs a warning and records nothing.
    /// </summary>
    public void Finish(string taskName)
    {
        if (!startAndEndTimeByTask.TryGetValue(taskName, out var startAndEndTime))
        {
            Base.Log.WriteWarning($"[search] task '{taskName}' trace finish requested without a start time");
            return;
        }

        startAndEndTimeByTask[taskName] = Tuple.Create(startAndEndTime.Item1, DateTime.UtcNow);
    }

    /// <summary>
    /// One entry per task name, valued by the same duration logic as the indexer.
    /// </summary>
    public JDictionary ToJDictionary()
    {
        var dictionary = new JDictionary();
        foreach (var kv in startAndEndTimeByTask)
        {
            dictionary[kv.Key] = GetTimeSpanTotalMilliseconds(kv.Key);
        }

        return dictionary;
    }
}

[ByVal]
public sealed class InstantSearchResult
{
    /// <summary>
    /// Truncated to a whole long when written as "user_click_time_ms".
    /// </summary>
    public double? UserClickTimeInMs { get; set; }

    public int Position { get; set; }

    public IList<string> Queries { get; set; }

    public AutocompleteResult AutocompleteResult { get; set; }

    /// <summary>
    /// Dereferences AutocompleteResult for "is_local", so it must be non-null. Kinds are checked in
    /// a fixed order and each non-null one overwrites "id", "primary_title" and "result_type", so
    /// the last set kind wins. "secondary_title" comes only from Album, Track or Work and is never
    /// cleared by a later kind.
    /// </summary>
    public JDictionary ToJDictionary()
    {
        var dictionary = new JDictionary
        {
            { "index", this.Position },
            { "is_local", this.AutocompleteResult.IsLocal },
            { "queries", this.Queries }
        };

        if (this.UserClickTimeInMs != null)
        {
            dictionary["user_click_time_ms"] = ((long)this.UserClickTimeInMs.Value);
        }

        if (this.AutocompleteResult.Album != null)
        {
            dictionary["id"] = this.AutocompleteResult.PublicId;
            dictionary["primary_title"] = this.AutocompleteResult.Album.Title;
            dictionary["secondary_title"] = this.AutocompleteResult.Album.PerformedBy;
            dictionary["result_type"] = "ALBUM";
        }

        if (this.AutocompleteResult.Genre != null)
        {
            // Genre uses its name as id; Playlist and Tag below use their numeric ids as strings,
            // while the other kinds use PublicId.
            dictionary["id"] = this.AutocompleteResult.Genre.Name;
            dictionary["primary_title"] = this.AutocompleteResult.Genre.Name;
            dictionary["result_type"] = "GENRE";
        }

        if (this.AutocompleteResult.Performer != null)
        {
            dictionary["id"] = this.AutocompleteResult.PublicId;
            dictionary["primary_title"] = this.AutocompleteResult.Performer.Name;
            dictionary["result_type"] = "PERFORMER";
        }

        if (this.AutocompleteResult.Playlist != null)
        {
            dictionary["id"] = this.AutocompleteResult.Playlist.PlaylistId.ToString();
            dictionary["primary_title"] = this.AutocompleteResult.Playlist.Name;
            dictionary["result_type"] = "PLAYLIST";
        }

        if (this.AutocompleteResult.Tag != null)
        {
            dictionary["id"] = this.AutocompleteResult.Tag.TagId.ToString();
            dictionary["primary_title"] = this.AutocompleteResult.Tag.Name;
            dictionary["result_type"] = "TAG";
        }

        if (this.AutocompleteResult.Track != null)
        {
            dictionary["id"] = this.AutocompleteResult.PublicId;
            dictionary["primary_title"] = this.AutocompleteResult.Track.Title;
            // Reads the performer through Track.Album, so a track without an album fails here.
            dictionary["secondary_title"] = this.AutocompleteResult.Track.Album.PerformedBy;
            dictionary["result_type"] = "TRACK";
        }

        if (this.AutocompleteResult.Work != null)
        {
            dictionary["id"] = this.AutocompleteResult.PublicId;
            dictionary["primary_title"] = this.AutocompleteResult.Work.Title;
            // First composer's name, or null when Composers is empty.
            dictionary["secondary_title"] = this.AutocompleteResult.Work.Composers.FirstOrDefault()?.Name;
            dictionary["result_type"] = "WORK";
        }

        return dictionary;
    }
}

[ByVal]
public class TopSearchResult
{
    public string PublicId { get; set; }

    public double Score { get; set; }

    public double Popularity { get; set; }

    /// <summary>
    /// Chooses LocalScore when IsLocal, else StreamingScore, with 0 when the chosen one is null;
    /// e.g. IsLocal true, LocalScore null, StreamingScore 0.8 gives 0.
    /// </summary>
    public double BaseScore => this.IsLocal ? this.LocalScore ?? 0 : this.StreamingScore ?? 0;

    public double? LocalScore { get; set; }

    public double? StreamingScore { get; set; }

    public bool IsLocal { get; set; }

    public PerformerLite Artist { get; set; }

    public AlbumLite Album { get; set; }

    public TrackLite Track { get; set; }

    public WorkLite Work { get; set; }

    public Tag Tag { get; set; }

    public Playlist Playlist { get; set; }

    public BrowserGenre Genre { get; set; }


    /// <summary>
    /// The Library* properties are separate from the main entity slots and are not consulted by
    /// ToString.
    /// </summary>
    public PerformerLite LibraryArtist { get; set; }

    public AlbumLite LibraryAlbum { get; set; }

    public TrackLite LibraryTrack { get; set; }

    public WorkLite LibraryWork { get; set; }

    /// <summary>
    /// Checks Artist, Album, Track, Work, Tag, Playlist, Genre in that order; the first non-null
    /// wins, and with none set it throws InvalidOperationException.
    /// </summary>
    public override string ToString()
    {
        if (this.Artist != null)
        {
            return $"{this.ScoreString} [Artist {this.Artist} Pop={this.Artist.PerformerPopularity} CPop={this.Artist.ComposerPopularity} IsLocal={this.IsLocal}]";
        }

        if (this.Album != null)
        {
            return $"{this.ScoreString} [Album {this.Album} Pop={this.Album.Popularity} IsLocal={this.IsLocal}]";
        }

        if (this.Track != null)
        {
            return $"{this.ScoreString} [Track {this.Track} Pop={this.Track.Popularity} IsLocal={this.IsLocal}]";
        }

        if (this.Work != null)
        {
            return $"{this.ScoreString} [Work {this.Work} Pop={this.Work.Popularity} IsLocal={this.IsLocal}]";
        }

        if (Tag != null)
        {
            return $"{this.ScoreString} [Tag {this.Tag} IsLocal={this.IsLocal}]";
        }

        if (Playlist != null)
        {
            return $"{this.ScoreString} [Playlist {this.Playlist} IsLocal={this.IsLocal}]";
        }

        if (this.Genre != null)
        {
            return $"{this.ScoreString} [Genre {this.Genre} IsLocal={this.IsLocal}]";
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Three-decimal formatting; a null LocalScore or StreamingScore prints as an empty value.
    /// </summary>
    private string ScoreString => $"[s={this.Score:0.000} localScore={this.LocalScore:0.000} streamingScore={this.StreamingScore:0.000} pop={this.Popularity:0.000}]";
}

[ByVal]
public class AutocompleteResult
{
    public string PublicId { get; set; }

    public double Score { get; set; }

    public double Popularity { get; set; }

    public bool IsLocal { get; set; }

    public IList<string> Queries { get; set; }

    public PerformerLite Performer { get; set; }

    public AlbumLite Album { get; set; }

    public TrackLite Track { get; set; }

    public WorkLite Work { get; set; }

    public Tag Tag { get; set; }

    public Playlist Playlist { get; set; }

    public BrowserGenre Genre { get; set; }

    /// <summary>
    /// Same first-match order as TopSearchResult.ToString, starting with Performer, and it throws
    /// when no kind is set.
    /// </summary>
    public override string ToString()
    {
        if (this.Performer != null)
        {
            return $"{this.ScoreString} [Performer {this.Performer} Pop={this.Performer.PerformerPopularity} CPop={this.Performer.ComposerPopularity} IsLocal={this.IsLocal}]";
        }

        if (this.Album != null)
        {
            return $"{this.ScoreString} [Album {this.Album} Pop={this.Album.Popularity} IsLocal={this.IsLocal}]";
        }

        if (this.Track != null)
        {
            return $"{this.ScoreString} [Track {this.Track} Pop={this.Track.Popularity} IsLocal={this.IsLocal}]";
        }

        if (this.Work != null)
        {
            return $"{this.ScoreString} [Work {this.Work} Pop={this.Work.Popularity} IsLocal={this.IsLocal}]";
        }

        if (Tag != null)
        {
            return $"{this.ScoreString} [Tag {this.Tag} IsLocal={this.IsLocal}]";
        }

        if (Playlist != null)
        {
            return $"{this.ScoreString} [Playlist {this.Playlist} IsLocal={this.IsLocal}]";
        }

        if (Genre != null)
        {
            return $"{this.ScoreString} [Genre {this.Genre} IsLocal={this.IsLocal}]";
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Shows only Score and Popularity, since this type has no local or streaming scores.
    /// </summary>
    private string ScoreString => $"[s={this.Score:0.000} pop={this.Popularity:0.000}]";
}

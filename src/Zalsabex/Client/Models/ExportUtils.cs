/*
 * Export support code: ExportUtils turns library tracks into file tags, hashes tag sets, builds
 * safe and unique file paths, and spots file names that carry a disc number. ExportGroup holds one
 * export job's items, tracks and playlists in a single list, and keeps separate total, completed
 * and failed counters for each kind, raising Changed on each update. Spin creates the root and a
 * hidden temp directory, then awaits each unfinished item's own Spin in list order and folds the
 * result into the counters and the group Status. Pause and broker removal cancel the current
 * token; when the same broker returns, HandleBrokerAdded reloads playlist contents and track info,
 * then sets the group back to Pending.
 */
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using Zalsabex.Logging;
using Zalsabex.Media;
using Eldelin;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zalsabex.Storage;
using System.IO;
using System;
using Status = Base.Status;

#nullable enable

namespace Zalsabex.Client.Models
{
    public static class ExportUtils
    {
        /// <summary>
        /// Shared debug logger for export, switched on or off by the named Bits gate.
        /// </summary>
        public static Logger Log = new Logger(null, "exportdebug", Bits.Gate("zalsabex.client.export.debug"), new string[] { "export", "client" });

        /// <summary>
        /// Kept as a static array so FileNameHasMediaNumber does not allocate a separator array on
        /// every call.
        /// </summary>
        static readonly char[] _dash = new char[] { '-' };

        /// <summary>
        /// Create a hash of tags that incorporates the key and each value but NOT the order they are added
        /// to the dictionary (since order of values does not matter).
        /// </summary>
        /// <param name="tags">The tags</param>
        public static SHA1Hash HashTags(Zalsabex.Media.Tags tags)
        {
            // Keys are sorted and so are each key's values, so insertion order does not change the
            // hash; e.g. {b:[y,x], a:[z]} hashes the string "azbxy".
            var sb = new StringBuilder();
            var keys = tags.Keys.ToList();
            keys = keys.OrderBy(s => s).ToList(); // sort the strings just for consistency

            foreach (string key in keys)
            {
                sb.Append(key);
                IEnumerable<string> vals = tags[key];
                vals = vals.OrderBy(s => s);
                foreach (string val in vals)
                {
                    sb.Append(val);
                }
            }

            // The hash is taken over the joined keys and values as one string, with nothing placed
            // between them.
            return SHA1Hash.Compute(sb.ToString());
        }

        /// <summary>
        /// Builds MusicTags from a track, its album and, when present, the performed work.
        /// </summary>
        public static MusicTags MakeTags(TrackLite track)
        {
            // for the UserTags value, we need to have the contrib of a bunch of different tags
            var tagannotations = new System.Collections.Generic.HashSet<string>();
            // A HashSet drops a tag name that appears on more than one of the track, album and
            // work.
            foreach (TagLite tag in track.Tags)
            {
                tagannotations.Add(tag.Name);
            }
            foreach (TagLite tag in track.Album.Tags)
            {
                tagannotations.Add(tag.Name);
            }
            // Tracks without a performance contribute no work tags.
            if (track.Performance != null)
            {
                foreach (TagLite tag in track.Performance.Work.Tags)
                {
                    tagannotations.Add(tag.Name);
                }
            }

            // make the artists from the track credits: the primary, supporting and featured performers
            string performedBy = track.Album.PerformedBy; // perfomed by is the album artist
            // Joins, in credit order, the names of MainPerformer, Performer and Ensemble credits;
            // e.g. two performers give "A, B".
            string artist = String.Join(", ", from c in track.Credits where (c.Type == CreditType.MainPerformer || c.Type == CreditType.Performer || c.Type == CreditType.Ensemble) select c.Performer.Name);
            // With no matching credits, the artist falls back to the album's PerformedBy, which is
            // also used as AlbumArtist.
            if (string.IsNullOrWhiteSpace(artist))
            {
                artist = performedBy;
            }
            var tags = new MusicTags();
            tags.Artist = artist;
            tags.AlbumArtist = performedBy;
            tags.Album = track.Album != null ? track.Album.Title : null;
            tags.Title = track.Title;
            tags.IsMusic = true;

            tags.MediaNumber = track.MediaNumber;
            tags.TrackNumber = track.TrackNumber;
            tags.UserTags = tagannotations.ToArray();
            if (track.Album != null && track.Album.ReleaseDate != null)
            {
                // The release date passes to NullDateValue as its binary form cast to ulong; with
                // no album or date, ReleaseDate stays unset.
                tags.ReleaseDate = NullDateValue.FromBinary((ulong)track.Album.ReleaseDate.ToBinary());
            }
            return tags;
        }

       /// <summary>
       /// Make a unique temporary directory name in the computer's temp folder
       /// </summary>
       public static string GetTempPath()
       {
           var temppath = Path.GetTempPath();
           // A new Guid per call gives a fresh name; nothing is created here, and Spin creates the
           // directory and marks it hidden.
           return Path.Combine(temppath, ".roonexportdata-" + Guid.NewGuid());
       }

        /// <summary>
        /// Sanitize a path component (artist, album, or track title) by replacing forbidden characters
        /// with underscores.
        /// <param name="totry">String to sanitize</param>
        /// </summary>
        public static string CleanPathComponent(string totry)
        {
            // Every character not in the allowed set becomes '_', so the length is unchanged
            // before truncation; e.g. "AC/DC: Live" becomes "AC_DC_ Live".
            var sb = new StringBuilder();
            foreach (char c in totry)
            {
                if (Char.IsLetterOrDigit(c) || c == '(' || c == ')' || c == '[' || c == ']' || c == '{' || c == '}' || c == '_' || c == ',' || c == ' ' || c == '-' || c == '.' || c == '&' || c == '\'')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('_');
                }
            }

            // Cuts to at most 70 characters, then trims whitespace; the trim runs after the cut,
            // so the result can be shorter than 70.
            string fixedpath = sb.ToString(0, Math.Min(sb.Length, 70)).Trim();

            // strip leading and trailing '.' (trailing ones are invalid on windows)
            return fixedpath.Trim('.');
        }

        /// <summary>
        /// Returns path if it is free under rootdir, otherwise the first free "path (2)", "path
        /// (3)" and so on; any other failure from Exists ends the search with that error.
        /// </summary>
        public static async Task<Result<string>> MakePathUnique(IFileSystemService fs, IFileSystemDir rootdir, string path, CancellationToken cancelToken)
        {
            int attempt = 2;
            string candpath = path;
            do
            {
                Result<FileSystemEntryType> exp = await fs.Exists(rootdir, candpath, cancelToken);
                // NotFound is tested before IsFailure, so that status always yields the candidate
                // rather than an error.
                if (exp.Status == Status.NotFound) return candpath;
                if (exp.IsFailure) return new Result<string>(exp);

                // Numbering always builds on the original path, so attempts give "x (2)", "x (3)",
                // never "x (2) (3)".
                candpath = path + " (" + attempt + ")";
                ++attempt;
            } while (true);
        }

        /// <summary>
        /// True when the text before the first space is two integers joined by one dash, e.g. "1-03
        /// Song.flac"; "03 Song.flac" and names without a space give false.
        /// </summary>
        public static bool FileNameHasMediaNumber(string filename)
        {
            string name = Base.IO.LongPath.GetFileName(filename);
            int spaceindex = name.IndexOf(' ');
            if (spaceindex == -1) return false;

            string[] parts = name.Substring(0, spaceindex).Split(_dash);
            if (parts.Length != 2) return false;

            int num;
            // num is only a scratch target; both parts just have to parse as Int32.
            return Int32.TryParse(parts[0], out num) && Int32.TryParse(parts[1], out num);
        }

    }

    /// <summary>
    /// State and driver of one export job; item work is awaited in sequence from Spin, and changes
    /// are reported through Changed.
    /// </summary>
    public class ExportGroup
    {
        /// <summary>
        /// Broker the job belongs to; HandleBrokerAdded only acts on a broker with this id.
        /// </summary>
        public readonly Guid BrokerId;
        public bool CleanUp { get; private set; }

        public FileSystemEntry Location { get; private set; }
        public DateTime Started { get; private set; }
        public DateTime? Ended { get; private set; }

        /// <summary>
        /// Track totals grow in AddItems; completed and failed counts change only in Spin.
        /// </summary>
        int _track_count;
        int _completed_track_count;
        int _failed_track_count;

        /// <summary>
        /// Replaced at the start of each Spin, so a Pause or broker removal cancels only the run
        /// that was going at the time.
        /// </summary>
        CancellationTokenSource _canceler = new CancellationTokenSource();

        readonly List<ExportItem> _items = new List<ExportItem>();
        /// <summary>
        /// Plain strings: Base.Status values plus "Paused", "InProgress", "BrokerMissing",
        /// "TempFailed" and "Failed".
        /// </summary>
        string _status = Base.Status.Pending;

        int _playlist_count;
        int _completed_playlist_count;
        int _failed_playlist_count;

        public event Action<ExportGroup> Changed;

        public ExportGroup(FileSystemEntry location, bool cleanup, Guid brokerid)
        {
            this.Location = location;
            this.CleanUp = cleanup;
            this.BrokerId = brokerid;
            Started = DateTime.Now;
        }

        void OnChanged()
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var ch = Changed;
            if (ch != null)
            {
                ch(this);
            }
        }

        public int TrackCount
        {
            get { return _track_count; }
        }

        public int CompletedTrackCount
        {
            get { return _completed_track_count; }
        }

        public int FailedTrackCount
        {
            get { return _failed_track_count; }
        }

        public int PlaylistCount
        {
            get { return _playlist_count; }
        }

        public int CompletedPlaylistCount
        {
            get { return _completed_playlist_count; }
        }

        public int FailedPlaylistCount
        {
            get { return _failed_playlist_count; }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // Pending and Paused mean the job can still run, so Ended is cleared; any other
                // status stamps the current time as the end.
                if (_status == Base.Status.Pending || _status == "Paused")
                {
                    Ended = null;
                }
                else
                {
                    Ended = DateTime.Now;
                }
                OnChanged();
            }
        }

        public void AddItems(System.Collections.Generic.IEnumerable<ExportTrack> items)
        {
            int oldcount = _items.Count;
            _items.AddRange(items);
            // The total grows by the change in list size, so the sequence is enumerated only once,
            // by AddRange.
            _track_count += _items.Count - oldcount;
            OnChanged();
        }

        public void AddItems(IEnumerable<ExportPlaylist> items)
        {
            int oldcount = _items.Count;
            _items.AddRange(items);
            // Same as the track overload, but the added count goes to the playlist total.
            _playlist_count += _items.Count - oldcount;
            OnChanged();
        }

        /// <summary>
        /// Sets the status before cancelling, so HandleBrokerAdded can later tell that this group
        /// stopped because its broker vanished.
        /// </summary>
        public void HandleBrokerRemoved()
        {
            Status = "BrokerMissing";
            _canceler.Cancel();
        }

        /// <summary>
        /// Runs only for this group's broker after a removal; rebuilds playlists and tracks from
        /// fresh library data, then sets Pending so Spin can run again.
        /// </summary>
        public async void HandleBrokerAdded(Guid newBrokerId)
        {
            if (newBrokerId != BrokerId) return; // not this broker...
            if (Status != "BrokerMissing") return; // if we ourselves didn't cause it to be missing, bail...

            // need to re-init tracks/playlist
            IEnumerable<ExportTrack> tracks = _items.OfType<ExportTrack>().ToList();
            IEnumerable<ExportPlaylist> playlists = _items.OfType<ExportPlaylist>().ToList();
            // Removes playlists.Count() entries starting at index tracks.Count(), that is, the
            // entries after the tracks when tracks come first in the list.
            _items.RemoveRange(tracks.Count(), playlists.Count());
            _playlist_count -= playlists.Count();

            var tracksById = tracks.ToDictionary(t => t.TrackId);
            var playlistsById = playlists.ToDictionary(p => p.PlaylistId);
            // Starts with the known track ids; playlist contents add their track ids below, and
            // the HashSet drops repeats.
            var trackids = new HashSet<long>(tracksById.Keys);

            // need to get playlists, in order to get tracks for playlists
            var plTracksById = new Dictionary<Sooid, List<long>>();
            // Starts at 1 so the task cannot complete while callbacks are still being registered;
            // the decrement after the loop releases that extra count.
            int counter = 1;
            var pltcs = new TaskCompletionSource<bool>();

            foreach (Playlist pl in RootBase.Instance.Broker.Library.Playlists.AllPlaylists)
            {
                // only handle existing export playlists
                ExportPlaylist expLp;
                if (playlistsById.TryGetValue(pl.PlaylistId, out expLp))
                {
                    ++counter;
                    pl.GetItems(resplitems =>
                    {
                        if (resplitems.IsSuccess)
                        {
                            lock (plTracksById)
                            {
                                plTracksById[expLp.PlaylistId] = resplitems.Value.Select(pli => pli.Track.TrackId).ToList();
                            }
                            foreach (PlaylistItem pli in resplitems.Value)
                            {
                                trackids.Add(pli.Track.TrackId);
                            }
                        }
                        // The last callback to finish, or the decrement after the loop when no
                        // playlist matched, completes pltcs.
                        if (--counter == 0)
                        {
                            pltcs.SetResult(true);
                        }
                    });
                }
            }
            if (--counter == 0)
            {
                pltcs.SetResult(true);
            }
            await pltcs.Task;

            // now get the track info
            var trackstcs = new TaskCompletionSource<bool>();
            // try to find the found tracks so we don't add duplicates
            var addedTracks = new List<ExportTrack>();
            // One request fetches export info for all collected ids; on failure nothing is
            // updated, but the wait still ends.
            RootBase.Instance.Broker.Library.GetTrackExportInfo(trackids.ToArray(),
                respinfo =>
                {
                    if (respinfo.IsSuccess)
                    {
                        foreach (TrackExportInfo trackinfo in respinfo.Value)
                        {
                            ExportTrack track;
                            // Tracks already in the group are re-initialised in place; ids found
                            // only through playlists become new ExportTrack items.
                            if (tracksById.TryGetValue(trackinfo.Track.TrackId, out track))
                            {
                                track.Init(BrokerId, trackinfo);
                            }
                            else
                            {
                                track = new ExportTrack(this, BrokerId, trackinfo);
                                tracksById[trackinfo.Track.TrackId] = track;
                                addedTracks.Add(track);
                            }
                        }
                    }
                    trackstcs.SetResult(true);
                });
            await trackstcs.Task;

            // Only newly created tracks are appended; existing ones were updated in place and are
            // still in the list.
            AddItems(addedTracks);

            foreach (KeyValuePair<Sooid, ExportPlaylist> kv in playlistsById)
            {
                List<long> tracks2;
                if (plTracksById.TryGetValue(kv.Key, out tracks2))
                {
                    // Rebuilds each playlist's track list in playlist order, skipping ids for
                    // which no export track exists.
                    kv.Value.Tracks = tracks2.Where(id => tracksById.ContainsKey(id)).Select(id => tracksById[id]).ToList();
                }
            }
            // Playlists go back after the tracks, and the earlier subtraction keeps PlaylistCount
            // from counting them twice.
            AddItems(playlistsById.Values);

            Status = Base.Status.Pending;
        }

        /// <summary>
        /// Marks the group Paused, which clears Ended, then cancels the running Spin's token.
        /// </summary>
        public void Pause()
        {
            Status = "Paused";
            _canceler.Cancel();
        }

        // spin until all done or failure
        public async Task Spin()
        {
            Status = "InProgress";
            // A new source for each run; the token earlier Pause or broker-removal calls cancelled
            // is not reused.
            _canceler = new CancellationTokenSource();

            Tuple<Zalsabex.FileSystem.IFileSystemProvider, Zalsabex.FileSystem.IFileSystemDir, string> localfs;
            {
                // The location must implement IHackAttachedFSEntry; the tuple gives the file
                // system provider, the root directory and a string.
                var hack = (IHackAttachedFSEntry)Location;

                localfs = hack.GetAttachedFSPath();
            }

            if (localfs == null)
            {
                Status = Base.Status.NotAvailable;
                Base.Log.WriteError("[export] FS Entry returned null for {0}", (object)Location.DisplayPath);
                return;
            }

            // The service lasts only for this run and is disposed when the using block ends.
            using (IFileSystemService fs = localfs.Item1.Use("export"))
            {
                CancellationToken cancelToken = _canceler.Token;

                var rmkdir = await fs.MkDir(localfs.Item2, cancelToken);
                if (rmkdir.IsFailure)
                {
                    Status = Base.Status.NotAvailable;
                    Base.Log.WriteError("[export] failed to create root directory {0}: {1}", new object[] { localfs.Item2, rmkdir });
                    return;
                }

                // get all the directories/contents of the directories we need to care about
                var contents = new ExportDirectoryContents();
                // The contents of the relevant directories are loaded once here and passed to
                // every item's Spin.
                await contents.Init(fs, rmkdir.Value, cancelToken);

                var tempDir = ExportUtils.GetTempPath();

                try
                {
                    try
                    {
                        // Directory creation runs on the thread pool; cancellation checks between
                        // steps let a Pause abort it.
                        await Task.Run(() =>
                        {
                            var dir = Directory.CreateDirectory(tempDir);
                            cancelToken.ThrowIfCancellationRequested();
                            dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                            cancelToken.ThrowIfCancellationRequested();
                        }, cancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown, not reported as TempFailed, so a paused group
                        // keeps its Paused status.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Status = "TempFailed";
                        Base.Log.WriteError("[export] failed to create temp directory {0}: {1}", new object[] { tempDir, ex });
                        return;
                    }

                    // walk the items, or get them to try again...
                    for (int i = 0; i < _items.Count; ++i)
                    {
                        ExportItem item = _items[i];
                        if (item.Status != Base.Status.Success)
                        {
                            // remove from fails, if coming back to try again
                            if (item.Status != Base.Status.Pending && item.Status != "InProgress")
                            {
                                // An item that failed before is being retried, so it leaves the
                                // failed count first; the result of this attempt re-counts it.
                                if (item is ExportTrack)
                                {
                                    --_failed_track_count;
                                }
                                else if (item is ExportPlaylist)
                                {
                                    --_failed_playlist_count;
                                }
                                OnChanged();
                            }

                            // try to spin the item, handle possible exceptions
                            try
                            {
                                // Items run strictly one after another, and all share the service,
                                // root directory, temp directory and token.
                                await item.Spin(contents, fs, rmkdir.Value, tempDir, cancelToken);
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                Base.Log.WriteException("[export] while processing item, we had an unexpected exception", ex);
                                // Other exceptions fail only this item, so the loop goes on with
                                // the next one.
                                item.Status = Base.Status.UnexpectedError;
                            }

                            // did it succeed after the spin?
                            if (item.Status == Base.Status.Success)
                            {
                                // Successful items are counted as completed; items still Pending
                                // or InProgress after their Spin are counted as neither.
                                if (item is ExportTrack)
                                {
                                    ++_completed_track_count;
                                }
                                else if (item is ExportPlaylist)
                                {
                                    ++_completed_playlist_count;
                                }
                                OnChanged();
                            }
                            else if (item.Status != Base.Status.Pending && item.Status != "InProgress")
                            {
                                if (item is ExportTrack)
                                {
                                    ++_failed_track_count;
                                }
                                else if (item is ExportPlaylist)
                                {
                                    ++_failed_playlist_count;
                                }
                                OnChanged();
                            }
                        }
                    }

                    // Success needs zero failures of either kind; otherwise the status reports the
                    // first of QuotaExceeded, NotFound or Unauthorized found among the items, else
                    // "Failed".
                    if (_failed_track_count + _failed_playlist_count == 0)
                    {
                        Status = Base.Status.Success;
                    }
                    else
                    {
                        // find if any of the failed items are quota problems, prioritize errors returned
                        // after the multiple items have gone through
                        if (_items.Any(x => x.Status == Base.Status.QuotaExceeded))
                        {
                            Status = Base.Status.QuotaExceeded;
                        }
                        else if (_items.Any(x => x.Status == Base.Status.NotFound))
                        {
                            Status = Base.Status.NotFound;
                        }
                        else if (_items.Any(x => x.Status == Base.Status.Unauthorized))
                        {
                            Status = Base.Status.Unauthorized;
                        }
                        else
                        {
                            Status = "Failed";
                        }
                    }
                }
                finally
                {
                    // The finally runs even after TempFailed; deletion runs in the background and
                    // errors are swallowed, so cleanup never blocks or fails the run.
                    Task.Run(() =>
                    {
                        try
                        {
                            Directory.Delete(tempDir, true);
                        }
                        catch { }
                    }).Forget();
                }
            }
        }
    }

    /// <summary>
    /// Base for the units of work an ExportGroup runs; each keeps a reference to its owning group.
    /// </summary>
    public abstract class ExportItem
    {
        public ExportGroup Group { get; private set; }

        /// <summary>
        /// ExportGroup.Spin reads this after each run: Success counts as completed, Pending or
        /// "InProgress" counts as neither, and anything else counts as failed.
        /// </summary>
        public abstract string Status { get; set; }

        /// <summary>
        /// Receives the group's shared directory listing, file service, root directory, temp path
        /// and token; exceptions other than cancellation set the item to UnexpectedError.
        /// </summary>
        public abstract Task Spin(ExportDirectoryContents contents, IFileSystemService fs, IFileSystemDir rootdir, string tempDir, CancellationToken cancelToken);

        protected ExportItem(ExportGroup group)
        {
            Group = group;
        }
    }
}

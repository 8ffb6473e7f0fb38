/*
 * Turns tracks and playlists queued for export into files under an export root directory, each
 * item reporting progress through a Status string and a Changed event. For a track, Spin works out
 * a relative output path, copies the source audio into a temp file, rewrites its tags and cover
 * art, records it in the export journal held by ExportDirectoryContents, and then puts it under
 * the root. ExportDirectoryContents is shared state across the run: it caches album directories,
 * remembers the tag hash and path of each exported track, and lets Spin skip tracks that are
 * already up to date. A playlist reads OutputPath from each of its tracks, so it is only correct
 * after those tracks have been spun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using Base.IO;
using QuameRio;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using System.Threading;
using ImageFormat = Meltelio.ImageFormat;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One exported track: where its source lives, the tags and cover image to write, and the
    /// relative path it ends up at under the export root.
    /// </summary>
    public class ExportTrack : ExportItem
    {
        public Sooid MediaId { get; private set; }
        public long TrackId { get; private set; }
        public TrackExportInfo ExportInfo { get; private set; }
        public bool IsRemote { get; private set; }
        public string BrokerPath { get; private set; }
        public MusicTags Tags { get; private set; }
        public ImageSpec Image { get; private set; }
        public string OutputPath { get; private set; }

        /// <summary>
        /// Starts as Pending; every assignment goes through the setter, so listeners see each
        /// change.
        /// </summary>
        private string _status = Base.Status.Pending;
        public override string Status { get { return _status; }
            set {
                _status = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Raised on every Status assignment, including repeated values, with the track as the
        /// argument.
        /// </summary>
        public event Action<ExportItem> Changed;
        private void OnChanged()
        {
            if (Changed != null) {
                Changed(this);
            }
        }

        /// <summary>
        /// MediaId and TrackId come from the export info and are fixed here; Init then fills in
        /// everything else.
        /// </summary>
        public ExportTrack(ExportGroup group, Guid brokerid, TrackExportInfo exportinfo) : base(group)
        {
            MediaId = exportinfo.TrackId;
            TrackId = exportinfo.Track.TrackId;
            Init(brokerid, exportinfo);
        }

        /// <summary>
        /// Init can be called again with new info; it replaces ExportInfo, Tags, Image and the
        /// source location, but not MediaId or TrackId.
        /// </summary>
        public void Init(Guid brokerid, TrackExportInfo exportinfo)
        {
            // When the broker id matches no known remote broker, rb is null and the track is read
            // from a local file path instead of over HTTP.
            var rb = RootBase.Instance.LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(b => b.BrokerId == brokerid);

            ExportInfo = exportinfo;
            // Tags is never left null: without file tags an empty MusicTags is built.
            Tags = exportinfo.FileTags != null ? new MusicTags(exportinfo.FileTags, null) : new MusicTags(null);
            Image = exportinfo.Track.Album.Image != null ? RootBase.Instance.ImageHelper.GetImageSpec(exportinfo.Track.Album.Image) : null;

            IsRemote = rb != null;
            // A remote source is BaseUrl and HttpPath joined as plain strings, with no separator
            // added, so BaseUrl must already end correctly.
            BrokerPath = IsRemote ? rb.BaseUrl+exportinfo.HttpPath : exportinfo.FilePath;
        }

        /// <summary>
        /// Returns a path relative to rootdir shaped like "Artist/Album (Version)/2-05
        /// Title.mqa.flac", reserving the album directory in contents the first time it is seen.
        /// </summary>
        private async Task<Result<string>> _ComputeOutputPath(ExportDirectoryContents contents, IFileSystemService fs, IFileSystemDir rootdir, CancellationToken cancelToken)
        {
            // Source Structure => Album Artist/Album/Media Number-Track Number Track
            // If Media Number is 0, use Track Number.
            // If album version is specified, use "Album (Version)/"

            var artistcomp = ExportUtils.CleanPathComponent(Tags.AlbumArtist ?? Tags.Artist ?? "Unknown Artist");
            // Each component is cleaned on its own, so a slash inside a tag value cannot add an
            // extra directory level.
            var albumcomp = ExportUtils.CleanPathComponent(Tags.Album ?? "Unknown Album");
            var versioncomp = String.IsNullOrEmpty(ExportInfo.Track.Album.Version) ? "" : " (" + ExportUtils.CleanPathComponent(ExportInfo.Track.Album.Version) + ")";
            var trackname = ExportUtils.CleanPathComponent(Tags.Title ?? "Unknown Title");
            // Missing track or media numbers become 0; a media number of 0 drops the "media-"
            // prefix below.
            var tracknum = Tags.TrackNumber.GetValueOrDefault();
            var medianum = Tags.MediaNumber.GetValueOrDefault();

            var newdir = artistcomp + "/" + albumcomp + versioncomp;
            string cachedir;
            string aldir;
            // A cached directory is reused only if it begins with the freshly computed
            // "artist/album (version)" prefix, so after a retag the album gets a new unique
            // directory and the cache is overwritten.
            if (!contents.LookupAlbumDirectory(ExportInfo.Track.Album.AlbumId, out cachedir) || !cachedir.StartsWith(newdir, StringComparison.Ordinal))
            {
                var albumres = await ExportUtils.MakePathUnique(fs, rootdir, newdir, cancelToken);
                if (albumres.IsFailure)
                {
                    return albumres;
                }

                aldir = albumres.Value;
                contents.AddAlbum(ExportInfo.Track.Album.AlbumId, aldir);
            }
            else
            {
                aldir = cachedir;
            }

            ExportUtils.Log.WriteTrace("[export] compute output path, newdir: {0}, cachedir: {1}", newdir, cachedir);

            string inpart;
            // With media 2 and track 5 titled "Song" this gives "2-05 Song"; with media 0 it gives
            // "05 Song". D2 pads only up to two digits, so track 123 stays "123".
            if (medianum > 0)
            {
                inpart = String.Format("{0}-{1:D2} {2}", medianum, tracknum, trackname);
            }
            else
            {
                inpart = String.Format("{0:D2} {1}", tracknum, trackname);
            }

            if (ExportInfo.MQAOriginalSampleRate != null)
            {
                // If the track is MQA, add .mqa in front of the file extension.
                inpart += ".mqa";
            }

            // The extension is taken from the source path, so the exported file keeps the source
            // container. FormC normalisation makes the path compare equal to the journal entry,
            // which is stored from the same string.
            string outpath = (aldir + "/" + inpart + LongPath.GetExtension(BrokerPath)).Normalize(NormalizationForm.FormC);
            return outpath;
        }

        /// <summary>
        /// Runs one track export end to end; every failure sets Status and returns without
        /// throwing, except cancellation, which is rethrown. Status ends at Success only on the
        /// up-to-date skip or after the file is written.
        /// </summary>
        public override async Task Spin(ExportDirectoryContents contents, IFileSystemService fs, IFileSystemDir rootdir, string tempDir, CancellationToken cancelToken)
        {
            // Setting Status here raises Changed so listeners see the track start before any slow
            // work.
            Status = "InProgress";

            Result<string> opathres = await _ComputeOutputPath(contents, fs, rootdir, cancelToken);
            if (opathres.IsFailure)
            {
                Status = Base.Status.NotAvailable;
                return;
            }

            // OutputPath is set before any copying, so a playlist can read it even when the copy
            // later fails.
            OutputPath = opathres.Value;

            // 1. Fetch the file from the broker.
            string tmpPath = Path.Combine(tempDir, Guid.NewGuid().ToString() + LongPath.GetExtension(BrokerPath));
            ExportUtils.Log.WriteDebug("[export] test tmppath: {0}", tmpPath);

            try
            {
                // Copied into locals so the background lambda reads fixed values rather than
                // properties that a later Init could change.
                bool isremote = IsRemote;
                string brokerpath = BrokerPath;
                Result copyres = await Task.Run(async () =>
                {
                    if (isremote)
                    {
                        // The temp file is created before the HTTP request, so a non-200 reply
                        // still leaves an empty temp file behind.
                        using var filestream = LongPathFile.OpenWrite(tmpPath);
                        var hp = new EasyHttp.Params
                        {
                            Url = brokerpath,
                            UserAgent = ClientUserAgent.Instance.External,
                            TimeOut = TimeSpan.FromHours(1)
                        };
                        // A one hour timeout covers large lossless downloads; any status other
                        // than 200 counts as not available.
                        using (var hres = await EasyHttp.GetAsync(hp, cancelToken))
                        {
                            if (hres.StatusCode != 200)
                            {
                                return new Result(Base.Status.NotAvailable);
                            }
                            using (var stream = hres.GetStream())
                            {
                                await stream.CopyToAsync(filestream, 1 << 16, cancelToken);
                            }
                        }
                    }
                    else
                    {
                        using (var infile = LongPathFile.OpenRead(brokerpath))
                        using (var outfile = LongPathFile.OpenWrite(tmpPath))
                        {
                            await infile.CopyToAsync(outfile, 1 << 16, cancelToken);
                        }
                    }

                    return new Result(Base.Status.Success);
                }, cancelToken);
                // Only the non-200 HTTP case reaches this branch; other copy errors arrive as
                // exceptions below.
                if (copyres.IsFailure)
                {
                    Status = copyres.Status;
                    Log.WriteError("[export] Export for {0} to {1} failed due to problems getting the file from the remote broker.", BrokerPath, tmpPath);
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                // If we handle this here, it won't be re-thrown, and our export job will appear to finish when we didn't actually finish it, so re-throw.
                throw;
            }
            catch (PathTooLongException)
            {
                Status = "PathTooLong";
                Log.WriteError("[export] Export for {0} to {1} failed due to path length.", BrokerPath, tmpPath);
                return;
            }
            catch (UnauthorizedAccessException e)
            {
                Status = Base.Status.Unauthorized;
                Log.WriteError("[export] Failed to copy {0} to {1}: {2}", BrokerPath, tmpPath, e);
                return;
            }
            catch (FileNotFoundException e)
            {
                Status = Base.Status.NotFound;
                Log.WriteError("[export] Failed to copy {0} to {1}: {2}", BrokerPath, tmpPath, e);
                return;
            }
            catch (DirectoryNotFoundException e)
            {
                Status = Base.Status.Unauthorized;
                Log.WriteError("[export] Failed to copy {0} to {1}: {2}", BrokerPath, tmpPath, e);
                return;
            }
            catch (Exception e)
            {
                Status = Base.Status.NotAvailable;
                Log.WriteError("[export] Failed to copy {0} to {1}: {2}", BrokerPath, tmpPath, e);
                return;
            }

            // Init always sets Tags, so expTags is the same object as Tags and the edits below
            // reach fileTags, which is built from Tags.
            var expTags = Tags ?? new MusicTags(null);
            if (ExportUtils.Log.IsDebugEnabled)
            {
                foreach (var group in expTags.ToCleanTags())
                {
                    ExportUtils.Log.WriteDebug("[export/desktop/client] before tags, key: {0}", group.Key);
                    foreach (var val in group)
                    {
                        ExportUtils.Log.WriteDebug("[export/desktop/client]     val: {0}", val);
                    }
                }
            }

            //-------------------
            // ExportInfo Track Mods
            // Expected tags from ExportInfo.
            var trackInfo = ExportInfo.Track;
            // Catalogue release dates replace whatever the source file carried, converted through
            // their binary form.
            if (trackInfo.Album?.ReleaseDate != null)
            {
                expTags.ReleaseDate = NullDateValue.FromBinary((ulong)trackInfo.Album.ReleaseDate.ToBinary());
            }
            if (trackInfo.Album?.OriginalReleaseDate != null)
            {
                expTags.OriginalReleaseDate = NullDateValue.FromBinary((ulong)trackInfo.Album.OriginalReleaseDate.ToBinary());
            }

            // Filter the set of Performer credits to just those of type MainPerformer|Performer|Ensemble, and extract the Performer.Name
            // joining with a comma+space seperator.  But prefer the PerformedBy album info if the result is empty.
            string albumPerformer = trackInfo.Album.PerformedBy;
            // Only MainPerformer, Performer and Ensemble credits become the track artist. With none
            // of these, the album performer is used.
            string trackPerformers = string.Join(", ", (from credit in trackInfo.Credits
                                             where
                                             (credit.Type == CreditType.MainPerformer || credit.Type == CreditType.Performer || credit.Type == CreditType.Ensemble)
                                             select credit.Performer.Name));
            // With no qualifying credits, both Artist and AlbumArtist end up as the album's
            // PerformedBy.
            if (string.IsNullOrWhiteSpace(trackPerformers))
            {
                trackPerformers = albumPerformer;
            }
            expTags.Artist = trackPerformers;

            expTags.AlbumArtist = albumPerformer;

            if (trackInfo.Album?.Title != null)
            {
                expTags.Album = trackInfo.Album.Title;
            }
            expTags.Title = trackInfo.Title;
            expTags.IsMusic = true;
            if (!String.IsNullOrEmpty(ExportInfo.Track.Album.Version))
            {
                expTags.Version = ExportInfo.Track.Album.Version;
            }

            // A separate tag set written to the file: it carries the media id and the "n/total"
            // number forms while the model tags keep plain numbers.
            Tags fileTags = new Tags(Tags.ToCleanTags());
            fileTags.ZalsabexId = MediaId.Encode();
            // Media number 1 of 2 becomes "1/2"; with no count it stays "1".
            if (fileTags.MediaNumber.HasValue)
            {
                if (fileTags.MediaCount.HasValue)
                {
                    fileTags.Replace("MEDIANUMBER", fileTags.MediaNumber + "/" + fileTags.MediaCount);
                }
                else
                {
                    fileTags.Replace("MEDIANUMBER", fileTags.MediaNumber.ToString());
                }
            }
            // Track 5 of 12 becomes "5/12"; with no count it stays "5".
            if (fileTags.TrackNumber.HasValue)
            {
                if (fileTags.TrackCount.HasValue)
                {
                    fileTags.Replace("TRACKNUMBER", fileTags.TrackNumber + "/" + fileTags.TrackCount);
                }
                else
                {
                    fileTags.Replace("TRACKNUMBER", Tags.TrackNumber.ToString());
                }
            }
            fileTags.Add("year", Tags.ReleaseDate.Year.ToString());

            // For MQA tracks, encoder tags already present are kept; the original sample rate is
            // added only when at least one encoder tag had to be filled in.
            if (ExportInfo.MQAOriginalSampleRate != null)
            {
                bool ok = true;
                if (!fileTags.ContainsKey("encoder"))
                {
                  // It appears common to tag Core style MQA transcodes with "MQAEncode",
                  // because mqaenc was used to do the transcode and they wanted to preserve
                  // the knowledge that there is no intrinsic MQA in the file... we
                  // crib that style here.
                  fileTags.Replace("encoder", "MQAEncode");
                  ok = false;
                }
                if (!fileTags.ContainsKey("mqaencoder"))
                {
                  fileTags.Replace("mqaencoder", "MQAEncode");
                  ok = false;
                }
                if (!ok)
                {
                  // If we've adjusted the MQA Encoder tags, we should also report the
                  // original sample rate -- it's useful, and is purely informative.
                  fileTags.Replace("originalsamplerate", ExportInfo.MQAOriginalSampleRate.ToString());
                }
            }

            foreach (var t in fileTags)
            {
                ExportUtils.Log.WriteDebug("[export/desktop/client] after tags, key: {0}", t.Key);
                foreach (var val in t)
                {
                    ExportUtils.Log.WriteDebug("[export/desktop/client]     val: {0}", val);
                }
            }

            // This hash covers the final tag set, so any tag change, including the media id or
            // number format, forces a rewrite.
            var newtagshash = ExportUtils.HashTags(fileTags);

            string oldpath;
            // Skips the export when the journal holds the same format, tag hash and path and a
            // file is already there. A path that exists but is not a file is an error, and a
            // failed existence check falls through to a full export.
            if (contents.LookupTrack(MediaId, ExportInfo.Format, out SHA1Hash oldhash, out oldpath) && oldhash == newtagshash && oldpath == OutputPath)
            {
                var existsres = await fs.Exists(rootdir, OutputPath, cancelToken);
                if (existsres.IsSuccess)
                {
                    if (existsres.Value == FileSystemEntryType.File)
                    {
                        Status = Base.Status.Success;
                        return;
                    }
                    else
                    {
                        Status = Base.Status.UnexpectedError;
                        Log.WriteError("[export] Expected {0} to be a file, but it is not.", oldpath);
                        return;
                    }
                }
            }

            // 2. Update the tags on the file, including the zalsabex id.
            ByteBuffer imagebuf = null;
            // A local copy of the cover is read and, when its shape differs from the recorded
            // original size, stretched back to the original aspect ratio and re-encoded as JPEG.
            Media.Status updatestatus;
            try
            {
                if (Image != null)
                {
                    var imgspec = Image;
                    await Task.Run(() => {
                        try
                        {
                            using (var istr = imgspec.GetImageStream())
                            {
                                imagebuf = ByteBuffer.FromStreamAsync(istr, cancelToken).Result;
                            }
                            if (imgspec.OriginalWidth != null && imgspec.OriginalHeight != null)
                            {
                                using (var image = Bitmap.FromByteBuffer(imagebuf, int.MaxValue, int.MaxValue))
                                {
                                    cancelToken.ThrowIfCancellationRequested();
                                    double aspect = (double)imgspec.OriginalWidth.Value / (double)imgspec.OriginalHeight.Value;
                                    double nowaspect = (double)image.Width / (double)image.Height;
                                    // A tolerance of 0.001 ignores rounding from earlier resizes;
                                    // only a real shape change triggers rescaling.
                                    if (Math.Abs(aspect - nowaspect) > 0.001)
                                    {
                                        Log.WriteTrace("[export] original width: {0}, height: {1}", imgspec.OriginalWidth.Value, imgspec.OriginalHeight.Value);

                                        int newwidth, newheight;
                                        // Original 1000x500 (aspect 2.0) with a 600x600 image
                                        // gives width 600*2=1200 and height 1200/2=600. Original
                                        // 500x1000 (aspect 0.5) with the same image gives width
                                        // 300 and height 600.
                                        if (aspect < 1.0)
                                        {
                                            newwidth = (int)(image.Width * aspect);
                                            newheight = (int)((double)newwidth / aspect);
                                        }
                                        else
                                        {
                                            newwidth = (int)(image.Height * aspect);
                                            newheight = (int)((double)newwidth / aspect);
                                        }
                                        Log.WriteTrace("[export] scaling image {0},{1} => {2},{3} correct_aspect={4}", image.Width, image.Height, newwidth, newheight, aspect);
                                        image.Scale(newwidth, newheight);
                                        cancelToken.ThrowIfCancellationRequested();

                                        using (var rstream = new ByteBufferStream())
                                        {
                                            using (var unused = image.Save(rstream, ImageFormat.Jpeg))
                                            {
                                                cancelToken.ThrowIfCancellationRequested();
                                                // The old buffer is released only after the JPEG is
                                                // saved, and the new one is retained so it outlives
                                                // the stream.
                                                imagebuf.Release();
                                                imagebuf = rstream.Buffer.Retain();
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning("[export] while processing image during export: {0}", e);
                            if (imagebuf != null) imagebuf.Release();
                            imagebuf = null;
                        }
                    }, cancelToken);
                }

                // DFF and OGG outputs skip tag writing and count as success, so they are exported
                // with their source tags unchanged.
                if (OutputPath.EndsWith(".dff", StringComparison.OrdinalIgnoreCase) || OutputPath.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                {
                    updatestatus = Media.Status.Success;
                }
                else
                {
                    updatestatus = await Task.Run(() =>
                    {
                        return Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(tmpPath, fileTags, imagebuf, false, null);
                    }, cancelToken);
                }
                if (updatestatus != Media.Status.Success)
                {
                    Status = Base.Status.NotAvailable;
                    Log.WriteError("[export] Failed to update tags for {0}, tag update status: {1}", tmpPath, updatestatus);
                    return;
                }
            }
            finally
            {
                // Releases the cover buffer on every path out of the tag step, including failure
                // returns and cancellation.
                if (imagebuf != null) imagebuf.Release();
            }

            // 3. Update the export journal to denote which zalsabex file this file corresponds to.
            var entryres = await contents.AddToJournal(fs, rootdir, MediaId, ExportInfo.Format, newtagshash, OutputPath, cancelToken);
            if (entryres.IsFailure)
            {
                Status = entryres.Status;
                Log.WriteError("[export] Could not update journal for {0}: {1}", OutputPath, entryres.ToString());
                return;
            }

            string outputDir = LongPath.GetDirectoryName(OutputPath);
            // MkDir returns the directory handle that PutFile needs; OutputPath is relative, so
            // only its file name is passed to PutFile.
            var dirres = await fs.MkDir(rootdir, outputDir, cancelToken);
            if (dirres.IsFailure)
            {
                Status = dirres.Status;
                Log.WriteError("[export] Could not create directory for export: {0} in {1}: {2}", outputDir, rootdir, dirres);
                return;
            }

            var outdir = dirres.Value;
            using (var stream = File.OpenRead(tmpPath))
            {
                var bytes = Encoding.UTF8.GetBytes(OutputPath);
                ExportUtils.Log.WriteTrace("[export] path as bytes:  {0}", BitConverter.ToString(bytes));
                ExportUtils.Log.WriteTrace("[export] path as string: {0}", OutputPath);

                // The true argument is passed for each put, so it overwrites a file with the same
                // name.
                var copyres = await fs.PutFile(stream, outdir, LongPath.GetFileName(OutputPath), true, cancelToken);
                if (copyres.IsFailure)
                {
                    Status = copyres.Status;
                    Log.WriteError("[export] Could not copy file {0} to {1}: {2}", tmpPath, OutputPath, copyres.ToString());
                    return;
                }
            }

            Log.WriteInfo("[export] copied file to {0} in {1}", OutputPath, rootdir);

            // Cleanup runs after each successful track, not once per group.
            if (Group.CleanUp)
            {
                await contents.CleanUp(fs, rootdir, cancelToken);
            }

            // Failing to delete the temp file does not affect the export result; the file is just
            // left in tempDir.
            try {
                File.Delete(tmpPath);
            } catch {
                // Swallow
            }

            Status = Base.Status.Success;
        }
    }

    /// <summary>
    /// A playlist export that writes an M3U file into the "Playlists" folder under the root,
    /// listing its tracks' output paths.
    /// </summary>
    public class ExportPlaylist : ExportItem
    {
        /// <summary>
        /// Set once by the constructor and not reassigned.
        /// </summary>
        public readonly Sooid PlaylistId;

        private string _name;
        /// <summary>
        /// Name, Tracks and Status all raise Changed when set, so the constructor raises it several
        /// times before any listener can attach.
        /// </summary>
        public string Name { get { return _name; }
            set {
                _name = value;
                OnChanged();
            }
        }

        private List<ExportTrack> _tracks;
        public List<ExportTrack> Tracks {
            get { return _tracks; }
            set {
                _tracks = value;
                OnChanged();
            }
        }

        private string _status = Base.Status.Pending;
        public override string Status { get { return _status; }
            set {
                _status = value;
                OnChanged();
            }
        }

        /// <summary>
        /// This event has a different type from ExportTrack.Changed and passes the playlist itself.
        /// </summary>
        public event Action<ExportPlaylist> Changed;
        private void OnChanged()
        {
            if (Changed != null) {
                Changed(this);
            }
        }

        public ExportPlaylist(ExportGroup group, String name, Sooid id, List<ExportTrack> tracks) : base(group) {
            Name = name;
            PlaylistId = id;
            Tracks = tracks;
        }

        /// <summary>
        /// Writes the playlist file, first renaming any existing one. Failures set NotAvailable and
        /// return.
        /// </summary>
        public override async Task Spin(ExportDirectoryContents contents, IFileSystemService fs, IFileSystemDir rootdir, string tempDir, CancellationToken cancelToken) {
            Status = "InProgress";

            // Creating the directory when it already exists is expected to succeed and hand back
            // the existing directory.
            var mkdirres = await fs.MkDir(rootdir, "Playlists", cancelToken);
            if (mkdirres.IsFailure)
            {
                Status = Base.Status.NotAvailable;
                Log.WriteError("[export] failed to create Playlists dir in {0}: {1}", rootdir, mkdirres);
                return;
            }

            var pldir = mkdirres.Value;
            var filename = ExportUtils.CleanPathComponent(Name) + ".m3u";
            var checkpathres = await fs.Exists(pldir, filename, cancelToken);
            // An existing playlist is kept under the same name plus the current time in the
            // universal sortable "u" format, cleaned into a path component. A failed check that is
            // not NotFound stops the export.
            if (checkpathres.IsSuccess)
            {
                var move_to = String.Format("{0} {1}.m3u", ExportUtils.CleanPathComponent(Name), ExportUtils.CleanPathComponent(DateTime.Now.ToString("u")));
                Log.WriteInfo("[export] moving old playlist file {0} -> {1}", filename, move_to);
                var moveres = await fs.Move(pldir, filename, pldir, move_to, cancelToken);
                if (moveres.IsFailure)
                {
                    Status = Base.Status.NotAvailable;
                    Log.WriteError("[export] failed to move old playlist {0} to {1} in dir {2}: {3}", filename, move_to, pldir, moveres);
                    return;
                }
            }
            else if (checkpathres.Status != Base.Status.NotFound)
            {
                Status = Base.Status.NotAvailable;
                Log.WriteError("[export] failed to check existence for playlist {0} in dir {1}: {2}", filename, pldir, checkpathres);
                return;
            }

            Log.WriteInfo("[export] creating playlist file {0}", filename);
            using (var ms = new MemoryStream()) {
                using (var sw = new StreamWriter(ms, UTF8Encoding.UTF8)) {
                    // Each line is "../" plus the track's path relative to the root, since the
                    // playlist sits one level down in Playlists. A track with no OutputPath yields
                    // a bare "../" line.
                    foreach (var track in Tracks) {
                        sw.WriteLine("../" + track.OutputPath);
                    }
                    // Flush before rewinding; without it, buffered text would not yet be in the
                    // memory stream and the file could be empty.
                    sw.Flush();

                    ms.Position = 0;
                    var copyres = await fs.PutFile(ms, pldir, filename, true, cancelToken);
                    if (copyres.IsFailure) {
                        Status = Base.Status.NotAvailable;
                        Log.WriteError("[export] failed to write file for playlist {0} in dir {1}: {2}", filename, pldir, copyres);
                        return;
                    }
                }
            }

            Status = Base.Status.Success;
        }
    }
}

/*
 * Sends a whole album's files and tags to a remote identifier service and returns the matched
 * track and metadata ids. IdentifyAlbum first runs Init, which works out the host once from the
 * command line, an override or the built-in base URL. It converts each file's tags into message
 * form, with original paths cut to their last four elements. It then signs and posts the
 * binary-encoded request, decodes the reply and maps it back into IdentifyAlbumResult. Credential
 * and protocol-version rejections set a shared halted flag, which makes later calls return Halted
 * straight away until ClearHalt is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Base;
using Zalsabex.ServiceProxies;
using Eldelin.Msg;
using Eldelin.Msg.Identifier;
using Eldelin.Msg.Metadata;
using System.IO;

namespace Zalsabex.Metadata.Identifier
{
    /// <summary>
    /// Pairs a file's id with the tags sent for it; ConvertTags turns the tags into the message
    /// form.
    /// </summary>
    public class IdentifyFile
    {
        public Sooid FileId { get; set; }

        public IdentifyTags Tags { get; set; }

        public IdentifyFile()
        {
        }

        public IdentifyFile(Sooid fileid, IdentifyTags tags)
        {
            FileId = fileid;
            Tags = tags;
        }
    }

    public class IdentifyTags
    {
        public string AlbumArtist { get; set; }
        public int? TrackNumber { get; set; }
        public string OriginalPath { get; set; }
        public int? LengthMs { get; set; }
        public int? Length { get; set; } // obsolete
        public int? CdSectorLength { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public int? MediaNumber { get; set; }
        public string AlbumUid { get; set; }
        public bool IsMusic { get; set; }
        public int[] Toc { get; set; }
        public int? TocIndex { get; set; }
        public Sooid? TrackId { get; set; }
        public NullDateValue ReleaseDate { get; set; }
        public string ProductCode { get; set; }
        public string Label { get; set; }
        public string CatalogNumber { get; set; }

        /// <summary>
        /// Copies from MusicTags field by field; LengthMs takes the best-effort length, while
        /// Length keeps the raw value.
        /// </summary>
        public IdentifyTags(MusicTags tags)
        {
            Album = tags.Album;
            AlbumArtist = tags.AlbumArtist;
            Artist = tags.Artist;
            CdSectorLength = tags.CdSectorLength;
            Length = tags.Length;
            LengthMs = tags.BestEffortLengthMs;
            MediaNumber = tags.MediaNumber;
            OriginalPath = tags.OriginalPath;
            Title = tags.Title;
            TrackNumber = tags.TrackNumber;
            AlbumUid = tags.AlbumUid;
            IsMusic = tags.IsMusic;
            Toc = tags.Toc;
            TocIndex = tags.TocIndex;
            // Uses the first track id field when present, otherwise falls back to the second; the
            // result is null when both are missing.
            TrackId = tags.TidalTrackId ?? tags.QobuzTrackId;
            ReleaseDate = tags.ReleaseDate;
            ProductCode = tags.ProductCode;
            // Only the first label is sent; an empty Labels list yields null.
            Label = tags.Labels.FirstOrDefault();
            CatalogNumber = tags.CatalogNumber;
        }

        public IdentifyTags()
        {
        }
    }

    public enum IdentifyStatus
    {
        Identified,
        CouldNotIdentify,
        TemporaryFailure,
        NetworkFailure,
        Halted,
    }

    /// <summary>
    /// Tracks and Metadata are created only for Identified; for every other status they stay null.
    /// ConvertResult relies on them being List instances when it casts them.
    /// </summary>
    public class IdentifyAlbumResult
    {
        public IdentifyStatus Status { get; private set; }

        public ICollection<TrackResult> Tracks { get; private set; }

        public ICollection<MetadataResult> Metadata { get; private set; }

        public IdentifyAlbumResult(IdentifyStatus status)
        {
            Status = status;

            if (status == IdentifyStatus.Identified)
            {
                Tracks = new List<TrackResult>();
                Metadata = new List<MetadataResult>();
            }
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            str.AppendFormat("IdentifyAlbumResult: {0}\n", Status);

            if (Status == IdentifyStatus.Identified)
            {
                foreach (var track in Tracks)
                    str.AppendFormat("Track: {0} => {1} ({2})", track.FileId, track.TrackId, track.ContentHash);

                foreach (var metadata in Metadata)
                    str.AppendFormat("Metadata: {0} ({1})", metadata.ObjectId, metadata.ContentHash);
            }

            return str.ToString();
        }
    }

    public struct TrackResult
    {
        public Sooid FileId;
        public Sooid TrackId;
        public long ContentHash;

        public TrackResult(Sooid fileid, Sooid trackid, long contenthash)
        {
            FileId = fileid;
            TrackId = trackid;
            ContentHash = contenthash;
        }
    }

    public struct MetadataResult
    {
        public Sooid ObjectId;
        public long ContentHash;
        /// <summary>
        /// Nullable in the type, but the constructor always assigns it, so results built by
        /// ConvertResult always carry a value.
        /// </summary>
        public MetadataObjectType? ObjectType;

        public MetadataResult(Sooid objectid, long contenthash, MetadataObjectType objecttype)
        {
            ObjectId = objectid;
            ContentHash = contenthash;
            ObjectType = objecttype;
        }
    }

    public static class Identifier
    {
        /// <summary>
        /// Is async void, so callers learn the outcome only through cb_result. After the awaits,
        /// results are posted back to the thread that made the call.
        /// </summary>
        public static async void IdentifyAlbum(IList<IdentifyFile> files, Action<IdentifyAlbumResult> cb_result)
        {
            Init();

            if (IsHalted)
            {
                // Invoked synchronously on the caller's thread, unlike the posted results below,
                // and no request is sent.
                cb_result(new IdentifyAlbumResult(IdentifyStatus.Halted));
                return;
            }

            // Captured before any await, so the completions further down can post cb_result back
            // to the original thread.
            var ct = CallingThread.Current;
            var @params = new IdentifyAlbumRequest
            {
                RequestId = Guid.NewGuid(),
                WithTrace = Zalsabex.CommandLine.Get("identifiertrace") != null,
            };

            foreach (var file in files)
            {
                @params.Files.Add(new Eldelin.Msg.Identifier.FileInfo
                {
                    FileId = file.FileId,
                    Tags = ConvertTags(file.Tags),
                });
            }

            var httpparams = new Base.EasyHttp.Params { Url = __host + "/album", UserAgent = ClientUserAgent.Instance.Internal };
            // Appends DefaultUrlParam as a query parameter when one is configured; the extended
            // URL is also the one that gets signed.
            httpparams.Url = AddDefaultParams(httpparams.Url);

            var data = Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(@params);
            // The auth provider signs the method, the final URL, this body hash and the content
            // type, so the body must not change after this point.
            var data_hash = AuthProviderUtils.ContentHash(data);
            var content_type = "application/pelravia-binary";
            var authres = await BaseProxy.DefaultAuthProvider.Authorize("POST", httpparams.Url, data_hash, content_type);
            // If authorization fails, the request is still sent, just without Authorization and
            // Date headers.
            if (authres.IsSuccess)
            {
                httpparams.Authorization = authres.AuthorizationHeader;
                httpparams.Date = authres.DateHeader;
            }
            httpparams.Content = Base.EasyHttp.ContentFromBytes(data, 0, -1, content_type);
            using (var hres = await Base.EasyHttp.QueryAsync(System.Net.Http.HttpMethod.Post, httpparams))
            {
                if (hres.StatusCode == 200)
                {
                    IdentifyAlbumResult converted;
                    try
                    {
                        // Any exception here, including the one ConvertResult throws for an
                        // unknown status, turns into NetworkFailure.
                        var msg = Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<Eldelin.Msg.Identifier.IdentifyAlbumResult>(await hres.GetByteBufferAsync(default(System.Threading.CancellationToken)));
                        // The trace is present only when WithTrace was requested; it is split on
                        // '\n', empty lines are dropped and each line is trimmed before logging.
                        if (msg.Trace != null)
                            foreach (var sp in msg.Trace.Split(_newline, StringSplitOptions.RemoveEmptyEntries))
                                Log.WriteDebug("[identifier] " + sp.Trim());

                        converted = ConvertResult(msg);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteInfo("Failed to get body/convert: " + ex);
                        ct.Post(() => cb_result(new IdentifyAlbumResult(IdentifyStatus.NetworkFailure)));
                        return;
                    }

                    ct.Post(() => cb_result(converted));
                }
                else if (hres.StatusCode == 410)
                {
                    // After a halt, every later IdentifyAlbum returns Halted without a request
                    // until ClearHalt is called.
                    Halt("invalid protocol version");
                    ct.Post(() => cb_result(new IdentifyAlbumResult(IdentifyStatus.Halted)));
                }
                else if (hres.StatusCode == 401 || hres.StatusCode == 403)
                {
                    Halt("invalid credentials");
                    ct.Post(() => cb_result(new IdentifyAlbumResult(IdentifyStatus.Halted)));
                }
                else
                {
                    // Any other status, for example 404 or 500, is reported as NetworkFailure
                    // without halting.
                    ct.Post(() => cb_result(new IdentifyAlbumResult(IdentifyStatus.NetworkFailure)));
                }
            }
        }

        static readonly char[] _newline = new char[]{'\n'};

        /// <summary>
        /// Init appends the protocol version number to this base when no command-line or override
        /// URL is set.
        /// </summary>
        private static string baseurl = "https://identifier.musicservice.example/identifier/"; // use the version at the end to get hot-fixes
        static public string Environment = null;
        static public string DefaultUrlParam = null;
        /// <summary>
        /// Read once during static initialization and used verbatim, without a version suffix.
        /// </summary>
        static public string CmdLineBaseUrl = CommandLine.Get("identifierserver");

        static string __overridebaseurl;
        /// <summary>
        /// Setting the override clears __did_init, so the next Init recomputes __host and the
        /// service client.
        /// </summary>
        static public string OverrideBaseUrl
        {
            get { return __overridebaseurl; }
            set {
                __overridebaseurl = value;
                __did_init = false;
            }
        }
        static string __host;

        /// <summary>
        /// Undoes Halt, so the next IdentifyAlbum sends requests again.
        /// </summary>
        public static void ClearHalt()
        {
            Eldelin.Debug.WriteInfo("Clearing identifier halt");
            IsHalted = false;
        }

        /// <summary>
        /// Example: with DefaultUrlParam "a=b", "…/album" becomes "…/album?a=b"; a URL that already
        /// has '?' gets "&amp;a=b" instead. The parameter is escaped with EscapeUriString.
        /// </summary>
        private static string AddDefaultParams(string url)
        {
            if( DefaultUrlParam != null )
                if(url.Contains('?'))
                    url = url + "&" + Uri.EscapeUriString(DefaultUrlParam);
                else
                    url = url + "?" + Uri.EscapeUriString(DefaultUrlParam);
            return url;
        }

        static object __lock = new object();
        static bool __did_init = false;
        const int IdentifierProtocolVersion = 2;

        static ServiceClient _service;

        /// <summary>
        /// Runs under __lock, so concurrent first calls compute the host only once; OverrideBaseUrl
        /// can re-arm it.
        /// </summary>
        static void Init()
        {
            lock (__lock)
            {
                if (__did_init)
                    return;

                __did_init = true;

                // Precedence: a command-line URL as given, then the override with the protocol
                // version appended, then the built-in base with the version appended.
                __host = CmdLineBaseUrl ?? (OverrideBaseUrl != null ? OverrideBaseUrl + IdentifierProtocolVersion.ToString() : null) ?? baseurl + IdentifierProtocolVersion.ToString();

                // The alpha suffix is applied only when an environment is set and neither the
                // override nor the command-line URL is in use.
                if (!string.IsNullOrWhiteSpace(Environment) && OverrideBaseUrl == null && CmdLineBaseUrl == null)
                {
                    // For alphas, we want to redirect to the alpha for this environment.
                    try
                    {
                        // If the marker text is absent, IndexOf returns -1 and Insert throws
                        // ArgumentOutOfRangeException; that is logged, and __host keeps its
                        // unmodified value.
                        __host = __host.Insert(__host.IndexOf(".musicservice.example", StringComparison.Ordinal), "-alpha");
                    }
                    catch(ArgumentOutOfRangeException)
                    {
                        Log.WriteWarning($"[identifier] Failed to create url for Environment {Environment}: '.musicservice.example' not found in base url");
                    }
                }

                _service = new ServiceClient("Identifier", IdentifierProtocolVersion, __host);
            }
        }

        private static bool IsHalted { get; set; }
        /// <summary>
        /// Idempotent: the warning is logged only on the first transition into the halted state.
        /// </summary>
        private static void Halt(string reason)
        {
            if (IsHalted)
                return;

            Eldelin.Debug.WriteWarning("Halting identifier: " + reason);
            IsHalted = true;
        }

        private static Eldelin.Msg.Identifier.Tags ConvertTags(IdentifyTags o)
        {
            // Cut off the path at 4 elements to avoid privacy
            // concerns.
            string org = null;
            if(o.OriginalPath != null)
            {
                // Splitting on both separator kinds keeps the last four elements. For example,
                // "/a/b/c/d/e/f.flac" gives seven parts and becomes "/c/d/e/f.flac", using the
                // platform separator; "/a/b/c" gives four parts and is kept as-is.
                var split = o.OriginalPath.Split(_slashes);
                if(split.Length <= 4)
                    org = o.OriginalPath;
                else
                {
                    var sb = new StringBuilder(Path.DirectorySeparatorChar.ToString());
                    for(var i = split.Length - 4 ; i < split.Length ; i++)
                        sb.Append(split[i] + Path.DirectorySeparatorChar);
                    // Drops the separator appended after the last element.
                    sb.Length--;
                    org = sb.ToString();
                }
            }

            // A null Toc is sent as an empty array; every other field passes through unchanged.
            return new Eldelin.Msg.Identifier.Tags
            {
                AlbumArtist = o.AlbumArtist,
                TrackNumber = o.TrackNumber,
                OriginalPath = org,
                LengthMs = o.LengthMs,
                Length = o.Length,
                CdSectorLength = o.CdSectorLength,
                Album = o.Album,
                Artist = o.Artist,
                Title = o.Title,
                MediaNumber = o.MediaNumber,
                AlbumUid = o.AlbumUid,
                IsMusic = o.IsMusic,
                Toc = o.Toc ?? new int[] { },
                TocIndex = o.TocIndex,
                TrackId = o.TrackId,
                ReleaseDate = o.ReleaseDate.ToMessage(),
                ProductCode = o.ProductCode,
                Label = o.Label,
                CatalogNumber = o.CatalogNumber
            };
        }

        /// <summary>
        /// Maps the three known wire statuses and throws for any other. When the status is
        /// Identified, m.ObjectType.Value throws if a metadata entry has no type; both exceptions
        /// are caught in IdentifyAlbum.
        /// </summary>
        private static IdentifyAlbumResult ConvertResult(Eldelin.Msg.Identifier.IdentifyAlbumResult o)
        {
            var status = o.IdentifyStatus switch {
                Eldelin.Msg.Identifier.IdentifyStatus.Identified => global::Zalsabex.Metadata.Identifier.IdentifyStatus.Identified,
                Eldelin.Msg.Identifier.IdentifyStatus.CouldNotIdentify => global::Zalsabex.Metadata.Identifier.IdentifyStatus.CouldNotIdentify,
                Eldelin.Msg.Identifier.IdentifyStatus.TemporaryFailure => global::Zalsabex.Metadata.Identifier.IdentifyStatus.TemporaryFailure,
                _ => throw new InvalidOperationException(),
            };

            var result = new IdentifyAlbumResult(status);
            if (o.IdentifyStatus == Eldelin.Msg.Identifier.IdentifyStatus.Identified)
            {
                ((List<TrackResult>)result.Tracks).AddRange(o.Tracks.Select(t => new TrackResult(t.FileId, t.TrackId, t.ContentHash)));
                ((List<MetadataResult>)result.Metadata).AddRange(o.Metadata.Select(m => new MetadataResult(m.ObjectId, m.ContentHash, m.ObjectType.Value)));
            }

            return result;
        }

        /// <summary>
        /// Covers both separator styles, so paths from either platform are cut the same way.
        /// </summary>
        private static readonly char[] _slashes = new char[] {'/', '\\'};
    }

}

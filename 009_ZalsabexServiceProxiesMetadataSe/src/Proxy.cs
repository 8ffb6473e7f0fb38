namespace Zalsabex.ServiceProxies.MetadataService2
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Base;

    /// <summary>
    /// Client of metadata service 2, over <see cref="BaseProxy"/>'s request helpers. The service's
    /// own routes are not in the first commit: the paths below are read from the request and
    /// container classes they carry, and a setting (OverrideBaseUrl) points the client elsewhere.
    /// </summary>
    public class Proxy : BaseProxy
    {
        public static string OverrideBaseUrl;
        public static string Environment;
        public static string DefaultUrlParam;

        public Proxy(string baseurl = null, string identification = null) : base(
            "https://metadataservice2.service.example/", 1, "metadataservice2",
            () => OverrideBaseUrl, () => Environment, baseurl, identification, () => DefaultUrlParam)
        {
        }

        public Task<Result<MediaContainer>> GetTracksMedia(IList<string> trackids, IList<string> collections, CancellationToken ctok)
        {
            return Post<MediaContainer>("tracks/media", new TracksMediaRequest { trackIds = trackids }, collections, ctok);
        }

        public Task<Result<MediaContainer>> GetAlbumMedia(string albumid, IList<string> collections, CancellationToken ctok)
        {
            return Get<MediaContainer>($"albums/{Uri.EscapeDataString(albumid)}/media", collections, ctok);
        }

        public Task<Result<LyricsContainer>> GetTrackLyrics(string trackid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<LyricsContainer>($"tracks/{Uri.EscapeDataString(trackid)}/lyrics", collections, ctok);
        }
    }
}

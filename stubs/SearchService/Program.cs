// Stand-in for the maker's search service, a server of the maker's that can't be had here. It
// answers the library search's two calls (SearchServiceProxy.Search3 and InstantSearch3) from
// what the request carries alone, with the proxy's contracts: no catalogue, no dependencies (Deps is
// empty). search3 answers each list of candidates as its result rows by client id, ordered by the
// candidate's own score, and the best candidate as the top result; instantsearch3 answers the same
// candidates, ranked the same way, as its top results. Both take at most `count` of each. Any other
// path answers 404.
// Start: `SearchService --urls http://127.0.0.1:<port>` (port 0 takes a free one); it prints
// "listening on <address>" once it listens. The server points at it with
// `-searchservice=<address>`.
using MessagePack;
using Zalsabex.ServiceProxies.SearchService;

var app = WebApplication.Create(args);
app.Run(Answer);
await app.StartAsync();
Console.WriteLine("listening on " + app.Urls.First());
await app.WaitForShutdownAsync();

// The call is the path's last segment, so a base address with a path of its own (the bit's, which
// the proxy ends with its protocol version) is answered as well.
static async Task Answer(HttpContext http)
{
    string call = http.Request.Path.Value.Split('/').Last();
    if (!HttpMethods.IsPost(http.Request.Method) || call is not ("search3" or "instantsearch3"))
    {
        http.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
    }
    var request = await MessagePackSerializer.DeserializeAsync<ApiSearch3Request>(http.Request.Body);
    string query = http.Request.Query["q"];
    int count = int.TryParse(http.Request.Query["count"], out var n) ? n : 50;
    object response = call == "search3" ? Search(request, query, count) : new ApiInstantSearchResponse
    {
        Query = query,
        TestGroup = request.TestGroup,
        TopResults = TopResults(request).Take(count).ToList(),
        Deps = new(),
    };
    http.Response.ContentType = "application/msgpack";
    await http.Response.Body.WriteAsync(MessagePackSerializer.Serialize(response.GetType(), response));
}

static ApiSearchResponse Search(ApiSearch3Request r, string query, int count)
{
    List<T> Rows<T>(List<Candidate> candidates, Func<Candidate, string[], T> row) =>
        Ranked(candidates).Take(count).Select(c => row(c, Queries(c))).ToList();
    return new ApiSearchResponse
    {
        Query = query,
        TestGroup = r.TestGroup,
        TopResult = TopResults(r).FirstOrDefault(),
        Albums = Rows(r.AlbumCandidates, (c, q) => new ApiAlbumResult { ClientAlbumId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Performers = Rows(r.PerformerCandidates, (c, q) => new ApiPerformerResult { ClientPerformerId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Composers = Rows(r.ComposerCandidates, (c, q) => new ApiPerformerResult { ClientPerformerId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Tracks = Rows(r.TrackCandidates, (c, q) => new ApiTrackResult { ClientTrackId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Works = Rows(r.WorkCandidates, (c, q) => new ApiWorkResult { ClientWorkId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Playlists = Rows(r.PlaylistCandidates, (c, q) => new ApiPlaylistResult { ClientPlaylistId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Tags = Rows(r.TagCandidates, (c, q) => new ApiTagResult { ClientTagId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Labels = Rows(r.LabelCandidates, (c, q) => new ApiLabelResult { ClientLabelId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Genres = Rows(r.GenreCandidates, (c, q) => new ApiGenreResult { ClientGenreId = c.ClientObjectId, Score = c.Score, SearchQueries = q }),
        Deps = new(),
    };
}

// Every candidate by the type names the server's top results take, best first; an equal score
// keeps the order of the lists.
static IEnumerable<ApiTopResult> TopResults(ApiSearch3Request r) =>
    new[]
    {
        ("album", r.AlbumCandidates), ("performer", r.PerformerCandidates), ("composer", r.ComposerCandidates),
        ("track", r.TrackCandidates), ("work", r.WorkCandidates), ("playlist", r.PlaylistCandidates),
        ("tag", r.TagCandidates), ("label", r.LabelCandidates), ("genre", r.GenreCandidates),
    }
    .SelectMany(list => (list.Item2 ?? []).Select(c => new ApiTopResult { Type = list.Item1, ClientObjectId = c.ClientObjectId, Score = c.Score, SearchQueries = Queries(c) }))
    .OrderByDescending(t => t.Score);

static IEnumerable<Candidate> Ranked(List<Candidate> candidates) => (candidates ?? []).OrderByDescending(c => c.Score);

static string[] Queries(Candidate c) => c.SearchQueries?.Select(q => q.Query).ToArray();

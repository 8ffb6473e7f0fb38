/*
 * Client for a homescreen recommendation service, together with the MessagePack contracts it sends
 * and receives. The constructor gives the base proxy a fixed URL, a service name and lambdas over
 * three static fields. Because the lambdas read those fields each time they run, values assigned
 * after construction still reach the base. GetHelloAsync issues a GET to "/hello" and decodes a
 * HelloResponse. DailyPicksAsync posts a DailyPicksRequest and decodes a DailyPicksBoxesContainer,
 * whose boxes can carry discover sub-responses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalsabex.ServiceProxies.RecommendationService
{
    using MessagePack;

    public class Proxy : Zalsabex.ServiceProxies.MetadataService2.BaseProxy
    {
      /// <summary>
      /// Static, so one value is shared by every Proxy instance; the constructor's lambdas read it
      /// on each call rather than copying it.
      /// </summary>
      public static string OverrideBaseUrl;
      public static string Environment;
      public static string DefaultUrlParam;
      /// <summary>
      /// A non-null baseurl is passed to the base alongside OverrideBaseUrl; how the two are
      /// weighed is decided by the base class.
      /// </summary>
      public Proxy(string baseurl = null) : base("https://homescreen-shim.example/", 1, "homescreenservice",() => OverrideBaseUrl,() => Environment,baseurl,default(string),() => DefaultUrlParam)
      {

      }
    public Task<Base.Result<HelloResponse>> GetHelloAsync(IList<string> collections = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
    {
      var url = "/hello";
      // Apart from the URL and the collections, the arguments are nulls or defaults, so no content
      // preferences are sent.
      return this.Get<HelloResponse>(url, collections, cancellationToken, null, null, default(Zalsabex.ServiceProxies.MetadataService2.DependencyMode), null);
    }

    public Task<Base.Result<DailyPicksBoxesContainer>> DailyPicksAsync(DailyPicksRequest request,DateTime localTime,IList<string> collections = null, string contentPreferences = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
    {
      // localTime uses the "o" round-trip format, whose colons and any "+" offset must be encoded;
      // an unencoded "+" would be read as a space. ProfileId is appended as is and is also sent in
      // the body.
      var url = "daily-picks?profileId=" + request.ProfileId + "&localTime=" + Zalsabex.UrlEncoding.Encode(localTime.ToString("o"));
      // Unlike GetHelloAsync, this passes the request as the body, forwards contentPreferences and
      // supplies a number as the final argument.
      return this.Post<DailyPicksBoxesContainer>(url, request, collections, cancellationToken, contentPreferences, null, default(Zalsabex.ServiceProxies.MetadataService2.DependencyMode), 120000);
    }
  }

  /// <summary>
  /// String keys make MessagePack write this object as a map keyed by these names.
  /// </summary>
  [MessagePackObject]
  public class HelloResponse
  {
    [Key("message")]
    public string Message { get; set; }
    [Key("timestamp")]
    public string Timestamp { get; set; }
    [Key("service")]
    public string Service { get; set; }
    [Key("version")]
    public string Version { get; set; }
    [Key("status")]
    public string Status { get; set; }
  }

  [MessagePackObject]
  public class DailyPicksBoxesContainer
  {
    [Key("container_type")]
    public string ContainerType { get; set; }
    [Key("boxes")]
    public DailyPicksBox[] Boxes { get; set; }
    [Key("timestamp")]
    public string Timestamp { get; set; }
    [Key("source")]
    public string Source { get; set; }
    [Key("processed_zalsabex_ids")]
    public string[] ProcessedZalsabexIds { get; set; }
  }

  [MessagePackObject]
  public class DailyPicksBox
  {
    [Key("box_type")]
    public string BoxType { get; set; }
    [Key("performer_id")]
    public string PerformerId { get; set; }
    [Key("album_id")]
    public string AlbumId { get; set; }
    [Key("reason")]
    public string Reason { get; set; }
    /// <summary>
    /// Typed as object, so its runtime shape depends on what the deserializer produced; callers
    /// must inspect it before use.
    /// </summary>
    [Key("onebox")]
    public Object OneBox { get; set; }
    [Key("discover_response")]
    public DailyPicksDiscoverResponse DiscoverResponse { get; set; }
  }

  /// <summary>
  /// Nothing here links ResponseType to which typed property is filled; any combination, including
  /// none, can be present after deserialization.
  /// </summary>
  [MessagePackObject]
  public class DailyPicksDiscoverResponse
  {
    [Key("response_type")]
    public string ResponseType { get; set; }
    [Key("data")]
    public Object Data { get; set; }
    [Key("album_more_from_genre_response")]
    public Zalsabex.ServiceProxies.DiscoverService.AlbumMoreFromGenreResponse AlbumMoreFromGenreResponse { get; set; }
    [Key("album_more_from_date_range_response")]
    public Zalsabex.ServiceProxies.DiscoverService.AlbumMoreFromDateRangeResponse AlbumMoreFromDateRangeResponse { get; set; }
    [Key("more_from_collaborators_response")]
    public Zalsabex.ServiceProxies.DiscoverService.MoreFromCollaboratorsResponse MoreFromCollaboratorsResponse { get; set; }
    [Key("notable_performers_response")]
    public Zalsabex.ServiceProxies.DiscoverService.NotablePerformersResponse NotablePerformersResponse { get; set; }
    [Key("performer_heyday_albums_response")]
    public Zalsabex.ServiceProxies.DiscoverService.PerformerHeydayAlbumsResponse PerformerHeydayAlbumsResponse { get; set; }
    [Key("performer_also_from_response")]
    public Zalsabex.ServiceProxies.DiscoverService.PerformerAlsoFromResponse PerformerAlsoFromResponse { get; set; }
    [Key("featured_covered_performer_response")]
    public Zalsabex.ServiceProxies.DiscoverService.FeaturedCoveredPerformerResponse FeaturedCoveredPerformerResponse { get; set; }
    [Key("featured_collaboration_response")]
    public Zalsabex.ServiceProxies.DiscoverService.FeaturedCollaborationResponse FeaturedCollaborationResponse { get; set; }
    [Key("performers_with_extras_container")]
    public Zalsabex.ServiceProxies.DiscoverService.PerformersWithExtrasContainer PerformersWithExtrasContainer { get; set; }
    [Key("albums_with_extras_container")]
    public Zalsabex.ServiceProxies.DiscoverService.AlbumsWithExtrasContainer AlbumsWithExtrasContainer { get; set; }
    [Key("albums_container")]
    public Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer AlbumsContainer { get; set; }
    [Key("tracks_container")]
    public Zalsabex.ServiceProxies.MetadataService2.TracksContainer TracksContainer { get; set; }
    [Key("performers_container")]
    public Zalsabex.ServiceProxies.MetadataService2.PerformersContainer PerformersContainer { get; set; }
  }

  /// <summary>
  /// CheckCacheOnly and ForceRefresh are independent flags, and nothing here stops both from being
  /// true.
  /// </summary>
  [MessagePackObject]
  public class DailyPicksRequest
  {
    [Key("candidates")]
    public DailyPicksCandidate[] Candidates { get; set; }
    [Key("profile_id")]
    public string ProfileId { get; set; }
    [Key("check_cache_only")]
    public bool CheckCacheOnly { get; set; }
    [Key("force_refresh")]
    public bool ForceRefresh { get; set; }
  }

  /// <summary>
  /// One entry in DailyPicksRequest.Candidates; every field is an optional string.
  /// </summary>
  [MessagePackObject]
  public class DailyPicksCandidate
  {
    [Key("type")]
    public string Type { get; set; }
    [Key("candidate_id")]
    public string CandidateId { get; set; }
    [Key("zalsabex_id")]
    public string ZalsabexId { get; set; }
    [Key("reason")]
    public string Reason { get; set; }
  }
}

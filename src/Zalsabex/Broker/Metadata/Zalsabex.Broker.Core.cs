/*
 * Exposes the module's discovery queries to the rest of the broker. Each method turns its
 * identifiers into strings and awaits one call on _discoverproxy, passing the context's
 * Collections, the optional count and any preference arguments. On success it reshapes the raw
 * response into album, performer, work or track types through shared mappers that take the same
 * Metadata.Context. Otherwise it hands the unsuccessful proxy result to the Result constructor of
 * its own return type, so no mapping runs. The profile is always sent as its GuidData string,
 * while performer, album and work ids go through TinySooid.Get before ToString. In this file the
 * methods read no shared state besides _discoverproxy; everything else comes from the arguments
 * and the context.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Eldelin;
using CalriRio;
using System.Collections.Generic;
using System.Linq;
namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module, MediaThread>, Zalsabex.Broker.Api.Metadata
    {
    	/// <summary>
    	/// Unlike most methods here, the proxy takes the performer string before the profile
    	/// string. Both are plain strings, so swapping them would still compile. On success the
    	/// albums are mapped with GetAlbumsWithExtras and wrapped in a DataList, and startYear and
    	/// endYear are copied straight from the response without checks.
    	/// </summary>
    	internal async Task<Result<OneBox_HeydayAlbums>> Discover_PerformerHeydayAlbums(Metadata.Context metacx, long performerid, Sooid profileid, string contentPreferences, string textSources, int? count = null)
    	{
    		// count is forwarded unchanged, null included. textSources is sent by only three
    		// methods: this one, the profile new releases query and the genre new releases query.
    		var result = await _discoverproxy.PerformerHeydayAlbums(TinySooid.Get(performerid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences, textSources);
    		if (result.IsSuccess)
    			return new Result<OneBox_HeydayAlbums>(new OneBox_HeydayAlbums { Albums = GetAlbumsWithExtras(metacx, result.Value).ToDataList(), StartYear = result.Value.startYear, EndYear = result.Value.endYear });
    		return new Result<OneBox_HeydayAlbums>(result);
    	}
    
    	/// <summary>
    	/// This query has no entity id, so only the profile GUID string, count, collections and the
    	/// two preference strings go to the proxy.
    	/// </summary>
    	internal async Task<Result<IList<AlbumWithExtras>>> Discover_ProfileNewReleasesV3(Metadata.Context metacx, Sooid profileid, string contentPreferences, string textSources, int? count = null)
    	{
    		var result = await _discoverproxy.ProfileNewReleasesV3(profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences, textSources);
    		if (result.IsSuccess) return new Result<IList<AlbumWithExtras>>(GetAlbumsWithExtras(metacx, result.Value));
    		return new Result<IList<AlbumWithExtras>>(result);
    	}
    
    	/// <summary>
    	/// The album id is shortened with TinySooid.Get in the same way as performer ids before it
    	/// is sent. The proxy receives it after the profile string, and this query takes no
    	/// textSources.
    	/// </summary>
    	internal async Task<Result<IList<AlbumWithExtras>>> Discover_AlbumNewReleases(Metadata.Context metacx, Sooid profileid, long albumid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.AlbumNewReleases(profileid.GuidData.ToString(), TinySooid.Get(albumid).ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<IList<AlbumWithExtras>>(GetAlbumsWithExtras(metacx, result.Value));
    		return new Result<IList<AlbumWithExtras>>(result);
    	}
    	internal async Task<Result<IList<AlbumWithExtras>>> Discover_PerformerNewReleases(Metadata.Context metacx, Sooid profileid, long performerid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerNewReleases(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<IList<AlbumWithExtras>>(GetAlbumsWithExtras(metacx, result.Value));
    		return new Result<IList<AlbumWithExtras>>(result);
    	}
    	/// <summary>
    	/// The whole response goes to GetPerformerRecommendedAlbums, so a successful result is a
    	/// single PerformerRecommendedAlbums object rather than a list.
    	/// </summary>
    	internal async Task<Result<PerformerRecommendedAlbums>> Discover_PerformerRecommendedAlbums(Metadata.Context metacx, Sooid profileid, long performerid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerRecommendedAlbums(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<PerformerRecommendedAlbums>(GetPerformerRecommendedAlbums(metacx, result.Value));
    		return new Result<PerformerRecommendedAlbums>(result);
    	}
    	/// <summary>
    	/// The method takes the performer id before the profile, but the proxy receives the profile
    	/// string first. Keep the two apart when adding similar methods, because both arrive at the
    	/// proxy as strings.
    	/// </summary>
    	internal async Task<Result<IList<WorkLite>>> Discover_PerformerTopWorks(Metadata.Context metacx, long performerid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerTopWorks(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<WorkLite>>(GetWorkLites(metacx, result.Value));
    		return new Result<IList<WorkLite>>(result);
    	}
    	/// <summary>
    	/// The performer queries for top performers, conductors and ensembles differ only in which
    	/// proxy method they call. All three map their responses through GetPerformersWithExtras.
    	/// </summary>
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_PerformerTopPerformers(Metadata.Context metacx, long performerid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerTopPerformers(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_PerformerTopConductors(Metadata.Context metacx, long performerid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerTopConductors(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_PerformerTopEnsembles(Metadata.Context metacx, long performerid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerTopEnsembles(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	/// <summary>
    	/// Work ids take the same TinySooid.Get path as performer ids, and the work queries mirror
    	/// the performer ones one for one.
    	/// </summary>
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_WorkTopPerformers(Metadata.Context metacx, long workid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.WorkTopPerformers(profileid.GuidData.ToString(), TinySooid.Get(workid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_WorkTopConductors(Metadata.Context metacx, long workid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.WorkTopConductors(profileid.GuidData.ToString(), TinySooid.Get(workid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_WorkTopEnsembles(Metadata.Context metacx, long workid, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.WorkTopEnsembles(profileid.GuidData.ToString(), TinySooid.Get(workid).ToString(), count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	/// <summary>
    	/// Genre queries send the genre string exactly as given, with no conversion, right after
    	/// the profile string.
    	/// </summary>
    	internal async Task<Result<IList<WorkLite>>> Discover_GenreTopWorks(Metadata.Context metacx, string genre, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.GenreTopWorks(profileid.GuidData.ToString(), genre, count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<WorkLite>>(GetWorkLites(metacx, result.Value));
    		return new Result<IList<WorkLite>>(result);
    	}
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_GenreTopComposers(Metadata.Context metacx, string genre, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.GenreTopComposers(profileid.GuidData.ToString(), genre, count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	/// <summary>
    	/// Genre top albums, performers and tracks return the lighter AlbumLite, PerformerLite and
    	/// TrackLite shapes through their own mappers. The other queries here return the WithExtras
    	/// types instead.
    	/// </summary>
    	internal async Task<Result<IList<AlbumLite>>> Discover_GenreTopAlbums(Metadata.Context metacx, string genre, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.GenreTopAlbums(profileid.GuidData.ToString(), genre, count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<IList<AlbumLite>>(GetAlbumLites(metacx, result.Value));
    		return new Result<IList<AlbumLite>>(result);
    	}
    	internal async Task<Result<IList<PerformerLite>>> Discover_GenreTopPerformers(Metadata.Context metacx, string genre, Sooid profileid, int? count = null)
    	{
    		var result = await _discoverproxy.GenreTopPerformers(profileid.GuidData.ToString(), genre, count, metacx.Collections);
    		if (result.IsSuccess) return new Result<IList<PerformerLite>>(GetPerformerLites(metacx, result.Value));
    		return new Result<IList<PerformerLite>>(result);
    	}
    	/// <summary>
    	/// contentPreferences is passed as the last argument after the collections, the same
    	/// position the album queries use.
    	/// </summary>
    	internal async Task<Result<IList<TrackLite>>> Discover_GenreTopTracks(Metadata.Context metacx, string genre, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.GenreTopTracks(profileid.GuidData.ToString(), genre, count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<IList<TrackLite>>(GetTrackLites(metacx, result.Value));
    		return new Result<IList<TrackLite>>(result);
    	}
    	/// <summary>
    	/// The parameter order here is profileid then genre, the reverse of the other genre
    	/// methods. Callers using positional arguments must follow this order.
    	/// </summary>
    	internal async Task<Result<IList<AlbumWithExtras>>> Discover_GenreNewReleases(Metadata.Context metacx, Sooid profileid, string genre, string contentPreferences, string textSources, int? count = null)
    	{
    		var result = await _discoverproxy.GenreNewReleases(profileid.GuidData.ToString(), genre, count, metacx.Collections, contentPreferences, textSources);
    		if (result.IsSuccess) return new Result<IList<AlbumWithExtras>>(GetAlbumsWithExtras(metacx, result.Value));
    		return new Result<IList<AlbumWithExtras>>(result);
    	}
    	internal async Task<Result<IList<AlbumWithExtras>>> Discover_GenreRecommendedAlbums(Metadata.Context metacx, string genre, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.GenreRecommendedAlbums(profileid.GuidData.ToString(), genre, count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess) return new Result<IList<AlbumWithExtras>>(GetAlbumsWithExtras(metacx, result.Value));
    		return new Result<IList<AlbumWithExtras>>(result);
    	}
    	/// <summary>
    	/// preferredLanguages is forwarded as the list itself and takes the place of the content
    	/// preference string that the album queries send.
    	/// </summary>
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_GenreRecommendedPerformers(Metadata.Context metacx, string genre, Sooid profileid, IList<string> preferredLanguages, int? count = null)
    	{
    		var result = await _discoverproxy.GenreRecommendedPerformers(profileid.GuidData.ToString(), genre, count, metacx.Collections, preferredLanguages);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	/// <summary>
    	/// Same as the genre variant but with no genre, so the proxy gets only the profile, count,
    	/// collections and languages.
    	/// </summary>
    	internal async Task<Result<IList<PerformerWithExtras>>> Discover_RecommendedPerformers(Metadata.Context metacx, Sooid profileid, IList<string> preferredLanguages, int? count = null)
    	{
    		var result = await _discoverproxy.RecommendedPerformers(profileid.GuidData.ToString(), count, metacx.Collections, preferredLanguages);
    		if (result.IsSuccess) return new Result<IList<PerformerWithExtras>>(GetPerformersWithExtras(metacx, result.Value));
    		return new Result<IList<PerformerWithExtras>>(result);
    	}
    	/// <summary>
    	/// The proxy takes the genre before the profile here, and no count is sent. The response
    	/// gives a set of works plus a list of forms that each name work ids. The works are mapped
    	/// once and indexed, so each form can look up its own works.
    	/// </summary>
    	internal async Task<Result<DataList<OneBox_WorksByForm>>> Discover_GenreWorksByForm(Metadata.Context metacx, string genre, Sooid profileid)
    	{
    		var result = await _discoverproxy.GenreWorksByForm(genre, profileid.GuidData.ToString(), metacx.Collections);
    		if (result.IsSuccess)
    		{
    			// Distinct is applied to the mapped WorkLites before they are keyed by WorkId, so
    			// a work referenced by several forms is mapped only once.
    			var works = GetWorkLites(metacx, result.Value).Distinct().ToDictionaryDupsOk(x => x.WorkId);
    			// Each raw id is wrapped in a Sooid and passed through TinySooid.Get to build the
    			// lookup key. Forms keep the response order, and the works in each form keep the
    			// order of its workIds. For example, forms A with ids x and y and B with id y give
    			// two entries, with y's WorkLite in both.
    			return new Result<DataList<OneBox_WorksByForm>>(result.Value.forms.Select(x => new OneBox_WorksByForm { Form = x.form, Works = x.workIds.Select(a => works[TinySooid.Get(new Sooid(a))]).ToDataList() }).ToDataList());
    		}
    		return new Result<DataList<OneBox_WorksByForm>>(result);
    	}
    	/// <summary>
    	/// Same as the genre version, except the composer's performer id replaces the genre. It is
    	/// shortened by TinySooid.Get and still comes before the profile string.
    	/// </summary>
    	internal async Task<Result<DataList<OneBox_WorksByForm>>> Discover_ComposerWorksByForm(Metadata.Context metacx, long performerid, Sooid profileid)
    	{
    		var result = await _discoverproxy.ComposerWorksByForm(TinySooid.Get(performerid).ToString(), profileid.GuidData.ToString(), metacx.Collections);
    		if (result.IsSuccess)
    		{
    			// The same index-then-lookup step as the genre version, so any change to how works
    			// are keyed must be made in both places.
    			var works = GetWorkLites(metacx, result.Value).Distinct().ToDictionaryDupsOk(x => x.WorkId);
    			return new Result<DataList<OneBox_WorksByForm>>(result.Value.forms.Select(x => new OneBox_WorksByForm { Form = x.form, Works = x.workIds.Select(a => works[TinySooid.Get(new Sooid(a))]).ToDataList() }).ToDataList());
    		}
    		return new Result<DataList<OneBox_WorksByForm>>(result);
    	}
    
    	/// <summary>
    	/// Tracks are mapped with GetTrackLites, and the single performer is resolved from the
    	/// response's performerId through the context's GetPerformerLite.
    	/// </summary>
    	internal async Task<Result<OneBox_FeaturedCoveredPerformer>> Discover_FeaturedCoveredPerformer(Metadata.Context metacx, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.FeaturedCoveredPerformer(profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess)
    			return new Result<OneBox_FeaturedCoveredPerformer>(new OneBox_FeaturedCoveredPerformer { Tracks = GetTrackLites(metacx, result.Value).ToDataList(), Performer = metacx.GetPerformerLite(new Sooid(result.Value.performerId)) });
    		return new Result<OneBox_FeaturedCoveredPerformer>(result);
    	}
    
    	/// <summary>
    	/// This query returns several performers. Each id in performerIds is resolved in turn
    	/// through GetPerformerLite, so the list matches the response's order and length.
    	/// </summary>
    	internal async Task<Result<OneBox_FeaturedCollaboration>> Discover_FeaturedCollaboration(Metadata.Context metacx, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.FeaturedCollaboration(profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess)
    			return new Result<OneBox_FeaturedCollaboration>(new OneBox_FeaturedCollaboration { Tracks = GetTrackLites(metacx, result.Value).ToDataList(), Performers = result.Value.performerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToDataList() });
    		return new Result<OneBox_FeaturedCollaboration>(result);
    	}
    
    	/// <summary>
    	/// Per-performer variant of the covered performer query. The performer passed in is only a
    	/// query input; the performer in the result is whichever one the response's performerId
    	/// names.
    	/// </summary>
    	internal async Task<Result<OneBox_FeaturedCoveredPerformer>> Discover_PerformerFeaturedCoveredPerformer(Metadata.Context metacx, long performerid, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerFeaturedCoveredPerformer(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess)
    			return new Result<OneBox_FeaturedCoveredPerformer>(new OneBox_FeaturedCoveredPerformer { Tracks = GetTrackLites(metacx, result.Value).ToDataList(), Performer = metacx.GetPerformerLite(new Sooid(result.Value.performerId)) });
    		return new Result<OneBox_FeaturedCoveredPerformer>(result);
    	}
    
    	/// <summary>
    	/// Per-performer variant of the collaboration query, with the performer string after the
    	/// profile string. The result is built exactly as in Discover_FeaturedCollaboration.
    	/// </summary>
    	internal async Task<Result<OneBox_FeaturedCollaboration>> Discover_PerformerFeaturedCollaboration(Metadata.Context metacx, long performerid, Sooid profileid, string contentPreferences, int? count = null)
    	{
    		var result = await _discoverproxy.PerformerFeaturedCollaboration(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, contentPreferences);
    		if (result.IsSuccess)
    			return new Result<OneBox_FeaturedCollaboration>(new OneBox_FeaturedCollaboration { Tracks = GetTrackLites(metacx, result.Value).ToDataList(), Performers = result.Value.performerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToDataList() });
    		return new Result<OneBox_FeaturedCollaboration>(result);
    	}
    }
}

/*
 * Converts performer query criteria to and from a binary message so they can be saved and loaded.
 * Deserialize decodes the bytes, checks the version, picks a default combination mode, and maps
 * every field back through extension helpers. Those helpers resolve tags, locations, genres and
 * similar performers against the given library. Serialize maps the same fields the other way and
 * always writes version 3. RequiresMissingItems is not stored. On read it is rebuilt from whatever
 * the tag lookups and the required locations lookup report through a shared flag.
 */
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music.QueryExtensions;
using System;
using System.Linq;

namespace Zalsabex.Broker.Music{
	/// <summary>
	/// Holds no state of its own, so both methods can be called in any order. The library passed in
	/// is used only to resolve references and turn them into stored ids.
	/// </summary>
	public static class PerformerQueryCriteriaSerializer{
		/// <summary>
		/// Fields without a mode of their own fall back to a default that depends on the version.
		/// Version 1 defaults to Or and later versions default to And, while a mode stored in the
		/// message always wins through the null-coalescing fallbacks. A missing ordering or
		/// direction becomes enum value 0. The requiresMissingItems flag is passed by reference to
		/// the four tag lookups and the required locations lookup, and its final value is copied
		/// into the result. The excluded locations lookup does not receive it. Performer tags are
		/// resolved from ids together with stored names, while composer tags get an empty name
		/// list.
		/// </summary>
		public static PerformerQueryCriteria Deserialize( Library library, byte[] bytes){
			// The payload must decode to a performer criteria message, or the cast throws.
			var msg=(MusicQuery.PerformerCriteria)(PELRAVIAMessageHelper.DecodeBinaryMessage(bytes));
			//if we don't recognize the version, throw a format exception.This exception can be caught, and a default queryCriteria returned to bring us back online.
			if((msg.Version!=1)&&(msg.Version>3)){
				// Only versions above 3 reach this line, because a version of 1 can never be
				// greater than 3. For example, 4 throws, while 1, 2 and 3 pass through.
				throw new FormatException("unsupported version for performer query: "+msg.Version);
			}
			//the back versioning rules go here
			//For version 1 of query criteria, all required/excluded booleans should be combined using "or" instead of "and"
			var mode=(msg.Version==1)?CriteriaMode.Or:CriteriaMode.And;
			//we don't actually do anything with this boolean yet, but will pass it to the performers query.
			var requiresMissingItems=false;
			//give it back
			return new PerformerQueryCriteria
			{
				//common fields
				UiLanguage=msg.UiLanguage,
				Ordering=new PerformerQueryOrdering{
					Ordering=(PerformerOrdering)(msg.Ordering??0),
					Direction=(OrderingDirection)(msg.Direction??0)
				},
				IncludeUninterestingComposers=msg.IncludeUninterestingComposers.FromQueryBoolean(),
				IncludeInterestingComposers=msg.IncludeInterestingComposers.FromQueryBoolean(),
				Substring=msg.Substring,
				TextFilter=msg.TextFilter,
				//roles
				RequireIsMainPerformer=msg.RequireIsMainPerformer.FromQueryBoolean(),
				ExcludeIsMainPerformer=msg.ExcludeIsMainPerformer.FromQueryBoolean(),
				RequireIsComposer=msg.RequireIsComposer.FromQueryBoolean(),
				ExcludeIsComposer=msg.ExcludeIsComposer.FromQueryBoolean(),
				RequireIsClassicalComposer=msg.RequireIsClassicalComposer.FromQueryBoolean(),
				ExcludeIsClassicalComposer=msg.ExcludeIsClassicalComposer.FromQueryBoolean(),
				RequireIsConductor=msg.RequireIsConductor.FromQueryBoolean(),
				ExcludeIsConductor=msg.ExcludeIsConductor.FromQueryBoolean(),
				//tags
				RequirePerformerTags=msg.RequirePerformerTagIds.FromQueryTagList(library,msg.RequireTags,ref requiresMissingItems),
				ExcludePerformerTags=msg.ExcludePerformerTagIds.FromQueryTagList(library,msg.ExcludeTags,ref requiresMissingItems),
				RequireComposerTags=msg.RequireComposerTagIds.FromQueryTagList(library,Array.Empty<string>(),ref requiresMissingItems),
				ExcludeComposerTags=msg.ExcludeComposerTagIds.FromQueryTagList(library,Array.Empty<string>(),ref requiresMissingItems),
				//Locations
				RequireLocations=msg.RequireLocations.FromQueryLocationList(library,ref requiresMissingItems),
				ExcludeLocations=msg.ExcludeLocations.FromQueryLocationList(library),
				//types
				RequireTypes=msg.RequireTypes.Select(x=>(PerformerType)x).ToArray(),
				ExcludeTypes=msg.ExcludeTypes.Select(x=>(PerformerType)x).ToArray(),
				//biographical criteria
				BirthPlacesMode=msg.BirthPlacesMode.FromQuery()??mode,
				RequireBirthPlaces=msg.RequireBirthPlaces,
				ExcludeBirthPlaces=msg.ExcludeBirthPlaces,
				DeathPlacesMode=msg.DeathPlacesMode.FromQuery()??mode,
				RequireDeathPlaces=msg.RequireDeathPlaces,
				ExcludeDeathPlaces=msg.ExcludeDeathPlaces,
				CountriesMode=msg.CountriesMode.FromQuery()??mode,
				RequireCountries=msg.RequireCountries,
				ExcludeCountries=msg.ExcludeCountries,
				PeriodsMode=msg.PeriodsMode.FromQuery()??mode,
				RequirePeriods=msg.RequirePeriods,
				ExcludePeriods=msg.ExcludePeriods,
				RequireIsFavorite=msg.RequireIsFavorite.FromQueryBoolean(),
				ExcludeIsFavorite=msg.ExcludeIsFavorite.FromQueryBoolean(),
				RequireIsBanned=msg.RequireIsBanned.FromQueryBoolean(),
				ExcludeIsBanned=msg.ExcludeIsBanned.FromQueryBoolean(),
				MinYearAlive=msg.MinYearAlive,
				MaxYearAlive=msg.MaxYearAlive,
				MinYearActive=msg.MinYearActive,
				MaxYearActive=msg.MaxYearActive,
				RequireHasGenres=msg.RequireHasGenres.FromQueryBoolean(),
				ExcludeHasGenres=msg.ExcludeHasGenres.FromQueryBoolean(),
				MinAlbumCount=msg.MinAlbumCount,
				MaxAlbumCount=msg.MaxAlbumCount,
				RequireIsExportSupported=msg.RequireIsExportSupported.FromQueryBoolean(),
				ExcludeIsExportSupported=msg.ExcludeIsExportSupported.FromQueryBoolean(),
				IncludeHidden=msg.IncludeHidden.FromQueryBoolean(),
				//genres
				GenresMode=msg.GenresMode.FromQuery()??mode,
				RequireGenres=msg.RequireGenres,
				ExcludeGenres=msg.ExcludeGenres,
				RequireGenreObjects=msg.RequireGenres.FromQueryGenreList(library),
				ExcludeGenreObjects=msg.ExcludeGenres.FromQueryGenreList(library),
				//similar to performers
				SimilarToPerformers=msg.SimilarToPerformers.FromQueryPerformerList(library),
				//language prefs
				LanguagePreferences=msg.LanguagePreferences,
				//requires missing items
				RequiresMissingItems=requiresMissingItems
			};	
		}
		/// <summary>
		/// The message is always written as version 3, so a saved version 1 criteria is rewritten
		/// with the explicit modes held in the criteria.
		/// </summary>
		public static byte[] Serialize( Library library, PerformerQueryCriteria criteria){
			// The genre lists are written by merging the names of the resolved genre objects with
			// the raw genre names and removing duplicates. For example, objects {Jazz} and names
			// {Jazz, Blues} become {Jazz, Blues}. On load the merged list fills both the name list
			// and the resolved object list, so a name can show up in both after a round trip. Tags
			// are written only as ids from the library, and performer types are written as their
			// integer values, so renumbering PerformerType changes what saved criteria mean.
			return
			PELRAVIAMessageHelper.EncodeBinaryMessage((IMessage)new MusicQuery.PerformerCriteria
			{
				// This must stay within the range that Deserialize accepts, or saved settings will
				// fail to load.
				Version=3,
				//common fields
				UiLanguage=criteria.UiLanguage,
				Ordering=((int)criteria.Ordering.Ordering).ToQueryEnum(),
				Direction=((int)criteria.Ordering.Direction).ToQueryEnum(),
				IncludeUninterestingComposers=criteria.IncludeUninterestingComposers.ToQueryBoolean(),
				IncludeInterestingComposers=criteria.IncludeInterestingComposers.ToQueryBoolean(),
				Substring=criteria.Substring,
				TextFilter=criteria.TextFilter,
				//roles
				RequireIsMainPerformer=criteria.RequireIsMainPerformer.ToQueryBoolean(),
				ExcludeIsMainPerformer=criteria.ExcludeIsMainPerformer.ToQueryBoolean(),
				RequireIsComposer=criteria.RequireIsComposer.ToQueryBoolean(),
				ExcludeIsComposer=criteria.ExcludeIsComposer.ToQueryBoolean(),
				RequireIsClassicalComposer=criteria.RequireIsClassicalComposer.ToQueryBoolean(),
				ExcludeIsClassicalComposer=criteria.ExcludeIsClassicalComposer.ToQueryBoolean(),
				RequireIsConductor=criteria.RequireIsConductor.ToQueryBoolean(),
				ExcludeIsConductor=criteria.ExcludeIsConductor.ToQueryBoolean(),
				//Location
				RequireLocations=criteria.RequireLocations.ToQueryLocationList(),
				ExcludeLocations=criteria.ExcludeLocations.ToQueryLocationList(),
				//tags
				RequirePerformerTagIds=criteria.RequirePerformerTags.ToQueryTagList(library),
				ExcludePerformerTagIds=criteria.ExcludePerformerTags.ToQueryTagList(library),
				RequireComposerTagIds=criteria.RequireComposerTags.ToQueryTagList(library),
				ExcludeComposerTagIds=criteria.ExcludeComposerTags.ToQueryTagList(library),
				//types
				RequireTypes=criteria.RequireTypes.Select(x=>(int)x).ToList(),
				ExcludeTypes=criteria.ExcludeTypes.Select(x=>(int)x).ToList(),
				//biographical criteria
				BirthPlacesMode=criteria.BirthPlacesMode.ToQuery(),
				RequireBirthPlaces=criteria.RequireBirthPlaces,
				ExcludeBirthPlaces=criteria.ExcludeBirthPlaces,
				DeathPlacesMode=criteria.DeathPlacesMode.ToQuery(),
				RequireDeathPlaces=criteria.RequireDeathPlaces,
				ExcludeDeathPlaces=criteria.ExcludeDeathPlaces,
				CountriesMode=criteria.CountriesMode.ToQuery(),
				RequireCountries=criteria.RequireCountries,
				ExcludeCountries=criteria.ExcludeCountries,
				PeriodsMode=criteria.PeriodsMode.ToQuery(),
				RequirePeriods=criteria.RequirePeriods,
				ExcludePeriods=criteria.ExcludePeriods,
				RequireIsFavorite=criteria.RequireIsFavorite.ToQueryBoolean(),
				ExcludeIsFavorite=criteria.ExcludeIsFavorite.ToQueryBoolean(),
				RequireIsBanned=criteria.RequireIsBanned.ToQueryBoolean(),
				ExcludeIsBanned=criteria.ExcludeIsBanned.ToQueryBoolean(),
				MinYearAlive=criteria.MinYearAlive,
				MaxYearAlive=criteria.MaxYearAlive,
				MinYearActive=criteria.MinYearActive,
				MaxYearActive=criteria.MaxYearActive,
				RequireHasGenres=criteria.RequireHasGenres.ToQueryBoolean(),
				ExcludeHasGenres=criteria.ExcludeHasGenres.ToQueryBoolean(),
				MinAlbumCount=criteria.MinAlbumCount,
				MaxAlbumCount=criteria.MaxAlbumCount,
				RequireIsExportSupported=criteria.RequireIsExportSupported.ToQueryBoolean(),
				ExcludeIsExportSupported=criteria.ExcludeIsExportSupported.ToQueryBoolean(),
				//genres
				GenresMode=criteria.GenresMode.ToQuery(),
				RequireGenres=criteria.RequireGenreObjects.Select(x=>x.Name).Concat(criteria.RequireGenres).Distinct().ToList(),
				ExcludeGenres=criteria.ExcludeGenreObjects.Select(x=>x.Name).Concat(criteria.ExcludeGenres).Distinct().ToList(),
				IncludeHidden=criteria.IncludeHidden.ToQueryBoolean(),
				//Similar to performers
				SimilarToPerformers=criteria.SimilarToPerformers.ToQueryPerformerList(library),
				//Language preferences
				LanguagePreferences=criteria.LanguagePreferences
				//requires missing items intentionally not serialized
			});
		}
	}
}

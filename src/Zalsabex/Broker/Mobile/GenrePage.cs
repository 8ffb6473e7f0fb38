/*
 * Builds the mobile genre page as a tree of page items whose data is fetched lazily. Build wraps
 * one deferred builder that loads the genre, emits its info JSON, and passes the genre's name and
 * sample albums and performers to BuildOneboxes. BuildOneboxes combines two sample sections, built
 * at once, with seven deferred builders. Each builder makes one library or radio call keyed by the
 * genre name and the context's profile id. Every section ends as either content or an Empty item
 * under its own page key.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	public static class GenrePage
	{
		static Logger Log = new Logger("mobile/page/genre", "roonmobiledebug");

		/// <summary>
		/// Builds a page with a single deferred builder. GetGenre runs only when that builder is
		/// invoked, and hidden items are in the result only with the include-hidden setting, as in the
		/// genre browser.
		/// </summary>
		public static Page Build(Context cx, string genrename, BrowseSettings settings)
		{
			return new Page("page.genre", new Builder[] {
				new Builder(async () =>
				{
					Log.WriteInfo("GetGenre " + genrename);
					PageItem finalResult;
					// The genre is looked up by name, and the include-hidden flag comes straight
					// from the browse settings.
					Result<Genre> r = await cx.Api.Library.GetGenre(new GetGenreParameters() { IncludeHidden = settings.IncludeHiddenItems }, genrename);
					Log.WriteInfo("    result " + r.Status);
					// There are three outcomes: success builds the info and oneboxes, NotFound
					// gives a not-found page, and any other status becomes an error fragment
					// carrying the result.
					if (r.IsSuccess)
					{
						try
						{
							var genre = r.Value;
							var lang = settings.UiLanguage;

							// The info JSON is marked Priority.First, and the oneboxes follow it
							// in the same group. A null parent yields a null "parent" value
							// through the null-conditional access.
							finalResult = new Group(new PageItem[] {
								new Json("page.genre.info", new JDictionary {
									{ "parent", genre.Parent?.Name },
									{ "localizedParent", genre.GetLocalizedParentName(lang) },
									{ "name", genre.Name },
									{ "localizedName", genre.GetLocalizedName(lang) },
									{ "description", genre.Description },
									{ "imageUri", genre.Image.ImageToApi() },
									{ "subGenres", genre.Subgenres.Select(subgenre => subgenre.BrowserGenreToApi(lang)).AsJList() }
								}, null, null, Priority.First),
								// oneboxes
								BuildOneboxes(cx, genre.Name, genre.SampleAlbums.ToArray(), genre.SamplePerformers.ToArray(), settings)
							});
						}
						finally
						{
							// This runs whether or not building the items threw, so the genre
							// value is released on both the success and exception paths.
							r.Value.Destroy();
						}
					}
					else if (r.Status == Base.Status.NotFound)
					{
						finalResult = new NotFound("page.not_found");
					}
					else
					{
						// Passing the failed result lets the fragment carry its status.
						finalResult = new ErrorFragment("page.unexpected_error", null, null, null, r);
					}

					return finalResult;
				})
			});
		}


		/// <summary>
		/// The sections appear in array order: your albums, your artists, new releases, recommended
		/// albums, recommended artists, top composers, notable compositions, popular stations and
		/// local stations. Only the first two are built from data already in hand.
		/// </summary>
		public static PageItem BuildOneboxes(Context cx, string genrename, AlbumLite[] samplealbums, PerformerLite[] sampleperformers, BrowseSettings settings)
		{
			// An empty sample array gives an Empty item under the section key. Otherwise the group
			// pairs metadata objects with a JSON list of ids, so the JSON lists only ids and the
			// entity data travels alongside it.
			return new Group(new PageItem[] {
					samplealbums.Length == 0
						? new Empty("page.genre.your_albums")
						: new Group(new PageItem[] { samplealbums.ToApiMetadataObjects(cx, settings),
							new Json("page.genre.your_albums", new JDictionary
							{
								{ "albums", samplealbums.Select(x => x.AlbumIdToApi()).AsJList() },
							})
						}),

					sampleperformers.Length == 0
						? new Empty("page.genre.your_artists")
						: new Group(new PageItem[] { sampleperformers.ToApiMetadataObjects(cx, settings),
							new Json("page.genre.your_artists", new JDictionary
							{
								{ "artists", sampleperformers.Select(x => x.PerformerIdToApi()).AsJList() },
							})
						}),
					// new audio releases
					new Builder(async () =>
					{
						var r = await cx.Api.Library.GetOneBoxGenreNewReleases(genrename, cx.ProfileId);
						if (r.IsSuccess)
						{
							return new Group(new PageItem[] { r.Value.ToApiMetadataObjects(cx, settings),
								new Json("page.genre.new_releases_for_fans_of",
									new JDictionary
									{
									{ "albums", r.Value.Select(x => x.AlbumWithExtrasToApi()).AsJList() }
									}) });
						}
						else
						{
							// A failed call still yields this section's key, as an Empty item that
							// carries the result.
							return new Empty("page.genre.new_releases_for_fans_of", null, null, null, r);
						}
					}),

					// recommended albums
					new Builder(async () =>
					{
						var r = await cx.Api.Library.GetOneBoxGenreRecommendedAlbums(genrename, cx.ProfileId);
						if (r.IsSuccess)
						{
							// Here the JSON comes before the metadata objects, which is the
							// reverse of the neighbouring sections.
							return new Group(new PageItem[] {
								new Json("page.genre.recommended_albums",
									new JDictionary
									{
									{ "albums", r.Value.Select(x => x.AlbumWithExtrasToApi()).AsJList() }
									}),
								r.Value.ToApiMetadataObjects(cx, settings) });
						}
						else
						{
							return new Empty("page.genre.recommended_albums", null, null, null, r);
						}
					}),

					// recommended artists
					new Builder(async () =>
					{
						// Unlike the other library calls, this one also receives the settings'
						// localization languages.
						var r = await cx.Api.Library.GetOneBoxGenreRecommendedPerformers(genrename, cx.ProfileId, settings.LocalizationLanguages);
						if (r.IsSuccess)
						{
							return new Group(new PageItem[] { r.Value.ToApiMetadataObjects(cx, settings),
								new Json("page.genre.recommended_artists",
									new JDictionary
									{
									{ "artists", r.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
									}) });
						}
						else
						{
							return new Empty("page.genre.recommended_artists", null, null, null, r);
						}
					}),

					// top composers
					new Builder(async () =>
					{
						var r = await cx.Api.Library.GetOneBoxGenreTopComposers(genrename, cx.ProfileId);
						if (r.IsSuccess)
						{
							return new Group(new PageItem[] { r.Value.ToApiMetadataObjects(cx, settings),
								new Json("page.genre.top_composers",
									new JDictionary
									{
									{ "artists", r.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
									}) });
						}
						else
						{
							return new Empty("page.genre.top_composers", null, null, null, r);
						}
					}),

					// notable compositions
					new Builder(async () =>
					{
						var r = await cx.Api.Library.GetOneBoxGenreWorksByForm(genrename, cx.ProfileId);
						if (r.IsSuccess)
						{
							// Each form becomes an entry with its raw and localized name plus its
							// work ids. The metadata for every work across all forms is flattened
							// with SelectMany into one set.
							return new Group(new PageItem[] {
								new Json("page.genre.notable_compositions",
									new JDictionary
									{
									{ "forms", r.Value.Select(x => new JDictionary
									{
										{ "form", x.Form },
										{ "localizedForm", x.Form.FormStringToApi(settings.UiLanguage) },
										{ "compositions", x.Works.Select(y => y.WorkIdToApi()).AsJList() },
									}).AsJList() }
									}),
								r.Value.SelectMany(x => x.Works).ToApiMetadataObjects(cx, settings) });
						}
						else
						{
							return new Empty("page.genre.notable_compositions", null, null, null, r);
						}
					}),

					// popular stations
					new Builder(async () =>
					{
						// This asks for up to 50 channels in the genre, ordered by popularity.
						var browseCriteria = new RadioBrowseCriteria()
						{
							Ordering = RadioBrowseOrdering.Popular,
							Genre = genrename
						};

						var r = await cx.Api.Radio.BrowseChannels(cx.ProfileId, browseCriteria, 50);
						// A successful call with zero channels is treated like a failure and
						// produces Empty.
						if (r.IsSuccess && r.Value.Count > 0)
						{
							return new Group(new PageItem[] {
									new Json("page.genre.popular_stations", new JDictionary
										{
											{ "stations", r.Value.Select(x => x.ChannelToApi()).AsJList() }
										})
								});
						}
						else
						{
							return new Empty("page.genre.popular_stations", null, null, null, r);
						}
					}),

					// local stations
					new Builder(async () =>
					{
						// This is the same request as popular stations, but ordered by location
						// and limited by MaxDistance = 100. An empty success again falls through
						// to Empty.
						var browseCriteria = new RadioBrowseCriteria()
						{
							Ordering = RadioBrowseOrdering.Location,
							Genre = genrename,
							MaxDistance = 100
						};

						var r = await cx.Api.Radio.BrowseChannels(cx.ProfileId, browseCriteria, 50);
						if (r.IsSuccess && r.Value.Count > 0)
						{
							return new Group(new PageItem[] {
									new Json("page.genre.local_stations", new JDictionary
									{
											{ "stations", r.Value.Select(x => x.ChannelToApi()).AsJList() }
									})
								});
						}
						else
						{
							return new Empty("page.genre.local_stations", null, null, null, r);
						}
					})
				});
		}
	}
}

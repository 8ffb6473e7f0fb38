/*
 * Builds the browse menus of a music broker's client API as a tree of UList pages. Each UItem row
 * carries a ULoadAction delegate, so each level is built only when the client opens it.
 * LoadHierarchy opens a menu by name and Load opens a row the client got earlier; both run their
 * work through Post and hand the single result back through clientcx. Library pages come from
 * library queries that the Default*Query helpers build and the Return*Query callbacks turn into
 * rows, and streaming pages come from the TIDAL and Qobuz service APIs. Action rows resolve the
 * zone from UArgs, issue a transport play or swim request, then pop. UContext carries the profile
 * and display settings that loaders read and that the settings toggles change in place, and the
 * Discard delegate of a list releases the query result that backs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex;
using Eldelin.Broker;
using AlbumLiteVersions = Zalsabex.Broker.Api.AlbumLiteVersions;
using TrackLiteVersions = Zalsabex.Broker.Api.TrackLiteVersions;

namespace Zalsabex.Broker
{
	/// <summary>
	/// Builds the browse menus. Every public entry point posts its work to the owning thread and
	/// hands each result back through the caller's client context.
	/// </summary>
	public class Universe : SharedObject<Universe, MediaThread>
	{

		/// <summary>
		/// Holds the API root and the streaming service objects whose IsLoggedIn flags decide which
		/// top-level rows appear. It is set once in the constructor and never reassigned.
		/// </summary>
		private readonly State _state;

		/// <summary>
		/// Reads ApiRoot from _state on each access instead of caching it. A loader therefore uses
		/// whatever root the state holds when the loader runs, not when its menu row was built.
		/// </summary>
		private Zalsabex.Broker.Api.Broker _api {
			get { return _state.ApiRoot; }
		}

		/// <summary>
		/// Only stores the state. No menus or queries are built here; each list is produced later
		/// by a ULoadAction when the client opens the row that carries it.
		/// </summary>
		public Universe(State state)
		{
			_state = state;
		}

		/// <summary>
		/// This is a shallow copy, so every copy shares the same _state and, through it, the same
		/// API root.
		/// </summary>
		protected override Universe Copy()
		{
			return (Universe)MemberwiseClone();
		}

		/// <summary>
		/// Discard runs on the owning thread because a list's Discard callback releases query
		/// results that were created there.
		/// </summary>
		public void Discard(UList list)
		{
			// The posted callback ignores clientcx, since discarding hands nothing back to the
			// caller.
			Post(clientcx => {
				list.Discard();
			});
		}

		/// <summary>
		/// Opens a menu by name rather than by item. The switch compares the exact string, so
		/// matching is case-sensitive: "Albums" falls to the default branch and gets NotFound,
		/// while "albums" runs LoadAllAlbums. The chosen loader receives the same cx and args as
		/// the request, so a "search" request must already carry its terms in args.InputText.
		/// </summary>
		public void LoadHierarchy(UContext cx, string hierarchy, UArgs args, ResultCallback<ULoadResult> cb_result)
		{
			// Every branch below must call cb_result exactly once, through clientcx, so the caller
			// receives the result on its own context.
			Post (clientcx => {
				// Runs a load action against a synthetic parent item that carries only a title.
				// This lets a named hierarchy open a menu directly, without walking down from the
				// top level.
				Action<string, ULoadAction> make_simple_list = (title, ac) => {
					// The loader may answer at once or later, from a library or service callback.
					// Either way its single result is re-posted to clientcx instead of being
					// passed straight to cb_result.
					ac( cx, new UItem { Title = title }, args, result => {
						clientcx.Post(() => {
							cb_result(result);
						});
					});
				};

				switch (hierarchy) {
				case "browse":
					{
						// The root list is built fresh on each request, so login changes for the
						// streaming services show up the next time "browse" is loaded. It is
						// returned directly, without a loader, because Toplevel needs no parent
						// item.
						var list = Toplevel();

						clientcx.Post(() => {
							cb_result(list.ToResult());
						});
					}
					break;
				case "playlists":
					// Each named case reuses the loader that the matching menu row uses. A
					// hierarchy opened by name therefore lists the same rows as one reached by
					// walking down from the root, apart from the synthetic parent item.
					make_simple_list("Playlists", LoadPlaylists());
					break;
				case "settings":
					make_simple_list("Settings", LoadSettings());
					break;
				case "internet_radio":
					make_simple_list("My Live Radio", LoadInternetRadio());
					break;
				case "albums":
					make_simple_list("Albums", LoadAllAlbums());
					break;
				case "artists":
					make_simple_list("Artists", LoadAllArtists());
					break;
				case "composers":
					make_simple_list("Composers", LoadAllComposers());
					break;
				case "genres":
					make_simple_list("Genres", LoadGenres());
					break;
				case "tags":
					make_simple_list("Tags", LoadTags());
					break;
				case "search":
					// Whatever args.InputText holds, including null or an empty string, goes to
					// UnifiedSearch unchanged; this branch makes no check of its own.
					make_simple_list("Search", LoadSearch());
					break;
				// An unknown hierarchy name gets a NotFound status, not an empty list.
				default:
					clientcx.Post(() => {
						// Status.NotFound is passed where a ULoadResult result is expected, which
						// relies on a conversion from Status defined alongside those types.
						cb_result(Status.NotFound);
					});
					break;
				}
			});
		}

		/// <summary>
		/// Opens any item the client got from an earlier list. The item's own Load delegate does
		/// the work. That delegate was set when the parent list was built and captures the entity
		/// to load, such as an album, a performer or a search result.
		/// </summary>
		public void Load(UContext cx, UItem item, UArgs args, ResultCallback<ULoadResult> cb_result)
		{
			Post (clientcx => {
				// A null item means the root, so Load(null) and the "browse" hierarchy return the
				// same menu.
				if (item == null) {
					var ret = Toplevel ();

					clientcx.Post (() => {
						cb_result (ret.ToResult ());
					});
				} else if (item.Load != null) {
					// The item is handed to its own loader, which uses it as the parent of the new
					// list it builds through new UList(item).
					item.Load (cx, item, args, result => {
						clientcx.Post(() => {
							cb_result(result);
						});
					});
				} else {
					// Rows built without a Load delegate end here, for example the "No Results"
					// placeholders and the "Not Found" row from NotFound.
					clientcx.Post (() => {
						cb_result (Status.NotFound);
					});
				}
			});
		}

		/// <summary>
		/// Builds the root menu. The four fixed rows come first, a streaming row follows only for a
		/// service that is logged in, and Settings is appended last. For example, with TIDAL logged
		/// in and Qobuz not, the order is Library, Playlists, My Live Radio, Genres, TIDAL,
		/// Settings, so the index of Settings ranges from 4 to 6.
		/// </summary>
		private UList Toplevel()
		{
			var ret = new UList {
				Title = "Explore",
				Items = {
					new UItem {
						Title = "Library",
						Load = LoadLibrary(),
						Hint = UItemHint.List
					},
					new UItem {
						Title = "Playlists",
						Load = LoadPlaylists(),
						Hint = UItemHint.List
					},
					new UItem {
						Title = "My Live Radio",
						Load = LoadInternetRadio(),
						Hint = UItemHint.List
					},
					new UItem {
						Title = "Genres",
						Load = LoadGenres(),
						Hint = UItemHint.List
					}
				}
			};

			// The streaming entries depend on login state when the menu is built. A menu built
			// earlier keeps its old entries until it is rebuilt.
			if (_state.Tidal.IsLoggedIn) {
				ret.Items.Add (new UItem {
					Title = "TIDAL",
					Load = LoadTidal (),
					Hint = UItemHint.List
				});
			}

			if (_state.Qobuz.IsLoggedIn) {
				ret.Items.Add (new UItem {
					Title = "Qobuz",
					Load = LoadQobuz (),
					Hint = UItemHint.List
				});
			}

			ret.Items.Add (new UItem {
				Title = "Settings",
				Load = LoadSettings (),
				Hint = UItemHint.List
			});

			return ret;
		}

		/// <summary>
		/// Builds a one-row list. The row shows the current profile name as its subtitle and opens
		/// a fixed message result instead of a list.
		/// </summary>
		private ULoadAction LoadTest()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "Message",
							Subtitle = GetCurrentProfileName(cx),
							Load= LoadTestMessage(),
							Hint = UItemHint.Action
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTestMessage()
		{
			return (cx,item,args,cb_result) => {
				// ULoadResult.Message gives a message result, not a list, so this action yields
				// text rather than a new page.
				cb_result(ULoadResult.Message("Test Message"));
			};
		}

		/// <summary>
		/// On failure this reports the error through cb_result itself and returns null. Callers
		/// must then return without calling cb_result again, or the client receives two results.
		/// </summary>
		private Zone GetZone(UArgs args, ResultCallback<ULoadResult> cb_result)
		{
			// A request without a zone ID fails here, before any zone lookup.
			if (args.ZoneId == null) {
				cb_result (ULoadResult.Error ("Zone is not configured"));
				return null;
			}

			// Scans the transport's current zones in order and returns the first whose ID equals
			// the requested one. args.ZoneId is nullable, so the null check above must come before
			// .Value is read.
			foreach (var zone in _api.Transport.Zones) {
				if (zone.ZoneId == args.ZoneId.Value) {
					return zone;
				}
			}

			// A zone ID that is present but matches none of the current zones gets its own
			// message, different from the missing-ID case.
			cb_result (ULoadResult.Error ("Zone not found"));
			return null;
		}

		/// <summary>
		/// Every play request made from these menus carries the same fixed click source. isFromHere
		/// tells the transport that playback starts at a given item, not at the beginning.
		/// </summary>
		internal static Api.PlayParameters CreateApiPlayParameters(PlayPriority priority, bool shuffle = false, bool isFromHere = false)
		{
			// Each call builds a new parameters object, so no two requests share an instance.
			// PlayPlaylist is the only caller in this class that passes shuffle or isFromHere; the
			// other play actions pass just the priority.
			return new Api.PlayParameters {
				Priority = priority,
				Shuffle = shuffle,
				IsFromHere = isFromHere,
				ClickSource = "ZalsabexAPI"
			};
		}

		/// <summary>
		/// Analytics are optional. When there is no manager instance, the click source is not
		/// recorded, but playback still starts.
		/// </summary>
		private void PlayApiSwim(Zone zone, Sooid profileId, SwimParameters parameters)
		{
			// The singleton is read once into a local, so the null check and the call use the same
			// instance.
			var mgr = AnalyticsContextManager.Instance;
			if (mgr != null)
				mgr.SetClickPlaySource(zone.ZoneId, "api");

			// The completion callback is null, so playback is fire-and-forget. The menu pops
			// without waiting for the transport.
			_api.Transport.PlaySwim(zone, profileId, parameters, null);
		}

		/// <summary>
		/// Supplies the Profile subtitle in Settings and in the test menu. It walks the account's
		/// profiles on each call, so the name follows whatever profile ID the context holds when
		/// the list is built.
		/// </summary>
		private string GetCurrentProfileName(UContext cx)
		{
			// An empty profile ID, or one that matches no profile, gives a null name, so the
			// subtitle stays blank.
			if (cx.ProfileId != Sooid.Empty) {
				// Profiles are checked in account order, and the first one with a matching ID
				// supplies the name.
				foreach (var profile in _api.Accounts.Account.Profiles) {
					if (profile.ProfileId == cx.ProfileId) {
						return profile.Name;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns an action bound to one profile. LoadProfiles creates one of these for each row,
		/// and the captured profile decides which ID is written into the context.
		/// </summary>
		private ULoadAction LoadSelectProfile(Api.Profile profile)
		{
			return (cx,item,args,cb_result) => {
				// This changes the shared context in place and returns it as UpdatedContext.
				// PopReload then leaves the profile list and rebuilds the parent menu with the new
				// profile.
				cx.ProfileId = profile.ProfileId;

				cb_result(new ULoadResult {
					Type = ULoadType.PopReload,
					UpdatedContext = cx
				});
			};
		}

		private ULoadAction LoadProfiles()
		{
			// Lists all profiles of the account in account order and marks a row "selected" when
			// its ID equals cx.ProfileId. For example, with profiles A and B and cx.ProfileId set
			// to B, row A has an empty subtitle and row B shows "selected". With an ID that
			// matches no profile, no row is marked.
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "",
					Items = _api.Accounts.Account.Profiles.Select(x => new UItem {
						Title = x.Name,
						Subtitle = x.ProfileId == cx.ProfileId ? "selected" : "",
						Load = LoadSelectProfile(x),
						Hint = UItemHint.Action
					}).ToList()
				}.ToResult());
			};
		}

		/// <summary>
		/// This toggle and the two below build no list. Each one mutates cx in place and hands it
		/// back as UpdatedContext, so the new setting reaches later loads through that context.
		/// </summary>
		private ULoadAction LoadComposersSortBy()
		{
			return (cx,item,args,cb_result) => {
				// Each activation flips the setting. Reload redraws the current list so its
				// subtitle shows the new value.
				cx.ComposersSortByLastFirst = !cx.ComposersSortByLastFirst;

				cb_result(new ULoadResult {
					Type = ULoadType.Reload,
					UpdatedContext = cx
				});
			};
		}

		private ULoadAction LoadArtistsSortBy()
		{
			return (cx,item,args,cb_result) => {
				// Same toggle pattern as the composer sort. Album, work and track queries also
				// read this flag through the Default*Query helpers.
				cx.ArtistsSortByLastFirst = !cx.ArtistsSortByLastFirst;

				cb_result(new ULoadResult {
					Type = ULoadType.Reload,
					UpdatedContext = cx
				});
			};
		}

		private ULoadAction LoadShowHiddenItems()
		{
			return (cx,item,args,cb_result) => {
				// Toggling this changes later queries and search results. Lists that are already
				// loaded keep their contents until they are reloaded.
				cx.IncludeHidden = !cx.IncludeHidden;

				cb_result(new ULoadResult {
					Type = ULoadType.Reload,
					UpdatedContext = cx
				});
			};
		}

		/// <summary>
		/// Builds the display settings page. Each subtitle reads cx when the list is built, so a
		/// new value appears only after this list is built again. For example, with IncludeHidden
		/// false the first row reads "No", and after a toggle and reload it reads "Yes".
		/// </summary>
		private ULoadAction LoadDisplaySettings()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "Show Hidden Items",
							Subtitle = cx.IncludeHidden ? "Yes" : "No",
							Load = LoadShowHiddenItems()
						},
						new UItem {
							Title = "Artists Sort By",
							Subtitle = cx.ArtistsSortByLastFirst ? "Last Name" : "First Name",
							Load = LoadArtistsSortBy()
						},
						new UItem {
							Title = "Composers Sort By",
							Subtitle = cx.ComposersSortByLastFirst ? "Last Name" : "First Name",
							Load = LoadComposersSortBy()
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// The Settings page has two rows. The Profile subtitle comes from GetCurrentProfileName,
		/// so it is null when no profile matches cx.ProfileId.
		/// </summary>
		private ULoadAction LoadSettings()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "Profile",
							Subtitle = GetCurrentProfileName(cx),
							Load = LoadProfiles(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Display Settings",
							Load = LoadDisplaySettings(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Library landing page with six rows. Only the Search row carries an InputPrompt, and
		/// LoadSearch reads the entered terms from args.InputText. The other rows load their lists
		/// without any input.
		/// </summary>
		private ULoadAction LoadLibrary()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "Search",
							Load = LoadSearch(),
							InputPrompt = new UInputPrompt {
								Prompt = "Search",
								Action = "Go"
							},
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Artists",
							Load = LoadAllArtists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Albums",
							Load = LoadAllAlbums(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Tracks",
							Load = LoadAllTracks(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Composers",
							Load = LoadAllComposers(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Tags",
							Load = LoadTags(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadSearch()
		{
			return (cx,item,args,cb_result) => {
				// The search runs on the raw input text and returns at most 50 hits per category.
				Debug.WriteInfo("SEARCH " + args.InputText);

				// The completion callback builds the whole page from r. The category loaders below
				// capture r, so that result object stays referenced for as long as those rows
				// exist.
				_api.Library.UnifiedSearch(new Zalsabex.Broker.Api.SearchParameters {
					ProfileId = cx.ProfileId,
					Terms = args.InputText,
					MaxCount = 50,
					IncludeHidden = cx.IncludeHidden
				}, result => {
					if (result.IsSuccess) {
						var r = result.Value;

						// The list subtitle repeats the search text.
						var ret = new UList(item) {
							Subtitle = args.InputText
						};

						// Each non-null top hit below replaces the previous one, so the last match
						// wins. Library hits beat general hits, and within each group a work beats
						// a track, a track beats an album, and so on. For example, with both
						// TopPerformer and TopLibraryAlbum set, the best item is the library
						// album.
						UItem best = null;

						if (r.TopPerformer != null)
							best = MakeArtistItem (cx, r.TopPerformer);

						if (r.TopComposer != null)
							best = MakeComposerItem (cx, r.TopComposer);

						if (r.TopAlbum != null)
							best = MakeAlbumVersionsItem(cx, r.TopAlbum);

						if (r.TopTrack != null)
							best = MakeTrackVersionsItem(cx, r.TopTrack);

						if (r.TopWork != null)
							best = MakeWorkItem (cx, r.TopWork);

						// Library
						if (r.TopWork != null)
							best = MakeWorkItem (cx, r.TopWork);

						if (r.TopLibraryPerformer != null)
							best = MakeArtistItem (cx, r.TopLibraryPerformer);

						if (r.TopLibraryComposer != null)
							best = MakeComposerItem (cx, r.TopLibraryComposer);

						if (r.TopLibraryAlbum != null)
							best = MakeAlbumVersionsItem(cx, r.TopLibraryAlbum);

						if (r.TopLibraryTrack != null)
							best = MakeTrackVersionsItem(cx, r.TopLibraryTrack);

						if (r.TopLibraryWork != null)
							best = MakeWorkItem (cx, r.TopLibraryWork);

						// At most one best item is shown, always first, ahead of the category
						// rows.
						if (best != null)
							ret.Items.Add (best);

						// A category row appears only when it has hits. Its loader reuses the
						// result object that is already loaded, so opening the row sends no new
						// search.
						if (r.Performers.Count > 0) {
							// Category rows follow a fixed order: Artists, Albums, Composers,
							// Playlists, Tags, Tracks, Works. For example, hits in only albums and
							// tracks give any best item first, then Albums, then Tracks, each with
							// a count such as "3 Results".
							ret.Items.Add (new UItem {
								Title = "Artists",
								Subtitle = NResults (r.Performers.Count),
								Load = LoadSearchArtists (r),
								Hint = UItemHint.List
							});
						}

						if (r.Albums.Count > 0) {
							ret.Items.Add (new UItem {
								Title = "Albums",
								Subtitle = NResults (r.Albums.Count),
								Load = LoadSearchAlbums (r),
								Hint = UItemHint.List
							});
						}

						if (r.Composers.Count > 0) {
							ret.Items.Add(new UItem {
								Title = "Composers",
								Subtitle = NResults(r.Composers.Count),
								Load = LoadSearchComposers(r),
								Hint = UItemHint.List
							});
						}

						if (r.Playlists.Count > 0) {
							ret.Items.Add (new UItem {
								Title = "Playlists",
								Subtitle = NResults (r.Playlists.Count),
								Load = LoadSearchPlaylists(r),
								Hint = UItemHint.List
							});
						}

						if (r.Tags.Count > 0) {
							ret.Items.Add (new UItem {
								Title = "Tags",
								Subtitle = NResults (r.Tags.Count),
								Load = LoadSearchTags(r)
							});
						}

						if (r.Tracks.Count > 0) {
							ret.Items.Add (new UItem {
								Title = "Tracks",
								Subtitle = NResults (r.Tracks.Count),
								Load = LoadSearchTracks(r),
								Hint = UItemHint.List
							});
						}

						if (r.Works.Count > 0) {
							ret.Items.Add (new UItem {
								Title = "Works",
								Subtitle = NResults (r.Works.Count),
								Load = LoadSearchWorks(r),
								Hint = UItemHint.List
							});
						}

						// A placeholder row keeps the list non-empty when nothing matched. The row
						// has no Load action, so it cannot be opened.
						if (ret.Items.Count == 0) {
							ret.Items.Add(new UItem {
								Title = "No Results"
							});
						}

						// On the success path exactly one result is sent, after all rows have been
						// added.
						cb_result(ret.ToResult());
					} else {
						// Any search failure is reduced to one generic message. The underlying
						// status is not passed on.
						cb_result(ULoadResult.Error("Unexpected Error"));
					}
				});
			};
		}

		/// <summary>
		/// Lists the works of a unified search result in the order the search returned them. No
		/// query runs and no Discard is set, because the rows come from the captured result.
		/// </summary>
		private ULoadAction LoadSearchWorks(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Works.Select (x => MakeWorkItem (cx, x)).ToList ()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Composer hits become composer rows that open the composer's works, like the rows in the
		/// library composer list.
		/// </summary>
		private ULoadAction LoadSearchComposers(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = sr.Composers.Select(x => MakeComposerItem(cx, x)).ToList()
				}.ToResult());
			};
		}

		/// <summary>
		/// Performer hits use MakeArtistItem, so each row opens the library artist page with its
		/// album query.
		/// </summary>
		private ULoadAction LoadSearchArtists(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Performers.Select (x => MakeArtistItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Track hits are version groups. Each row takes its title and credits from the first
		/// version and opens the full version list.
		/// </summary>
		private ULoadAction LoadSearchTracks(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Tracks.Select (x => MakeTrackVersionsItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Album hits are also version groups. Opening a row lists each version through
		/// LoadAlbumVersions rather than the tracks of one album.
		/// </summary>
		private ULoadAction LoadSearchAlbums(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Albums.Select (x => MakeAlbumVersionsItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Playlist hits open the playlist's entries through LoadPlaylist.
		/// </summary>
		private ULoadAction LoadSearchPlaylists(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Playlists.Select (x => MakePlaylistItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Tag hits open LoadTag, which lists items only for explicit tags.
		/// </summary>
		private ULoadAction LoadSearchTags(UnifiedSearchResults sr)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = sr.Tags.Select (x => MakeTagItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// This overload takes a plain list instead of the unified search result. Its track variant
		/// shows single tracks rather than version groups.
		/// </summary>
		private ULoadAction LoadSearchArtists(IList<PerformerLite> performers)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = performers.Select (x => MakeArtistItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Each track gets its own row with no prefix, with album artist and image, and without a
		/// type label.
		/// </summary>
		private ULoadAction LoadSearchTracks(IList<TrackLite> tracks)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = tracks.Select (x => MakeTrackItem (cx, x, null, true, true, false)).ToList()
				}.ToResult ());
			};
		}

		private ULoadAction LoadSearchWorks(IList<WorkLite> works)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = works.Select (x => MakeWorkItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Unlike the unified-search overload, these album rows open their tracks directly through
		/// MakeAlbumItem, not a version list.
		/// </summary>
		private ULoadAction LoadSearchAlbums(IList<AlbumLite> albums)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Items = albums.Select (x => MakeAlbumItem (cx, x)).ToList()
				}.ToResult ());
			};
		}

		/// <summary>
		/// Seeds a shuffle or radio with one composer. Unlike the artist, tag and genre versions,
		/// it does not set PreplayTrackFromSeed, so that parameter keeps its default.
		/// </summary>
		private ULoadAction SwimComposer(PerformerLite performer, SwimPriority swimprio, bool limittoseed)
		{
			return (cx,item,args,cb_result) => {
				// The play and swim actions below follow this same shape: resolve the zone, and
				// only when that succeeds issue the request and pop.
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Composers = { performer },
						LimitToSeed = limittoseed
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					// The menu pops right after the request is queued. Playback errors therefore
					// never reach this list.
					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list behind the "Play Composer" row that LoadComposer puts first on a composer
		/// page.
		/// </summary>
		private ULoadAction PlayComposer(PerformerLite performer)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							// Shuffle and Start Radio differ only in LimitToSeed. Shuffle keeps to
							// the composer's own material, and radio may widen beyond it.
							Title = "Shuffle",
							Hint = UItemHint.Action,
							Load = SwimComposer(performer, SwimPriority.Now, true)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimComposer(performer, SwimPriority.Now, false)
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Seeds with one performer. PlayArtist offers this action on library, TIDAL and Qobuz
		/// artist pages alike.
		/// </summary>
		private ULoadAction SwimArtist(PerformerLite performer, SwimPriority swimprio, bool limittoseed)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					// PreplayTrackFromSeed starts with a track from the seed itself before the
					// radio continues.
					var parameters = new SwimParameters {
						Priority = swimprio,
						Performers = { performer },
						LimitToSeed = limittoseed,
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		private ULoadAction PlayArtist(PerformerLite performer)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Shuffle",
							Hint = UItemHint.Action,
							Load = SwimArtist(performer, SwimPriority.Now, true)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimArtist(performer, SwimPriority.Now, false)
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Seeds with one tag. PlayTag builds the two rows that call this, with LimitToSeed true
		/// for Shuffle and false for Start Radio.
		/// </summary>
		private ULoadAction SwimTag(TagLite tag, SwimPriority swimprio, bool limittoseed)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Tags = { tag },
						LimitToSeed = limittoseed,
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Same two-row shape as PlayArtist, seeded with a tag. It is opened from the "Play Tag"
		/// row that LoadTag puts first.
		/// </summary>
		private ULoadAction PlayTag(TagLite tag)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Shuffle",
							Load = SwimTag(tag, SwimPriority.Now, true)
						},
						new UItem {
							Title = "Start Radio",
							Load = SwimTag(tag, SwimPriority.Now, false)
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Genres seed the swim by name string, not by an object, so the seed is whatever g.Name
		/// held when LoadGenre built the row.
		/// </summary>
		private ULoadAction SwimGenre(string genre, SwimPriority swimprio, bool limittoseed)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Genres = { genre },
						LimitToSeed = limittoseed,
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Opened from the "Play Genre" row at the top of a genre page.
		/// </summary>
		private ULoadAction PlayGenre(string genre)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Shuffle",
							Hint = UItemHint.Action,
							Load = SwimGenre(genre, SwimPriority.Now, true)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimGenre(genre, SwimPriority.Now, false)
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Plays a whole work at the given priority. On a work page the work passed in is the
		/// object fetched by LoadWork's GetWork call, not the lighter value from the list row.
		/// </summary>
		private ULoadAction PlayWork(WorkLite work, PlayPriority playprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					// Hidden items are included or left out according to the current display
					// setting.
					_api.Transport.PlayWork(
						zone, cx.ProfileId,
						CreateApiPlayParameters(playprio),
						work, cx.IncludeHidden, true, null);
					// No completion callback is passed to the transport, so Pop follows at once
					// and this action never learns whether playback started.
					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// LimitToSeed is not set here, so the swim uses the SwimParameters default for it. The
		/// performance, track, playlist and album seeds below do the same.
		/// </summary>
		private ULoadAction SwimWork(WorkLite work, SwimPriority swimprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Works = { work },
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list behind the "Play Work" row of a work page. Each play row gets its own
		/// closure from the two-argument PlayWork overload above.
		/// </summary>
		private ULoadAction PlayWork(WorkLite work)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							// Add Next maps to Playoneafterdefault and Queue maps to Next. Keep
							// this mapping when editing the labels.
							Title = "Play Now",
							Hint = UItemHint.Action,
							Load = PlayWork(work, PlayPriority.Now)
						},
						new UItem {
							Title = "Add Next",
							Hint = UItemHint.Action,
							Load = PlayWork(work, PlayPriority.Next)
						},
						new UItem {
							Title = "Queue",
							Hint = UItemHint.Action,
							Load = PlayWork(work, PlayPriority.Next)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimWork(work, SwimPriority.Now)
						}
					}
				}.ToResult ());
			};
		}

		/// <summary>
		/// Plays one performance of a work. Whether hidden tracks are included follows the current
		/// display setting.
		/// </summary>
		private ULoadAction PlayPerformance(PerformanceLite performance, PlayPriority playprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					_api.Transport.PlayPerformance(
						zone, cx.ProfileId,
						CreateApiPlayParameters(playprio),
						performance, cx.IncludeHidden, null);
					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Seeds a swim with one performance and plays a track from it first.
		/// </summary>
		private ULoadAction SwimPerformance(PerformanceLite performance, SwimPriority swimprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Performances = { performance },
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list opened from each performance row on a work page. MakePerformanceItem sets it
		/// as the row's Load.
		/// </summary>
		private ULoadAction PlayPerformance(PerformanceLite performance)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Play Now",
							Hint = UItemHint.Action,
							Load = PlayPerformance(performance, PlayPriority.Now)
						},
						new UItem {
							Title = "Add Next",
							Hint = UItemHint.Action,
							Load = PlayPerformance(performance, PlayPriority.Next)
						},
						new UItem {
							Title = "Queue",
							Hint = UItemHint.Action,
							Load = PlayPerformance(performance, PlayPriority.Next)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimPerformance(performance, SwimPriority.Now)
						}
					}
				}.ToResult ());
			};
		}

		/// <summary>
		/// Plays one track. Unlike the album, work and performance calls, no IncludeHidden flag is
		/// passed.
		/// </summary>
		private ULoadAction PlayTrack(TrackLite track, PlayPriority playprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					_api.Transport.PlayTrack(zone, cx.ProfileId,
						CreateApiPlayParameters(playprio),
						track, null);
					Pop(cb_result);
				}
			};
		}

		private ULoadAction SwimTrack(TrackLite track, SwimPriority swimprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Tracks = { track },
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list for one playlist entry, set by MakePlaylistItemItem. It captures both the
		/// playlist and the entry, so the first row can play the playlist from this entry while the
		/// other rows use the entry's track.
		/// </summary>
		private ULoadAction PlayPlaylistItem(Playlist playlist, PlaylistItem plitem)
		{
			return (cx,item,args,cb_result) => {
				var ret = new UList(item) {
					Hint = UListHint.ActionList
				};

				// Play From Here plays the whole playlist starting at this entry. The other
				// actions act on this entry's track alone.
				ret.Items.Add(new UItem {
					Title = "Play From Here",
					Hint = UItemHint.Action,
					Load = PlayPlaylist(playlist, PlayPriority.Now, plitem)
				});

				ret.Items.Add(new UItem {
					Title = "Play Now",
					Hint = UItemHint.Action,
					Load = PlayTrack(plitem.Track, PlayPriority.Now)
				});

				ret.Items.Add(new UItem {
					Title = "Add Next",
					Hint = UItemHint.Action,
					Load = PlayTrack(plitem.Track, PlayPriority.Next)
				});

				ret.Items.Add(new UItem {
					Title = "Queue",
					Hint = UItemHint.Action,
					Load = PlayTrack(plitem.Track, PlayPriority.Next)
				});

				ret.Items.Add(new UItem {
					Title = "Start Radio",
					Hint = UItemHint.Action,
					Load = SwimTrack(plitem.Track, SwimPriority.Now)
				});

				cb_result(ret.ToResult());
			};
		}

		private ULoadAction PlayTrack(TrackLite track)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Play Now",
							Hint = UItemHint.Action,
							Load = PlayTrack(track, PlayPriority.Now)
						},
						new UItem {
							Title = "Add Next",
							Hint = UItemHint.Action,
							Load = PlayTrack(track, PlayPriority.Next)
						},
						new UItem {
							Title = "Queue",
							Hint = UItemHint.Action,
							Load = PlayTrack(track, PlayPriority.Next)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimTrack(track, SwimPriority.Now)
						}
					}
				}.ToResult ());
			};
		}

		/// <summary>
		/// Plays a playlist. IsFromHere comes from from_playlist_item: Play From Here passes the
		/// entry, giving true, while the playlist page passes null, giving false and playing from
		/// the start. shuffle is forwarded unchanged.
		/// </summary>
		private ULoadAction PlayPlaylist(Playlist playlist, PlayPriority playprio, PlaylistItem from_playlist_item = null, bool shuffle = false)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					_api.Transport.PlayPlaylist(
						zone, cx.ProfileId,
						CreateApiPlayParameters(playprio, shuffle, from_playlist_item != null),
						playlist, from_playlist_item, null);
					Pop(cb_result);
				}
			};
		}

		private ULoadAction SwimPlaylist(Playlist playlist, SwimPriority swimprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Playlists = { playlist },
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list behind the "Play Playlist" row of a playlist page. from_playlist_item goes
		/// to every play row, and LoadPlaylist passes none, so all of them start at the top. Only
		/// the Shuffle row sets shuffle.
		/// </summary>
		private ULoadAction PlayPlaylist(Playlist playlist, PlaylistItem from_playlist_item = null)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Play Now",
							Hint = UItemHint.Action,
							Load = PlayPlaylist(playlist, PlayPriority.Now, from_playlist_item)
						},
						new UItem {
							Title = "Shuffle",
							Hint = UItemHint.Action,
							Load = PlayPlaylist(playlist, PlayPriority.Now, from_playlist_item, shuffle:true)
						},
						new UItem {
							Title = "Add Next",
							Hint = UItemHint.Action,
							Load = PlayPlaylist(playlist, PlayPriority.Next, from_playlist_item)
						},
						new UItem {
							Title = "Queue",
							Hint = UItemHint.Action,
							Load = PlayPlaylist(playlist, PlayPriority.Next, from_playlist_item)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimPlaylist(playlist, SwimPriority.Now)
						}
					}
				}.ToResult ());
			};
		}

		/// <summary>
		/// Plays a whole album. Whether hidden tracks are included follows the display setting.
		/// </summary>
		private ULoadAction PlayAlbum(AlbumLite album, PlayPriority playprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					_api.Transport.PlayAlbum(
						zone, cx.ProfileId,
						CreateApiPlayParameters(playprio),
						album, false, cx.IncludeHidden, null);
					Pop(cb_result);
				}
			};
		}

		private ULoadAction SwimAlbum(AlbumLite album, SwimPriority swimprio)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					var parameters = new SwimParameters {
						Priority = swimprio,
						Albums = { album },
						PreplayTrackFromSeed = true
					};

					PlayApiSwim(zone, cx.ProfileId, parameters);

					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Plays a radio channel directly. It takes no play parameters, so there is no priority or
		/// shuffle. LoadInternetRadio sets this as the Load of each channel row, so opening that
		/// row starts playback with no action list in between.
		/// </summary>
		private ULoadAction PlayChannel(Channel channel)
		{
			return (cx,item,args,cb_result) => {
				var zone = GetZone(args, cb_result);

				if (zone != null) {
					_api.Transport.PlayChannel(zone, cx.ProfileId, channel, null);
					Pop(cb_result);
				}
			};
		}

		/// <summary>
		/// Action list behind the "Play Album" row, which LoadAlbum binds to the fetched album.
		/// </summary>
		private ULoadAction PlayAlbum(AlbumLite album)
		{
			return (cx,item,args,cb_result) => {
				cb_result (new UList (item) {
					Hint = UListHint.ActionList,
					Items = {
						new UItem {
							Title = "Play Now",
							Hint = UItemHint.Action,
							Load = PlayAlbum(album, PlayPriority.Now)
						},
						new UItem {
							Title = "Add Next",
							Hint = UItemHint.Action,
							Load = PlayAlbum(album, PlayPriority.Next)
						},
						new UItem {
							Title = "Queue",
							Hint = UItemHint.Action,
							Load = PlayAlbum(album, PlayPriority.Next)
						},
						new UItem {
							Title = "Start Radio",
							Hint = UItemHint.Action,
							Load = SwimAlbum(album, SwimPriority.Now)
						}
					}
				}.ToResult ());
			};
		}

		/// <summary>
		/// Tells the client to leave the action list once the request has been issued.
		/// </summary>
		private void Pop(ResultCallback<ULoadResult> cb_result)
		{
			cb_result(ULoadResult.Pop);
		}

		/// <summary>
		/// NotFound gives a one-row list, not an error status, so the client still shows a page.
		/// </summary>
		private void NotFound(UItem item, ResultCallback<ULoadResult> cb_result)
		{
			// LoadAlbum, LoadWork and LoadPlaylist call this when their fetch fails. The row has
			// no Load, so opening it reaches the NotFound branch in Load.
			cb_result(new UList(item) {
				Items = {
					new UItem {
						Title = "Not Found",
					}
				}
			}.ToResult());
		}

		string NResults(int n)
		{
			// Singular only for exactly 1. For example, 0 gives "0 Results" and 3 gives "3
			// Results".
			return n == 1 ? "1 Result" : String.Format("{0} Results", n);
		}

		/// <summary>
		/// Same singular rule as NResults. For example, 2 gives "2 Albums" and 1 gives "1 Album".
		/// </summary>
		string NAlbums(int n)
		{
			return n == 1 ? "1 Album" : String.Format("{0} Albums", n);
		}

		string NItems(int n)
		{
			return n == 1 ? "1 Item" : String.Format("{0} Items", n);
		}

		string NTracks(int n)
		{
			return n == 1 ? "1 Track" : String.Format("{0} Tracks", n);
		}

		/// <summary>
		/// Works are labelled as compositions. For example, 1 gives "1 Composition" and 4 gives "4
		/// Compositions".
		/// </summary>
		string NWorks(int n)
		{
			return n == 1 ? "1 Composition" : String.Format("{0} Compositions", n);
		}

		string NArtists(int n)
		{
			return n == 1 ? "1 Artist" : String.Format("{0} Artists", n);
		}

		string NComposers(int n)
		{
			return n == 1 ? "1 Composer" : String.Format("{0} Composers", n);
		}

		/// <summary>
		/// A null count is shown as 0. For example, null gives "0 Albums".
		/// </summary>
		string NAlbums(int? n)
		{
			return NAlbums(n.GetValueOrDefault());
		}

		/// <summary>
		/// Like NAlbums(int?), these overloads treat a null count as 0. Overload resolution picks
		/// them whenever the count has a nullable type.
		/// </summary>
		string NItems(int? n)
		{
			return NItems(n.GetValueOrDefault());
		}

		string NTracks(int? n)
		{
			return NTracks(n.GetValueOrDefault());
		}

		string NWorks(int? n)
		{
			return NWorks(n.GetValueOrDefault());
		}

		string NArtists(int? n)
		{
			return NArtists(n.GetValueOrDefault());
		}

		string NComposers(int? n)
		{
			return NComposers(n.GetValueOrDefault());
		}

		/// <summary>
		/// Lists the profile's tags with default criteria, in the order the query returns them.
		/// Each row opens LoadTag.
		/// </summary>
		private ULoadAction LoadTags()
		{
			return (cx,item,args,cb_result) => {
				_api.Library.TagQuery(cx.ProfileId, new TagQueryCriteria(), result => {
					cb_result(new UList(item) {
						Items = result.Value.Select(x => new UItem {
							Title = x.Name,
							Load = LoadTag(x),
							Hint = UItemHint.List
						}).ToList(),
						Discard = () => {
							// The items were built from this query result, so it is disposed only
							// when the client discards the list, not when the callback returns.
							result.Value.Dispose();
						}
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Reads the library's playlists synchronously, without a query. There is therefore no
		/// Discard and no placeholder row, and an empty library gives an empty list.
		/// </summary>
		private ULoadAction LoadPlaylists()
		{
			return (cx,item,args,cb_result) => {
				var ret = new UList(item);

				foreach (var playlist in _api.Library.Playlists.AllPlaylists) {
					ret.Items.Add(MakePlaylistItem(cx, playlist));
				}

				cb_result(ret.ToResult());
			};
		}

		/// <summary>
		/// Genre rows are sorted by MainPerformerCount, then by AlbumCount only when that is null,
		/// then by 0. For example, a genre with 3 performers and 100 albums sorts as 3, and one
		/// with a null performer count and 7 albums sorts as 7, ahead of it. OrderByDescending is
		/// stable, so ties keep the API's order. Discard here calls Destroy, not Dispose.
		/// </summary>
		private ULoadAction LoadGenres()
		{
			return (cx,item,args,cb_result) => {
				_api.Library.GetToplevelGenres(new GetGenreParameters {
					IncludeHidden = cx.IncludeHidden
				}, result => {
					cb_result(new UList(item) {
						Items = result.Value.Genres.OrderByDescending(x => x.MainPerformerCount ?? x.AlbumCount ?? 0).Select(x => MakeGenreItem(cx, x)).ToList(),
						Discard = () => { result.Value.Destroy(); }
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Builds one genre page: the Play Genre row, then the Artists and Albums rows, then
		/// subgenre rows sorted as in LoadGenres. Each subgenre row loads this method again, so the
		/// menu depth follows the genre tree.
		/// </summary>
		private ULoadAction LoadGenre(BrowserGenre g)
		{
			return (cx,item,args,cb_result) => {
				_api.Library.GetGenre(new GetGenreParameters {
					IncludeHidden = cx.IncludeHidden
				}, g.Name, result => {
					var ret = new List<UItem>();

					ret.Add(new UItem {
						Title = "Play Genre",
						Hint = UItemHint.ActionList,
						Load = PlayGenre(g.Name)
					});

					// The Artists and Albums rows are offered only when the genre has some. A null
					// count is not 0, so a null count still shows the row.
					if (result.Value.MainPerformerCount != 0) {
						ret.Add(new UItem {
							Title = "Artists",
							Hint = UItemHint.List,
							Load = LoadGenreArtists(g)
						});
					}

					if (result.Value.AlbumCount != 0) {
						ret.Add(new UItem {
							Title = "Albums",
							Hint = UItemHint.List,
							Load = LoadGenreAlbums(g)
						});
					}

					foreach (var x in result.Value.Subgenres.OrderByDescending(x => x.MainPerformerCount ?? x.AlbumCount ?? 0)) {
						// Subgenres with both counts exactly 0 are dropped. A null count is not 0,
						// so such subgenres stay in the list.
						if (x.MainPerformerCount == 0 && x.AlbumCount == 0)
							continue;
						// For example, a subgenre with one main performer and a null album count
						// gets the subtitle "1 Artist, 0 Albums".
						ret.Add(new UItem {
							Title = x.Name,
							Subtitle = String.Format("{0}, {1}", NArtists(x.MainPerformerCount), NAlbums(x.AlbumCount)),
							Hint = UItemHint.List,
							Load = LoadGenre(x)
						});
					}

					cb_result(new UList(item) {
						Items = ret,
						Discard = () => { result.Value.Destroy(); }
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Lists main performers ordered by name under the artist sort setting.
		/// ReturnPerformerQuery turns each hit into an artist row.
		/// </summary>
		private ULoadAction LoadAllArtists()
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultMainPerformerQuery(cx);

				_api.Library.PerformerQuery(cx.ProfileId, criteria, ReturnPerformerQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadGenreArtists(BrowserGenre g)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultMainPerformerQuery(cx);

				// The Default*Query helpers return new criteria on each call, so adding the genre
				// here does not carry over into other loaders or later loads.
				criteria.RequireGenres.Add(g.Name);

				_api.Library.PerformerQuery(cx.ProfileId, criteria, ReturnPerformerQuery(cx, item, cb_result));
			};
		}

		/// <summary>
		/// Lists all albums ordered by title. Each row opens its tracks through LoadAlbum.
		/// </summary>
		private ULoadAction LoadAllAlbums()
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultAlbumQuery(cx);

				_api.Library.AlbumQuery(cx.ProfileId, criteria, ReturnAlbumQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadGenreAlbums(BrowserGenre g)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultAlbumQuery(cx);

				criteria.RequireGenres.Add(g.Name);

				_api.Library.AlbumQuery(cx.ProfileId, criteria, ReturnAlbumQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadTag(TagLite t)
		{
			return (cx,item,args,cb_result) => {
				// finish and the query callback share ret, so the rows added on either path are in
				// place before finish inserts the play row. For example, an explicit tag holding
				// two albums gives Play Tag first, then the two album rows.
				var ret = new UList(item);

				// The play row is inserted at index 0 after the list is filled, so it comes first
				// on every path, including the failure and non-explicit-tag paths.
				Action finish = () => {
					ret.Items.Insert(0, new UItem {
						Title = "Play Tag",
						Hint = UItemHint.ActionList,
						Load = PlayTag(t)
					});

					cb_result(ret.ToResult());
				};

				// Only explicit tags can list their items. Any other tag gets a "No Results" row
				// plus the play action.
				var explicit_tag = t as ExplicitTag;

				if (explicit_tag != null) {
					// The criteria object is empty, so this method sets no filter or ordering for
					// the tag's items.
					explicit_tag.GetItems(new TagItemQueryCriteria {
					}, result => {
						if (!result.IsSuccess) {
							ret.Items.Add(new UItem {
								Title = "No Results"
							});

							finish();

							return;
						}

						// Each tag item shows its first non-null member in this order. An item
						// with none of these members is skipped.
						foreach (var i in result.Value) {
							if (i.Album != null) {
								ret.Items.Add(MakeAlbumItem(cx, i.Album, true));
							} else if (i.Track != null) {
								ret.Items.Add(MakeTrackItem(cx, i.Track, null, true, true, true));
							} else if (i.Performer != null) {
								ret.Items.Add(MakeArtistItem(cx, i.Performer, true));
							} else if (i.Composer != null) {
								ret.Items.Add(MakeComposerItem(cx, i.Composer, true));
							} else if (i.Work != null) {
								ret.Items.Add(MakeWorkItem(cx, i.Work, true));
							} else if (i.Playlist != null) {
								ret.Items.Add(MakePlaylistItem(cx, i.Playlist, true));
							} else if (i.Genre != null) {
								// Genre items are built inline with a "Genre, " label, in the same
								// style as the type labels the Make* helpers add when
								// explicit_type is true. For example, 4 performers and 12 albums
								// give "Genre, 4 Artists, 12 Albums".
								ret.Items.Add(new UItem {
									Title = i.Genre.Name,
									Subtitle = "Genre, " + String.Format("{0}, {1}", NArtists(i.Genre.MainPerformerCount), NAlbums(i.Genre.AlbumCount)),
									Load = LoadGenre(i.Genre),
									Hint = UItemHint.List
								});
							} else if (i.Tag != null) {
								ret.Items.Add(MakeTagItem(cx, i.Tag, true));
							}
						}

						finish();
					});
				} else {
					ret.Items.Add(new UItem {
						Title = "No Results"
					});

					finish();
				}
			};
		}

		/// <summary>
		/// This loader and the four below each add one tag to new default criteria. Works, tracks
		/// and albums use RequireTags, composers use RequireComposerTags and artists use
		/// RequirePerformerTags.
		/// </summary>
		private ULoadAction LoadTagWorks(TagLite t)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultWorkQuery(cx);

				criteria.RequireTags.Add(t);

				_api.Library.WorkQuery(cx.ProfileId, criteria, ReturnWorkQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadTagTracks(TagLite t)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultTrackQuery(cx);

				criteria.RequireTags.Add(t);

				_api.Library.TrackQuery(cx.ProfileId, criteria, ReturnTrackQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadTagAlbums(TagLite t)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultAlbumQuery(cx);

				criteria.RequireTags.Add(t);

				_api.Library.AlbumQuery(cx.ProfileId, criteria, ReturnAlbumQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadTagComposers(TagLite t)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultComposerQuery(cx);

				criteria.RequireComposerTags.Add(t);

				_api.Library.PerformerQuery(cx.ProfileId, criteria, ReturnComposerQuery(cx, item, cb_result));
			};
		}

		private ULoadAction LoadTagArtists(TagLite t)
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultMainPerformerQuery(cx);

				criteria.RequirePerformerTags.Add(t);

				_api.Library.PerformerQuery(cx.ProfileId, criteria, ReturnPerformerQuery(cx, item, cb_result));
			};
		}

		/// <summary>
		/// Lists all composers, sorted under the composer setting. Each row opens LoadComposer.
		/// </summary>
		private ULoadAction LoadAllComposers()
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultComposerQuery(cx);

				_api.Library.PerformerQuery(cx.ProfileId, criteria, ReturnComposerQuery(cx, item, cb_result));
			};
		}

		/// <summary>
		/// Lists all tracks ordered by title. The rows use MakeTrackItem's defaults, so each shows
		/// the album artist and the album image.
		/// </summary>
		private ULoadAction LoadAllTracks()
		{
			return (cx, item, args, cb_result) => {
				var criteria = DefaultTrackQuery(cx);

				_api.Library.TrackQuery(cx.ProfileId, criteria, ReturnTrackQuery(cx, item, cb_result));
			};
		}

		/// <summary>
		/// Lists each version of a track as its own row. Opening a row gives that version's play
		/// actions.
		/// </summary>
		private ULoadAction LoadTrackVersions(TrackLiteVersions versions)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = versions.Tracks.Select(x => MakeTrackItem(cx, x, null, true, true, false)).ToList()
				}.ToResult());
			};
		}

		/// <summary>
		/// Versions are shown without the "Album by " label, and each row opens the tracks of that
		/// version.
		/// </summary>
		private ULoadAction LoadAlbumVersions(AlbumLiteVersions versions)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = versions.Albums.Select(x => MakeAlbumItem(cx, x, false)).ToList()
				}.ToResult());
			};
		}

		/// <summary>
		/// Fetches the full album to get its track list. The page starts with the Play Album row,
		/// bound to the fetched album, followed by one row per shown track.
		/// </summary>
		private ULoadAction LoadAlbum(AlbumLite albumlite)
		{
			return (cx,item,args,cb_result) => {
				_api.Library.GetAlbum(albumlite, result => {
					if (result.IsSuccess) {
						var album = result.Value;
						// The finally block destroys the fetched album after cb_result returns, or
						// when building the list throws. This list sets no Discard.
						try {
							var ret = new UList(item);

							ret.Items.Add(new UItem {
								Title = "Play Album",
								Hint = UItemHint.ActionList,
								Load = PlayAlbum(album)
							});

							// Disc-track prefixes are used as soon as any track is off disc 1. For
							// example, disc 2 track 5 shows as "2-5 ", and with a single disc
							// track 5 shows as "5. ".
							var multi_body = album.Tracks.Any(x => x.MediaNumber != 1);

							foreach (var track in album.Tracks) {
								// Hidden tracks are shown only when the display setting includes
								// them.
								if (cx.IncludeHidden || !track.IsHidden) {
									var prefix = multi_body ? track.MediaNumber.ToString() + "-" + track.TrackNumber.ToString() + " " : track.TrackNumber.ToString() + ". ";
									// Album artist and image are left out because all rows are on
									// the same album. The prefix carries the disc and track
									// numbers.
									ret.Items.Add(MakeTrackItem(cx, track, prefix, false, false));
								}
							}

							cb_result(ret.ToResult());
						} finally {
							if (album != null)
								album.Destroy();
						}
					} else {
						NotFound(item, cb_result);
					}
				});
			};
		}

		/// <summary>
		/// Runs two fetches in sequence: the full work, then its library performances. A failure at
		/// either stage gives the Not Found row. On success the page lists the Play Work row, then
		/// one row per performance.
		/// </summary>
		private ULoadAction LoadWork(WorkLite worklite)
		{
			return (cx,item,args,cb_result) => {
				_api.Library.GetWork(worklite, result => {
					// A successful result with a null value is treated as not found.
					if (result.IsSuccess && result.Value != null) {
						var work = result.Value;

						work.GetPerformances(cx.ProfileId, MediaSource.Library, GetPerformancesMode.Performances, new WorkPerformanceQueryCriteria {
						}, result2 => {
							if (result2.IsSuccess) {
								var ret = new UList(item) {
									Discard = () => {
										// The rows were built from the performances result, so it
										// is disposed only when the client discards the list.
										result2.Value.Dispose();
									}
								};

								ret.Items.Add(new UItem {
									Title = "Play Work",
									Hint = UItemHint.ActionList,
									Load = PlayWork(work)
								});

								foreach (var performance in result2.Value) {
									ret.Items.Add(MakePerformanceItem(cx, performance));
								}

								cb_result(ret.ToResult());
							} else {
								NotFound(item, cb_result);
							}
						});
					} else {
						NotFound(item, cb_result);
					}
				});
			};
		}

		/// <summary>
		/// An artist page lists the albums on which the performer is a main performer, ordered
		/// under the artist sort setting, with Play Artist first.
		/// </summary>
		private ULoadAction LoadArtist(PerformerLite performer)
		{
			return (cx,item,args,cb_result) => {
				var criteria = DefaultAlbumQuery (cx);

				criteria.RequireMainPerformers.Add (performer);

				// The play row goes ahead of the album query results.
				var prepend = new [] {
						new UItem {
							Title = "Play Artist",
							Hint = UItemHint.ActionList,
							Load = PlayArtist(performer)
						}
					};

				_api.Library.AlbumQuery (cx.ProfileId, criteria, ReturnAlbumQuery (cx, item, cb_result, prepend));
			};
		}

		/// <summary>
		/// A composer page lists the works by that composer, ordered by title, with Play Composer
		/// first.
		/// </summary>
		private ULoadAction LoadComposer(PerformerLite composer)
		{
			return (cx,item,args,cb_result) => {
				var criteria = DefaultWorkQuery (cx);

				criteria.RequireComposers.Add (composer);

				var prepend = new [] {
						new UItem {
							Title = "Play Composer",
							Hint = UItemHint.ActionList,
							Load = PlayComposer(composer)
						}
					};

				_api.Library.WorkQuery (cx.ProfileId, criteria, ReturnWorkQuery (cx, item, cb_result, prepend));
			};
		}

		/// <summary>
		/// Lists the playlist's entries in the order GetItems returns them, after the Play Playlist
		/// row. Each entry row opens the per-entry action list, and no Discard is set.
		/// </summary>
		private ULoadAction LoadPlaylist(Playlist playlist)
		{
			return (cx,item,args,cb_result) => {
				playlist.GetItems(result => {
					if (result.IsSuccess) {
						var ret = new UList(item);

						ret.Items.Add(new UItem {
							Title = "Play Playlist",
							Hint = UItemHint.ActionList,
							Load = PlayPlaylist(playlist)
						});

						foreach (var i in result.Value) {
							ret.Items.Add(MakePlaylistItemItem(cx, playlist, i));
						}

						cb_result(ret.ToResult());
					} else {
						NotFound(item, cb_result);
					}
				});
			};
		}

		/// <summary>
		/// Work, track and album ordering all follow the artist last-name setting. The composer
		/// setting is not used in these queries.
		/// </summary>
		private WorkQueryCriteria DefaultWorkQuery(UContext cx)
		{
			return new WorkQueryCriteria {
				Ordering = new WorkQueryOrdering {
					Ordering = WorkOrdering.Title,
					OrderByLastFirstName = cx.ArtistsSortByLastFirst
				}
			};
		}

		private TrackQueryCriteria DefaultTrackQuery(UContext cx)
		{
			return new TrackQueryCriteria {
				Ordering = new TrackQueryOrdering {
					Ordering = TrackOrdering.TrackTitle,
					OrderByLastFirstName = cx.ArtistsSortByLastFirst
				}
			};
		}

		private AlbumQueryCriteria DefaultAlbumQuery(UContext cx)
		{
			return new AlbumQueryCriteria {
				Ordering = new AlbumQueryOrdering {
					Ordering = AlbumOrdering.Title,
					OrderByLastFirstName = cx.ArtistsSortByLastFirst
				}
			};
		}

		/// <summary>
		/// Composers sort under the composer setting; this is the only query helper that reads it.
		/// RequireIsComposer keeps out performers who are not composers.
		/// </summary>
		private PerformerQueryCriteria DefaultComposerQuery(UContext cx)
		{
			return new PerformerQueryCriteria {
				Ordering = new PerformerQueryOrdering {
					Ordering = PerformerOrdering.Name,
					OrderByLastFirstName = cx.ComposersSortByLastFirst,
				},
				RequireIsComposer = true
			};
		}

		/// <summary>
		/// Returns only main performers, sorted under the artist setting.
		/// </summary>
		private PerformerQueryCriteria DefaultMainPerformerQuery(UContext cx)
		{
			return new PerformerQueryCriteria {
				Ordering = new PerformerQueryOrdering {
					Ordering = PerformerOrdering.Name,
					OrderByLastFirstName = cx.ArtistsSortByLastFirst,
				},
				RequireIsMainPerformer = true
			};
		}

		/// <summary>
		/// For example, with explicit_type and a WorkCount of 3 the subtitle reads "Composer, 3
		/// Compositions"; without explicit_type it is just "3 Compositions".
		/// </summary>
		private UItem MakeComposerItem(UContext cx, PerformerLite performer, bool explicit_type = false)
		{
			return new UItem {
				Title = performer.Name,
				Subtitle = (explicit_type ? "Composer, " : "") + NWorks(performer.WorkCount),
				Load = LoadComposer(performer),
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// The subtitle joins all composer names with ", ". For example, explicit_type with
		/// composers A and B gives "Work by A, B", and a work with no composers gives "Work by " or
		/// an empty subtitle.
		/// </summary>
		private UItem MakeWorkItem(UContext cx, WorkLite work, bool explicit_type = false)
		{
			return new UItem {
				Title = work.Title,
				Subtitle = (explicit_type ? "Work by " : "") + string.Join(", ", work.Composers.Select(x => x.Name)),
				Load = LoadWork(work),
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// The album count chooses between the counts with and without hidden albums, following the
		/// hidden-items setting.
		/// </summary>
		private UItem MakeArtistItem(UContext cx, PerformerLite performer, bool explicit_type = false)
		{
			return new UItem {
				Title = performer.Name,
				Subtitle = (explicit_type ? "Artist, " : "") + NAlbums(cx.IncludeHidden ? performer.MainPerformerAlbumCountIncludingHidden : performer.MainPerformerAlbumCount),
				Load = LoadArtist(performer),
				Image = performer.Avatar,
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// For example, 4 main performers and 12 albums give "4 Artists, 12 Albums".
		/// </summary>
		private UItem MakeGenreItem(UContext cs, BrowserGenre genre, bool explicit_type = false)
		{
			return new UItem {
				Title = genre.Name,
				Subtitle = String.Format("{0}, {1}", NArtists(genre.MainPerformerCount), NAlbums(genre.AlbumCount)),
				Load = LoadGenre(genre),
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// Builds a row for one performance. Credit names are gathered across all of its tracks,
		/// skipping various-artists and unknown-composer entries. The title reads the first track's
		/// album, so the performance needs at least one track.
		/// </summary>
		private UItem MakePerformanceItem(UContext cx, Performance performance, bool explicit_type = false)
		{
			var performers = new HashSet<string>();
			var names = new List<string>();

			foreach (var track in performance.Tracks) {
				// Only composer, performer, main performer and conductor credits contribute names.
				foreach (var credit in track.Credits.Where(x => x.Type == CreditType.Composer || x.Type == CreditType.Performer || x.Type == CreditType.MainPerformer || x.Type == CreditType.Conductor)) {
					if (credit.Performer.IsVariousArtists)
						continue;
					if (credit.Performer.IsUnknownComposer)
						continue;
					// Names are de-duplicated by merge key, so different spellings of one
					// performer show once. The first spelling seen is kept.
					if (performers.Add(KeyNameHelper.DefaultMergeKey(credit.Performer.Name))) {
						names.Add(credit.Performer.Name);
					}
				}
			}

			var subtitle = String.Join(", ", names);
			// When every credit was skipped or the track has none, the subtitle falls back to
			// "Various Artists".
			if (subtitle == "")
				subtitle = "Various Artists";
			if (explicit_type)
				subtitle = "Performance by " + subtitle;

			// For example, an album titled T and performed by P gives the title "On T by P".
			return new UItem {
				Title = "On " + performance.Tracks[0].Album.Title + " by " + performance.Tracks[0].Album.PerformedBy,
				Subtitle = subtitle,
				Hint = UItemHint.ActionList,
				Load = PlayPerformance(performance)
			};
		}

		private UItem MakeAlbumVersionsItem(UContext cx, AlbumLiteVersions versions, bool explicit_type = false)
		{
			// The version group must be non-empty. The first version supplies the title and image,
			// and opening the item lists every version.
			var template = versions.Albums[0];

			var ret = MakeAlbumItem(cx, template, explicit_type);

			// Load is replaced after MakeAlbumItem, so the row opens the version list instead of
			// the first version's tracks.
			ret.Load = LoadAlbumVersions(versions);

			return ret;
		}

		/// <summary>
		/// The subtitle is the performer string, with "Album by " in front when explicit_type is
		/// set. The row opens the album's tracks.
		/// </summary>
		private UItem MakeAlbumItem(UContext cx, AlbumLite album, bool explicit_type = false)
		{
			return new UItem {
				Title = album.Title,
				Subtitle = (explicit_type ? "Album by " : "") + album.PerformedBy,
				Load = LoadAlbum(album),
				Image = album.Image,
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// The subtitle is the track count, for example "Playlist, 12 Tracks" when explicit_type is
		/// set. Library, search and streaming playlists all use this helper.
		/// </summary>
		private UItem MakePlaylistItem(UContext cx, Playlist playlist, bool explicit_type = false)
		{
			return new UItem {
				Title = playlist.Name,
				Subtitle = (explicit_type ? "Playlist, " : "") + NTracks(playlist.TrackCount),
				Load = LoadPlaylist(playlist),
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// Only explicit tags carry an item count. Any other tag gets an empty subtitle, so with
		/// explicit_type set it reads just "Tag, ".
		/// </summary>
		private string GetTagSubtitle(TagLite tag)
		{
			var explicit_tag = tag as ExplicitTag;

			if (explicit_tag != null) {
				return NItems(explicit_tag.ItemCount);
			}

			return "";
		}

		private UItem MakeTagItem(UContext cx, TagLite tag, bool explicit_type = false)
		{
			return new UItem {
				Title = tag.Name,
				Subtitle = (explicit_type ? "Tag, " : "") + GetTagSubtitle(tag),
				Load = LoadTag(tag),
				Hint = UItemHint.List
			};
		}

		private UItem MakePlaylistItemItem(UContext cx, Playlist playlist, PlaylistItem plitem)
		{
			// The item looks like a plain track row, but opening it gives the playlist-entry
			// actions.
			var ret = MakeTrackItem(cx, plitem.Track, null);

			ret.Hint = UItemHint.ActionList;
			ret.Load = PlayPlaylistItem(playlist, plitem);

			return ret;
		}

		/// <summary>
		/// Same pattern as MakeAlbumVersionsItem: the first version supplies the row's title,
		/// credits and image, and Load is swapped to list each version. The group must hold at
		/// least one track.
		/// </summary>
		private UItem MakeTrackVersionsItem(UContext cx, TrackLiteVersions versions, bool explicit_type = false)
		{
			var template = versions.Tracks [0];

			var ret = MakeTrackItem (cx, template, null, true, true, explicit_type);

			ret.Load = LoadTrackVersions (versions);

			return ret;
		}

		private UItem MakeTrackItem(UContext cx, TrackLite track, string prefix = null, bool include_albumartist = true, bool include_image = true, bool explicit_type = false)
		{
			// Collects credit names for one track with the same filter and merge-key
			// de-duplication as MakePerformanceItem. For example, credits Composer A, Performer A
			// and Conductor B give "A, B".
			var performers = new HashSet<string>();
			var names = new List<string>();

			foreach (var credit in track.Credits.Where(x => x.Type == CreditType.Composer || x.Type == CreditType.Performer || x.Type == CreditType.MainPerformer || x.Type == CreditType.Conductor)) {
				if (credit.Performer.IsVariousArtists)
					continue;
				if (credit.Performer.IsUnknownComposer)
					continue;
				if (performers.Add(KeyNameHelper.DefaultMergeKey(credit.Performer.Name))) {
					names.Add(credit.Performer.Name);
				}
			}

			// The album artist is added after the track credits and only if its merge key is new.
			// For example, credits "A" with album artist "A" still give just "A".
			if (include_albumartist) {
				if (!track.Album.IsVariousArtists) {
					if (performers.Add(KeyNameHelper.DefaultMergeKey(track.Album.PerformedBy))) {
						names.Add(track.Album.PerformedBy);
					}
				}
			}

			var subtitle = String.Join(", ", names.Distinct());
			if (subtitle == "")
				subtitle = "Various Artists";
			if (explicit_type)
				subtitle = "Track by " + subtitle;

			// A null prefix concatenates as an empty string, so only album pages, which pass "5. "
			// or "2-5 ", number their titles; for example "2-5 " and "Intro" give "2-5 Intro".
			// With include_image false the row has no image at all.
			return new UItem {
				Title = prefix + track.Title,
				Subtitle = subtitle,
				Hint = UItemHint.ActionList,
				Load = PlayTrack(track),
				Image = include_image ? track.Album.Image : null
			};
		}

		/// <summary>
		/// Turns a track query into the list result, and a failed query's status reaches the client
		/// unchanged. Rows are built eagerly with ToList, and the query result stays open until
		/// Discard disposes it.
		/// </summary>
		private ResultCallback<Query<TrackLite>> ReturnTrackQuery(UContext cx, UItem item, ResultCallback<ULoadResult> cb_result, IEnumerable<UItem> prepend = null)
		{
			return result => {
				if (!result.IsSuccess) {
					cb_result(new Result<ULoadResult>(result));
					return;
				}

				// Optional prepended rows, such as "Play Artist", go ahead of the query results.
				// On failure the query's status is passed through unchanged.
				prepend = prepend ?? Array.Empty<UItem>();

				cb_result(new UList(item) {
					Items = prepend.Concat(result.Value.Select(x => MakeTrackItem(cx, x)).ToList()).ToList(),
					Discard = () => { result.Value.Dispose(); }
				}.ToResult());
			};
		}

		/// <summary>
		/// Same shape as ReturnTrackQuery, with work rows. LoadComposer passes its Play Composer
		/// row as prepend.
		/// </summary>
		private ResultCallback<Query<WorkLite>> ReturnWorkQuery(UContext cx, UItem item, ResultCallback<ULoadResult> cb_result, IEnumerable<UItem> prepend = null)
		{
			return result => {
				if (!result.IsSuccess) {
					cb_result(new Result<ULoadResult>(result));
					return;
				}

				prepend = prepend ?? Array.Empty<UItem>();

				cb_result(new UList(item) {
					Items = prepend.Concat(result.Value.Select(x => MakeWorkItem(cx, x)).ToList()).ToList(),
					Discard = () => { result.Value.Dispose(); }
				}.ToResult());
			};
		}

		/// <summary>
		/// Same shape, with album rows. LoadArtist passes its Play Artist row as prepend.
		/// </summary>
		private ResultCallback<Query<AlbumLite>> ReturnAlbumQuery(UContext cx, UItem item, ResultCallback<ULoadResult> cb_result, IEnumerable<UItem> prepend = null)
		{
			return result => {
				if (!result.IsSuccess) {
					cb_result(new Result<ULoadResult>(result));
					return;
				}

				prepend = prepend ?? Array.Empty<UItem>();

				cb_result(new UList(item) {
					Items = prepend.Concat(result.Value.Select(x => MakeAlbumItem(cx, x)).ToList()).ToList(),
					Discard = () => { result.Value.Dispose(); }
				}.ToResult());
			};
		}

		/// <summary>
		/// Same shape, with artist rows built by MakeArtistItem.
		/// </summary>
		private ResultCallback<Query<PerformerLite>> ReturnPerformerQuery(UContext cx, UItem item, ResultCallback<ULoadResult> cb_result, IEnumerable<UItem> prepend = null)
		{
			return result => {
				if (!result.IsSuccess) {
					cb_result(new Result<ULoadResult>(result));
					return;
				}

				prepend = prepend ?? Array.Empty<UItem>();

				cb_result(new UList(item) {
					Items = prepend.Concat(result.Value.Select(x => MakeArtistItem(cx, x)).ToList()).ToList(),
					Discard = () => { result.Value.Dispose(); }
				}.ToResult());
			};
		}

		/// <summary>
		/// Same shape, with composer rows. The performer query behind it is limited to composers by
		/// DefaultComposerQuery.
		/// </summary>
		private ResultCallback<Query<PerformerLite>> ReturnComposerQuery(UContext cx, UItem item, ResultCallback<ULoadResult> cb_result, IEnumerable<UItem> prepend = null)
		{
			return result => {
				if (!result.IsSuccess) {
					cb_result(new Result<ULoadResult>(result));
					return;
				}

				prepend = prepend ?? Array.Empty<UItem>();

				cb_result(new UList(item) {
					Items = prepend.Concat(result.Value.Select(x => MakeComposerItem(cx, x)).ToList()).ToList(),
					Discard = () => { result.Value.Dispose(); }
				}.ToResult());
			};
		}

		private ULoadAction LoadInternetRadio()
		{
			return (cx,item,args,cb_result) => {
				// Parts are joined with single spaces, after the languages are joined with ", ".
				// For example, no location, band "AM", frequency "702" and languages X and Y give
				// "AM 702 X, Y". Languages must not be null, since its Count is read.
				Func<Channel, string> get_subtitle = (c) => {
					var bits = new List<string>();

					if (c.Location != null)
						bits.Add(c.Location);
					// Band and frequency are shown only when both are present, so a subtitle reads
					// like "Paris FM 98.0 French".
					if (c.Band != null && c.Frequency != null)
						bits.Add(c.Band + " " + c.Frequency);
					if (c.Languages.Count > 0)
						bits.Add(String.Join(", ", c.Languages));

					return String.Join(" ", bits);
				};

				// Only channels saved in the library are listed.
				_api.Radio.ChannelQuery(cx.ProfileId, new ChannelQueryCriteria {
					RequireInLibrary = true
				}, result => {
					// Each channel row is an Action that plays at once through PlayChannel, with
					// no action list in between.
					var ret = result.Value.Select(x => new UItem {
						Title = x.Name,
						Subtitle = get_subtitle(x),
						Image = x.Image,
						Hint = UItemHint.Action,
						Load = PlayChannel(x)
					}).ToList();

					// An empty result gets a placeholder row that has no action.
					if (ret.Count == 0) {
						ret.Add(new UItem {
							Title = "No Results"
						});
					}

					cb_result(new UList(item) {
						Items = ret,
						Discard = () => { result.Value.Dispose(); }
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// TIDAL landing page with five fixed rows. Nothing is requested from the service until a
		/// row is opened.
		/// </summary>
		private ULoadAction LoadTidal()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "What's New",
							Load = LoadTidalWhatsNew(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "TIDAL Rising",
							Load = LoadTidalRising(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Playlists",
							Load = LoadTidalPlaylists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Genres",
							Load = LoadTidalGenres(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Your Favorites",
							Load = LoadTidalFavorites(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Three static rows, each leading to a sub-page with its own first-page requests.
		/// </summary>
		private ULoadAction LoadTidalWhatsNew()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "Albums",
							Load = LoadTidalWhatsNewAlbums(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Playlists",
							Load = LoadTidalWhatsNewPlaylists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Tracks",
							Load = LoadTidalWhatsNewTracks(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Four static rows, each of which opens one album request of up to 50 entries.
		/// </summary>
		private ULoadAction LoadTidalWhatsNewAlbums()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "New",
							Load = LoadTidalWhatsNewAlbumsNew(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Recommended",
							Load = LoadTidalWhatsNewAlbumsRecommended(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Top 20",
							Load = LoadTidalWhatsNewAlbumsTop20(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Masters",
							Load = LoadTidalWhatsNewAlbumsMasters(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalWhatsNewAlbumsNew()
		{
			return (cx,item,args,cb_result) => {
				// Only the first page is fetched: offset 0, up to 50 entries. There is no paging
				// beyond it.
				_api.Tidal.GetNewAlbums(0, 50, result => {
					if (!result.IsSuccess) {
						// The service's failure status goes back unchanged, unlike search, which
						// reduces any failure to "Unexpected Error". Each TIDAL and Qobuz loader
						// below that makes a request handles failure the same way.
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewAlbumsRecommended()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetRecommendedAlbums(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewAlbumsTop20()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetTopAlbums(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewAlbumsMasters()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetMastersAlbums(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Three static rows, each of which opens a first-page playlist request.
		/// </summary>
		private ULoadAction LoadTidalWhatsNewPlaylists()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "New",
							Load = LoadTidalWhatsNewPlaylistsNew(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Recommended",
							Load = LoadTidalWhatsNewPlaylistsRecommended(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Exclusive",
							Load = LoadTidalWhatsNewPlaylistsExclusive(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalWhatsNewPlaylistsNew()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetNewPlaylists(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewPlaylistsRecommended()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetRecommendedPlaylists(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewPlaylistsExclusive()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetExclusivePlaylists(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewTracks()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "New",
							Load = LoadTidalWhatsNewTracksNew(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Recommended",
							Load = LoadTidalWhatsNewTracksRecommended(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Top20",
							Load = LoadTidalWhatsNewTracksTop20(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalWhatsNewTracksNew()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetNewTracks(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewTracksRecommended()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetRecommendedTracks(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalWhatsNewTracksTop20()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetTopTracks(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Two static rows, for rising albums and rising tracks.
		/// </summary>
		private ULoadAction LoadTidalRising()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "Albums",
							Load = LoadTidalRisingAlbums(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Tracks",
							Load = LoadTidalRisingTracks(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalRisingAlbums()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetRisingAlbums(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalRisingTracks()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetRisingTracks(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Loads the first 50 playlists for mood m, which was captured when LoadTidalPlaylists
		/// built the row.
		/// </summary>
		private ULoadAction LoadTidalMoodPlaylists(TidalMood m)
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetMoodPlaylists(m, 0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// The TIDAL Playlists row lists moods. Each mood row shows its image and opens that mood's
		/// playlists.
		/// </summary>
		private ULoadAction LoadTidalPlaylists()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetMoods(result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Select(x => new UItem {
							Title = x.Name,
							Image = x.Image,
							Load = LoadTidalMoodPlaylists(x),
							Hint = UItemHint.List
						}).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Three static rows, each bound to the genre g chosen on the genres page.
		/// </summary>
		private ULoadAction LoadTidalGenre(TidalGenre g)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "New Playlists",
							Load = LoadTidalGenreNewPlaylists(g),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "New Albums",
							Load = LoadTidalGenreNewAlbums(g),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "New Tracks",
							Load = LoadTidalGenreNewTracks(g),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalGenreNewPlaylists(TidalGenre g)
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetGenrePlaylists(g, 0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalGenreNewTracks(TidalGenre g)
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetGenreTracks(g, 0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalGenreNewAlbums(TidalGenre g)
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetGenreAlbums(g, 0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Lists TIDAL genres with their images. Each row opens LoadTidalGenre.
		/// </summary>
		private ULoadAction LoadTidalGenres()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetGenres(result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Select(x => new UItem {
							Title = x.Name,
							Image = x.Image,
							Load = LoadTidalGenre(x),
							Hint = UItemHint.List
						}).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Three static rows, for favorite artists, albums and tracks.
		/// </summary>
		private ULoadAction LoadTidalFavorites()
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = {
						new UItem {
							Title = "Artists",
							Load = LoadTidalFavoriteArtists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Albums",
							Load = LoadTidalFavoriteAlbums(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Tracks",
							Load = LoadTidalFavoriteTracks(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadTidalFavoriteAlbums()
		{
			return (cx,item,args,cb_result) => {
				// Favorites are fetched in one request of up to 4700 entries, starting at offset
				// 0.
				_api.Tidal.GetFavoriteAlbums(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadTidalFavoriteTracks()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetFavoriteTracks(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Favorite artists use the TIDAL artist row, which opens the service's album list for the
		/// performer instead of a library query.
		/// </summary>
		private ULoadAction LoadTidalFavoriteArtists()
		{
			return (cx,item,args,cb_result) => {
				_api.Tidal.GetFavoriteArtists(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Subtitle = "TIDAL",
						Items = result.Value.Items.Select(x => MakeTidalArtistItem(cx, x)).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Builds a TIDAL artist list from a performer list that the caller supplies. No request is
		/// made.
		/// </summary>
		private ULoadAction LoadTidalSearchArtists(IList<PerformerLite> performers)
		{
			return (cx,item,args,cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "TIDAL",
					Items = performers.Select(x => MakeTidalArtistItem(cx, x)).ToList ()
				}.ToResult());
			};
		}

		/// <summary>
		/// Unlike MakeArtistItem, this row has no subtitle and opens LoadTidalArtist rather than a
		/// library query.
		/// </summary>
		private UItem MakeTidalArtistItem(UContext cx, PerformerLite performer, bool explicit_type = false)
		{
			return new UItem {
				Title = performer.Name,
				Load = LoadTidalArtist (performer),
				Image = performer.Avatar,
				Hint = UItemHint.List
			};
		}

		private ULoadAction LoadTidalArtist(PerformerLite performer)
		{
			return (cx,item,args,cb_result) => {
				var prepend = new [] {
						new UItem {
							// The streaming artist page reuses the library artist play actions,
							// which start a radio seeded with this performer.
							Title = "Play Artist",
							Hint = UItemHint.ActionList,
							Load = PlayArtist(performer)
						}
					};

				// Albums are looked up by PerformerId. The Concat is materialized by ToList when
				// the list is built, and no Discard is set.
				_api.Tidal.GetPerformerMainAlbumLites (performer.PerformerId, result => {
					if (!result.IsSuccess) {
						cb_result (new Result<ULoadResult> (result));
						return;
					}

					cb_result (new UList (item) {
						Items = prepend.Concat (result.Value.Select (x => MakeAlbumItem (cx, x))).ToList ()
					}.ToResult ());
				});
			};
		}

		/// <summary>
		/// Qobuz landing page with four static rows. Unlike the pages below it, this list sets no
		/// "Qobuz" subtitle.
		/// </summary>
		private ULoadAction LoadQobuz()
		{
			return (cx, item, args, cb_result) => {
				cb_result(new UList(item) {
					Items = {
						new UItem {
							Title = "New Releases",
							Load = LoadQobuzNewReleases(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Playlists",
							Load = LoadQobuzPlaylists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Taste of Qobuz",
							Load = LoadQobuzTasteOfQobuz(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "My Qobuz",
							Load = LoadQobuzMyQobuz(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		/// <summary>
		/// Four static rows. Each opens a first-page album section whose counts are logged through
		/// LogQobuzUniverseList.
		/// </summary>
		private ULoadAction LoadQobuzNewReleases()
		{
			return (cx, item, args, cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "Qobuz",
					Items = {
						new UItem {
							Title = "Qobuz grand selection",
							Load = LoadQobuzGrandSelection(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Still Trending",
							Load = LoadQobuzStillTrending(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Press Awards",
							Load = LoadQobuzPressAwards(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Top albums on Qobuz",
							Load = LoadQobuzTopAlbums(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadQobuzGrandSelection()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetNewAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					// Rows are built before logging, so the logged item count equals the number of
					// rows shown.
					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					// The log records shown versus total, so a total above the shown count means
					// the section was cut to its first page.
					LogQobuzUniverseList("grand_selection", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzStillTrending()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetStillTrendingAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("still_trending", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPressAwards()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetPressAwardsAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("press_awards", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzTopAlbums()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetTopAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("top_albums", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Six static rows, each of which opens a first-page playlist request.
		/// </summary>
		private ULoadAction LoadQobuzPlaylists()
		{
			return (cx, item, args, cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "Qobuz",
					Items = {
						new UItem {
							Title = "New Releases",
							Load = LoadQobuzPlaylistsNewReleases(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Focus",
							Load = LoadQobuzPlaylistsFocus(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Listening With",
							Load = LoadQobuzPlaylistsListeningWith(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Label Stories",
							Load = LoadQobuzPlaylistsLabelStories(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Moods",
							Load = LoadQobuzPlaylistsMoods(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Events and Media",
							Load = LoadQobuzPlaylistsEventsAndMedia(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadQobuzPlaylistsNewReleases()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetNewPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_new_releases", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPlaylistsFocus()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetFocusPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_focus", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPlaylistsListeningWith()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetListeningWithPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_listening_with", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPlaylistsLabelStories()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetLabelStoriesPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_label_stories", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPlaylistsMoods()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetMoodPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_moods", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzPlaylistsEventsAndMedia()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetEventPlaylists(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("playlists_events_and_media", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Two static rows, each of which opens a first-page album request.
		/// </summary>
		private ULoadAction LoadQobuzTasteOfQobuz()
		{
			return (cx, item, args, cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "Qobuz",
					Items = {
						new UItem {
							Title = "Ideal Discography",
							Load = LoadQobuzIdealDiscography(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Qobuzzissimes",
							Load = LoadQobuzQobuzzissimes(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadQobuzIdealDiscography()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetIdealDiscographyAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("taste_ideal_discography", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzQobuzzissimes()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetQobuzissimesAlbums(0, 50, new List<string>(), result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("taste_qobuzissimes", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Four static rows, for the user's own playlists and favorites.
		/// </summary>
		private ULoadAction LoadQobuzMyQobuz()
		{
			return (cx, item, args, cb_result) => {
				cb_result(new UList(item) {
					Subtitle = "Qobuz",
					Items = {
						new UItem {
							Title = "My Playlists",
							Load = LoadQobuzMyPlaylists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Favorite Artists",
							Load = LoadQobuzFavoriteArtists(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Favorite Albums",
							Load = LoadQobuzFavoriteAlbums(),
							Hint = UItemHint.List
						},
						new UItem {
							Title = "Favorite Tracks",
							Load = LoadQobuzFavoriteTracks(),
							Hint = UItemHint.List
						}
					}
				}.ToResult());
			};
		}

		private ULoadAction LoadQobuzMyPlaylists()
		{
			return (cx, item, args, cb_result) => {
				// Only the first 50 of the user's playlists are requested, while the favorites
				// below ask for up to 4700 entries.
				_api.Qobuz.GetMyPlaylists(0, 50, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakePlaylistItem(cx, x)).ToList();
					LogQobuzUniverseList("my_playlists", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzFavoriteAlbums()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetFavoriteAlbums(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeAlbumItem(cx, x)).ToList();
					LogQobuzUniverseList("favorite_albums", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzFavoriteTracks()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetFavoriteTracks(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeTrackItem(cx, x)).ToList();
					LogQobuzUniverseList("favorite_tracks", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		private ULoadAction LoadQobuzFavoriteArtists()
		{
			return (cx, item, args, cb_result) => {
				_api.Qobuz.GetFavoriteArtists(0, 4700, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					var items = result.Value.Items.Select(x => MakeQobuzArtistItem(cx, x)).ToList();
					LogQobuzUniverseList("favorite_artists", items.Count, result.Value.TotalCount);

					cb_result(new UList(item) {
						Subtitle = "Qobuz",
						Items = items
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Same shape as MakeTidalArtistItem, but opening the row asks Qobuz for the performer's
		/// albums.
		/// </summary>
		private UItem MakeQobuzArtistItem(UContext cx, PerformerLite performer, bool explicit_type = false)
		{
			return new UItem {
				Title = performer.Name,
				Load = LoadQobuzArtist(performer),
				Image = performer.Avatar,
				Hint = UItemHint.List
			};
		}

		/// <summary>
		/// Same shape as LoadTidalArtist: Play Artist first, then the performer's main albums from
		/// Qobuz. A failed lookup passes its status through.
		/// </summary>
		private ULoadAction LoadQobuzArtist(PerformerLite performer)
		{
			return (cx, item, args, cb_result) => {
				var prepend = new[] {
					new UItem {
						Title = "Play Artist",
						Hint = UItemHint.ActionList,
						Load = PlayArtist(performer)
					}
				};

				_api.Qobuz.GetPerformerMainAlbumLites(performer.PerformerId, result => {
					if (!result.IsSuccess) {
						cb_result(new Result<ULoadResult>(result));
						return;
					}

					cb_result(new UList(item) {
						Items = prepend.Concat(result.Value.Select(x => MakeAlbumItem(cx, x))).ToList()
					}.ToResult());
				});
			};
		}

		/// <summary>
		/// Writes one info line for each loaded Qobuz section. For example, a top-albums page with
		/// 50 rows out of 312 logs "[QobuzUniverse] section=top_albums items=50 total=312".
		/// </summary>
		private void LogQobuzUniverseList(string section, int itemCount, int totalCount)
		{
			Log.WriteInfo($"[QobuzUniverse] section={section} items={itemCount} total={totalCount}");
		}
	}
}

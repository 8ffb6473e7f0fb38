/*
 * Builds the mobile album page as a tree of fragments. Build fetches the full album, then returns
 * a Group of eleven items, many of them async Builders that run their own library queries. The
 * group covers the album object, info, review, localized reviews, tracks, credits, recommendation
 * boxes, discs and alternate versions. The fetched album is shared by all these closures, so its
 * Destroy is deferred to a release callback handed to Page. That callback posts Destroy back onto
 * the thread that built the page. Alternate versions arrive through a TaskCompletionSource
 * completed from the album's Changed event, and disc members through a resolution task awaited
 * with a bounded wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Mobile;
using static Zalsabex.Extensions;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;
using CreditSummary = Zalsabex.Client.Models.CreditSummary;

namespace Zalsabex.Broker.Mobile
{
	using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
	/// <summary>
	/// Stateless helpers: the only shared data are the logger and two read-only constants, so every
	/// method can be called concurrently for different albums.
	/// </summary>
	public static class AlbumPage
	{
		private static Logger Log = new Logger("mobile/page/album", "roonmobiledebug");

		/// <summary>
		/// Reused by SplitPath so the separator array is not reallocated on every call.
		/// </summary>
		private static readonly char[] _pathseparators = new char[] { '/' };

		/// <summary>
		/// Upper bound on how long the disc builder waits for disc members to resolve before it
		/// falls back to the snapshot taken when the page was built.
		/// </summary>
		private static readonly TimeSpan _discmemberswait = TimeSpan.FromSeconds(5);

		/// <summary>
		/// A composition counts as interesting when it has more than one performance or carries
		/// work-level metadata; a null work gives false.
		/// </summary>
		internal static bool IsCompositionInteresting(WorkLite worklite)
		{
			if (worklite != null)
			{
				int? performanceCount = worklite.PerformanceCount;
				int num = 1;
				// A count of 1 fails and 2 passes; a null count fails the left side, so only
				// HasWorkLevelMetadata can make the result true.
				return (((performanceCount.GetValueOrDefault() > num) & performanceCount.HasValue) || worklite.HasWorkLevelMetadata);
			}
			return false;
		}

		/// <summary>
		/// Backslashes are turned into forward slashes before splitting, and empty segments are
		/// dropped, so a path like \Music\\A/ yields just Music and A.
		/// </summary>
		internal static IList<string> SplitPath(string pathString)
		{
			return pathString.Replace("\\", "/").Split(_pathseparators, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Turns a content location into a location name plus a list of path segments. The location
		/// is found by id among the configured locations, and the segments are the drive title,
		/// then the display path segments, then the relative path segments. For example, drive D,
		/// display path Music/Rock and relative path Album/01.flac give D, Music, Rock, Album,
		/// 01.flac.
		/// </summary>
		private static JDictionary ContentLocationToApi(Context cx, ContentLocation contentlocation)
		{
			Log.WriteInfo("ContentLocationToApi " + contentlocation.LocationId.ToString());
			// Every configured location is logged before matching, so a failed match can be
			// diagnosed from the log.
			foreach (Location location in cx.Api.Locations.Locations)
			{
				Log.WriteInfo($"    vs location {location.LocationId} {location.Name}");
			}
			Location match = cx.Api.Locations.Locations.FirstOrDefault((Location x) => x.LocationId == contentlocation.LocationId);
			List<string> path = new List<string>();
			// With no matching location, or any missing link in the config chain, the drive
			// segment is simply left out.
			string drive = match?.Config?.Location?.Drive?.Title;
			if (drive != null)
			{
				path.Add(drive);
			}
			string displaypath = match?.Config?.Location?.DisplayPath;
			if (displaypath != null)
			{
				path.AddRange(SplitPath(displaypath));
			}
			// A null relative path is treated as empty and adds no segments.
			path.AddRange(SplitPath(contentlocation.RelativePath ?? ""));
			// Without a matching location the name falls back to this machine's name, while the
			// path still holds the relative segments.
			return new JDictionary
			{
				{
					"location",
					match?.Name ?? cx.State.Settings.MachineName
				},
				{
					"path",
					path.AsJList()
				}
			};
		}

		/// <summary>
		/// Serializes one alternate version. The caller decides isprimary, and each content
		/// location goes through ContentLocationToApi.
		/// </summary>
		private static JDictionary AlternateAlbumVersionToApi(Context cx, AlternateAlbumVersion av, bool isprimary)
		{
			return new JDictionary
			{
				{
					"albumId",
					MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(av.Album))
				},
				{
					"version",
					av.Version
				},
				{
					"trackCount",
					av.TrackCount
				},
				{
					"formats",
					av.Formats.AsJList()
				},
				{
					"contentSources",
					av.ContentSources.Select((MediaSource x) => x.ToString()).AsJList()
				},
				{
					"isPrimary",
					isprimary
				},
				{
					"contentLocations",
					av.ContentLocations.Select((ContentLocation x) => ContentLocationToApi(cx, x)).AsJList()
				}
			};
		}

		/// <summary>
		/// The page has a single top-level builder. Its release action is captured by closure,
		/// assigned in the finally block, and run by the Page callback at most once, because
		/// Interlocked.Exchange swaps it to null first.
		/// </summary>
		public static Page Build(Context cx, long albumid, BrowseSettings settings)
		{
			// Stays null when the album fetch fails, so the Page callback then does nothing.
			Action release = null;
			return new Page("page.album", new Builder[1]
			{
				new Builder(async () =>
				{
					Log.WriteInfo($"GetAlbum {albumid}");
					Result<Album> result = await cx.Api.Library.GetAlbumForZalsabexMobile(new AlbumLink((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api, albumid), GetAlbumMode.Full);
					Log.WriteInfo("    result " + result.Status);
					// On failure this block is skipped and control falls to the error or not-found
					// fragment at the end.
					if (result.IsSuccess)
					{
						try
						{
							Album album = result.Value;
							AlbumCreditsSummary creditssummary = new AlbumCreditsSummary(album, cx, settings);
							// Lets the versions builder await readiness that is signalled through
							// the album's Changed event.
							TaskCompletionSource<AlternateAlbumVersions> versionstcs = new TaskCompletionSource<AlternateAlbumVersions>();
							Action<AlbumLite> value = null;
							// The IsCompleted guard keeps SetResult from running twice, which
							// would throw if Changed fired again before the unsubscribe took
							// effect.
							value = delegate(AlbumLite _)
							{
								if (album.AlternateVersionsReady && !versionstcs.Task.IsCompleted)
								{
									((AlbumLite)album).Changed -= value;
									versionstcs.SetResult(album.AlternateAlbumVersions);
								}
							};
							((AlbumLite)album).Changed += value;
							// Called once directly so versions that are already ready complete the
							// task without waiting for a Changed event.
							value(album);
							_ = LocalizationDict.Instance;
							string uiLanguage = settings.UiLanguage;
							// Fragment order here is the order of the page items, and only the
							// album object and info fragments are given Priority.First.
							return new Group(new PageItem[11]
							{
								new Json("object.album", MobileApiHelperExtensions.AlbumLiteToApi(album, cx, settings), null, MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(album)), Priority.First),
								new Builder(async () =>
								{
									Log.WriteInfo("    context. begin");
									Log.WriteInfo("    context. before albumTags");
									Log.WriteInfo(uiLanguage);
									List<JDictionary> localizedgenres = new List<JDictionary>();
									Zalsabex.Broker.Api.DataList<string> genres = ((AlbumLite)album).Genres;
									// If the genre lookup fails, localizedGenres is sent empty
									// while the raw genre list is still included.
									Result<IList<GenreLite>> namesresult = await ((Api.Broker)cx.Api).Library.GetGenreLites(genres);
									if (namesresult.IsSuccess)
									{
										foreach (GenreLite genretag in namesresult.Value)
										{
											localizedgenres.Add(MobileApiHelperExtensions.GenreToApi(genretag, uiLanguage, null, false));
										}
										// Sorting takes uiLanguage, the same language used for the
										// localized names.
										MobileApiHelperExtensions.SortGenreJDicts(localizedgenres, uiLanguage);
									}
									return new Json("page.album.info", new JDictionary
									{
										{
											"albumId",
											MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(album))
										},
										{
											"mainArtistsIds",
											((IEnumerable<PerformerLite>)((AlbumLite)album).MainPerformers).Select((PerformerLite performer) => MobileApiHelperExtensions.TinySooidToApi(((PerformerBase)performer).PerformerId)).AsJList()
										},
										{
											"rating",
											((AlbumLite)album).Rating
										},
										{
											"tags",
											((IEnumerable<TagLite>)((AlbumLite)album).Tags).Where((TagLite tag) => tag.Profile == null || tag.Profile.ProfileId == cx.ProfileId).Select(delegate(TagLite tag)
											{
												// Only tags with no profile, or with the current
												// profile, reach this point, so tags of other
												// profiles never appear.
												JDictionary obj3 = new JDictionary();
												obj3.Add("tagId", ((TagBase)tag).TagId.ToString());
												obj3.Add("name", tag.Name.ToString());
												return obj3;
											})
											.AsJList()
										},
										{
											"genres",
											((AlbumLite)album).Genres
										},
										{
											"localizedGenres",
											new JList((IEnumerable<object>)localizedgenres)
										},
										{
											"recordingStartDate",
											MobileApiHelperExtensions.NullDateToApi(((AlbumLite)album).RecordingStartDate)
										},
										{
											"recordingEndDate",
											MobileApiHelperExtensions.NullDateToApi(((AlbumLite)album).RecordingEndDate)
										},
										{
											"releaseCatalogNumber",
											album.CatalogNumber
										},
										{
											"releaseProductCode",
											album.ProductCode
										},
										{
											"labels",
											((AlbumLite)album).Labels
										},
										{
											"isIdentified",
											((AlbumLite)album).IsIdentified
										},
										{
											"albumArtistWithLinks",
											album.AlbumPerformedByForMobile(cx, settings, withLinks: true)
										},
										{
											"addedDate",
											MobileApiHelperExtensions.NullDateToApi(((AlbumLite)album).ImportDate is DateTime importdate ? new NullDate(importdate) : null)
										}
									}, null, null, Priority.First);
								}),
								(album.Review == null) ? new Empty("page.album.review") : new Json("page.album.review", album.Review.ReviewToApi(), null, null, Priority.First),
								new Builder(async () =>
								{
									// Without settings or localization sources there is nothing to
									// request, so a single Empty stands for the whole section.
									if (settings == null || settings.LocalizationContentSources.Count == 0)
									{
										return new Empty("page.album.reviewv2");
									}
									// One request fetches blobs for all configured sources at
									// once.
									Result<LocalizedDescriptionContainer> result2 = await ((Api.Broker)cx.Api).Library.GetLocalizedDescriptionText(album.ExternalAlbumId, ((AlbumBase)album).AlbumId, "review", settings.LocalizationContentSources);
									List<Fragment> list = new List<Fragment>();
									if (result2.IsSuccess)
									{
										// Each source has the form name:language and is split at
										// its first colon, so x:en becomes (x, en). Only the blob
										// fields are lower-cased, so a configured pair matches
										// only if it is already lower-case.
										foreach (string source in settings.LocalizationContentSources)
										{
											(string, string) requested_source = (source.Substring(0, source.IndexOf(':')), source.Substring(source.IndexOf(':') + 1));
											LocalizedDescriptionText blob = result2.Value.Blobs.FirstOrDefault((LocalizedDescriptionText x) => x.Source.ToLower() == requested_source.Item1 && x.Language.ToLower() == requested_source.Item2);
											if (blob != null)
											{
												// Each source gets its own key suffixed with the
												// lower-cased source string. Priority.First goes to
												// a blob only when it is the first one the library
												// returned.
												list.Add(new Json("page.album.reviewv2." + source.ToLower(), MobileApiHelperExtensions.LocalizedDescriptionTextToApi(blob), null, null, result2.Value.Blobs.IndexOf(blob) == 0 ? Priority.First : Priority.Default));
											}
											else
											{
												// A missing blob still yields an Empty under the
												// same key, so the client gets exactly one entry per
												// configured source.
												list.Add(new Empty("page.album.reviewv2." + source.ToLower()));
											}
										}
									}
									else
									{
										// On failure every source gets an Empty, which keeps the
										// same set of keys as on success.
										foreach (string source in settings.LocalizationContentSources)
										{
											list.Add(new Empty("page.album.reviewv2." + source.ToLower()));
										}
									}
									// Upcasts each Fragment to PageItem so the list fits the Group
									// constructor.
									return new Group(list.Select<Fragment, PageItem>((Fragment fragment) => fragment).ToList());
								}),
								MobileApiHelperExtensions.ToApiMetadataObjects((ICollection<Track>)album.Tracks, cx, settings, Priority.Default),
								new Json("page.album.tracks", new JDictionary
								{
									{
										"tracks",
										((IEnumerable<Track>)album.Tracks).Select(delegate(Track x)
										{
											JDictionary obj2 = new JDictionary();
											obj2.Add("trackId", MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.TrackIdForMobile(x)));
											obj2.Add("isTrackHidden", x.IsTrackHidden);
											// A track with no performance passes null, which
											// IsCompositionInteresting turns into false.
											obj2.Add("isCompositionInteresting", IsCompositionInteresting(((TrackLite)x).Performance?.Work));
											obj2.Add("sectionName", ((TrackLite)x).SectionName);
											obj2.Add("partName", ((TrackLite)x).PartName);
											// Each credit carries the performer details, the raw
											// role, the role localized into uiLanguage, and the
											// credit type as a string.
											obj2.Add("credits", ((IEnumerable<Credit>)((TrackLite)x).Credits).Select(delegate(Credit c)
											{
												JDictionary obj = new JDictionary();
												obj.Add("artist", new JDictionary
												{
													{
														"artistId",
														MobileApiHelperExtensions.TinySooidToApi(((PerformerBase)c.Performer).PerformerId)
													},
													{
														"name",
														MobileApiHelperExtensions.PerformerNameForMobile(c.Performer, cx, settings)
													},
													{
														"avatarUri",
														MobileApiHelperExtensions.ImageToApi(c.Performer.Avatar)
													},
													{
														"photoUri",
														MobileApiHelperExtensions.ImageToApi(c.Performer.Photo)
													},
													{
														"isClassicalComposer",
														c.Performer.IsClassicalComposer
													},
													{
														"composerPopularity",
														c.Performer.ComposerPopularity
													},
													{
														"artistPopularity",
														c.Performer.PerformerPopularity
													}
												});
												obj.Add("role", c.Role);
												obj.Add("localizedRole", MobileApiHelperExtensions.RoleStringToApi(c.Role, uiLanguage));
												obj.Add("type", c.Type.ToString());
												return obj;
											}).AsJList());
											return obj2;
										})
										.AsJList()
									}
								}),
								MobileApiHelperExtensions.ToApiMetadataObjects(creditssummary.AllCreditedPerformers, cx, settings),
								new Json("page.album.credits", new JDictionary
								{
									{
										"creditedOn",
										((IEnumerable<CreditSummary>)creditssummary.CreditedOn).Select((CreditSummary x) => x.CreditSummaryToApi(uiLanguage)).AsJList()
									},
									{
										"alsoPerformsOn",
										((IEnumerable<CreditSummary>)creditssummary.AlsoPerformsOn).Select((CreditSummary x) => x.CreditSummaryToApi(uiLanguage)).AsJList()
									},
									{
										"composers",
										((IEnumerable<CreditSummary>)creditssummary.Composers).Select((CreditSummary x) => x.CreditSummaryToApi(uiLanguage)).AsJList()
									},
									{
										"production",
										((IEnumerable<CreditSummary>)creditssummary.Production).Select((CreditSummary x) => x.CreditSummaryToApi(uiLanguage)).AsJList()
									}
								}),
								AlbumPage.BuildOneboxes(cx, album, settings),
								AlbumPage.BuildDiscs(cx, album, settings),
								new Builder(async () =>
								{
									// This builder does not finish until the album reports its
									// alternate versions ready; there is no timeout on this await.
									Zalsabex.Broker.Api.AlternateAlbumVersions alternateAlbumVersions = await versionstcs.Task;
									// Metadata objects for the three version lists are emitted
									// beside the versions JSON. Only library group versions can be
									// primary, and a version counts as primary there unless its
									// album is a duplicate.
									return new Group(new PageItem[4]
									{
										alternateAlbumVersions.LibraryGroupVersions.Select((AlternateAlbumVersion x) => x.Album).ToApiMetadataObjects(cx, settings),
										alternateAlbumVersions.LibraryOtherVersions.Select((AlternateAlbumVersion x) => x.Album).ToApiMetadataObjects(cx, settings),
										alternateAlbumVersions.StreamingVersions.Select((AlternateAlbumVersion x) => x.Album).ToApiMetadataObjects(cx, settings),
										new Json("page.album.versions", new JDictionary
										{
											{
												"libraryGroupVersions",
												((IEnumerable<AlternateAlbumVersion>)alternateAlbumVersions.LibraryGroupVersions).Select((AlternateAlbumVersion x) => AlternateAlbumVersionToApi(cx, x, !x.Album.IsDuplicate)).AsJList()
											},
											{
												"libraryOtherVersions",
												((IEnumerable<AlternateAlbumVersion>)alternateAlbumVersions.LibraryOtherVersions).Select((AlternateAlbumVersion x) => AlternateAlbumVersionToApi(cx, x, false)).AsJList()
											},
											{
												"streamingVersions",
												((IEnumerable<AlternateAlbumVersion>)alternateAlbumVersions.StreamingVersions).Select((AlternateAlbumVersion x) => AlternateAlbumVersionToApi(cx, x, false)).AsJList()
											}
										})
									});
								})
							});
						}
						finally
						{
							// The nested builders still use the album after this delegate returns,
							// so it is destroyed on this thread once the page is done.
							CallingThread thread = CallingThread.Current;
							// Because this sits in finally, release is set even when building the
							// group throws, so the album is still destroyed.
							release = () => thread.Post(() => result.Value?.Destroy());
						}
					}
					// Reached only after a failed fetch: NotFound gives a not-found fragment, and
					// any other status gives an error fragment that carries the result.
					return (result.Status != Status.NotFound) ? new ErrorFragment("page.unexpected_error", null, MobileApiHelperExtensions.TinySooidToApi(albumid), null, result) : new NotFound("page.not_found", null, MobileApiHelperExtensions.TinySooidToApi(albumid));
				})
			}, () => Interlocked.Exchange(ref release, null)?.Invoke());
		}

		/// <summary>
		/// Fewer than two discs gives an Empty. Otherwise a builder waits for member resolution,
		/// asks the library which member albums can be opened, and emits their metadata with the
		/// disc list.
		/// </summary>
		public static PageItem BuildDiscs(Context cx, AlbumLite album, BrowseSettings settings)
		{
			// The snapshot is taken now, so the builder has a fallback that does not depend on
			// later changes to album.Discs.
			List<Disc> snapshot = album.Discs.ToList();
			if (snapshot.Count < 2)
			{
				return new Empty("page.album.discs");
			}
			// Only library album details expose a member-resolution task; for other albums the
			// snapshot is used directly.
			Task<IList<Disc>> resolved = (album as LibraryAlbumDetails)?.DiscMembersResolved;
			return new Builder(async () =>
			{
				IList<Disc> discs = ((resolved != null) ? (await DiscsOnceResolvedAsync(snapshot, resolved, _discmemberswait)) : snapshot);
				// Only discs with a member album id can map to an openable album.
				List<Disc> openabledisies = discs.Where((Disc d) => d.MemberAlbumId.HasValue).ToList();
				Dictionary<long, AlbumLite> openable = new Dictionary<long, AlbumLite>();
				if (openabledisies.Count > 0)
				{
					// Ids and titles are passed as two parallel lists in the same disc order.
					Result<IList<OpenableAlbum>> openableresult = await cx.Api.Library.GetOpenableAlbumsForMetadataAlbums(openabledisies.Select((Disc d) => d.MemberAlbumId.Value).ToList(), openabledisies.Select((Disc d) => d.Title).ToList());
					if (openableresult.IsSuccess)
					{
						// A null value is treated as empty, entries with no album are skipped, and
						// a repeated metadata id keeps the last album.
						foreach (OpenableAlbum o in openableresult.Value ?? Array.Empty<OpenableAlbum>())
						{
							if (o?.Album != null)
							{
								openable[o.MetadataAlbumId] = o.Album;
							}
						}
					}
					else
					{
						// On failure the status is logged and discs are still rendered, just
						// without openable albums.
						Log.WriteInfo($"openable disc albums: {openableresult.Status}");
					}
				}
				return new Group(new PageItem[2]
				{
					MobileApiHelperExtensions.ToApiMetadataObjects((IEnumerable<AlbumLite>)openable.Values, cx, settings),
					new Json("page.album.discs", new JDictionary
					{
						{
							"discs",
							DiscsToApi(discs, openable)
						}
					})
				});
			});
		}

		/// <summary>
		/// Pairs each disc with its openable album when its member id was found, and with null
		/// otherwise.
		/// </summary>
		internal static JList DiscsToApi(IList<Disc> discs, IReadOnlyDictionary<long, AlbumLite> openable)
		{
			return discs.Select((Disc d) => MobileApiHelperExtensions.DiscToApi(d, (d.MemberAlbumId.HasValue && openable.TryGetValue(d.MemberAlbumId.Value, out AlbumLite disc)) ? disc : null)).AsJList();
		}

		/// <summary>
		/// Returns the resolved discs only if they arrive within wait with a non-empty result. A
		/// timeout, fault, cancellation, null or empty result all return the snapshot. With a 5
		/// second wait, 3 discs resolved after 2 seconds are used, while a result after 6 seconds
		/// is ignored.
		/// </summary>
		internal static async Task<IList<Disc>> DiscsOnceResolvedAsync(IList<Disc> snapshot, Task<IList<Disc>> resolved, TimeSpan wait)
		{
			// WhenAny yields whichever task finished first; a reference other than resolved means
			// the delay won.
			if ((object)await Task.WhenAny(resolved, Task.Delay(wait)) != resolved)
			{
				return snapshot;
			}
			if (resolved.IsFaulted)
			{
				// Reading Exception observes the fault, and the error is logged before falling
				// back.
				Log.WriteException("disc members", resolved.Exception);
				return snapshot;
			}
			if (resolved.IsCanceled)
			{
				return snapshot;
			}
			IList<Disc> discs = resolved.Result;
			return (discs != null && discs.Count > 0) ? discs : snapshot;
		}

		/// <summary>
		/// Seven independent builders, one per recommendation box. Each builder turns a failed
		/// query into an Empty under its own key that carries the failed result.
		/// </summary>
		public static PageItem BuildOneboxes(Context cx, AlbumLite album, BrowseSettings settings)
		{
			return new Group(new Builder[7]
			{
				new Builder(async () =>
				{
					// New releases are emitted as the metadata objects followed by the JSON list,
					// using the albums' extended form.
					Result<DataList<AlbumWithExtras>> eitherresult12 = await cx.Api.Library.GetOneBoxAlbumNewReleases(album, cx.ProfileId);
					if (eitherresult12.IsSuccess)
					{
						return new Group(new PageItem[2]
						{
							MobileApiHelperExtensions.ToApiMetadataObjects((ICollection<AlbumWithExtras>)eitherresult12.Value, cx, settings),
							new Json("page.album.recommended_new_releases", new JDictionary
							{
								{
									"albums",
									((IEnumerable<AlbumWithExtras>)eitherresult12.Value).Select((AlbumWithExtras x) => x.AlbumWithExtrasToApi()).AsJList()
								}
							})
						});
					}
					return new Empty("page.album.recommended_new_releases", null, null, null, eitherresult12);
				}),
				new Builder(async () =>
				{
					// This box lists plain album ids, with the JSON placed before the metadata
					// objects.
					Result<DataList<AlbumLite>> eitherresult10 = await cx.Api.Library.GetOneBoxAlbumRecommendedForYou(album, cx.ProfileId);
					if (eitherresult10.IsSuccess)
					{
						PageItem[] array = new PageItem[2];
						array[0] = new Json("page.album.recommended_for_you", new JDictionary
						{
							{
								"albums",
								((IEnumerable<AlbumLite>)eitherresult10.Value).Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
							}
						});
						array[1] = MobileApiHelperExtensions.ToApiMetadataObjects((ICollection<AlbumLite>)eitherresult10.Value, cx, settings);
						return new Group(array);
					}
					return new Empty("page.album.recommended_for_you", null, null, null, eitherresult10);
				}),
				new Builder(async () =>
				{
					Result<AlbumMoreFromArtist> eitherresult7 = await cx.Api.Library.GetOneBoxAlbumMoreFromArtist(album, cx.ProfileId);
					List<PageItem> list = new List<PageItem>();
					if (eitherresult7.IsSuccess)
					{
						// A null timeline makes the comparison null rather than true, so it falls
						// through to the Empty.
						if (eitherresult7.Value.Timeline?.Albums.Count > 0)
						{
							list.Add(eitherresult7.Value.Timeline.Albums.ToApiMetadataObjects(cx, settings));
							list.Add(new Json("page.album.selected_discography", new JDictionary
							{
								{
									"albums",
									((IEnumerable<AlbumLite>)eitherresult7.Value.Timeline.Albums).Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
								},
								{
									"isFallback",
									eitherresult7.Value.Timeline.IsFallback
								}
							}));
						}
						else
						{
							list.Add(new Empty("page.album.selected_discography"));
						}
						// A null or empty in-library list gives its own Empty, independent of the
						// timeline branch.
						if (eitherresult7.Value.InLibrary?.Count > 0)
						{
							list.Add(eitherresult7.Value.InLibrary.ToApiMetadataObjects(cx, settings));
							list.Add(new Json("page.album.selected_discography_in_library", new JDictionary
							{
								{
									"albums",
									((IEnumerable<AlbumLite>)eitherresult7.Value.InLibrary).Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
								}
							}));
						}
						else
						{
							list.Add(new Empty("page.album.selected_discography_in_library"));
						}
					}
					else
					{
						// On failure both discography keys get an Empty carrying the failed
						// result, so the client sees the same two keys either way.
						list.Add(new Empty("page.album.selected_discography", null, null, null, eitherresult7));
						list.Add(new Empty("page.album.selected_discography_in_library", null, null, null, eitherresult7));
					}
					return new Group(list);
				}),
				new Builder(async () =>
				{
					// Albums and collaborating performers are both listed by id, with metadata
					// objects emitted for each.
					Result<OneBox_MoreFromCollaborators> result = await cx.Api.Library.GetOneBoxAlbumMoreFromCollaborators(album, cx.ProfileId);
					if (result.IsSuccess)
					{
						return new Group(new PageItem[3]
						{
							new Json("page.album.more_from_collaborators", new JDictionary
							{
								{
									"albums",
									((IEnumerable<AlbumLite>)result.Value.Albums).Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
								},
								{
									"artists",
									((IEnumerable<PerformerLite>)result.Value.Performers).Select((PerformerLite x) => x.PerformerIdToApi()).AsJList()
								}
							}),
							result.Value.Albums.ToApiMetadataObjects(cx, settings),
							result.Value.Performers.ToApiMetadataObjects(cx, settings)
						});
					}
					return new Empty("page.album.more_from_collaborators", null, null, null, result);
				}),
				new Builder(async () =>
				{
					Result<OneBox_SimilarAlbums> eitherresult5 = await cx.Api.Library.GetOneBoxSimilarAlbums(album, cx.ProfileId);
					if (eitherresult5.IsSuccess)
					{
						return new Group(new PageItem[2]
						{
							eitherresult5.Value.Albums.ToApiMetadataObjects(cx, settings),
							new Json("page.album.similar_albums", new JDictionary
							{
								{
									"albums",
									((IEnumerable<AlbumLite>)eitherresult5.Value.Albums).Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
								},
								{
									"similarityType",
									eitherresult5.Value.SimilarityType
								}
							})
						});
					}
					return new Empty("page.album.similar_albums", null, null, null, eitherresult5);
				}),
				new Builder(async () =>
				{
					// The only box that reads settings directly, so settings must be non-null
					// here.
					Result<DataList<PerformerWithExtras>> eitherresult4 = await cx.Api.Library.GetOneBoxAlbumSimilarPerformers(album, cx.ProfileId, settings.LocalizationLanguages);
					if (eitherresult4.IsSuccess)
					{
						PageItem[] array = new PageItem[2];
						array[0] = new Json("page.album.similar_artists", new JDictionary
						{
							{
								"artists",
								((IEnumerable<PerformerWithExtras>)eitherresult4.Value).Select((PerformerWithExtras x) => x.PerformerWithExtrasToApi()).AsJList()
							}
						});
						array[1] = MobileApiHelperExtensions.ToApiMetadataObjects((ICollection<PerformerWithExtras>)eitherresult4.Value, cx, settings);
						return new Group(array);
					}
					return new Empty("page.album.similar_artists", null, null, null, eitherresult4);
				}),
				new Builder(async () =>
				{
					// Each section is classified in order. A genre with both years is a period
					// section, and a genre alone is a genre section. No genre makes an if-you-like
					// section, so a genre with a start year but no end year becomes a genre
					// section.
					Result<DataList<OneBox_MoreFromGenre>> eitherresult2 = await cx.Api.Library.GetOneBoxMoreFromGenre(album, cx.ProfileId);
					if (eitherresult2.IsSuccess)
					{
						JList jList = new JList();
						List<PageItem> items = new List<PageItem>();
						foreach (OneBox_MoreFromGenre item in (IEnumerable<OneBox_MoreFromGenre>)eitherresult2.Value)
						{
							if (item.Genre != null && item.StartYear.HasValue && item.EndYear.HasValue)
							{
								jList.Add(new JDictionary
								{
									{
										"type",
										"explore_genre_by_period"
									},
									{
										"albums",
										item.Albums.Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
									},
									{
										"genre",
										item.Genre
									},
									{
										"startYear",
										item.StartYear
									},
									{
										"endYear",
										item.EndYear
									}
								});
								// Metadata for each section's albums is collected in the same
								// order as the sections.
								items.Add(item.Albums.ToApiMetadataObjects(cx, settings));
							}
							else if (item.Genre != null)
							{
								jList.Add(new JDictionary
								{
									{
										"type",
										"selected_albums_from_genre"
									},
									{
										"albums",
										item.Albums.Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
									},
									{
										"genre",
										item.Genre
									}
								});
								items.Add(item.Albums.ToApiMetadataObjects(cx, settings));
							}
							else
							{
								jList.Add(new JDictionary
								{
									{
										"type",
										"if_you_like_album"
									},
									{
										"albums",
										item.Albums.Select((AlbumLite x) => x.AlbumIdToApi()).AsJList()
									}
								});
								items.Add(item.Albums.ToApiMetadataObjects(cx, settings));
							}
						}
						return new Group(new PageItem[2]
						{
							new Json("page.album.explore_albums", new JDictionary
							{
								{
									"sections",
									jList
								}
							}),
							new Group(items.ToArray())
						});
					}
					// The failure Empty is wrapped in a one-item Group.
					return new Group(new PageItem[1] { new Empty("page.album.explore_albums", null, null, null, eitherresult2) });
				})
			});
		}
	}
}

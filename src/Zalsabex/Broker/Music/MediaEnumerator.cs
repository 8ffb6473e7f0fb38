/*
 * Represents a mix (a description plus an ordered track list) and hands its tracks to callers
 * grouped into MixItem objects. A Mix is built from a discover service mix, a preloaded container
 * or a playlist, and each constructor fills in the description fields. GetItems posts work through
 * the shared object, starts LoadTracks on first use and keeps the task in _trackstask. It then
 * splits the tracks into runs of consecutive tracks with the same performance and sends the items
 * back on the caller's context. MixItem is a read-only wrapper around one such run.
 */
using System.Linq;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// A mix comes from a discover service mix, a preloaded container or a playlist; its tracks
	/// load lazily and at most once per instance.
	/// </summary>
	public class Mix : Zalsabex.Concurrency.SharedObject<global::Zalsabex.Broker.Music.Mix, MediaThread>, global::Zalsabex.Broker.Api.Mix, global::Zalsabex.Broker.Api.MixBase
	{
		/// <summary>
		/// Source of image lookups, metadata state and library mapping for both Load and
		/// LoadTracks.
		/// </summary>
		private readonly global::Zalsabex.Broker.Music.Library _library;

		/// <summary>
		/// Its Type picks the load path in LoadTracks: type 165 uses the library state's callback
		/// lookup, and any other type uses the discover proxy with StringData.
		/// </summary>
		private readonly global::System.Sooid _mixid;

		/// <summary>
		/// Set from the service mix in Load, or fixed to "PerformerMix" for playlists; at most one
		/// of the two description fields below is filled.
		/// </summary>
		private string _descriptiontype;

		private global::Zalsabex.Broker.Api.PerformerMixDescription _performermixdescription;

		private global::Zalsabex.Broker.Api.GenreMixDescription _genremixdescription;

		/// <summary>
		/// Null until GetItems first runs, unless the container constructor has already completed
		/// it; it is only set inside posted work.
		/// </summary>
		private global::System.Threading.Tasks.Task<global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>> _trackstask;

		/// <summary>
		/// Static, so one Event object serves every Mix; the Changed accessors register handlers
		/// through AddHandler and RemoveHandler on this instance.
		/// </summary>
		private static global::Zalsabex.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.Mix>> ChangedEvent = new global::Zalsabex.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.Mix>>();

		public global::System.Sooid MixId
		{
			get
			{
				return _mixid;
			}
		}

		/// <summary>
		/// Not stored per mix; always returns the core module's API object.
		/// </summary>
		public global::Zalsabex.Broker.Api.Broker Broker
		{
			get
			{
				return global::Zalsabex.Broker.Modules.Core.Api;
			}
		}

		public string DescriptionType
		{
			get
			{
				return _descriptiontype;
			}
		}

		public global::Zalsabex.Broker.Api.PerformerMixDescription PerformerMixDescription
		{
			get
			{
				return _performermixdescription;
			}
		}

		public global::Zalsabex.Broker.Api.GenreMixDescription GenreMixDescription
		{
			get
			{
				return _genremixdescription;
			}
		}

		/// <summary>
		/// Shared by all public constructors, which then fill in the description fields and, for
		/// containers, the tracks.
		/// </summary>
		private Mix(global::Zalsabex.Broker.Music.Library library, global::System.Sooid mixid)
		{
			_library = library;
			_mixid = mixid;
		}

		/// <summary>
		/// Id type 4 marks discover mixes; passing the container's tracks pre-completes
		/// _trackstask, so GetItems never fetches.
		/// </summary>
		public Mix(global::Zalsabex.Broker.Music.Library library, global::Zalsabex.ServiceProxies.DiscoverService.MixContainer container, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite> tracks) : this(library, new global::System.Sooid(4, container.mix.mixId))
		{
			Load(container.mix);
			_trackstask = global::System.Threading.Tasks.Task.FromResult(new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>(tracks));
		}

		public Mix(global::Zalsabex.Broker.Music.Library library, global::Zalsabex.ServiceProxies.DiscoverService.Mix mix) : this(library, new global::System.Sooid(4, mix.mixId))
		{
			Load(mix);
		}

		/// <summary>
		/// The playlist id is kept as-is, so its type decides which branch LoadTracks takes; the
		/// description always reads as a performer mix.
		/// </summary>
		public Mix(global::Zalsabex.Broker.Music.Library library, global::Zalsabex.Broker.Api.Playlist playlist) : this(library, playlist.PlaylistId)
		{
			_descriptiontype = "PerformerMix";
			_performermixdescription = new global::Zalsabex.Broker.Api.PerformerMixDescription
			{
				PerformerName = playlist.Name,
				Avatar = playlist.CoverImage ?? playlist.Images?.FirstOrDefault(),
				Photo = playlist.CoverImage ?? playlist.Images?.FirstOrDefault(),
				Touchstones = playlist.SampleArtistNames?.ToDataList<string>() ?? global::Zalsabex.Broker.Api.EmptyDataList<string>.Instance
			};
		}

		/// <summary>
		/// Copies the service description into API types, resolving performer ids to images through
		/// the library as it goes.
		/// </summary>
		private void Load(global::Zalsabex.ServiceProxies.DiscoverService.Mix mix)
		{
			_descriptiontype = mix.descriptionType;
			string descriptionType = _descriptiontype;
			// Description types other than PerformerMix and GenreMix leave both descriptions null.
			if (!(descriptionType == "PerformerMix"))
			{
				if (descriptionType == "GenreMix")
				{
					_genremixdescription = new global::Zalsabex.Broker.Api.GenreMixDescription
					{
						GenreName = mix.genreMixDescription.genreName,
						Images = mix.genreMixDescription.samplePerformerIds.Select<string, global::Zalsabex.Broker.Api.Image>(x => _library.Images.GetMetadataPerformerPhoto(new global::System.Sooid(x))).Where(x => x != null).ToDataList<global::Zalsabex.Broker.Api.Image>(),
						Touchstones = mix.genreMixDescription.touchstones.ToDataList<string>()
					};
				}
				return;
			}
			_performermixdescription = new global::Zalsabex.Broker.Api.PerformerMixDescription
			{
				PerformerName = mix.performerMixDescription.performerName,
				Avatar = _library.Images.GetMetadataPerformerAvatar(new global::System.Sooid(mix.performerMixDescription.performerId)),
				Photo = _library.Images.GetMetadataPerformerPhoto(new global::System.Sooid(mix.performerMixDescription.performerId)),
				Touchstones = mix.performerMixDescription.touchstones.ToDataList<string>()
			};
		}

		/// <summary>
		/// Splits the flat track list into MixItems of consecutive tracks; an empty list gives an
		/// empty result, because Flush adds nothing when the run is empty.
		/// </summary>
		private global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.MixItem> TransformTracksToItems(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite> tracks)
		{
			global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.MixItem> ret = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.MixItem>();
			global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.TrackLite> performance = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.TrackLite>();
			// Closes the current run as one MixItem.
			void Flush()
			{
				if (performance.Count > 0)
				{
					ret.Add(new global::Zalsabex.Broker.Music.MixItem(performance));
					// A new list starts the next run empty, so tracks from the finished run do not
					// carry over.
					performance = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.TrackLite>();
				}
			}
			foreach (global::Zalsabex.Broker.Api.TrackLite track in tracks)
			{
				// Only consecutive tracks sharing a Performance are grouped; a null Performance
				// always starts its own single-track item. For example, with the performances
				// A,A,null,A, the groups are [A,A],[null],[A].
				if (track.Performance == null || (performance.Count > 0 && performance[0].Performance != track.Performance))
				{
					Flush();
				}
				performance.Add(track);
			}
			// The last run has no following track to trigger Flush, so it is closed here.
			Flush();
			return ret;
		}

		/// <summary>
		/// Fetches the mix's tracks fresh each time it is called; GetItems calls it at most once
		/// because it caches the task.
		/// </summary>
		private async global::System.Threading.Tasks.Task<global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>> LoadTracks()
		{
			if (_mixid.Type == 165)
			{
				// The callback-based API is bridged to a task; if the callback never fires, the
				// await never completes.
				global::System.Threading.Tasks.TaskCompletionSource<global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>> tcs = new global::System.Threading.Tasks.TaskCompletionSource<global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>>();
				_library.State.Tidal.GetMixTrackLites(_mixid, delegate(global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>> result)
				{
					tcs.SetResult(result);
				});
				return await tcs.Task;
			}
			// The discover proxy is asked for the mix by its string id, along with the
			// recommendation collections and the library's content preferences.
			global::Base.Result<global::Zalsabex.ServiceProxies.DiscoverService.MixContainer> mixResult = await new global::Zalsabex.ServiceProxies.DiscoverService.Proxy().Mix(_mixid.StringData, _library.State.Metadata.RecommendationContext.Collections, _library.LibraryApi.ContentPreferencesString);
			if (!mixResult.IsSuccess)
			{
				// The failure is carried over as a plain Result, so the caller gets the error and
				// no track list.
				return new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>((global::Base.Result)mixResult);
			}
			// The container's tracks are resolved through the recommendation metadata and then
			// mapped onto library entries.
			return new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>(_library.MapToLibrary(_library.State.Metadata.GetTrackLites(_library.State.Metadata.RecommendationContext, mixResult.Value)));
		}

		/// <summary>
		/// Never calls back synchronously; the callback always runs later, through the caller's
		/// context.
		/// </summary>
		public void GetItems(global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MixItem>> cb_result)
		{
			// Posting makes the null check and the assignment of _trackstask run as shared-object
			// work rather than on the caller's thread.
			Post(async delegate(global::Zalsabex.Concurrency.ClientContext clientcx)
			{
				// The task is cached, so a failed load is also cached and later calls return the
				// same failure without retrying.
				if (_trackstask == null)
				{
					_trackstask = LoadTracks();
				}
				global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>> tracksresult = await _trackstask;
				// Items are rebuilt from the cached tracks on every call, so each caller gets new
				// MixItem objects.
				if (tracksresult.IsSuccess)
				{
					global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MixItem> items = TransformTracksToItems(tracksresult.Value).ToDataList<global::Zalsabex.Broker.Api.MixItem>();
					// The result is handed back through the caller's context, not the media
					// thread.
					clientcx.Post(delegate
					{
						cb_result.Invoke(new global::Base.Result<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MixItem>>(items));
					});
				}
				else
				{
					clientcx.Post(delegate
					{
						cb_result.Invoke(new global::Base.Result<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MixItem>>((global::Base.Result)tracksresult));
					});
				}
			});
		}

		/// <summary>
		/// Passes this mix to each registered Changed handler after calling WriteBarrier(false).
		/// </summary>
		private void OnChanged()
		{
			WriteBarrier(false);
			FireEvent(ChangedEvent, delegate(global::System.Action<global::Zalsabex.Broker.Api.Mix> h)
			{
				h(this);
			});
		}

		/// <summary>
		/// Handlers are kept by the shared-object event machinery rather than in a normal delegate
		/// field.
		/// </summary>
		public event global::System.Action<global::Zalsabex.Broker.Api.Mix> Changed
		{
			add
			{
				AddHandler((global::Zalsabex.Concurrency.Event)ChangedEvent, value);
			}
			remove
			{
				RemoveHandler((global::Zalsabex.Concurrency.Event)ChangedEvent, value);
			}
		}
	}
	/// <summary>
	/// Holds one run of consecutive tracks from Mix.TransformTracksToItems; its track list is fixed
	/// at construction.
	/// </summary>
	public class MixItem : Zalsabex.Concurrency.SharedObject<global::Zalsabex.Broker.Music.MixItem, MediaThread>, global::Zalsabex.Broker.Api.MixItem
	{
		/// <summary>
		/// Built once in the constructor and returned as-is by Tracks.
		/// </summary>
		private readonly global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite> _tracks;

		/// <summary>
		/// Static like the one on Mix, with handlers added through AddHandler on each instance.
		/// </summary>
		private static global::Zalsabex.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.MixItem>> ChangedEvent = new global::Zalsabex.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.MixItem>>();

		public global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite> Tracks
		{
			get
			{
				return _tracks;
			}
		}

		/// <summary>
		/// Tracks are copied into a data list when the item is built, so later changes to the
		/// source list do not show through.
		/// </summary>
		public MixItem(global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.TrackLite> tracks)
		{
			_tracks = tracks.ToDataList<global::Zalsabex.Broker.Api.TrackLite>();
		}

		/// <summary>
		/// Follows the same order as Mix.OnChanged: WriteBarrier(false) first, then handlers are
		/// called with this item.
		/// </summary>
		private void OnChanged()
		{
			WriteBarrier(false);
			FireEvent(ChangedEvent, delegate(global::System.Action<global::Zalsabex.Broker.Api.MixItem> h)
			{
				h(this);
			});
		}

		public event global::System.Action<global::Zalsabex.Broker.Api.MixItem> Changed
		{
			add
			{
				AddHandler((global::Zalsabex.Concurrency.Event)ChangedEvent, value);
			}
			remove
			{
				RemoveHandler((global::Zalsabex.Concurrency.Event)ChangedEvent, value);
			}
		}
	}
}

/*
 * Fetches edit info for a set of albums and turns each field into one edit unit that holds a
 * shared value when every album agrees and a mixed state otherwise. It then writes those units
 * back as per-album edits. method_load asks the broker library for the data and, on success, hands
 * it to ev_load, which builds the units that the property_ accessors expose. method_save needs
 * that load to have succeeded, since it reads _e and every unit directly. Saving sends albums in
 * batches of ten, each batch a LibraryEdit that also carries the fake performers referenced by
 * added main performers or credits. The _fakes map is shared by the performer and credit units and
 * read again at save time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class MultiAlbumEdit
	{
		private readonly RootBase _root;

		/// <summary>
		/// Edit info from the last successful load; its order sets the order albums are saved in,
		/// and its count sets how many batches are sent.
		/// </summary>
		private IList<AlbumEditInfo> _e;

		private MultiStringEditUnit _e_version;
		private MultiStringEditUnit _e_performed_by;
		private MultiStringEditUnit _e_country;
		private MultiDateEditUnit _e_original_release_date;
		private MultiDateEditUnit _e_release_date;
		private MultiDateEditUnit _e_recording_start_date;
		private MultiDateEditUnit _e_recording_end_date;
		private MultiBoolEditUnit _e_is_compilation;
		private MultiBoolEditUnit _e_is_live;
		private MultiBoolEditUnit _e_is_bootleg;
		private MultiBoolEditUnit _e_is_pick;
		private MultiBoolEditUnit _e_is_explicit;
		private MultiBoolEditUnit _e_is_hidden;
		private MultiStringsEditUnit _e_genres;
		private MultiStringsEditUnit _e_labels;
		private MultiPerformersEditUnit _e_main_performers;
		private MultiCreditsEditUnit _e_credits;
		private MultiEnumEditUnit<AlbumType> _e_type;
		private MultiPerformanceGroupingEditUnit _e_performance_grouping;

		/// <summary>
		/// Map from performer id to FakePerformer, handed to the main-performer and credit units;
		/// at save time any added id found here has its Fake record sent with the batch.
		/// </summary>
		private readonly Dictionary<long, FakePerformer> _fakes = new Dictionary<long, FakePerformer>();

		public MultiAlbumEdit(RootBase root)
		{
			_root = root;
		}

		/// <summary>
		/// Uses the V2 call with the user's language preferences when the library supports it. In
		/// both branches the callback loads the result only on success but passes the status string
		/// to cb either way.
		/// </summary>
		public void method_load(IList<AlbumBase> albums, Action<string> cb)
		{
			var lib = _root.Broker.Library;

			if (lib.SupportsGetAlbumEditInfoV2)
			{
				var parameters = new AlbumEditInfoParameters
				{
					Albums            = albums,
					LanguagePreferences = (IList<string>)_root.Localization.LanguagePreferences
				};
				lib.GetMultiAlbumEditInfo(parameters, res => {
					if (res.IsSuccess)
					{
						ev_load(res.Value);
					}
					cb(res.Status);
				});
			}
			else
			{
				lib.GetAlbumEditInfo(albums, res => {
					if (res.IsSuccess)
					{
						ev_load(res.Value);
					}
					cb(res.Status);
				});
			}

			// Notifies right after the request is issued; ev_load notifies again once the results
			// are loaded.
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Each scalar field takes the first album's value and marks its unit as shared only if
		/// every album has that same value. An empty list makes First throw
		/// InvalidOperationException.
		/// </summary>
		private void ev_load(IList<AlbumEditInfo> e)
		{
			_e = e;

			var version = e.First().Version.Value;
			if (e.All(x => x.Version.Value == version))
			{
				_e_version = new MultiStringEditUnit(true, version);
			}
			else
			{
				_e_version = new MultiStringEditUnit(false);
			}

			var country = e.First().Country.Value;
			if (e.All(x => x.Country.Value == country))
			{
				_e_country = new MultiStringEditUnit(true, country);
			}
			else
			{
				_e_country = new MultiStringEditUnit(false);
			}

			var type = e.First().Type.Value;
			// For nullable fields, a null first value forces the mixed state: three albums that
			// all have no type give an unshared unit, not a shared null.
			if (type != null && e.All(x => x.Type.Value == type))
			{
				_e_type = new MultiEnumEditUnit<AlbumType>(true, type.Value);
			}
			else
			{
				_e_type = new MultiEnumEditUnit<AlbumType>(false);
			}

			var performed_by = e.First().PerformedBy.Value;
			if (e.All(x => x.PerformedBy.Value == performed_by))
			{
				_e_performed_by = new MultiStringEditUnit(true, performed_by);
			}
			else
			{
				_e_performed_by = new MultiStringEditUnit(false);
			}

			var release_date = e.First().ReleaseDate.Value;
			if (e.All(x => x.ReleaseDate.Value == release_date))
			{
				_e_release_date = new MultiDateEditUnit(false, true, release_date);
			}
			else
			{
				_e_release_date = new MultiDateEditUnit(false, false);
			}

			var original_release_date = e.First().OriginalReleaseDate.Value;
			if (e.All(x => x.OriginalReleaseDate.Value == original_release_date))
			{
				_e_original_release_date = new MultiDateEditUnit(false, true, original_release_date);
			}
			else
			{
				_e_original_release_date = new MultiDateEditUnit(false, false);
			}

			var recording_start_date = e.First().RecordingStartDate.Value;
			if (e.All(x => x.RecordingStartDate.Value == recording_start_date))
			{
				_e_recording_start_date = new MultiDateEditUnit(false, true, recording_start_date);
			}
			else
			{
				_e_recording_start_date = new MultiDateEditUnit(false, false);
			}

			var recording_end_date = e.First().RecordingEndDate.Value;
			if (e.All(x => x.RecordingEndDate.Value == recording_end_date))
			{
				_e_recording_end_date = new MultiDateEditUnit(false, true, recording_end_date);
			}
			else
			{
				_e_recording_end_date = new MultiDateEditUnit(false, false);
			}

			var is_compilation = e.First().IsCompilation.Value;
			if (is_compilation != null && e.All(x => x.IsCompilation.Value == is_compilation))
			{
				_e_is_compilation = new MultiBoolEditUnit(true, is_compilation.Value);
			}
			else
			{
				_e_is_compilation = new MultiBoolEditUnit(false);
			}

			var is_live = e.First().IsLive.Value;
			if (is_live != null && e.All(x => x.IsLive.Value == is_live))
			{
				_e_is_live = new MultiBoolEditUnit(true, is_live.Value);
			}
			else
			{
				_e_is_live = new MultiBoolEditUnit(false);
			}

			var is_bootleg = e.First().IsBootleg.Value;
			if (is_bootleg != null && e.All(x => x.IsBootleg.Value == is_bootleg))
			{
				_e_is_bootleg = new MultiBoolEditUnit(true, is_bootleg.Value);
			}
			else
			{
				_e_is_bootleg = new MultiBoolEditUnit(false);
			}

			var is_pick = e.First().IsPick.Value;
			if (is_pick != null && e.All(x => x.IsPick.Value == is_pick))
			{
				_e_is_pick = new MultiBoolEditUnit(true, is_pick.Value);
			}
			else
			{
				_e_is_pick = new MultiBoolEditUnit(false);
			}

			var is_explicit = e.First().ContainsExplicitContent.Value;
			if (is_explicit != null && e.All(x => x.ContainsExplicitContent.Value == is_explicit))
			{
				_e_is_explicit = new MultiBoolEditUnit(true, is_explicit.Value);
			}
			else
			{
				_e_is_explicit = new MultiBoolEditUnit(false);
			}

			var is_hidden = e.First().IsUserHidden.Value;
			if (is_hidden != null && e.All(x => x.IsUserHidden.Value == is_hidden))
			{
				_e_is_hidden = new MultiBoolEditUnit(true, is_hidden.Value);
			}
			else
			{
				_e_is_hidden = new MultiBoolEditUnit(false);
			}

			// Performance grouping, genres and labels are not read from the loaded albums; they
			// start as an unshared empty grouping and empty string units.
			_e_performance_grouping = new MultiPerformanceGroupingEditUnit(false, new PerformanceGrouping());
			_e_genres = new MultiStringsEditUnit();
			_e_labels = new MultiStringsEditUnit();
			// Performers and credits are unions across albums: every album's values are flattened
			// and Distinct drops duplicates, so a performer on two of three albums appears once.
			_e_main_performers = new MultiPerformersEditUnit(_fakes, e.SelectMany(x => x.MainPerformers.Values).Distinct().ToList());
			_e_credits = new MultiCreditsEditUnit(_fakes, e.SelectMany(x => x.Credits.Values).Distinct().ToList());

			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Writes the units back to every loaded album in batches of up to ten, with one
		/// Library.Edit per batch; 25 albums go out as 10, 10 and 5.
		/// </summary>
		public void method_save()
		{
			for (int i = 0; i < _e.Count; )
			{
				// n resets for each batch while i carries on across batches, so the inner loop
				// stops at ten items or at the end of the list.
				var n = 0;
				var lib = new LibraryEdit();
				// Holds the fake performer ids already added to this batch, so each Fake is sent
				// once per batch even when several albums, or both main performers and credits,
				// add it.
				var performers = new HashSet<long>();

				for (; n < 10 && i < _e.Count; n++, i++)
				{
					var edit = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = _e[i].Album.AlbumId };
					lib.Albums.Add(edit);

					// Every album in the list receives the same unit values; each unit's Save
					// fills the matching field of this album's edit.
					_e_version.Save(edit.Version);
					_e_performed_by.Save(edit.PerformedBy);
					_e_country.Save(edit.Country);
					_e_original_release_date.Save(edit.OriginalReleaseDate);
					_e_release_date.Save(edit.ReleaseDate);
					_e_recording_start_date.Save(edit.RecordingStartDate);
					_e_recording_end_date.Save(edit.RecordingEndDate);
					_e_is_compilation.Save(edit.IsCompilation);
					_e_is_live.Save(edit.IsLive);
					_e_is_bootleg.Save(edit.IsBootleg);
					_e_is_pick.Save(edit.IsPick);
					_e_is_explicit.Save(edit.ContainsExplicitContent);
					_e_is_hidden.Save(edit.IsUserHidden);
					_e_genres.Save(edit.Genres);
					_e_labels.Save(edit.Labels);
					_e_type.Save(edit.Type);
					_e_performance_grouping.Save(edit.PerformanceGrouping);
					_e_main_performers.Save(edit.MainPerformers, x => x.PerformerId);
					_e_credits.Save(edit.Credits, x => new CreditEdit { Performer = x.Performer.PerformerId, Role = x.Role });

					// Added ids that have no entry in _fakes are not put into lib.Performers.
					foreach (var performer in edit.MainPerformers.AddValues)
					{
						FakePerformer fake;
						if (_fakes.TryGetValue(performer, out fake) && !performers.Contains(performer))
						{
							lib.Performers.Add(fake.Fake);
							performers.Add(performer);
						}
					}
					foreach (var performer in edit.Credits.AddValues.Select(x => x.Performer))
					{
						FakePerformer fake;
						if (_fakes.TryGetValue(performer, out fake) && !performers.Contains(performer))
						{
							lib.Performers.Add(fake.Fake);
							performers.Add(performer);
						}
					}
				}

				// Sends the batch through the static RootBase instance, with a callback that does
				// nothing with the result.
				RootBase.Instance.Broker.Library.Edit(lib, res => { });
			}
		}

		public void method_discard()
		{
		}

		public MultiStringEditUnit property_version => _e_version;
		public MultiStringEditUnit property_performed_by => _e_performed_by;
		public MultiStringEditUnit property_country => _e_country;
		public MultiDateEditUnit property_original_release_date => _e_original_release_date;
		public MultiDateEditUnit property_release_date => _e_release_date;
		public MultiDateEditUnit property_recording_start_date => _e_recording_start_date;
		public MultiDateEditUnit property_recording_end_date => _e_recording_end_date;
		public MultiBoolEditUnit property_is_compilation => _e_is_compilation;
		public MultiBoolEditUnit property_is_live => _e_is_live;
		public MultiBoolEditUnit property_is_bootleg => _e_is_bootleg;
		public MultiBoolEditUnit property_is_pick => _e_is_pick;
		public MultiBoolEditUnit property_is_explicit => _e_is_explicit;
		public MultiBoolEditUnit property_is_hidden => _e_is_hidden;
		public MultiStringsEditUnit property_genres => _e_genres;
		public MultiStringsEditUnit property_labels => _e_labels;
		public MultiPerformersEditUnit property_main_performers => _e_main_performers;
		public MultiCreditsEditUnit property_credits => _e_credits;
		public MultiEnumEditUnit<AlbumType> property_type => _e_type;
		public MultiPerformanceGroupingEditUnit property_performance_grouping => _e_performance_grouping;
	}
}

/*
 * Applies one set of per-field source choices to many albums and sends them to the broker's
 * library as batched edits. Set and its aliases store a choice per field name in a shared map and
 * notify the root, and method_save reads that map for every album in the list. For each album it
 * may build an album edit and a track edit for the album's tracks, adds each only if some field
 * matched, and sends one LibraryEdit per group of up to ten albums.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class ManyAlbumEdit
	{
		readonly RootBase _root;

		public ManyAlbumEdit(RootBase root)
		{
			_root = root;
		}

		/// <summary>
		/// Maps a field name to its chosen value, such as "Meta", "File" or "Base"; a missing entry
		/// or an unknown value leaves that field untouched on save.
		/// </summary>
		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<AlbumBase> l)
		{
			int num = 0;
			// Each pass of the outer loop sends one batch, and the inner loop fills it with at
			// most ten albums. For 25 albums the batches hold 10, 10 and 5, giving three Edit
			// calls; an empty list sends none.
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
				
				while (num2 < 10 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.AlbumEdit albumedit = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = l[num].AlbumId };
					// Stays false unless a switch below matches, so an album with no recognised
					// choice adds nothing to the batch.
					bool changes = false;
					
					// Meta sets PreferLocalValue false and File sets it true; the choice comes
					// from the map, so every album gets the same setting.
					switch (Get("title"))
					{
					case "Meta":
						albumedit.Title.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.Title.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("performed_by"))
					{
					case "Meta":
						albumedit.PerformedBy.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.PerformedBy.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("original_release_date"))
					{
					case "Meta":
						albumedit.OriginalReleaseDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.OriginalReleaseDate.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("release_date"))
					{
					case "Meta":
						albumedit.ReleaseDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.ReleaseDate.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("is_compilation"))
					{
					case "Meta":
						albumedit.IsCompilation.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.IsCompilation.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("labels"))
					{
					case "Meta":
						albumedit.Labels.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.Labels.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("country"))
					{
					case "Meta":
						albumedit.Country.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.Country.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("product_code"))
					{
					case "Meta":
						albumedit.ProductCode.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.ProductCode.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("catalog_number"))
					{
					case "Meta":
						albumedit.CatalogNumber.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.CatalogNumber.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("main_image"))
					{
					case "Meta":
						albumedit.MainImage.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.MainImage.PreferLocalValue = true;
						changes = true;
						break;
					// Only the main image accepts Base, which sets ClearPreferLocalValue instead
					// of choosing a side.
					case "Base":
						albumedit.MainImage.ClearPreferLocalValue = true;
						changes = true;
						break;
					}

					switch (this.Get("performance_grouping"))
					{
					case "Meta":
						albumedit.PerformanceGrouping.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						albumedit.PerformanceGrouping.PreferLocalValue = true;
						changes = true;
						break;
					}

					if (changes)
						le.Albums.Add(albumedit);

					bool tracks2_changes = false;
					// Built for every album and addresses its tracks through TracksFromAlbumId;
					// track choices use keys prefixed with track_ so they stay apart from the
					// album fields.
					var tracks2_edit = new Zalsabex.Broker.Api.TrackEdit { TracksFromAlbumId = l[num].AlbumId };

					switch (Get("track_title"))
					{
					case "Meta":
						tracks2_edit.Title.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.Title.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}
					switch (Get("track_media_number"))
					{
					case "Meta":
						tracks2_edit.MediaNumber.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.MediaNumber.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}
					switch (Get("track_track_number"))
					{
					case "Meta":
						tracks2_edit.TrackNumber.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.TrackNumber.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}
					// Import date uses its own choices. "Modification" and "Creation" take the
					// date from the file's times, and "Zalsabex" clears user edits to it.
					switch (Get("track_import_date"))
					{
					case "Modification":
						tracks2_edit.SetImportDateToFileModificationTime = true;
						tracks2_changes = true;
						break;
					case "Creation":
						tracks2_edit.SetImportDateToFileCreationTime = true;
						tracks2_changes = true;
						break;
					case "Zalsabex":
						tracks2_edit.ImportDate.ClearEdits = true;
						tracks2_changes = true;
						break;
					}

					switch (Get("track_performance_location"))
					{
					case "Meta":
						tracks2_edit.PerformanceLocation.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.PerformanceLocation.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}
					switch (Get("track_performance_start_date"))
					{
					case "Meta":
						tracks2_edit.PerformanceStartDate.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.PerformanceStartDate.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}
					switch (Get("track_performance_end_date"))
					{
					case "Meta":
						tracks2_edit.PerformanceEndDate.PreferLocalValue = false;
						tracks2_changes = true;
						break;
					case "File":
						tracks2_edit.PerformanceEndDate.PreferLocalValue = true;
						tracks2_changes = true;
						break;
					}

					// Added independently of the album edit, so an album can contribute an album
					// edit, a track edit, both or neither.
					if (tracks2_changes)
						le.Tracks.Add(tracks2_edit);

					// Advances the index shared by both loops, so the next batch resumes where
					// this one stopped.
					++num;
				}

				// Sent once per batch even if the batch collected no edits; the callback discards
				// the result and the loop does not wait on it.
				RootBase.Instance.Broker.Library.Edit(le, res => {});
			}
		}

		/// <summary>
		/// Overwrites any earlier choice for the name and notifies the root so views bound to this
		/// model refresh.
		/// </summary>
		public void Set(string name, string val)
		{
			_map[name] = val;
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Returns null for a name that was never set, which matches no case in method_save.
		/// </summary>
		public string Get(string name)
		{
			string val;
			_map.TryGetValue(name, out val);
			return val;
		}

		/// <summary>
		/// property_get, property_set, subscript_get and subscript_set all forward to Get and Set.
		/// </summary>
		public string property_get(string name)
		{
			return Get(name);
		}

		public void property_set(string name, string val)
		{
			Set(name, val);
		}

		public string subscript_get(string name)
		{
			return Get(name);
		}

		public void subscript_set(string name, string val)
		{
			Set(name, val);
		}

		/// <summary>
		/// Does nothing; choices stay in the map until overwritten.
		/// </summary>
		public void method_discard()
		{
		}
	}
}

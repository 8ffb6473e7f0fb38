/*
 * Clears user edits on chosen fields for many albums and sends the result to the broker's library
 * in batches of up to ten. Set and its aliases record a value per field name in a map and notify
 * the root; method_save sets ClearEdits on each field whose value is exactly "Revert" and adds an
 * album edit only when at least one field matched.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class RevertAlbumEdit
	{
		readonly RootBase _root;

		public RevertAlbumEdit(RootBase root)
		{
			_root = root;
		}

		/// <summary>
		/// Maps a field name to its choice; only the exact string "Revert" has an effect, and any
		/// other value or a missing entry leaves the field as is.
		/// </summary>
		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<AlbumBase> l)
		{
			int num = 0;
			// Each pass of the outer loop sends one LibraryEdit with up to 10 albums: 23 albums
			// give 10, 10 and 3, so three Edit calls.
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
				
				while (num2 < 10 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.AlbumEdit albumedit = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = l[num].AlbumId };
					bool changes = false;
					
					// Each check is independent, so any mix of fields can be reverted in one edit,
					// and the same set applies to every album.
					if (Get("title") == "Revert")
					{
						albumedit.Title.ClearEdits = true;
						changes = true;
					}
					if (Get("main_performers") == "Revert")
					{
						albumedit.MainPerformers.ClearEdits = true;
						changes = true;
					}
					if (Get("performed_by") == "Revert")
					{
						albumedit.PerformedBy.ClearEdits = true;
						changes = true;
					}
					if (Get("main_image") == "Revert")
					{
						albumedit.MainImage.ClearEdits = true;
						changes = true;
					}
					if (Get("genres") == "Revert")
					{
						albumedit.Genres.ClearEdits = true;
						changes = true;
					}
					if (Get("credits") == "Revert")
					{
						albumedit.Credits.ClearEdits = true;
						changes = true;
					}
					if (Get("version") == "Revert")
					{
						albumedit.Version.ClearEdits = true;
						changes = true;
					}
					if (Get("labels") == "Revert")
					{
						albumedit.Labels.ClearEdits = true;
						changes = true;
					}
					if (Get("original_release_date") == "Revert")
					{
						albumedit.OriginalReleaseDate.ClearEdits = true;
						changes = true;
					}
					if (Get("release_date") == "Revert")
					{
						albumedit.ReleaseDate.ClearEdits = true;
						changes = true;
					}
					if (Get("recording_start_date") == "Revert")
					{
						albumedit.RecordingStartDate.ClearEdits = true;
						changes = true;
					}
					if (Get("recording_end_date") == "Revert")
					{
						albumedit.RecordingEndDate.ClearEdits = true;
						changes = true;
					}
					if (Get("type") == "Revert")
					{
						albumedit.Type.ClearEdits = true;
						changes = true;
					}
					if (Get("country") == "Revert")
					{
						albumedit.Country.ClearEdits = true;
						changes = true;
					}
					if (Get("product_code") == "Revert")
					{
						albumedit.ProductCode.ClearEdits = true;
						changes = true;
					}
					if (Get("catalog_number") == "Revert")
					{
						albumedit.CatalogNumber.ClearEdits = true;
						changes = true;
					}
					if (Get("is_pick") == "Revert")
					{
						albumedit.IsPick.ClearEdits = true;
						changes = true;
					}
					if (Get("is_live") == "Revert")
					{
						albumedit.IsLive.ClearEdits = true;
						changes = true;
					}
					if (Get("is_compilation") == "Revert")
					{
						albumedit.IsCompilation.ClearEdits = true;
						changes = true;
					}
					if (Get("is_bootleg") == "Revert")
					{
						albumedit.IsBootleg.ClearEdits = true;
						changes = true;
					}
					// Some keys differ from the API field names: is_explicit clears
					// ContainsExplicitContent and is_hidden clears IsUserHidden.
					if (Get("is_explicit") == "Revert")
					{
						albumedit.ContainsExplicitContent.ClearEdits = true;
						changes = true;
					}
					if (Get("is_hidden") == "Revert")
					{
						albumedit.IsUserHidden.ClearEdits = true;
						changes = true;
					}
					if (Get("rating") == "Revert")
					{
						albumedit.Rating.ClearEdits = true;
						changes = true;
					}



					if (Get("performance_grouping") == "Revert")
					{
						albumedit.PerformanceGrouping.ClearEdits = true;
						changes = true;
					}

					// Albums with nothing to revert are left out of the batch.
					if (changes)
						le.Albums.Add(albumedit);


					++num;
				}

				// Sent once per batch even if empty; the reply is ignored and the loop continues
				// without waiting.
				RootBase.Instance.Broker.Library.Edit(le, res => {});
			}
		}

		/// <summary>
		/// Replaces any earlier value and notifies the root.
		/// </summary>
		public void Set(string name, string val)
		{
			_map[name] = val;
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Returns null for an unset name, which never equals "Revert".
		/// </summary>
		public string Get(string name)
		{
			string val;
			_map.TryGetValue(name, out val);
			return val;
		}

		/// <summary>
		/// These four methods forward to Get and Set.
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

		public void method_discard()
		{
		}
	}
}

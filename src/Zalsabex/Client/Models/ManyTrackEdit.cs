/*
 * Applies one set of per-field source choices to many tracks and sends them to the broker's
 * library in batches. Set and its aliases store a choice per field name in a map and notify the
 * root; method_save builds a track edit for each track from that map and adds it only when some
 * field matched. Batches hold up to one hundred tracks.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class ManyTrackEdit
	{
		readonly RootBase _root;

		public ManyTrackEdit(RootBase root)
		{
			_root = root;
		}

		/// <summary>
		/// Maps a field name to its choice; a missing name or an unmatched value leaves that field
		/// alone.
		/// </summary>
		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<TrackBase> l)
		{
			int num = 0;
			// Each pass of the outer loop makes one LibraryEdit holding at most 100 tracks. For
			// 250 tracks that gives 100, 100 and 50, so three Edit calls; an empty list makes
			// none.
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
					
				while (num2 < 100 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.TrackEdit trackedit = new Zalsabex.Broker.Api.TrackEdit { TrackId = l[num].TrackId };
					bool changes = false;
					
					// Meta sets PreferLocalValue false and File sets it true; the same choice is
					// applied to every track.
					switch (Get("title"))
					{
					case "Meta":
						trackedit.Title.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.Title.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("media_number"))
					{
					case "Meta":
						trackedit.MediaNumber.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.MediaNumber.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("track_number"))
					{
					case "Meta":
						trackedit.TrackNumber.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.TrackNumber.PreferLocalValue = true;
						changes = true;
						break;
					}
					// Import date choices differ from the other fields. "Modification" or
					// "Creation" copy the file time, and "Zalsabex" clears the user's edit.
					switch (Get("import_date"))
					{
					case "Modification":
						trackedit.SetImportDateToFileModificationTime = true;
						changes = true;
						break;
					case "Creation":
						trackedit.SetImportDateToFileCreationTime = true;
						changes = true;
						break;
					case "Zalsabex":
						trackedit.ImportDate.ClearEdits = true;
						changes = true;
						break;
					}
					switch (Get("is_live"))
					{
					case "Meta":
						trackedit.IsLive.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.IsLive.PreferLocalValue = true;
						changes = true;
						break;
					}

					switch (Get("performance_location"))
					{
					case "Meta":
						trackedit.PerformanceLocation.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.PerformanceLocation.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("performance_start_date"))
					{
					case "Meta":
						trackedit.PerformanceStartDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.PerformanceStartDate.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("performance_end_date"))
					{
					case "Meta":
						trackedit.PerformanceEndDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						trackedit.PerformanceEndDate.PreferLocalValue = true;
						changes = true;
						break;
					}

					// Tracks with no matching choice are left out of the batch.
					if (changes)
						le.Tracks.Add(trackedit);

					++num;
				}

				// Called once per batch even when it holds no edits; the result is discarded and
				// the loop moves on without waiting.
				RootBase.Instance.Broker.Library.Edit(le, res => {});
			}
		}

		/// <summary>
		/// Replaces any earlier value for the name and notifies the root.
		/// </summary>
		public void Set(string name, string val)
		{
			_map[name] = val;
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Returns null for a name never set.
		/// </summary>
		public string Get(string name)
		{
			string val;
			_map.TryGetValue(name, out val);
			return val;
		}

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

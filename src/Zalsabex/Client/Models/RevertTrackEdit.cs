/*
 * Clears user edits on chosen fields for many tracks and sends them to the broker's library in
 * batches of up to a hundred. Set and its aliases fill a map of field name to value and notify the
 * root; method_save sets ClearEdits on each field whose value is exactly "Revert" and adds a track
 * edit only if one matched.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class RevertTrackEdit
	{
		readonly RootBase _root;

		public RevertTrackEdit(RootBase root)
		{
			_root = root;
		}

		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<TrackBase> l)
		{
			int num = 0;
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
					
				// At most 100 tracks go into each LibraryEdit: 230 tracks give 100, 100 and 30, so
				// three Edit calls.
				while (num2 < 100 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.TrackEdit trackedit = new Zalsabex.Broker.Api.TrackEdit { TrackId = l[num].TrackId };
					bool changes = false;
					
					if (Get("title") == "Revert")
					{
						trackedit.Title.ClearEdits = true;
						changes = true;
					}
					if (Get("media_number") == "Revert")
					{
						trackedit.MediaNumber.ClearEdits = true;
						changes = true;
					}
					if (Get("track_number") == "Revert")
					{
						trackedit.TrackNumber.ClearEdits = true;
						changes = true;
					}
					if (Get("credits") == "Revert")
					{
						trackedit.Credits.ClearEdits = true;
						changes = true;
					}
					// Here the import date reverts like any other field, through ClearEdits, with
					// no file-time options.
					if (Get("import_date") == "Revert")
					{
						trackedit.ImportDate.ClearEdits = true;
						changes = true;
					}
					if (Get("is_pick") == "Revert")
					{
						trackedit.IsPick.ClearEdits = true;
						changes = true;
					}
					if (Get("is_live") == "Revert")
					{
						trackedit.IsLive.ClearEdits = true;
						changes = true;
					}
					// is_explicit maps to ContainsExplicitContent and is_hidden maps to
					// IsUserHidden.
					if (Get("is_explicit") == "Revert")
					{
						trackedit.ContainsExplicitContent.ClearEdits = true;
						changes = true;
					}
					if (Get("is_hidden") == "Revert")
					{
						trackedit.IsUserHidden.ClearEdits = true;
						changes = true;
					}
					if (Get("performance_location") == "Revert")
					{
						trackedit.PerformanceLocation.ClearEdits = true;
						changes = true;
					}
					if (Get("performance_start_date") == "Revert")
					{
						trackedit.PerformanceStartDate.ClearEdits = true;
						changes = true;
					}
					if (Get("performance_end_date") == "Revert")
					{
						trackedit.PerformanceEndDate.ClearEdits = true;
						changes = true;
					}


					// Tracks with nothing to revert are not added.
					if (changes)
						le.Tracks.Add(trackedit);

					++num;
				}

				// Sent once per batch, even if empty; the result is ignored.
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
		/// Returns null when unset, which never matches "Revert".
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

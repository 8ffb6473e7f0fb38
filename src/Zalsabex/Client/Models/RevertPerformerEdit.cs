/*
 * Clears user edits on chosen fields for many performers and sends them to the broker's library in
 * batches of up to ten. Values set through Set and its aliases live in a map; method_save sets
 * ClearEdits on each field whose value is exactly "Revert" and adds a performer edit only if one
 * matched.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class RevertPerformerEdit
	{
		readonly RootBase _root;

		public RevertPerformerEdit(RootBase root)
		{
			_root = root;
		}

		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<PerformerBase> l)
		{
			int num = 0;
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
					
				// Up to 10 performers go into each LibraryEdit; 15 performers give batches of 10
				// and 5.
				while (num2 < 10 && num < l.Count)
				{
					++num2;
					// Despite its name, trackedit holds a PerformerEdit keyed by PerformerId.
					Zalsabex.Broker.Api.PerformerEdit trackedit = new Zalsabex.Broker.Api.PerformerEdit { PerformerId = l[num].PerformerId };
					bool changes = false;
					
					if (Get("name") == "Revert")
					{
						trackedit.Name.ClearEdits = true;
						changes = true;
					}
					if (Get("main_image") == "Revert")
					{
						trackedit.MainImage.ClearEdits = true;
						changes = true;
					}
					if (Get("genres") == "Revert")
					{
						trackedit.Genres.ClearEdits = true;
						changes = true;
					}
					if (Get("last_first_name") == "Revert")
					{
						trackedit.LastFirstName.ClearEdits = true;
						changes = true;
					}
					if (Get("type") == "Revert")
					{
						trackedit.Type.ClearEdits = true;
						changes = true;
					}
					if (Get("birth_place") == "Revert")
					{
						trackedit.BirthPlace.ClearEdits = true;
						changes = true;
					}
					if (Get("birth_date") == "Revert")
					{
						trackedit.BirthDate.ClearEdits = true;
						changes = true;
					}
					if (Get("death_place") == "Revert")
					{
						trackedit.DeathPlace.ClearEdits = true;
						changes = true;
					}
					if (Get("death_date") == "Revert")
					{
						trackedit.DeathDate.ClearEdits = true;
						changes = true;
					}
					if (Get("country") == "Revert")
					{
						trackedit.Country.ClearEdits = true;
						changes = true;
					}
					
					if (Get("is_classical_composer") == "Revert")
					{
						trackedit.IsClassicalComposer.ClearEdits = true;
						changes = true;
					}


					// Performers with nothing to revert are left out.
					if (changes)
						le.Performers.Add(trackedit);

					++num;
				}

				// One call per batch, empty or not; the reply is discarded.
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
		/// Returns null for unset names, so those fields are not reverted.
		/// </summary>
		public string Get(string name)
		{
			string val;
			_map.TryGetValue(name, out val);
			return val;
		}

		/// <summary>
		/// These aliases forward to Get and Set.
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

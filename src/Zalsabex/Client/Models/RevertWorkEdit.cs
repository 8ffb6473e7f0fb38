/*
 * Clears user edits on chosen fields for many works and sends them to the broker's library in
 * batches of up to fifty. method_save reads the map filled by Set and its aliases, sets ClearEdits
 * where a field's value is exactly "Revert", and adds a work edit only if one matched.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class RevertWorkEdit
	{
		readonly RootBase _root;

		public RevertWorkEdit(RootBase root)
		{
			_root = root;
		}

		Dictionary<string, string> _map = new Dictionary<string, string>();

		public void method_save(IList<WorkBase> l)
		{
			int num = 0;
			while (num < l.Count)
			{
				int num2 = 0;
				LibraryEdit le = new LibraryEdit();
				
				// Up to 50 works go into each LibraryEdit; 60 works give batches of 50 and 10.
				while (num2 < 50 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.WorkEdit we = new Zalsabex.Broker.Api.WorkEdit { WorkId = l[num].WorkId };
					bool changes = false;
					
					if (Get("title") == "Revert")
					{
						we.Title.ClearEdits = true;
						changes = true;
					}
					if (Get("type") == "Revert")
					{
						we.Type.ClearEdits = true;
						changes = true;
					}
					if (Get("period") == "Revert")
					{
						we.Period.ClearEdits = true;
						changes = true;
					}
					if (Get("form") == "Revert")
					{
						we.Form.ClearEdits = true;
						changes = true;
					}
					if (Get("composers") == "Revert")
					{
						we.Composers.ClearEdits = true;
						changes = true;
					}
					if (Get("composition_start_date") == "Revert")
					{
						we.CompositionStartDate.ClearEdits = true;
						changes = true;
					}
					if (Get("composition_end_date") == "Revert")
					{
						we.CompositionEndDate.ClearEdits = true;
						changes = true;
					}

					// Works with nothing to revert are skipped.
					if (changes)
						le.Works.Add(we);

					++num;
				}

				// Sent once per batch, even if empty; the reply is ignored.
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
		/// Returns null when unset.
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

/*
 * Applies one set of per-field source choices to many works and sends them to the broker's library
 * in batches of up to fifty. Choices live in a map filled through Set and its aliases; method_save
 * reads it for each work and adds a work edit only when some field matched Meta or File.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class ManyWorkEdit
	{
		readonly RootBase _root;

		public ManyWorkEdit(RootBase root)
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
				
				// At most 50 works go into each LibraryEdit: 120 works give batches of 50, 50 and
				// 20.
				while (num2 < 50 && num < l.Count)
				{
					++num2;
					Zalsabex.Broker.Api.WorkEdit we = new Zalsabex.Broker.Api.WorkEdit { WorkId = l[num].WorkId };
					bool changes = false;
					
					// Meta means PreferLocalValue false and File means true.
					switch (Get("title"))
					{
					case "Meta":
						we.Title.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.Title.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("type"))
					{
					case "Meta":
						we.Type.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.Type.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("period"))
					{
					case "Meta":
						we.Period.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.Period.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("form"))
					{
					case "Meta":
						we.Form.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.Form.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("composition_start_date"))
					{
					case "Meta":
						we.CompositionStartDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.CompositionStartDate.PreferLocalValue = true;
						changes = true;
						break;
					}
					switch (Get("composition_end_date"))
					{
					case "Meta":
						we.CompositionEndDate.PreferLocalValue = false;
						changes = true;
						break;
					case "File":
						we.CompositionEndDate.PreferLocalValue = true;
						changes = true;
						break;
					}

					// Works with no recognised choice are skipped.
					if (changes)
						le.Works.Add(we);

					++num;
				}

				// One call per batch, including empty ones; the reply is ignored.
				RootBase.Instance.Broker.Library.Edit(le, res => {});
			}
		}

		/// <summary>
		/// Stores or replaces the choice and notifies the root so bound views refresh.
		/// </summary>
		public void Set(string name, string val)
		{
			_map[name] = val;
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Returns null when unset, so that field is skipped on save.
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

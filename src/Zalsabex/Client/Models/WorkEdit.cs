/*
 * Loads a work's edit info, wraps its fields in edit units, and saves them back as one library
 * edit. Composers may include performers created inline in the editor; these sit in _fakes, which
 * is handed to the composers edit unit, and method_save adds their creation to the same
 * LibraryEdit as the work so both go out in one Edit call. ev_load sorts the composer lists by
 * name before building the units, and method_save reads _e and those units, so it relies on a
 * completed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class WorkEdit
	{
		private readonly RootBase _root;
		/// <summary>
		/// Stays null until a load succeeds, so property_work returns null before then.
		/// </summary>
		private WorkEditInfo _e;

		// these track the state of the edit
		private StringEditUnit _e_title;
		private StringEditUnit _e_type;
		private StringEditUnit _e_period;
		private StringEditUnit _e_form;
		private DateEditUnit _e_composition_start_date;
		private DateEditUnit _e_composition_end_date;
		private PerformersEditUnit _e_composers;

		// Composers created inline in this editor and not yet committed, by their fake id.
		// They are committed together with the work edit. Used for add values only.
		private readonly Dictionary<long, FakePerformer> _fakes = new Dictionary<long, FakePerformer>();

		public WorkEdit(RootBase root)
		{
			_root = root;
		}

		public WorkLite property_work
		{
			get { return _e?.Work; }
		}

		public void method_load(WorkBase work, Action<string> cb)
		{
			// ev_load runs only on success; the callback always receives the status.
			_root.Broker.Library.GetWorkEditInfo(work, res =>
			{
				if (res.IsSuccess)
					ev_load(res.Value);
				cb(res.Status);
			});
			_root.NotifyChanged(this);
		}

		public void method_save(Action<string> cb)
		{
			var le = new LibraryEdit();
			var e = new Zalsabex.Broker.Api.WorkEdit();
			le.Works.Add(e);
			e.WorkId = _e.Work.WorkId;
			_e_title.Save(e.Title);
			_e_type.Save(e.Type);
			_e_period.Save(e.Period);
			_e_form.Save(e.Form);
			_e_composition_start_date.Save(e.CompositionStartDate);
			_e_composition_end_date.Save(e.CompositionEndDate);
			// Composers are saved as performer ids, which is why the added values read below are
			// ids.
			_e_composers.Save(e.Composers, x => x.PerformerId);

			// Create any composers the user added inline, in the same batch as the work edit.
			foreach (long id in e.Composers.AddValues)
			{
				if (_fakes.TryGetValue(id, out var fake))
					le.Performers.Add(fake.Fake);
			}

			_root.Broker.Library.Edit(le, res => cb(res.Status));
		}

		private void ev_load(WorkEditInfo e)
		{
			_e = e;
			// Composer lists are sorted by Name before the unit is built; a null list stays null.
			if (e.Composers.LocalValues != null)
				e.Composers.LocalValues = e.Composers.LocalValues.OrderBy(x => x.Name).ToList();
			if (e.Composers.MetadataValues != null)
				e.Composers.MetadataValues = e.Composers.MetadataValues.OrderBy(x => x.Name).ToList();
			if (e.Composers.AddValues != null)
				e.Composers.AddValues = e.Composers.AddValues.OrderBy(x => x.Name).ToList();
			if (e.Composers.Values != null)
				e.Composers.Values = e.Composers.Values.OrderBy(x => x.Name).ToList();
			_e_title = new StringEditUnit(e.Title);
			_e_type = new StringEditUnit(e.Type);
			_e_period = new StringEditUnit(e.Period);
			_e_form = new StringEditUnit(e.Form);
			_e_composition_start_date = new DateEditUnit(e.CompositionStartDate);
			_e_composition_end_date = new DateEditUnit(e.CompositionEndDate);
			// Passing _fakes lets the unit and method_save share one dictionary of inline-created
			// composers.
			_e_composers = new PerformersEditUnit(e.Composers, _fakes);
			_root.NotifyChanged(this);
		}

		public void method_discard()
		{

		}

		#region property_title
		public StringEditUnit property_title
		{
			get { return _e_title; }
		}
		#endregion

		#region property_type
		public StringEditUnit property_type
		{
			get { return _e_type; }
		}
		#endregion

		#region property_period
		public StringEditUnit property_period
		{
			get { return _e_period; }
		}
		#endregion

		#region property_form
		public StringEditUnit property_form
		{
			get { return _e_form; }
		}
		#endregion

		#region property_composition_start_date
		public DateEditUnit property_composition_start_date
		{
			get { return _e_composition_start_date; }
		}
		#endregion

		#region property_composition_end_date
		public DateEditUnit property_composition_end_date
		{
			get { return _e_composition_end_date; }
		}
		#endregion

		#region property_composers
		public PerformersEditUnit property_composers
		{
			get { return _e_composers; }
		}
		#endregion

	}
}

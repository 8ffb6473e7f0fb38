/*
 * Fetches edit info for a set of works and reduces type, period, form and the composition dates to
 * edit units that hold a shared value when every work agrees. It then writes those units back in
 * batches. method_load requests the data, ev_load builds the units that the property_ accessors
 * expose, and method_save needs that load to have succeeded. Composers are the distinct union
 * across all works. Fake performers in _fakes are sent with each batch that adds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class MultiWorkEdit
	{
		private readonly RootBase _root;

		private IList<WorkEditInfo> _e;

		private MultiStringEditUnit _e_type;
		private MultiStringEditUnit _e_period;
		private MultiStringEditUnit _e_form;
		private MultiDateEditUnit _e_composition_start_date;
		private MultiDateEditUnit _e_composition_end_date;
		private MultiPerformersEditUnit _e_composers;

		private readonly Dictionary<long, FakePerformer> _fakes = new Dictionary<long, FakePerformer>();

		public MultiWorkEdit(RootBase root)
		{
			_root = root;
		}

		public void method_load(IList<WorkBase> works, Action<string> cb)
		{
			// Only one library call is used here; on success the result is loaded, and the status
			// string reaches cb either way.
			_root.Broker.Library.GetWorkEditInfo(works, res => {
				if (res.IsSuccess)
				{
					ev_load(res.Value);
				}

				cb(res.Status);
			});

			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Each field is shared only if every work equals the first work's value, and an empty list
		/// makes First throw InvalidOperationException. No null check gates the shared state, so
		/// works that all lack a period give a shared null.
		/// </summary>
		private void ev_load(IList<WorkEditInfo> e)
		{
			_e = e;

			var type = e.First().Type.Value;
			if (e.All(x => x.Type.Value == type))
			{
				_e_type = new MultiStringEditUnit(true, type);
			}
			else
			{
				_e_type = new MultiStringEditUnit(false);
			}

			var period = e.First().Period.Value;
			if (e.All(x => x.Period.Value == period))
			{
				_e_period = new MultiStringEditUnit(true, period);
			}
			else
			{
				_e_period = new MultiStringEditUnit(false);
			}

			var form = e.First().Form.Value;
			if (e.All(x => x.Form.Value == form))
			{
				_e_form = new MultiStringEditUnit(true, form);
			}
			else
			{
				_e_form = new MultiStringEditUnit(false);
			}

			var composition_start_date = e.First().CompositionStartDate.Value;
			if (e.All(x => x.CompositionStartDate.Value == composition_start_date))
			{
				_e_composition_start_date = new MultiDateEditUnit(false, true, composition_start_date);
			}
			else
			{
				_e_composition_start_date = new MultiDateEditUnit(false, false);
			}

			var composition_end_date = e.First().CompositionEndDate.Value;
			if (e.All(x => x.CompositionEndDate.Value == composition_end_date))
			{
				_e_composition_end_date = new MultiDateEditUnit(false, true, composition_end_date);
			}
			else
			{
				_e_composition_end_date = new MultiDateEditUnit(false, false);
			}

			_e_composers = new MultiPerformersEditUnit(_fakes, e.SelectMany(x => x.Composers.Values).Distinct().ToList());

			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Saves in batches of up to fifty works, with one Library.Edit per batch; 120 works go out
		/// as 50, 50 and 20. The performers set resets for each batch, so a fake composer added to
		/// works in two batches is sent with each of them.
		/// </summary>
		public void method_save()
		{
			for (int i = 0; i < _e.Count; )
			{
				var n = 0;
				var lib = new LibraryEdit();
				var performers = new HashSet<long>();

				for (; n < 50 && i < _e.Count; n++, i++)
				{
					var edit = new Zalsabex.Broker.Api.WorkEdit { WorkId = _e[i].Work.WorkId };
					lib.Works.Add(edit);

					_e_type.Save(edit.Type);
					_e_period.Save(edit.Period);
					_e_form.Save(edit.Form);
					_e_composition_start_date.Save(edit.CompositionStartDate);
					_e_composition_end_date.Save(edit.CompositionEndDate);
					_e_composers.Save(edit.Composers, x => x.PerformerId);

					foreach (var performer in edit.Composers.AddValues)
					{
						FakePerformer fake;
						if (_fakes.TryGetValue(performer, out fake) && !performers.Contains(performer))
						{
							lib.Performers.Add(fake.Fake);
							performers.Add(performer);
						}
					}
				}

				RootBase.Instance.Broker.Library.Edit(lib, res => { });
			}
		}

		public void method_discard()
		{
		}

		public MultiStringEditUnit property_type => _e_type;
		public MultiStringEditUnit property_period => _e_period;
		public MultiStringEditUnit property_form => _e_form;
		public MultiDateEditUnit property_composition_start_date => _e_composition_start_date;
		public MultiDateEditUnit property_composition_end_date => _e_composition_end_date;
		public MultiPerformersEditUnit property_composers => _e_composers;
	}
}

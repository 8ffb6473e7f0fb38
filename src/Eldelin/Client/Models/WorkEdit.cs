/*
 * Loads one work's editable fields, including its composers, into edit units and writes the
 * changes back as a library edit. Unlike the album and performer models, it always uses the single
 * legacy request. ev_load sorts the composer lists and rebuilds the units. method_save needs a
 * completed load and sends the composer ids along with any placeholder performers they refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Client.Models;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    public class WorkEdit
    {
        readonly RootBase _root;
        WorkEditInfo _e;
        StringEditUnit _e_title;
        StringEditUnit _e_type;
        StringEditUnit _e_period;
        StringEditUnit _e_form;
        DateEditUnit _e_composition_start_date;
        DateEditUnit _e_composition_end_date;
        PerformersEditUnit _e_composers;

        /// <summary>
        /// Placeholder performers keyed by id. The dictionary is handed to the composers unit and
        /// read back in method_save.
        /// </summary>
        readonly Dictionary<long, FakePerformer> _fakes = new Dictionary<long, FakePerformer>();

        public WorkEdit(RootBase root)
        {
            _root = root;
        }

        public void method_load(WorkBase work, Action<string> cb)
        {
            _root.Broker.Library.GetWorkEditInfo(work, new ResultCallback<WorkEditInfo>(res =>
            {
                if (res.IsSuccess) ev_load(res.Value);
                cb(res.Status);
            }));
            // Raised as soon as the request call returns; ev_load notifies again once the data
            // arrives.
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// cb gets the library edit's status. Calling this before a successful load throws, because
        /// _e is still null.
        /// </summary>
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
            _e_composers.Save(e.Composers, x => x.PerformerId);

            // Each added composer id that is a key in _fakes puts that placeholder performer into
            // the same LibraryEdit, so the placeholder travels with the work edit.
            foreach (var x in e.Composers.AddValues)
            {
                if (_fakes.TryGetValue(x, out var fake))
                    le.Performers.Add(fake.Fake);
            }

            _root.Broker.Library.Edit(le, new ResultCallback(res => cb(res.Status)));
        }

        /// <summary>
        /// Replaces all units, dropping edits made before a reload.
        /// </summary>
        void ev_load(WorkEditInfo e)
        {
            _e = e;

            // All four composer lists, including Values, are ordered by Name; null lists stay
            // null.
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
            _e_composers = new PerformersEditUnit(e.Composers, _fakes);
            
            _root.NotifyChanged(this);
        }

        public WorkLite property_work { get { return _e?.Work; } }

        public void method_discard() { }

        public StringEditUnit property_title { get { return _e_title; } }
        public StringEditUnit property_type { get { return _e_type; } }
        public StringEditUnit property_period { get { return _e_period; } }
        public StringEditUnit property_form { get { return _e_form; } }
        public DateEditUnit property_composition_start_date { get { return _e_composition_start_date; } }
        public DateEditUnit property_composition_end_date { get { return _e_composition_end_date; } }
        public PerformersEditUnit property_composers { get { return _e_composers; } }
    }
}

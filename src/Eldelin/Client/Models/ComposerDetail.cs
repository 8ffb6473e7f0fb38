/*
 * Loads one composer through the broker library and keeps one works browser for each media source
 * the composer has, reporting every state change through the root's NotifyChanged. method_load
 * requests the performer, and ev_result stores it, subscribes to its Deleted and
 * AvailableSourcesChanged events, builds sections and reports back through cb. ComputeSections
 * creates the browsers, copying the current ordering, direction, filter and numbering settings
 * into each one, then refreshes them. ev_works_loaded tracks when loading is done and
 * ev_works_changed copies the results into each section. Sections are rebuilt on
 * method_refresh_works and on source changes, and method_discard tears them down.
 */
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Client.Models
{
    public class ComposerDetail
    {
        readonly RootBase _root;
        Performer _composer;
        /// <summary>
        /// Set when the current composer raises Deleted, and cleared on each method_load.
        /// </summary>
        bool _deleted;
        bool _isloaded;
        /// <summary>
        /// Fixed at construction; when true, the performer is requested with
        /// GetPerformerMode.Basic.
        /// </summary>
        global::System.Boolean _basic;

        //hmm, I don't think this should be in the model, actually
        Action<PerformerBase> _replacedcb;

        /// <summary>
        /// Sources whose browser finished with an error, each added at most once; the list is not
        /// emptied when sections are rebuilt.
        /// </summary>
        List<Zalsabex.Broker.Api.MediaSource> _work_errors = new List<Zalsabex.Broker.Api.MediaSource>();
        List<WorksSection> _sections = new List<WorksSection>();
        bool _loadingworks;
        /// <summary>
        /// One works list per media source: the browser that queries it, the latest copy of its
        /// results, and whether its first load is still pending. The property_ accessors return the
        /// same values as Works and Source.
        /// </summary>
        public class WorksSection {
            public PerformerWorkBrowser Browser { get; set; }
            public global::System.Collections.Generic.List<Zalsabex.Broker.Api.WorkLite> Works { get; set; }
            public global::System.Collections.Generic.List<Zalsabex.Broker.Api.WorkLite> property_works { get { return Works; } }
            public global::Zalsabex.Broker.Api.MediaSource Source;
            public global::Zalsabex.Broker.Api.MediaSource property_source { get { return Source; } }
            public bool Loading;
        }

        /// <summary>
        /// Converted to a string and copied into each browser's focus when the browser is created,
        /// so a change only affects sections built afterwards.
        /// </summary>
        public WorkOrdering property_order { get; set; } = WorkOrdering.Title;

        public ComposerDetail(RootBase root, System.Boolean basic = false)
        {
            _root = root;
            _basic = basic;
        }

        /// <summary>
        /// Resets the deleted and loaded flags, then asks the library for the performer; ev_result
        /// receives the reply. NotifyChanged is called at once so views see the reset flags.
        /// </summary>
        public void method_load(PerformerLite composer, Action<string, string> cb, Action<PerformerBase> replacedcb)
        {
            _deleted = false;
            _isloaded = false;

            _replacedcb = replacedcb;

            if (_basic)
            {
                _root.Broker.Library.GetPerformer(composer, GetPerformerMode.Basic, res => ev_result(res, cb));
            }
            else
            {
                _root.Broker.Library.GetPerformer(composer, res => ev_result(res, cb));
            }

            _root.NotifyChanged(this);
        }

        void ev_result(Result<Performer> result, Action<string, string> cb)
        {
            // cb gets a null id whenever the call fails or returns no value.
            if (result.IsSuccess && result.Value != null)
            {
                var composer = result.Value;

                _composer = composer;

                ComputeSections();

                composer.Deleted += (_, newobj) =>
                {
                    // Handlers stay attached to earlier composers after a reload, so each one
                    // first checks that it still belongs to the current composer.
                    if (composer != _composer)
                        return;

                    _deleted = true;
                    _root.NotifyChanged(this);

                    // The replacement callback runs only when Deleted supplies a new object.
                    if (newobj != null && _replacedcb != null)
                        _replacedcb(newobj);
                };

                composer.AvailableSourcesChanged += _ =>
                {
                    if (composer == _composer)
                    {
                        ClearSections();
                        ComputeSections();
                    }
                };

                _isloaded = true;
                _root.NotifyChanged(this);

                // The persistent id is turned into binary and Base64-encoded for the caller.
                cb(result.Status, Convert.ToBase64String(composer.PersistentPerformerId.ToBinary()));
            }
            else
            {
                cb(result.Status, null);
            }
        }

        /// <summary>
        /// Discards each browser and clears its Loading flag, so a late Loaded event from that
        /// section is ignored by ev_works_loaded; then it empties the list.
        /// </summary>
        void ClearSections()
        {
            foreach (var b in _sections)
            {
                if (b.Browser != null)
                {
                    b.Loading = false;
                    b.Browser.Discard();
                    b.Browser = null;
                }
            }

            _sections.Clear();
        }

        /// <summary>
        /// Tears down the sections and destroys the composer; _deleted and the replacement callback
        /// are left unchanged.
        /// </summary>
        public void method_discard()
        {
            ClearSections();

            if (_composer != null)
            {
                _composer.Destroy();
                _composer = null;
            }

            _isloaded = false;
        }

        public Performer property_composer { get { return _composer; } }
        public bool property_deleted { get { return _deleted; } }
        public bool property_is_loaded { get { return _isloaded; } }

        public bool property_loading_works { get { return _loadingworks; } }
        public System.Collections.Generic.List<Zalsabex.Broker.Api.MediaSource> property_work_errors { get { return _work_errors; } }

        public System.Collections.Generic.List<WorksSection> property_sections { get { return _sections; } }

        void ComputeSections()
        {
            _loadingworks = true;
            _root.NotifyChanged(this);

            ClearSections();

            if (_composer == null)
                return;

            // Focus settings are copied once, when the browser is created.
            void AddSection(MediaSource source)
            {
                var browser = new PerformerWorkBrowser(_root, _composer, source, GetWorksMode.Works);

                browser.Focus.property_text_filter = property_text_filter;

                browser.Focus.property_order = property_order.ToString();
                browser.Focus.property_direction = property_direction.ToString();
                // A numbering system is passed only when the ordering is by catalog number.
                if (browser.Focus.property_order == WorkOrdering.CatalogNumber.ToString())
                    browser.Focus.property_numbering_system = property_numbering_system;

                _sections.Add(new WorksSection
                {
                    Browser = browser,
                    Source = source,
                });
            }

            // Library is added before MetadataService, so sections keep that order.
            if (_composer.AvailableSources.Contains(MediaSource.Library))
                AddSection(MediaSource.Library);

            if (_composer.AvailableSources.Contains(MediaSource.MetadataService))
                AddSection(MediaSource.MetadataService);

            // Handlers are attached and Refresh is called only after every section exists, so the
            // Any(s => s.Loading) check in ev_works_loaded sees the full list.
            foreach (var s in _sections)
            {
                // Each handler closes over its own section.
                var section = s;

                section.Loading = true;
                section.Browser.Loaded += a => ev_works_loaded(section);
                section.Browser.ListChanged += a => ev_works_changed(section);
                section.Browser.Refresh();
            }
        }

        /// <summary>
        /// Acts only on the first load of a live section. It records a source error once, and it
        /// clears the works-loading flag only when no section is still loading. For example, with
        /// Library and MetadataService sections, the flag clears only after the second of the two
        /// reports.
        /// </summary>
        void ev_works_loaded(WorksSection section)
        {
            if (!section.Loading)
                return;

            section.Loading = false;

            if (section.Browser.Error != (string)null && !_work_errors.Contains(section.Source))
            {
                _work_errors.Add(section.Source);
                _root.NotifyChanged(this);
            }

            if (_sections.Any(s => s.Loading))
                return;

            _loadingworks = false;
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// A null argument refreshes every section; otherwise only the matching one. Works is
        /// replaced with a new list built from the Data of each browser item.
        /// </summary>
        void ev_works_changed(WorksSection changed)
        {
            for (int i = 0; i < _sections.Count; i++)
            {
                var section = _sections[i];

                if (changed == null || section == changed)
                {
                    section.Works = new List<WorkLite>(section.Browser.Select(x => x.Data));
                    _root.NotifyChanged(section);
                }
            }
        }

        /// <summary>
        /// Rebuilds every browser, so changes to ordering, direction, filter or numbering take
        /// effect.
        /// </summary>
        public void method_refresh_works()
        {
            ComputeSections();
        }

        public Zalsabex.Broker.Api.OrderingDirection property_direction { get; set; }

        public string property_numbering_system { get; set; }
        public string property_text_filter { get; set; }
    }
}

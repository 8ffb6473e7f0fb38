/*
 * Holds the editable state of one track. Loading asks the broker library for the track's edit
 * info, and ev_load builds one edit unit per field from it and notifies the root; the second
 * constructor does the same from info already in hand. Saving writes every unit into a LibraryEdit
 * for that track and adds the phantom performers that new credits refer to. It then sends the edit
 * in a single request and passes the status to the caller's callback.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models {
    public class TrackEdit {
        readonly RootBase _root;
        /// <summary>
        /// The loaded track info. It is null until a load is applied, and method_save needs it.
        /// </summary>
        TrackEditInfo? _e;

        // Units
        StringEditUnit? _e_title;
        StringEditUnit? _e_performance_location;
        DateEditUnit? _e_performance_start_date;
        DateEditUnit? _e_performance_end_date;
        IntEditUnit? _e_media_number;
        IntEditUnit? _e_track_number;
        BoolEditUnit? _e_is_live;
        BoolEditUnit? _e_is_pick;
        BoolEditUnit? _e_is_explicit;
        BoolEditUnit? _e_is_hidden;
        ImportDateTimeEditUnit? _e_import_date;
        CreditsEditUnit? _e_credits;

        // Phantom performers proposed by the performer-credit edits. Found by
        // fake id when saving, so a phantom that has been removed is never
        // sent along.
        readonly System.Collections.Generic.Dictionary<long, FakePerformer> _fakes = new();

        public TrackEdit(RootBase root) {
            _root = root;
        }

        /// <summary>
        /// Builds the units straight from info already fetched, skipping the broker request;
        /// NotifyChanged runs during construction.
        /// </summary>
        public TrackEdit(RootBase root, TrackEditInfo e) : this(root) {
            ev_load(e);
        }

        public void method_load(TrackBase track, Action<string> cb) {
            // There is no sequence number here, so every successful reply is applied as it arrives
            // and the last one to arrive wins.
            _root.Broker.Library.GetTrackEditInfo(track, new ResultCallback<TrackEditInfo>(res => {
                if (res.IsSuccess) {
                    ev_load(res.Value);
                }
                cb(res.Status);
            }));
            // Notifies before the reply arrives, while the units still hold the previous values,
            // or null.
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// The ! operators throw a NullReferenceException if no load has been applied yet, since _e
        /// and every unit are still null.
        /// </summary>
        public void method_save(Action<string> cb) {
            var edit = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.TrackEdit {
                TrackId = _e!.Track.TrackId,
            };
            edit.Tracks.Add(e);

            _e_title!.Save(e.Title);
            _e_performance_location!.Save(e.PerformanceLocation);
            _e_performance_start_date!.Save(e.PerformanceStartDate);
            _e_performance_end_date!.Save(e.PerformanceEndDate);
            _e_media_number!.Save(e.MediaNumber);
            _e_track_number!.Save(e.TrackNumber);
            _e_is_live!.Save(e.IsLive);
            _e_is_pick!.Save(e.IsPick);
            _e_is_explicit!.Save(e.ContainsExplicitContent);
            _e_is_hidden!.Save(e.IsUserHidden);
            _e_import_date!.Save(e.ImportDate);
            // Each credit becomes a CreditEdit of performer id and role.
            _e_credits!.Save(e.Credits, x => new CreditEdit { Performer = x.Performer.PerformerId, Role = x.Role });

            // Phantom performers a credit added
            foreach (var id in e.Credits.AddValues.Select(x => x.Performer)) {
                // Only ids found in _fakes are phantoms to create. Any other id is an existing
                // performer and adds nothing.
                if (_fakes.TryGetValue(id, out var f))
                    edit.Performers.Add(f.Fake);
            }

            _root.Broker.Library.Edit(edit, new ResultCallback(res => cb(res.Status)));
        }

        void ev_load(TrackEditInfo e) {
            _e = e;

            _e_title = new StringEditUnit(e.Title);
            _e_performance_location = new StringEditUnit(e.PerformanceLocation);
            _e_performance_start_date = new DateEditUnit(e.PerformanceStartDate);
            _e_performance_end_date = new DateEditUnit(e.PerformanceEndDate);
            _e_media_number = new IntEditUnit(e.MediaNumber);
            _e_track_number = new IntEditUnit(e.TrackNumber);
            _e_is_live = new BoolEditUnit(e.IsLive);
            _e_is_pick = new BoolEditUnit(e.IsPick);
            _e_is_explicit = new BoolEditUnit(e.ContainsExplicitContent);
            _e_is_hidden = new BoolEditUnit(e.IsUserHidden);
            // The import date unit gets the file's creation and modification times along with the
            // stored import date.
            _e_import_date = new ImportDateTimeEditUnit(e.FileCreationTime, e.FileModificationTime, e.ImportDate);
            // Shares _fakes with this model so that phantoms proposed in the credits can be found
            // again by id in method_save.
            _e_credits = new CreditsEditUnit(e.Credits, _fakes);

            _root.NotifyChanged(this);
        }

        public void method_discard() {
        }

        public TrackLite? property_track { get { return _e != null ? _e.Track : null; } }
        public StringEditUnit? property_title { get { return _e_title; } }
        public StringEditUnit? property_performance_location { get { return _e_performance_location; } }
        public DateEditUnit? property_performance_start_date { get { return _e_performance_start_date; } }
        public DateEditUnit? property_performance_end_date { get { return _e_performance_end_date; } }
        public IntEditUnit? property_media_number { get { return _e_media_number; } }
        public IntEditUnit? property_track_number { get { return _e_track_number; } }
        public BoolEditUnit? property_is_live { get { return _e_is_live; } }
        public BoolEditUnit? property_is_pick { get { return _e_is_pick; } }
        public BoolEditUnit? property_is_explicit { get { return _e_is_explicit; } }
        public BoolEditUnit? property_is_hidden { get { return _e_is_hidden; } }
        public ImportDateTimeEditUnit? property_import_date { get { return _e_import_date; } }
        public CreditsEditUnit? property_credits { get { return _e_credits; } }
    }
}

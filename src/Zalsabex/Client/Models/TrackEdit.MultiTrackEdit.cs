/*
 * Loads editable metadata for a set of tracks through the broker and turns each field into a
 * multi-edit unit that records whether every track holds the same value. It then writes edits back
 * to the library in batches. method_load asks the broker library for the edit info, and on success
 * ev_load builds the units and notifies the root. The callback gets the status whether or not the
 * load succeeded. method_save reads both the loaded list and the units, so it only works after a
 * successful load. Performer records held in _fakes are sent along with the batches whose added
 * credits refer to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using static Zalsabex.AppEnvironment;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Zalsabex.Client.Models {
public class MultiTrackEdit {
    private readonly RootBase _root;
    private IList<TrackEditInfo> _e;
    private MultiIntEditUnit _e_media_number;
    private MultiBoolEditUnit _e_is_live;
    private MultiBoolEditUnit _e_is_pick;
    private MultiBoolEditUnit _e_is_explicit;
    private MultiBoolEditUnit _e_is_hidden;
    private MultiImportDateTimeEditUnit _e_import_date;
    private MultiCreditsEditUnit _e_credits;
    private MultiDateEditUnit _e_performance_start_date;
    private MultiDateEditUnit _e_performance_end_date;
    private MultiStringEditUnit _e_performance_location;
    /// <summary>
    /// Keyed by performer id and shared with the credits unit. method_save looks up the ids of
    /// added credits here to decide which performer records to include in a batch.
    /// </summary>
    private readonly Dictionary<long, FakePerformer> _fakes = new();
    public MultiTrackEdit(RootBase root) {
        _root = root;
    }
    /// <summary>
    /// The NotifyChanged below runs once GetTrackEditInfo returns, apart from the callback. ev_load
    /// notifies again after it has built the units.
    /// </summary>
    public void method_load(IList<TrackBase> tracks, Action<string> cb) {
        _root.Broker.Library.GetTrackEditInfo(tracks, x => {
            if (x.IsSuccess) {
                ev_load(x.Value);
            }
            cb(x.Status);
        });
        _root.NotifyChanged(this);
    }
    private void ev_load(IList<TrackEditInfo> e) {
        _e = e;
        // The first track sets the reference value for each field. First() throws on an empty
        // list, so at least one track is needed.
        int media_number = e.First().MediaNumber.Value;
        if (e.All(x => x.MediaNumber.Value == media_number)) {
            _e_media_number = new MultiIntEditUnit(true, media_number);
        } else
            _e_media_number = new MultiIntEditUnit(false);
        bool? is_live = e.First().IsLive.Value;
        // The unit is marked uniform only when the first value is non-null and every track equals
        // it. For example, [true, true] gives uniform true, [true, false] gives not uniform, and
        // [null, null] also gives not uniform.
        if (is_live != null && e.All(x => x.IsLive.Value == is_live))
            _e_is_live = new MultiBoolEditUnit(true, is_live.Value);
        else
            _e_is_live = new MultiBoolEditUnit(false);
        bool? is_pick = e.First().IsPick.Value;
        if (is_pick != null && e.All(x => x.IsPick.Value == is_pick))
            _e_is_pick = new MultiBoolEditUnit(true, is_pick.Value);
        else
            _e_is_pick = new MultiBoolEditUnit(false);
        bool? is_explicit = e.First().ContainsExplicitContent.Value;
        if (is_explicit != null && e.All(x => x.ContainsExplicitContent.Value == is_explicit))
            _e_is_explicit = new MultiBoolEditUnit(true, is_explicit.Value);
        else
            _e_is_explicit = new MultiBoolEditUnit(false);
        bool? is_hidden = e.First().IsUserHidden.Value;
        if (is_hidden != null && e.All(x => x.IsUserHidden.Value == is_hidden))
            _e_is_hidden = new MultiBoolEditUnit(true, is_hidden.Value);
        else
            _e_is_hidden = new MultiBoolEditUnit(false);
        DateTime import_date = e.First().ImportDate.Value;
        if (e.All(x => x.ImportDate.Value == import_date)) {
            // The first two arguments say whether any track has a file creation time or a file
            // modification time. The fourth says whether every import date matches the first.
            _e_import_date = new MultiImportDateTimeEditUnit(e.Where(x => x.FileCreationTime != null).Any(), e.Where(x => x.FileModificationTime != null).Any(), true, true, import_date);
        } else
            _e_import_date = new MultiImportDateTimeEditUnit(e.Where(x => x.FileCreationTime != null).Any(), e.Where(x => x.FileModificationTime != null).Any(), true, false);
        string performance_location = e.First().PerformanceLocation.Value;
        if (e.All(x => x.PerformanceLocation.Value == performance_location)) {
            _e_performance_location = new MultiStringEditUnit(true, performance_location);
        } else
            _e_performance_location = new MultiStringEditUnit(false);
        NullDate performance_start_date = e.First().PerformanceStartDate.Value;
        if (e.All(x => x.PerformanceStartDate.Value == performance_start_date)) {
            _e_performance_start_date = new MultiDateEditUnit(false, true, performance_start_date);
        } else
            _e_performance_start_date = new MultiDateEditUnit(false, false);
        NullDate performance_end_date = e.First().PerformanceEndDate.Value;
        if (e.All(x => x.PerformanceEndDate.Value == performance_end_date)) {
            _e_performance_end_date = new MultiDateEditUnit(false, true, performance_end_date);
        } else
            _e_performance_end_date = new MultiDateEditUnit(false, false);
        // The credits unit starts from the union of all tracks' credits, with repeats removed by
        // Distinct. It receives _fakes so it can work with performers that exist only in that
        // dictionary.
        _e_credits = new MultiCreditsEditUnit(_fakes, e.SelectMany(x => x.Credits.Values).Distinct().ToList());
        _root.NotifyChanged(this);
    }
    public void method_save() {
        // Tracks are sent in batches of at most 100. For example, 250 tracks give three Edit calls
        // of 100, 100 and 50 tracks.
        int idx = 0;
        while (idx < _e.Count) {
            int batch_size = 0;
            LibraryEdit edit = new();
            // Reset for each batch, so a performer record goes into every batch that needs it but
            // only once within a batch.
            HashSet<long> performers = new();
            while (batch_size < 100 && idx < _e.Count) {
                // Every track gets its own TrackEdit built from the same units, so each unit's
                // Save decides what is written for every selected track.
                Zalsabex.Broker.Api.TrackEdit e = new() {
                    TrackId = _e[idx].Track.TrackId
                };
                edit.Tracks.Add(e);
                _e_media_number.Save(e.MediaNumber);
                _e_is_live.Save(e.IsLive);
                _e_is_pick.Save(e.IsPick);
                _e_is_explicit.Save(e.ContainsExplicitContent);
                _e_is_hidden.Save(e.IsUserHidden);
                _e_credits.Save(e.Credits, x => new CreditEdit() {
                    Performer = x.Performer.PerformerId,
                    Role = x.Role
                });
                _e_performance_location.Save(e.PerformanceLocation);
                _e_performance_start_date.Save(e.PerformanceStartDate);
                _e_performance_end_date.Save(e.PerformanceEndDate);
                // Only performers from added credits are checked, and only ids found in _fakes add
                // a performer record to the batch.
                foreach (long id in e.Credits.AddValues.Select(x => x.Performer)) {
                    FakePerformer fake;
                    if (_fakes.TryGetValue(id, out fake) && !performers.Contains(id)) {
                        edit.Performers.Add(fake.Fake);
                        performers.Add(id);
                    }
                }
                // The file creation time option takes priority over the modification time option.
                // An explicit import date is saved only when neither option is set.
                if (_e_import_date.property_use_file_creation_datetime) {
                    e.SetImportDateToFileCreationTime = true;
                } else if (_e_import_date.property_use_file_modification_datetime) {
                    e.SetImportDateToFileModificationTime = true;
                } else
                    _e_import_date.Save(e.ImportDate);
                ++batch_size;
                ++idx;
            }
            // Each batch goes out as a separate Edit call, and the reply passed to the callback is
            // not examined.
            RootBase.Instance.Broker.Library.Edit(edit, res => { });
        }
    }
    public void method_discard() {
    }
    /// <summary>
    /// These properties return null until ev_load has run.
    /// </summary>
    public MultiIntEditUnit property_media_number => _e_media_number;
    public MultiBoolEditUnit property_is_live => _e_is_live;
    public MultiBoolEditUnit property_is_pick => _e_is_pick;
    public MultiBoolEditUnit property_is_explicit => _e_is_explicit;
    public MultiBoolEditUnit property_is_hidden => _e_is_hidden;
    public MultiImportDateTimeEditUnit property_import_date => _e_import_date;
    public MultiCreditsEditUnit property_credits => _e_credits;
    public MultiDateEditUnit property_performance_start_date => _e_performance_start_date;
    public MultiDateEditUnit property_performance_end_date => _e_performance_end_date;
    public MultiStringEditUnit property_performance_location => _e_performance_location;
}
}

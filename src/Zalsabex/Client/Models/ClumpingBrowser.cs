/*
 * Supplies a virtual track browser whose pages are fetched from the broker's library for the
 * current profile. It also commits edits that put a list of tracks onto one album edit's id and
 * update any media or track numbers that were changed. Each page query rebuilds its criteria from
 * the current focus.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Base;
using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models {
public class ClumpingBrowser : VirtualBrowser<TrackLite, TrackBase, TrackFocus, VirtualTrackLiteQuery> {

    public ClumpingBrowser(RootBase root) : base(root) {
        // Triggers the first load during construction rather than leaving it to the caller.
        Refresh();
    }

    public TrackQueryCriteria ToQueryCriteria() {
        var cri = Focus.ToQueryCriteria();
        // Hidden tracks are always included, whatever the focus says.
        cri.IncludeHidden = true;
        return cri;
    }

    protected override
        VirtualBrowser<TrackLite, TrackBase, TrackFocus, VirtualTrackLiteQuery>.QueryMethodDelegate
        QueryMethod
    {
        get {
            return 
                delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualTrackLiteQuery> cb) {
                    // The profile id is read when each query runs, so every page request uses
                    // whichever profile is current at that moment.
                    _root.Broker.Library.VirtualTrackQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                                                           ToQueryCriteria(), virtparams, cb);
                };
        }
    }

    protected override TrackFocus CreateDefaultFocusRequest() {
        return new TrackFocus();
    }

    public void method_commit(IList<TrackWrapForMerge> tracks, Action<string, AlbumLite> cb)
    {
        var edit = new LibraryEdit();
        var editalbum = new Zalsabex.Broker.Api.AlbumEdit();
        foreach (var track in tracks) {
            var edittrack = new Zalsabex.Broker.Api.TrackEdit {
                TrackId = track.property_track.TrackId
            };
            edit.Tracks.Add(edittrack);
            // Every track gets the AlbumId of the same single AlbumEdit, so all listed tracks end
            // up sharing that value.
            edittrack.AlbumId.EditValue = editalbum.AlbumId;
            // Only numbers that differ from the track's stored value are sent; an unchanged number
            // leaves the edit field unset.
            if (track.property_media_number.Value != track.property_track.MediaNumber) {
                edittrack.MediaNumber.EditValue = track.property_media_number.Value;
            }
            if (track.property_track_number.Value != track.property_track.TrackNumber) {
                edittrack.TrackNumber.EditValue = track.property_track_number.Value;
            }
        }
        RootBase.Instance.Broker.Library.Edit(edit, delegate(Result editresult) {
            // The callback receives the edit status and the album of the first track in the list.
            cb(editresult.Status, tracks[0].property_track.Album);
        });
    }
}

}

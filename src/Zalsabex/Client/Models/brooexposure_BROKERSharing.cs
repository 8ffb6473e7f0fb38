/*
 * Adds share operations to the broker's sharing API: creating an image share and getting a share
 * link for a track, album or performer. A single static slot remembers the last requested object
 * and its reply, so a prefetch followed by a request for the same object can be answered at once.
 * Callers waiting on a link are queued per object and are all called back when that object's reply
 * arrives.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Base;
using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models {
    using Sharing = Zalsabex.Broker.Api.Sharing;

[Extension(typeof(Sharing))]
[ExposeProperty("supports_link_sharing", "SupportsLinkSharing")]
public static class brooexposure_BROKERSharing {

    public static void method_new_image_share(
        Sharing o,
        Action<string, ImageShare> cb)
    {
        o.NewImageShare(new ImageShareParameters(), delegate(Result<ImageShare> result) {
            // On failure the callback gets a null share, and the status carries the reason.
            cb(result.Status, result.IsSuccess ? result.Value : null);
        });
    }

    public static void method_prefetch_share_link(
        Sharing o,
        object obj)
    {
        Log.WriteDebug("get_share_link 1");
        var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
        Log.WriteDebug("get_share_link 2");
        // Without a current profile, a prefetch does nothing.
        if (profile != null) {
            _GetShareLink(o, profile, obj);
        }
    }

    public static void method_get_share_link(
        Sharing o,
        object obj,
        Action<string, string> cb)
    {
        Log.WriteDebug("get_share_link 1");
        var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
        Log.WriteDebug("get_share_link 2");
        if (profile == null) {
            Log.WriteDebug("get_share_link 3");
            cb(Status.InvalidOperation, null);
            return;
        }

        // A cache hit needs the same object reference and a finished reply. While a request for
        // that object is still pending, the caller is queued instead.
        if (object.ReferenceEquals(obj, _prefetch_obj) && _prefetch_status != null) {
            cb(_prefetch_status, _prefetch_url);
            return;
        }

        // Queued before the request starts, because an unsupported type is answered synchronously
        // inside _GetShareLink and must find this callback.
        _get_share_link_cbs.Add(Tuple.Create(obj, cb));
        _GetShareLink(o, profile, obj);
    }

    private static void _GetShareLink(Sharing o, Profile p, object obj)
    {
        // A new object replaces the single cached slot and clears its reply. A finished reply for
        // the same object returns here without sending a new request.
        if (! ReferenceEquals(obj, _prefetch_obj)) {
            _prefetch_obj = obj;
            _prefetch_status = null;
            _prefetch_url = null;
        }
        else if (_prefetch_status != null) {
            return;
        }

        Log.WriteDebug("get_share_link 4, type: {0}", obj.GetType());
        var track = obj as TrackBase;
        Log.WriteDebug("get_share_link 5, null {0}", track == null);
        // Types are tried in order: track, album, performer. The first that matches sends the
        // request.
        if (track != null) {
            o.GetShareLink(p.ProfileId, track, delegate(Result<string> result) {
                ev_got_link(obj, result);
            });
            return;
        }
        var album = obj as AlbumBase;
        Log.WriteDebug("get_share_link 6, null {0}", album == null);
        if (album != null) {
            o.GetShareLink(p.ProfileId, album, delegate(Result<string> result) {
                ev_got_link(obj, result);
            });
            return;
        }
        var artist = obj as PerformerBase;
        Log.WriteDebug("get_share_link 7, null {0}", artist == null);
        if (artist != null) {
            o.GetShareLink(p.ProfileId, artist, delegate(Result<string> result) {
                ev_got_link(obj, result);
            });
            return;
        }

        // Any other type is answered at once with NotSupported, which is then cached like any
        // other reply.
        ev_got_link(obj, Status.NotSupported);
    }

    private static void ev_got_link(object obj, Result<string> result)
    {
        Log.WriteDebug($"ev_got_link, result: {result}, _get_share_link_cbs count: {_get_share_link_cbs.Count}");
        var status = (string)result.Status;
        var url = result.IsSuccess ? result.Value : null;
        // A failed status is cached too, so repeated requests for that object return the failure
        // until another object is requested. A reply for an object that is no longer the cached
        // one is not cached and only reaches the callers that asked for that object.
        if (ReferenceEquals(obj, _prefetch_obj)) {
            _prefetch_status = status;
            _prefetch_url = url;
        }
        // _get_share_link_cbs might change in the middle if a callback calls get_share_link synchronously (and we
        // return early). So save off this object's callbacks and remove them from the global one before making callbacks
        var cbs = _get_share_link_cbs.FindAll(x => ReferenceEquals(x.Item1, obj));
        _get_share_link_cbs.RemoveAll(x => ReferenceEquals(x.Item1, obj));
        foreach (var cb in cbs) {
            cb.Item2(status, url);
        }
    }

    /// <summary>
    /// Pending callbacks, each paired with the object it asked about; ev_got_link matches them by
    /// reference.
    /// </summary>
    private static List<Tuple<object, Action<string, string>>> _get_share_link_cbs = new List<Tuple<object, Action<string, string>>>();
    private static object _prefetch_obj;
    /// <summary>
    /// Null while no reply has arrived for _prefetch_obj; ev_got_link sets it.
    /// </summary>
    private static string _prefetch_status;
    private static string _prefetch_url;
}

}

/*
 * Extends Swim with named properties and methods for the binding layer. Each static method wraps
 * one asynchronous Swim call and passes the ResultCallback's status string, or another result, to
 * the caller's Action. method_dump_log is the only one that touches the file system: it writes the
 * fetched log to a file on the desktop.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Eldelin.Client.Models
{
    [Extension(typeof(Swim))]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("is_recomputing", "IsRecomputing")]
    [ExposeProperty("description", "Description")]
    [ExposeProperty("swim_type", "SwimType")]
    [ExposeProperty("swim_status", "SwimStatus")]
    [ExposeProperty("supports_feedback", "SupportsFeedback")]
    [ExposeMethod("clear", "Clear")]
    [ExposeMethod("feedback", "Feedback")]
    [ExposeMethod("thumbs_up", "ThumbsUp")]
    [ExposeMethod("thumbs_down", "ThumbsDown")]
    [ExposeMethod("set_thumbs_up", "SetThumbsUp")]
    [ExposeMethod("remove_items", "RemoveItems")]
    [ExposeProperty("supports_explicit_filter", "SupportsExplicitFilter")]
    [ExposeProperty("explicit_filter", "ExplicitFilter")]
    [ExposeProperty("supports_library_only", "SupportsLibraryOnly")]
    [ExposeProperty("library_only", "LibraryOnly")]
    [ExposeProperty("supports_get_log", "SupportsGetLog")]
    [ExposeProperty("debug_id", "DebugId")]
    public static class brooexposure_BROKERSwim
    {
        public static void method_add_to_queue(Swim swim, IList<TransportItem> items, Action<string> cb)
        {
            // Items are passed through as given, and cb sees only the status string. The same
            // pattern applies to pick_another and the two setters below.
            swim.AddToQueue(items, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_pick_another(Swim swim, IList<TransportItem> items, Action<string> cb)
        {
            swim.PickAnother(items, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_set_library_only(Swim swim, bool value, Action<string> cb)
        {
            swim.SetLibraryOnly(value, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_set_explicit_filter(Swim swim, bool value, Action<string> cb)
        {
            swim.SetExplicitFilter(value, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_dump_log(Swim swim, Action<string> cb)
        {
            // Unlike the other methods, cb gets a file path rather than a status. It gets the
            // written file's full path on success, and null if fetching the log or writing the
            // file fails.
            swim.GetLog(new ResultCallback<string>(result =>
            {
                if (result.IsSuccess)
                {
                    string filename = "ZalsabexRadioLog.txt";
                    string path = Path.Combine(Utils.GetDesktopDirectory(), filename);

                    try
                    {
                        // File.WriteAllText replaces any existing file with the same name, so each
                        // dump overwrites the previous one.
                        File.WriteAllText(path, result.Value);
                        cb(path);
                    }
                    catch (Exception e)
                    {
                        Log.WriteException("dump radio log", e);
                        cb(null);
                    }
                }
                else
                {
                    cb(null);
                }
            }));
        }

        public static void method_get_item_browser(Swim swim, Action<string, SwimItemBrowser> cb)
        {
            // Only upcoming items are queried. cb gets the status and a browser on success, or the
            // status and null on failure.
            swim.UpcomingItemsQuery(new ResultCallback<Query<TransportItem>>(res =>
            {
                if (res.IsSuccess)
                {
                    cb(res.Status, new SwimItemBrowser(RootBase.Instance, swim, res.Value));
                }
                else
                {
                    cb(res.Status, null);
                }
            }));
        }
    }
}

/*
 * Client-side proxy for editorial theme, performer, works-by-form and mix queries. Each method
 * serializes its arguments into a byte buffer and sends them through _cx.CallMethod with the
 * shared _oid and a per-method integer, then decodes the reply with _cx.GetObject. All work starts
 * inside RunOnThread, and its client context is later used to post the outcome to the caller's
 * callback. A successful reply becomes a Result holding the decoded value, while a failed call is
 * wrapped as it stands. Each Optimized variant differs from its base method only by appending a
 * length-prefixed list of language preference strings after the same leading arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Base;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// Encodes genre, then profileid, with no field tags, so the byte layout is set purely by write
    /// order. Callers get the outcome only through cb_result, never as a return value.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetEditorialThemes(string genre, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result) {
        // The whole request, serialization included, runs inside RunOnThread. clientcx is captured
        // so the reply can be posted through it instead of invoking cb_result directly from the
        // CallMethod completion.
        RunOnThread((clientcx) => {
            // MemoryStream.ToArray copies the buffer, so the payload handed to CallMethod stays
            // valid after this using block disposes the stream, even if the reply arrives later.
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteString(genre, workarea);
                RemotingUtils.WriteSooid(profileid, workarea);
                // The integer passed beside _oid is distinct for every method in this file. The
                // values run 547 through 556 in declaration order, and no two methods share one.
                _cx.CallMethod(_oid, 547, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        // Decoding starts at the first byte of result.Value. ret_off is passed by
                        // ref so GetObject can advance it, though nothing reads it afterwards.
                        int ret_off = 0;
                        // The explicit cast throws if the decoded object is of another type, while
                        // a null object passes through unchanged into the Result.
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject(result.Value, ref ret_off);
                        // When cb_result is null, the request is still sent and the reply still
                        // decoded; only the delivery is skipped.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(ret)));
                    }
                    else
                    {
                        // On failure no decoding is attempted, and the failed result itself goes
                        // to the Result constructor. The caller therefore receives the failure and
                        // never an empty list.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same wire shape as GetEditorialThemes (genre, then profileid), but with a different method
    /// constant and a reply decoded as a list of PerformerWithExtras.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetEditorialThemePerformers(string genre, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteString(genre, workarea);
                RemotingUtils.WriteSooid(profileid, workarea);
                _cx.CallMethod(_oid, 548, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Writes genre and profileid exactly as GetEditorialThemePerformers does, then appends the
    /// language preference list, so the two requests share a common leading section.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetEditorialThemePerformersOptimized(string genre, System.Sooid profileid, System.Collections.Generic.IList<string> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteString(genre, workarea);
                RemotingUtils.WriteSooid(profileid, workarea);
                // BeginLengthPrefix returns an offset that EndLengthPrefix needs later. The pair
                // must enclose the count and every string, so any further write belonging to this
                // list has to go between them.
                int msglen_off5 = RemotingUtils.BeginLengthPrefix(workarea);
                // IList<string> always implements ICollection<string>, so this cast fails only
                // when languagePreferences is null. In that case the Count read throws before
                // CallMethod is reached, and no request goes out.
                RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)languagePreferences).Count, workarea);
                // Strings are written in list order. For ["en", "fr"] the bracketed section holds
                // a count of 2, then "en", then "fr"; an empty list writes only a count of 0.
                foreach (System.String elem6 in (System.Collections.Generic.IEnumerable<System.String>)languagePreferences)
                {
                    RemotingUtils.WriteString(elem6, workarea);
                }
                // Must receive the same offset that BeginLengthPrefix returned above, which is why
                // msglen_off5 is kept in a local until the list is fully written.
                RemotingUtils.EndLengthPrefix(workarea, msglen_off5);
                _cx.CallMethod(_oid, 549, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same genre-then-profileid argument layout as the theme queries; only the method constant and
    /// the decoded element type, OneBox_WorksByForm, differ.
    /// </summary>
    void Zalsabex.Broker.Api.Library.ComposerWorksByForm(string genre, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteString(genre, workarea);
                RemotingUtils.WriteSooid(profileid, workarea);
                _cx.CallMethod(_oid, 550, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Puts profileid first, followed by localtime encoded with WriteDateTime, which is unlike the
    /// genre-first layout of the theme queries.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetMixes(System.Sooid profileid, System.DateTime localtime, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(profileid, workarea);
                // localtime goes straight to WriteDateTime with no conversion here, so the value
                // and Kind supplied by the caller are what gets encoded.
                RemotingUtils.WriteDateTime(localtime, workarea);
                _cx.CallMethod(_oid, 551, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the GetMixes layout (profileid, then the DateTime), followed by the language list
    /// written the same way as in GetEditorialThemePerformersOptimized.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetMixesOptimized(System.Sooid profileid, System.DateTime localtime, System.Collections.Generic.IList<string> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(profileid, workarea);
                RemotingUtils.WriteDateTime(localtime, workarea);
                // msglen_off10 belongs to this request alone. Each Optimized method keeps its own
                // offset variable and pairs it with its own EndLengthPrefix call.
                int msglen_off10 = RemotingUtils.BeginLengthPrefix(workarea);
                RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)languagePreferences).Count, workarea);
                foreach (System.String elem11 in (System.Collections.Generic.IEnumerable<System.String>)languagePreferences)
                {
                    RemotingUtils.WriteString(elem11, workarea);
                }
                RemotingUtils.EndLengthPrefix(workarea, msglen_off10);
                _cx.CallMethod(_oid, 552, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Unlike GetMixes, localtime arrives here as a string and is written with WriteString, so the
    /// caller formats the time itself. The reply is still decoded as a list of Mix.
    /// </summary>
    void Zalsabex.Broker.Api.Library.CreateCustomMix(System.Sooid profileid, string localtime, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(profileid, workarea);
                RemotingUtils.WriteString(localtime, workarea);
                _cx.CallMethod(_oid, 553, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same profileid-then-string leading section as CreateCustomMix, with the language list
    /// appended after it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.CreateCustomMixOptimized(System.Sooid profileid, string localtime, System.Collections.Generic.IList<string> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(profileid, workarea);
                RemotingUtils.WriteString(localtime, workarea);
                // The bracket opens right after the localtime string, so the count and the
                // preference strings follow that string directly in the buffer.
                int msglen_off15 = RemotingUtils.BeginLengthPrefix(workarea);
                RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)languagePreferences).Count, workarea);
                foreach (System.String elem16 in (System.Collections.Generic.IEnumerable<System.String>)languagePreferences)
                {
                    RemotingUtils.WriteString(elem16, workarea);
                }
                RemotingUtils.EndLengthPrefix(workarea, msglen_off15);
                _cx.CallMethod(_oid, 554, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends only the mix identifier and decodes a single Mix instead of a DataList. Both the cast
    /// and the Result type parameter therefore differ from the list-returning methods above.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetThisMix(System.Sooid mixid, Base.ResultCallback<Zalsabex.Broker.Api.Mix> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(mixid, workarea);
                _cx.CallMethod(_oid, 555, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        // The cast targets Mix directly, so a reply holding a list would fail this
                        // cast and would not be unwrapped.
                        var ret = (Zalsabex.Broker.Api.Mix)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Mix>(ret)));
                    }
                    else
                    {
                        // As in the other methods, a failed call skips decoding entirely, and the
                        // failed result reaches cb_result through the posted Result.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Mix>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Writes mixid and then the length-prefixed language list. No other argument sits between
    /// them, so the bracket starts immediately after the identifier.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetThisMixOptimized(System.Sooid mixid, System.Collections.Generic.IList<string> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.Mix> cb_result) {
        RunOnThread((clientcx) => {
            using (var workarea = new MemoryStream()) {
                RemotingUtils.WriteSooid(mixid, workarea);
                int msglen_off20 = RemotingUtils.BeginLengthPrefix(workarea);
                RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)languagePreferences).Count, workarea);
                foreach (System.String elem21 in (System.Collections.Generic.IEnumerable<System.String>)languagePreferences)
                {
                    RemotingUtils.WriteString(elem21, workarea);
                }
                // Closes the section with msglen_off20, the offset saved when it was opened. The
                // finished buffer is copied out on the next line.
                RemotingUtils.EndLengthPrefix(workarea, msglen_off20);
                _cx.CallMethod(_oid, 556, workarea.ToArray(), (result) => {
                    if (result.IsSuccess) {
                        int ret_off = 0;
                        // Same single-object decode as GetThisMix; the language list changes only
                        // the request, not how the reply is read.
                        var ret = (Zalsabex.Broker.Api.Mix)_cx.GetObject(result.Value, ref ret_off);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Mix>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Mix>(result)));
                    }
                });
            }
        });
    }

}

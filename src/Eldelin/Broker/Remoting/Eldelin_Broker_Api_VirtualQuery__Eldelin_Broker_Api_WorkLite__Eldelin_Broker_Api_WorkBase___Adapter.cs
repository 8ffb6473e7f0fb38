/*
 * Exposes a VirtualQuery<WorkLite, WorkBase>, a paged and selectable result set, over remoting.
 * Create and Populate delegate to a proxy on the receiving side, and Serialize writes Count,
 * SelectedCount and Sections as tagged fields ended by tag 0. Bind hooks the query's Page and
 * DataChanged events so they are pushed through the context as notifications 238 and 240, and
 * Unbind must later detach the same handlers. Call decodes a request's arguments from the byte
 * buffer in a fixed order, runs the matching asynchronous query method, and encodes its result or
 * failure into cb_result.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.Linq;
using System.Collections.Generic;

namespace Eldelin.Broker.Remoting {
    #region Adapters
    public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Adapter : ITypeAdapter {
        private readonly IRemotingContext _cx;
        public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Adapter(IRemotingContext cx) { _cx = cx; }
        public object Create(long oid) { return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy(_cx, oid); }
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy p = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy)obj;
            p.Populate(props, initial, r, ref pos); }
        public void Serialize(object obj, Stream stream) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> p = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase>)obj;
            // Fields equal to their default (zero counts, null Sections) are skipped entirely, so
            // the reader must fall back to defaults for any absent tag.
            if (p.Count != default(System.Int32)) {
                RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteInteger(p.Count, stream); }
            if (p.SelectedCount != default(System.Int32)) {
                RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteInteger(p.SelectedCount, stream); }
            // Sections is written through the context as an object rather than inline.
            if (p.Sections != null) {
                RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(p.Sections, stream, false); }
            // Tag 0 terminates the field list, and a reader stops there.
            RemotingUtils.WriteFlexInt(0, stream); }
        /// <summary>
        /// The handlers are instance methods of this adapter, so Unbind must run on the same
        /// adapter instance to remove them. Until then the query's event holds a reference to the
        /// adapter and keeps raising notifications.
        /// </summary>
        public void Bind(object obj) { Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> q = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase>)obj;
            q.Page += ev_Page;
            q.DataChanged += ev_DataChanged; }
        public void Unbind(object obj) { Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> q = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase>)obj;
            q.Page -= ev_Page;
            q.DataChanged -= ev_DataChanged; }
        /// <summary>
        /// The payload is the page number (arg2) followed by the page's elements as a
        /// length-prefixed list. For page 3 with two elements it is the integer 3, the prefix, the
        /// count 2 and then the two objects.
        /// </summary>
        public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> arg1, System.Int32 arg2, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> arg3) {
            using (var msh = new MemoryStream()) {
                RemotingUtils.WriteInteger(arg2, msh);
                var lph = RemotingUtils.BeginLengthPrefix(msh);
                // The cast to ICollection is only there to get Count. The same list is then
                // enumerated, so the count written matches the number of objects that follow.
                RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>)(arg3)).Count, msh);
                foreach (var ele in arg3) {
                    _cx.PutObject(ele, msh, false); }
                RemotingUtils.EndLengthPrefix(msh, lph);
                _cx.NotifyEvent(arg1, 238, msh.ToArray()); } }
        public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> obj) {
            // DataChanged carries nothing beyond the query itself, so the notification body is
            // empty.
            _cx.NotifyEvent(obj, 240, RemotingUtils.EmptyBytes); }
        /// <summary>
        /// Rejects a negative count before it is used as a loop bound or list capacity, so corrupt
        /// input fails with InvalidDataException instead of producing an empty loop or a
        /// list-capacity error.
        /// </summary>
        private static int ReadCount(byte[] r, ref int pos) {
            var n = RemotingUtils.ReadInteger(r, ref pos);
            if (n < 0) {
                throw new InvalidDataException("invalid element count: " + n); }
            return n; }
        /// <summary>
        /// Caps a list's preallocated capacity at the number of unread bytes, so a huge declared
        /// count cannot force a huge allocation before any element is read. For example, a count of
        /// 1,000,000 with 40 bytes left gives 40, and a pos past the end gives 0. The list still
        /// grows if more elements arrive.
        /// </summary>
        private static int InitialCapacity(int count, byte[] r, int pos) {
            return Math.Min(count, Math.Max(r.Length - pos, 0)); }
        /// <summary>
        /// pos advances as each argument is read, so every case must read its arguments in exactly
        /// the order and encoding the caller wrote them. The outcome is carried by the callback,
        /// not by a return value: success becomes an encoded byte array, and failure is passed on
        /// as a failed Result&lt;byte[]&gt;.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> p = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase>)obj;
            switch (methodid) {
            // Methods with no return value answer with EmptyBytes on success.
            case 1223: {
                var pageNumber = RemotingUtils.ReadInteger(r, ref pos);
                // The page number is forwarded unchanged. The caller is answered only when
                // RetainPage or ReleasePage reports success or failure through its callback.
                p.RetainPage(pageNumber, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1224: {
                var pageNumber = RemotingUtils.ReadInteger(r, ref pos);
                p.ReleasePage(pageNumber, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1225: {
                // Selected items come back as a length-prefixed list of WorkBase objects, in the
                // same layout as the Page event's element list.
                p.GetSelected(result => {
                    if (result.IsSuccess) {
                        using (var msh = new MemoryStream()) {
                            var lph = RemotingUtils.BeginLengthPrefix(msh);
                            RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<Zalsabex.Broker.Api.WorkBase>)(result.Value)).Count, msh);
                            foreach (var ele in result.Value) {
                                _cx.PutObject(ele, msh, false); }
                            RemotingUtils.EndLengthPrefix(msh, lph);
                            // The bytes are copied out with ToArray before the stream is disposed.
                            cb_result(new Result<byte[]>(msh.ToArray())); } }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1226: {
                p.SelectAll(result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1227: {
                p.SelectNone(result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1228: {
                var uniqueIds = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>();
                // Incoming lists start with one integer that is read and discarded, sitting where
                // outgoing lists write their length prefix, followed by the element count.
                RemotingUtils.ReadInteger(r, ref pos);
                var __n = ReadCount(r, ref pos);
                uniqueIds = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>(InitialCapacity(__n, r, pos));
                for (int __i = 0; __i < __n; ++__i) {
                    // Each element is read through the context, which advances pos past it. The
                    // cast throws InvalidCastException if the object is of another type.
                    var ele = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                    uniqueIds.Add(ele); }
                p.Select(uniqueIds, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1229: {
                var uniqueIds = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>();
                RemotingUtils.ReadInteger(r, ref pos);
                var __n = ReadCount(r, ref pos);
                uniqueIds = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>(InitialCapacity(__n, r, pos));
                for (int __i = 0; __i < __n; ++__i) {
                    var ele = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                    uniqueIds.Add(ele); }
                // Deselect reuses exactly the same decoding as Select, so the two requests share
                // one wire format.
                p.Deselect(uniqueIds, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1230: {
                var value = RemotingUtils.ReadInteger(r, ref pos);
                // Index lookups answer with a single integer.
                p.NumericIndexOf(value, result => {
                    if (result.IsSuccess) {
                        using (var msh = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, msh);
                            cb_result(new Result<byte[]>(msh.ToArray())); } }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1231: {
                var sortKey = RemotingUtils.ReadString(r, ref pos);
                // The mode arrives as its integer value and is cast directly to AlphaIndexOfMode.
                var matchMode = (Zalsabex.Broker.Api.AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
                p.AlphaIndexOf(sortKey, matchMode, result => {
                    if (result.IsSuccess) {
                        using (var msh = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, msh);
                            cb_result(new Result<byte[]>(msh.ToArray())); } }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1232: {
                // Decodes a list of character lists in which the outer list and every inner list
                // each have their own discarded leading integer and count. For [['a','b'],['c']]
                // the reader consumes: integer, 2, integer, 2, 'a', 'b', integer, 1, 'c'.
                System.Collections.Generic.IList<System.Collections.Generic.IList<System.Char>> thisPliv;
                RemotingUtils.ReadInteger(r, ref pos);
                var __n = ReadCount(r, ref pos);
                thisPliv = new System.Collections.Generic.List<System.Collections.Generic.IList<System.Char>>(InitialCapacity(__n, r, pos));
                for (int __i = 0; __i < __n; ++__i) {
                    System.Collections.Generic.IList<System.Char> __e;
                    RemotingUtils.ReadInteger(r, ref pos);
                    var __n0 = ReadCount(r, ref pos);
                    __e = new System.Collections.Generic.List<System.Char>(InitialCapacity(__n0, r, pos));
                    for (int __i0 = 0; __i0 < __n0; ++__i0) {
                        var alph = RemotingUtils.ReadChar(r, ref pos);
                        __e.Add(alph); }
                    thisPliv.Add(__e); }
                p.AlphaNavNextChars(thisPliv, result => {
                    if (result.IsSuccess) {
                        using (var msh = new MemoryStream()) {
                            var lph = RemotingUtils.BeginLengthPrefix(msh);
                            // The result is a length-prefixed list of HistogramItem<char> objects.
                            RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HistogramItem<System.Char>>)(result.Value)).Count, msh);
                            foreach (var ele in result.Value) {
                                _cx.PutObject(ele, msh, false); }
                            RemotingUtils.EndLengthPrefix(msh, lph);
                            cb_result(new Result<byte[]>(msh.ToArray())); } }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1233: {
                System.Collections.Generic.IList<System.Collections.Generic.IList<System.Char>> thisPliv;
                RemotingUtils.ReadInteger(r, ref pos);
                var __n = ReadCount(r, ref pos);
                thisPliv = new System.Collections.Generic.List<System.Collections.Generic.IList<System.Char>>(InitialCapacity(__n, r, pos));
                for (int __i = 0; __i < __n; ++__i) {
                    System.Collections.Generic.IList<System.Char> __e;
                    RemotingUtils.ReadInteger(r, ref pos);
                    var __n0 = ReadCount(r, ref pos);
                    __e = new System.Collections.Generic.List<System.Char>(InitialCapacity(__n0, r, pos));
                    for (int __i0 = 0; __i0 < __n0; ++__i0) {
                        var alph = RemotingUtils.ReadChar(r, ref pos);
                        __e.Add(alph); }
                    thisPliv.Add(__e); }
                // Takes the same nested character lists as AlphaNavNextChars but answers with a
                // single index instead of a histogram.
                p.AlphaNavIndexOf(thisPliv, result => {
                    if (result.IsSuccess) {
                        using (var msh = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, msh);
                            cb_result(new Result<byte[]>(msh.ToArray())); } }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1234: {
                var uniqueId = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                var isSelected = RemotingUtils.ReadBoolean(r, ref pos);
                p.SelectToggle(uniqueId, isSelected, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1235: {
                // Reads the two endpoint elements before the selection flag. Which elements lie
                // between them is decided by SelectRange.
                var startId = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                var endId = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                var isSelected = RemotingUtils.ReadBoolean(r, ref pos);
                p.SelectRange(startId, endId, isSelected, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); }
                    else {
                        cb_result(new Result<byte[]>(result)); } });
                break; }
            case 1236: {
                ((IDisposable)p).Dispose();
                break; }
                // Any id outside 1223 to 1236 throws instead of calling cb_result.
                default:
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid); } }
    }
    #endregion
}

/*
 * Turns the outcome of a broker call into a byte-array Result and hands it to cb_result, with each
 * path ending in one call to it. The typed Reply methods are thin entry points that pick a shared
 * helper by the shape of the payload: a single object, a list, a sequence of longs, or nothing. On
 * success the payload is written into a MemoryStream and its bytes are passed on. On failure the
 * error Result is wrapped without any payload bytes. Objects are written through PutObject on
 * hrh._cx, while counts, longs and the length prefix go through RemotingUtils.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter {
    private sealed partial class bg {
        /// <summary>
        /// Writes one value with PutObject and replies with the whole stream contents; unlike the
        /// list path, no length prefix or count surrounds it.
        /// </summary>
        private void ReplyObject(object value) {
            using (MemoryStream ms = new MemoryStream()) {
                hrh._cx.PutObject(value, ms, false);
                cb_result(new Result<byte[]>(ms.ToArray()));
            }
        }

        /// <summary>
        /// The layout is a length prefix, then the item count, then each item in list order, so two
        /// items give prefix, integer 2, object one, object two. An empty list still yields the
        /// prefix and a count of 0.
        /// </summary>
        private void ReplyList<T>(IList<T> values) {
            using (MemoryStream ms = new MemoryStream()) {
                // The value returned here must be passed back to EndLengthPrefix, and the count
                // and items have to be written between those two calls so that the prefix covers
                // them.
                int _len4 = RemotingUtils.BeginLengthPrefix(ms);
                RemotingUtils.WriteInteger(values.Count, ms);
                foreach (T item1 in values) {
                    hrh._cx.PutObject(item1, ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms, _len4);
                // ToArray is taken only after EndLengthPrefix, so the bytes sent include the
                // completed prefix.
                cb_result(new Result<byte[]>(ms.ToArray()));
            }
        }

        /// <summary>
        /// On failure the Result&lt;T&gt; is cast to the non-generic Result and wrapped, so the
        /// caller receives the error with no serialized value.
        /// </summary>
        private void ReplyObjectResult<T>(Result<T> result) {
            if (result.IsSuccess)
                ReplyObject(result.Value);
            else
                cb_result(new Result<byte[]>((Result)result));
        }

        /// <summary>
        /// Same success/failure split as ReplyObjectResult, but a successful value goes through
        /// ReplyList and so gets the prefix and count.
        /// </summary>
        private void ReplyListResult<T>(Result<IList<T>> result) {
            if (result.IsSuccess)
                ReplyList(result.Value);
            else
                cb_result(new Result<byte[]>((Result)result));
        }

        /// <summary>
        /// For calls with no return value, success is answered with RemotingUtils.EmptyBytes rather
        /// than a prefixed block. Failure passes the Result straight through because it is already
        /// non-generic.
        /// </summary>
        private void ReplyEmptyResult(Result result) {
            if (result.IsSuccess)
                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            else
                cb_result(new Result<byte[]>(result));
        }

        /// <summary>
        /// Each typed Reply method forwards to a helper chosen by the result's shape; numbered
        /// variants such as ReplyAlbumEditInfo2 have bodies identical to their unnumbered
        /// counterparts.
        /// </summary>
        internal void ReplyAlbumEditInfo(Result<AlbumEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyAlbumEditInfo2(Result<AlbumEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyTrackEditInfo(Result<TrackEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyWorkEditInfo(Result<WorkEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyPerformanceEditInfo(Result<PerformanceEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyPerformerEditInfo(Result<PerformerEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyPerformerEditInfo2(Result<PerformerEditInfo> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyGenreEditInfo(Result<GenreEditInfo> result) {
            ReplyObjectResult(result);
        }

        /// <summary>
        /// Edit info list replies all go through ReplyListResult, so their byte layout is the same
        /// prefixed, counted sequence.
        /// </summary>
        internal void ReplyTrackEditInfoList(Result<IList<TrackEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyAlbumEditInfoList(Result<IList<AlbumEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyAlbumEditInfoList2(Result<IList<AlbumEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackEditInfoList2(Result<IList<TrackEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyWorkEditInfoList(Result<IList<WorkEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyPerformanceEditInfoList(Result<IList<PerformanceEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyPerformerEditInfoList(Result<IList<PerformerEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyPerformerEditInfoList2(Result<IList<PerformerEditInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyGenreEditInfoList(Result<IList<GenreEditInfo>> result) {
            ReplyListResult(result);
        }

        /// <summary>
        /// A DumpToExcelResult is sent as one object, not as a list.
        /// </summary>
        internal void ReplyDumpToExcelResult(Result<DumpToExcelResult> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyImportCandidateStatusList(Result<IList<ImportCandidateStatus>> result) {
            ReplyListResult(result);
        }

        /// <summary>
        /// Builds its own prefixed layout instead of using ReplyList, writing each long with
        /// WriteLong rather than PutObject.
        /// </summary>
        internal void ReplyLongs(Result<IEnumerable<long>> result) {
            if (result.IsSuccess) {
                using (MemoryStream ms = new MemoryStream()) {
                    int _len4 = RemotingUtils.BeginLengthPrefix(ms);
                    // The sequence is enumerated twice, once by Count and once by the loop, so the
                    // count written matches the items only when both passes yield the same
                    // elements.
                    RemotingUtils.WriteInteger(result.Value.Count(), ms);
                    foreach (long item1 in result.Value) {
                        RemotingUtils.WriteLong(item1, ms);
                    }
                    RemotingUtils.EndLengthPrefix(ms, _len4);
                    cb_result(new Result<byte[]>(ms.ToArray()));
                }
            } else {
                cb_result(new Result<byte[]>((Result)result));
            }
        }

        /// <summary>
        /// The seven TrackExportInfo list variants share one body and one wire layout.
        /// </summary>
        internal void ReplyTrackExportInfoList1(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList2(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList3(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList4(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList5(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList6(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        internal void ReplyTrackExportInfoList7(Result<IList<TrackExportInfo>> result) {
            ReplyListResult(result);
        }

        /// <summary>
        /// Lyrics replies use the single-object path.
        /// </summary>
        internal void ReplyLyrics(Result<Lyrics> result) {
            ReplyObjectResult(result);
        }

        internal void ReplyLyrics2(Result<Lyrics> result) {
            ReplyObjectResult(result);
        }

        /// <summary>
        /// The sixteen ReplyEmpty variants all forward to ReplyEmptyResult, so each answers success
        /// with EmptyBytes and failure with the error alone.
        /// </summary>
        internal void ReplyEmpty1(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty2(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty3(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty4(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty5(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty6(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty7(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty8(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty9(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty10(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty11(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty12(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty13(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty14(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty15(Result result) {
            ReplyEmptyResult(result);
        }

        internal void ReplyEmpty16(Result result) {
            ReplyEmptyResult(result);
        }
    }
}

/*
 * Turns asynchronous results into byte payloads for one callback. Every method of the nested class
 * takes a Result of some broker API type and calls cb_result exactly once on each path that
 * returns normally. On success, the value is written into a new MemoryStream through
 * hrh._cx.PutObject, and the stream's bytes are sent as a Result<byte[]>. On failure, a
 * Result<byte[]> is built from the failed result and nothing is serialized. Three methods take a
 * non-generic Result and send RemotingUtils.EmptyBytes on success, and two take an IList and write
 * a count plus each element between the RemotingUtils length-prefix calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using IO = System.IO;

public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter {
    sealed partial class bg {
        /// <summary>
        /// Sends a PerformerRecommendedAlbums result on as bytes. Every single-value method below
        /// follows this same body, and only the parameter type differs, so a change to the encoding
        /// steps here has to be made in each of them to keep their payloads alike.
        /// </summary>
        internal void hts(Result<PerformerRecommendedAlbums> result) {
            // Only the success branch reads result.Value. A failed result goes straight to the
            // Result<byte[]> constructor, and its value is never touched.
            if (result.IsSuccess)
            {
                // A new stream is made for each call, so separate callbacks never write into a
                // shared buffer. The using block disposes the stream only after cb_result has
                // returned, which is harmless because ToArray has already produced its own array.
                using (var os = new System.IO.MemoryStream())
                {
                    // The value is written into an empty stream from position zero, so the payload
                    // is exactly what PutObject writes, with no header added here. The third
                    // argument is false in every PutObject call in this file. If PutObject throws,
                    // the exception leaves the method and cb_result is never called for this
                    // result.
                    hrh._cx.PutObject(result.Value, os, false);
                    // ToArray returns every written byte no matter where the stream position is,
                    // so no rewind is needed before it. The callback runs inside the using block,
                    // before disposal.
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same body as hts for a DataList&lt;PerformerWithExtras&gt;. htu, htv, hun, huo, huq,
        /// hur, hus, huz, hvd and hve take this same type and have identical bodies.
        /// </summary>
        internal void htt(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    // The whole DataList goes to PutObject as one object. Unlike hvw and hvx
                    // below, this method writes no element count or length prefix of its own.
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Identical to htt. A failed input produces a Result&lt;byte[]&gt; from that result, and a
        /// successful one produces the serialized list, so cb_result always receives exactly one
        /// value per call.
        /// </summary>
        internal void htu(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Identical to htt and htu for a DataList&lt;PerformerWithExtras&gt;.
        /// </summary>
        internal void htv(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;WorkLite&gt; on success. huy takes the same type with the same
        /// body.
        /// </summary>
        internal void htw(Result<DataList<WorkLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    // An empty list still reaches PutObject as a value, so success with no items
                    // yields whatever bytes PutObject writes for an empty DataList, not a skipped
                    // callback.
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;TrackLite&gt;. hue, huu and hux repeat this body for the same
        /// type.
        /// </summary>
        internal void htx(Result<DataList<TrackLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Takes a list of OneBox_WorksByForm, while hut below takes a single OneBox_WorksByForm.
        /// hvf has this same list signature and body.
        /// </summary>
        internal void hty(Result<DataList<OneBox_WorksByForm>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a single OneBox_PerformerAlsoFrom value. hua is the same method body for the
        /// same type.
        /// </summary>
        internal void htz(Result<OneBox_PerformerAlsoFrom> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same as htz. The type passed to PutObject comes from result.Value, so both emit the same
        /// encoding for equal inputs.
        /// </summary>
        internal void hua(Result<OneBox_PerformerAlsoFrom> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a OneBox_FeaturedCoveredPerformer on success and otherwise forwards the
        /// failure.
        /// </summary>
        internal void hub(Result<OneBox_FeaturedCoveredPerformer> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a OneBox_FeaturedCollaboration on success and otherwise forwards the failure.
        /// </summary>
        internal void huc(Result<OneBox_FeaturedCollaboration> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;PerformerLite&gt;. huv has the same body and parameter type.
        /// </summary>
        internal void hud(Result<DataList<PerformerLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same as htx for a DataList&lt;TrackLite&gt;.
        /// </summary>
        internal void hue(Result<DataList<TrackLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a PerformerTopTracks value, which is a single object rather than a DataList.
        /// </summary>
        internal void huf(Result<PerformerTopTracks> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a OneBox_SimilarAlbums value on success.
        /// </summary>
        internal void hug(Result<OneBox_SimilarAlbums> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a TimelineAlbums value on success.
        /// </summary>
        internal void huh(Result<TimelineAlbums> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes an AlbumMoreFromArtist value on success.
        /// </summary>
        internal void hui(Result<AlbumMoreFromArtist> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a OneBox_MoreFromDateRange value on success.
        /// </summary>
        internal void huj(Result<OneBox_MoreFromDateRange> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;AlbumWithExtras&gt;. hva, hvb and hvc take the same type with
        /// identical bodies.
        /// </summary>
        internal void huk(Result<DataList<AlbumWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a OneBox_MoreFromCollaborators value on success.
        /// </summary>
        internal void hul(Result<OneBox_MoreFromCollaborators> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Takes a list of OneBox_MoreFromGenre values, passed whole to PutObject like every
        /// DataList here.
        /// </summary>
        internal void hum(Result<DataList<OneBox_MoreFromGenre>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hun(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huo(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;AlbumLite&gt;. huw has the same body and parameter type.
        /// </summary>
        internal void hup(Result<DataList<AlbumLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huq(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hur(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hus(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Single-value counterpart of hty and hvf. One OneBox_WorksByForm object is written, not a
        /// DataList of them.
        /// </summary>
        internal void hut(Result<OneBox_WorksByForm> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huu(Result<DataList<TrackLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huv(Result<DataList<PerformerLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huw(Result<DataList<AlbumLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hux(Result<DataList<TrackLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void huy(Result<DataList<WorkLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Another DataList&lt;PerformerWithExtras&gt; handler with the same body as htt.
        /// </summary>
        internal void huz(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same as huk for a DataList&lt;AlbumWithExtras&gt;.
        /// </summary>
        internal void hva(Result<DataList<AlbumWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvb(Result<DataList<AlbumWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvc(Result<DataList<AlbumWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvd(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hve(Result<DataList<PerformerWithExtras>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same body and type as hty, a DataList&lt;OneBox_WorksByForm&gt;.
        /// </summary>
        internal void hvf(Result<DataList<OneBox_WorksByForm>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;Mix&gt;. hvh, hvi and hvj share this type and body.
        /// </summary>
        internal void hvg(Result<DataList<Mix>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvh(Result<DataList<Mix>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvi(Result<DataList<Mix>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvj(Result<DataList<Mix>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes one Mix rather than a list of them. hvl is the same method body.
        /// </summary>
        internal void hvk(Result<Mix> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvl(Result<Mix> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;DailyPicksBox&gt; on success.
        /// </summary>
        internal void hvm(Result<DataList<DailyPicksBox>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;Playlist&gt; on success.
        /// </summary>
        internal void hvn(Result<DataList<Playlist>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Handles a non-generic Result that carries no value. Success sends
        /// RemotingUtils.EmptyBytes, so no stream is created and PutObject is not called, while
        /// failure is forwarded the same way as in the generic methods. hvu and hvv have this same
        /// body.
        /// </summary>
        internal void hvo(Result result) {
            if (result.IsSuccess)
                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a DataList&lt;TagLite&gt; on success.
        /// </summary>
        internal void hvp(Result<DataList<TagLite>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a single Tag on success. hvr has the same body for the same type.
        /// </summary>
        internal void hvq(Result<Tag> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        internal void hvr(Result<Tag> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes a CreateTagResult on success, and the failure branch is the same as
        /// elsewhere.
        /// </summary>
        internal void hvs(Result<CreateTagResult> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Serializes an EditTagResult on success.
        /// </summary>
        internal void hvt(Result<EditTagResult> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    hrh._cx.PutObject(result.Value, os, false);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same as hvo: a value-less success becomes RemotingUtils.EmptyBytes.
        /// </summary>
        internal void hvu(Result result) {
            if (result.IsSuccess)
                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same as hvo and hvu for a non-generic Result.
        /// </summary>
        internal void hvv(Result result) {
            if (result.IsSuccess)
                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Unlike the DataList methods, an IList&lt;DeletePreview&gt; is written element by element
        /// rather than as one object, so the count and the length-prefix framing are produced here.
        /// </summary>
        internal void hvw(Result<IList<DeletePreview>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    // The offset returned by BeginLengthPrefix is kept so that EndLengthPrefix can
                    // be called with it after the items, so the begin call has to come before
                    // anything else is written.
                    var offset = RemotingUtils.BeginLengthPrefix(os);
                    // The element count is written before any element. For an empty list the count
                    // is 0 and the loop below writes nothing more.
                    RemotingUtils.WriteInteger(result.Value.Count, os);
                    // Items are written in the list's own enumeration order, one PutObject call
                    // each. For three previews, the stream receives the count 3 followed by three
                    // objects.
                    foreach (var item_ in result.Value)
                        hrh._cx.PutObject(item_, os, false);
                    // Must run after the last item and before ToArray, since the bytes sent are
                    // taken from the stream as it stands at that point.
                    RemotingUtils.EndLengthPrefix(os, offset);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
        /// <summary>
        /// Same framing as hvw, applied to an IList&lt;DeleteResult&gt;: begin the length prefix,
        /// write the count, write each item, end the prefix, then send the bytes.
        /// </summary>
        internal void hvx(Result<IList<DeleteResult>> result) {
            if (result.IsSuccess)
            {
                using (var os = new System.IO.MemoryStream())
                {
                    // The offset links this begin call to the EndLengthPrefix call below. Both
                    // have to use the same stream.
                    var offset = RemotingUtils.BeginLengthPrefix(os);
                    RemotingUtils.WriteInteger(result.Value.Count, os);
                    // Each DeleteResult is passed separately to PutObject with false as the third
                    // argument, matching every other call here.
                    foreach (var item_ in result.Value)
                        hrh._cx.PutObject(item_, os, false);
                    // Closes the prefix opened above. Without this call, the framing started by
                    // BeginLengthPrefix is left unfinished before the bytes are copied out.
                    RemotingUtils.EndLengthPrefix(os, offset);
                    cb_result(new Result<byte[]>(os.ToArray()));
                }
            }
            else
                cb_result(new Result<byte[]>(result));
        }
    }
}

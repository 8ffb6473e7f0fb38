/*
 * Serves rendered images in two ways: over HTTP for paths under /api/image/, and as the get_image
 * request of an API service. Both ways decode an image key and resolve it to a source image. A
 * "url:" key is resolved from a URL, and an "id:" key by numeric id from the shared image
 * collection. They then check the format and scale options and pass everything to
 * _state.Images.RenderImage, whose callback produces the reply. The HTTP way also builds an ETag
 * from the render arguments so conditional requests can get 304, and it serves byte ranges.
 */
using System;

using Base;

using Zalsabex.JSONExtensions;

using Zalsabex.Broker.Api;

using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;

namespace Zalsabex.Broker.ZalsabexApi {
/// <summary>
/// Implements ApiService; its only state is the shared State, whose Images collection looks up and
/// renders every image served here.
/// </summary>
public class ImageService : ApiService {
    public ImageService(State state) {
        _state = state;
    } 

    /// <summary>
    /// A new array is built on every read; it lists the single service id this class answers to.
    /// </summary>
    public System.Collections.Generic.IList<string> ServiceIds {
        get { return new string[] { "com.roonlabs.image:1" }; }
    } 

    /// <summary>
    /// Dispatches on the request name only; svcname is not looked at, and any name other than
    /// get_image is completed with InvalidRequest.
    /// </summary>
    public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request) {
        if (reqname == "get_image") {
            req_get_image(rcx, request);
        } else {
            rcx.Complete("InvalidRequest");
        }
    }
    
    /// <summary>
    /// Every early exit sends its own response, and on the normal path the render callback sends
    /// the final one. Exceptions thrown before RenderImage takes over are logged and answered with
    /// 500.
    /// </summary>
    public void HandleImageRequest(HttpTransaction tx) {
        string args_etag;

        try {
            string imagekey;
            // A key that fails to decode is reported as 404 rather than as a bad request.
            try {
                imagekey = ApiUtils.DecodeImageKey(tx.Request.Path.Substring("/api/image/".Length));
            } catch {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
    
            var scale = tx.Request.Data.Get("scale");
            var format = tx.Request.Data.Get("format");
    
            Zalsabex.Broker.Api.Image source = null;
            // A key with neither prefix leaves source null and falls through to 404; a non-numeric
            // id makes long.Parse throw, which the outer catch answers with 500.
            if (imagekey.StartsWith("url:", StringComparison.Ordinal)) {
                source = ImageCollection.GetApiImageFromUrl(imagekey.Substring(4));
            } else if (imagekey.StartsWith("id:", StringComparison.Ordinal)) {
                var imageid = long.Parse(imagekey.Substring(3));
                source = _state.Images.GetImage(imageid);
            }
    
            if (source == null) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
    
            // An aspect from the query wins; otherwise the default aspect is used only when the
            // source is a Zalsabex.Broker.Image, and the value is null in all other cases.
            var aspect = tx.Request.Data.Get("aspect") ?? (source as Zalsabex.Broker.Image)?.DefaultAspect;
    
            // A null fmt means the client asked for no format; the format actually produced comes
            // back in result.Value.Format and sets Content-Type.
            var fmt = (Meltelio.ImageFormat?)null;
            if (format != null) {
                switch (format) {
                case "image/jpeg": fmt = Meltelio.ImageFormat.Jpeg; break;
                case "image/png":  fmt = Meltelio.ImageFormat.Png; break;
                default:
                    tx.Response.Headers.ContentType = "text/plain";
                    tx.Response.Respond(HttpStatusCode.BadRequest, "Invalid Format: " + format);
                    return;
                }
            }
    
            var scalemode = Eldelin.Broker.ImageScaleMode.None;
            // A missing scale means no scaling, while any unknown value is rejected with 400.
            switch (scale) {
            case "fit":     scalemode = Eldelin.Broker.ImageScaleMode.Fit; break;
            case "fill":    scalemode = Eldelin.Broker.ImageScaleMode.Fill; break;
            case "stretch": scalemode = Eldelin.Broker.ImageScaleMode.Stretch; break;
            case null:      scalemode = Eldelin.Broker.ImageScaleMode.None; break;
            default:
                tx.Response.Headers.ContentType = "text/plain";
                tx.Response.Respond(HttpStatusCode.BadRequest, "Invalid Scale: " + scale);
                return;
            }
    
            int? maxWidth = null;
            int? maxHeight = null;
    
            int tmpWidth;
            // Constraints that are absent or do not parse are skipped, which leaves that bound
            // null.
            if (Base.Utils.TryParseInt(tx.Request.Data.Get("constrain_width"), out tmpWidth)) {
                maxWidth = tmpWidth;
            }
            int tmpHeight;
            if (Base.Utils.TryParseInt(tx.Request.Data.Get("constrain_height"), out tmpHeight)) {
                maxHeight = tmpHeight;
            }
    
            var destWidth = (int?)null;
            var destHeight = (int?)null;
    
            // With scaling, width and height are required unless at least one constraint was
            // given. For example, scale=fit&constrain_width=300 passes with both dest sizes null,
            // while scale=fit alone gets 400. Each dimension that parses is kept even when the
            // other one failed.
            if (scalemode != Eldelin.Broker.ImageScaleMode.None) {
                var width = tx.Request.Data.Get("width");
                var height = tx.Request.Data.Get("height");
                var width_ok = Base.Utils.TryParseInt(width, out var width_);
                var height_ok = Base.Utils.TryParseInt(height, out var height_);
    
                if (width == null || height == null || !width_ok || !height_ok) {
                    if (maxWidth == null && maxHeight == null) {
                        tx.Response.Headers.ContentType = "text/plain";
                        tx.Response.Respond(HttpStatusCode.BadRequest, "Invalid or missing 'width' or 'height' parameter");
                        return;
                    }
                }
                if (width_ok) {
                    destWidth = width_;
                }
                if (height_ok) {
                    destHeight = height_;
                }
            }
    
            // Blur goes into both the ETag hash and the render call.
            int blur = 0;
            Base.Utils.TryParseInt(tx.Request.Data.Get("blur"), out blur);
    
            // Hashes the options that change the output, so one source rendered with different
            // options gets a different ETag. Null values format as empty text, while constraints
            // use 0: Png, Fit, 300 by 200 with no constraints and no blur hashes
            // "Png:Fit:300:200:0:0:0".
            args_etag = Base.Utils.StringMD5($"{fmt}:{scalemode}:{destWidth}:{destHeight}:{maxWidth ?? 0}:{maxHeight ?? 0}:{blur}");

            var srcetag = (string)null;
            // The client's ETag is split on ':' to match the "source etag:args hash" form set
            // below. Only when it yields exactly two parts and the hash equals the current one is
            // the source part passed to RenderImage, which can then report SourceImageETagMatch.
            if (tx.Request.Headers.TryGetValue("If-None-Match", out var etag)) {
                var etags = etag.Split(_etagseparators);
                if (etags.Length == 2 && etags[1] == args_etag) {
                    srcetag = etags[0];
                }
            }
    
            // The callback has its own try/catch so that a failure while answering still sends a
            // 500. Every branch in it must send exactly one response.
            _state.Images.RenderImage(source, aspect, fmt, scalemode, destWidth, destHeight, maxWidth, maxHeight, blur,
                (result) => {
                    try {
                        tx.Response.Headers.SetHeader("Access-Control-Allow-Origin", "*");
                        if (result.IsSuccess) {
                            // Both the source ETag and the argument hash match, so the client's
                            // copy is current and no body is sent.
                            if (result.Value.SourceImageETagMatch) {
                                tx.Response.Respond(HttpStatusCode.NotModified);
                                return;
                            }

                            var data = result.Value.Data;

                            // Uses the same colon-joined form that the If-None-Match parsing above
                            // splits.
                            var etag2 = result.Value.SourceImageETag + ":" + args_etag;

                            tx.Response.Headers.SetHeader("ETag", etag2);
                            tx.Response.Headers.SetHeader("Accept-Ranges", "bytes");
                            tx.Response.Headers.SetHeader("Cache-Control", "max-age=21600, public");

                            // HEAD gets the headers and the length only; the buffer is released at
                            // once because no body will read it.
                            if (tx.Request.Method == HttpMethod.Head) {
                                tx.Response.Headers.ContentLength = data.Length;
                                tx.Response.Respond(HttpStatusCode.OK);
                                data.Release();
                                return;
                            }
                        
                            long offset = 0;
                            long length;
                            var code = HttpStatusCode.OK;

                            // A null range means the whole buffer is served with 200. A range that
                            // cannot be resolved gets 416, with the total size in Content-Range.
                            var range = HttpRange.Requested(tx.Request.Headers, data.Length, null, etag2);
                            if (range != null) {
                                var contentrange = range.Resolve(data.Length);
                                if (contentrange == null) {
                                    tx.Response.Headers.ContentRange = HttpContentRange.Unsatisfied(data.Length);
                                    data.Release();
                                    tx.Response.Respond(HttpStatusCode.RequestedRangeNotSatisfiable);
                                    return;
                                }

                                offset = contentrange.Offset;
                                length = contentrange.Count;
                                code = HttpStatusCode.PartialContent;
                                tx.Response.Headers.ContentRange = contentrange;
                            } else {
                                length = data.Length;
                            }

                            tx.Response.Headers.ContentType = _GetContentType(result.Value.Format);
                            tx.Response.Headers.ContentLength = length;

                            // The body is one buffer pointing straight into data.Data at the
                            // resolved offset. The second callback releases data once the response
                            // is finished with it, which is why this path does not release it
                            // earlier.
                            tx.Response.BeginResponse(code, 
                            (buf) => {
                                buf.Buffer = data.Data;
                                buf.Offset = (int)offset;
                                buf.Count = (int)length;
                                buf.IsLastBuffer = true;
                                buf.Complete();
                            },
                            () => {
                                data.Release();
                            });
                        } else if (result.Status == Status.NotFound) {
                            tx.Response.Respond(HttpStatusCode.NotFound);
                        } else {
                            Eldelin.Debug.WriteWarning("[roonapi/image] [http] error(3) rendering image: " + result);
                            tx.Response.Respond(HttpStatusCode.InternalServerError);
                        }
                    } catch (Exception ex) {
                        Eldelin.Debug.WriteWarning("[roonapi/image] [http] error(2) rendering image: " + ex);
                        tx.Response.Respond(HttpStatusCode.InternalServerError);
                    }
                }, srcetag);
        } catch (Exception ex) {
            Eldelin.Debug.WriteWarning("[roonapi/image] [http] error(1) rendering image: " + ex);
            tx.Response.Respond(HttpStatusCode.InternalServerError);
        }
    } 

    /// <summary>
    /// Performs the same lookup and checks as HandleImageRequest, but errors become status strings
    /// on rcx. The image_key, width and height are read with the non-optional getters, and there is
    /// no ETag or range handling.
    /// </summary>
    void req_get_image(ApiRequestContext rcx, JDictionary request) {
        var imagekey = ApiUtils.DecodeImageKey(request.GetString("image_key"));
    
        var scale = request.GetOptString("scale");
        var format = request.GetOptString("format");
        var blur = request.GetOptInt("blur");
        var maxWidth = request.GetOptInt("constrain_width");
        var maxHeight = request.GetOptInt("constrain_height");
    
        Zalsabex.Broker.Api.Image source = null;
        if (imagekey.StartsWith("url:", StringComparison.Ordinal)) {
            source = ImageCollection.GetApiImageFromUrl(imagekey.Substring(4));
        } else if (imagekey.StartsWith("id:", StringComparison.Ordinal)) {
            var imageid = long.Parse(imagekey.Substring(3));
            source = _state.Images.GetImage(imageid);
        }

        if (source == null) {
            rcx.Complete("NotFound");
            return;
        }
    
        var fmt = (Meltelio.ImageFormat?)null;
        if (format != null) {
            switch (format) {
            case "image/jpeg": fmt = Meltelio.ImageFormat.Jpeg; break;
            case "image/png":  fmt = Meltelio.ImageFormat.Png; break;
            default:
                rcx.Complete("InvalidFormat");
                return;
            }
        }
    
        var scalemode = Eldelin.Broker.ImageScaleMode.None;
        switch (scale) {
        case "fit":     scalemode = Eldelin.Broker.ImageScaleMode.Fit; break;
        case "fill":    scalemode = Eldelin.Broker.ImageScaleMode.Fill; break;
        case "stretch": scalemode = Eldelin.Broker.ImageScaleMode.Stretch; break;
        case null:      scalemode = Eldelin.Broker.ImageScaleMode.None; break;
        default:
            rcx.Complete("InvalidScale");
            return;
        }
    
        int? destWidth = null;
        int? destHeight = null;
    
        if (scalemode != Eldelin.Broker.ImageScaleMode.None) {
            // NOTE: required when scale is specified:
            destWidth = request.GetInt("width");
            destHeight = request.GetInt("height");
        }
    
        var aspect = request.GetOptString("aspect") ?? (source as Zalsabex.Broker.Image)?.DefaultAspect;
        // On success the bytes are handed to rcx.Complete and released straight after; other
        // results complete with the status cast to string. A null source etag is passed, so
        // RenderImage gets no ETag to compare against.
        _state.Images.RenderImage(source, aspect, fmt, scalemode, destWidth, destHeight, maxWidth, maxHeight, blur, (result) => {
            if (result.IsSuccess) {
                rcx.Complete("Success", _GetContentType(result.Value.Format), result.Value.Data);
                result.Value.Data.Release();
            } else {
                rcx.Complete((string)result.Status);
            }
        }, null);
    } 

    /// <summary>
    /// Maps only the two formats this service can request; any other value throws, and inside the
    /// HTTP callback that becomes a 500.
    /// </summary>
    string _GetContentType(Meltelio.ImageFormat format) {
        switch (format) {
        case Meltelio.ImageFormat.Jpeg: return "image/jpeg";
        case Meltelio.ImageFormat.Png:  return "image/png";
        default:
            throw new InvalidOperationException("unexpected format: " + format);
        }
    }

    /// <summary>
    /// Split characters for If-None-Match, matching the colon used to join etag2.
    /// </summary>
    private static readonly char[] _etagseparators = new char[] { ':' };
    
    /// <summary>
    /// Set only in the constructor; its Images collection does every lookup and render.
    /// </summary>
    State _state;
}
} // end of namespace Zalsabex.Broker.ZalsabexApi

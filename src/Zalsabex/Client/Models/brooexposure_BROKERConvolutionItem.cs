/*
 * Sends a convolution filter file to the broker, and can also clear it. The upload first reads the
 * whole file from the program's file system into memory. If the item supports chunked upload, it
 * then streams the data in 1 MiB chunks under a fresh upload id; otherwise it sends it in one
 * call. cb_result gets the parse result on success, or null if the file could not be read or the
 * broker reported a failure.
 */
using System;
using System.Linq;
using System.IO;
using Zalsabex.Client.Models;
using Zalsabex.Broker.Api;
using Base;
using Base.IO;
using Zalsabex.FileSystem;
using System.Threading;
using Zendazo;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    [Extension(typeof(ConvolutionItem))]
    [Property("filter_name", "FilterName")]
    public static class brooexposure_BROKERConvolutionItem
    {
        public static void method_clear(ConvolutionItem self, Action<string> cb_result)
        {
            self.Clear(result =>
            {
                cb_result(result.Status);
            });
        }

        public static async void method_upload_filter(ConvolutionItem self, object location, Action<ConvolutionFilterParseResult> cb_result)
        {
            // Item1 is the file system used below; Item3 is the file name and Item2 where it lies,
            // as the warning message shows.
            var fs_path = RootBase.Instance.GetFSPath(location);
            var ms = new MemoryStream();
            using (var fs = fs_path.Item1.Use("convolutionitem/upload_filter"))
            {
                var vr = await fs.GetFile(fs_path.Item2, fs_path.Item3, ms, CancellationToken.None);
                // A failed read ends the upload before anything is sent to the broker.
                if (!vr.IsSuccess)
                {
                    Eldelin.Debug.WriteWarning("failed to load file: {0} in {1}", fs_path.Item3, fs_path.Item2);
                    cb_result(null);
                    return;
                }
            }

            if (self.SupportsChunkedFilterUpload)
            {
                // Format "n" gives 32 hex digits with no hyphens; the same id ties the begin,
                // chunk and end calls together.
                var upload_id = System.Guid.NewGuid().ToString("n");
                self.BeginUploadFilter(upload_id, LongPath.GetFileName(fs_path.Item3));

                // Rewinds so reading starts at the first byte, wherever the download left the
                // position.
                ms.Position = 0;
                while (true)
                {
                    // A new 1,048,576-byte buffer is allocated on each pass, so no array already
                    // handed to UploadFilterChunk is reused. Example: a 2,621,440-byte file goes
                    // out as two full chunks and one 524,288-byte chunk.
                    var chunk = new byte[1 << 20];
                    var bytes_read = ms.Read(chunk, 0, chunk.Length);
                    // An empty file sends no chunks, but EndUploadFilter is still called.
                    if (bytes_read == 0) break;
                    if (bytes_read < chunk.Length)
                    {
                        var short_chunk = new byte[bytes_read];
                        Buffer.BlockCopy(chunk, 0, short_chunk, 0, bytes_read);
                        self.UploadFilterChunk(upload_id, short_chunk);
                    }
                    else
                    {
                        self.UploadFilterChunk(upload_id, chunk);
                    }
                }

                // The begin and chunk calls take no callback; only the end result decides what
                // cb_result receives.
                self.EndUploadFilter(upload_id, result =>
                {
                    cb_result(result.IsSuccess ? result.Value : null);
                });
            }
            else
            {
                // ToArray copies the whole buffered file into one array for a single-request
                // upload.
                self.UploadFilter(LongPath.GetFileName(fs_path.Item3), ms.ToArray(), result =>
                {
                    cb_result(result.IsSuccess ? result.Value : null);
                });
            }
        }
    }
}

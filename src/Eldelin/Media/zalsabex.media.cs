/*
 * Wraps a native media library, reached through Native, to detect audio file formats, decode and
 * encode audio, read and write tags and cover art, and check whether a stream format is supported.
 * ServiceManager's static constructor creates the three service instances and registers a token
 * callback with native code; SetAccountId later changes the value that callback returns for index
 * 0. TagExtractionService opens or receives a MediaFile, rewinds it, detects its format, and then
 * has native code dump or update tags; unmanaged results are copied into managed objects, and
 * native buffers are freed in finally blocks. Decoder pairs a native decoder handle with a
 * MediaFile, counts reads in progress so that Dispose can defer the real release until the last
 * read returns, and keeps the first read error. Encoder is a thin wrapper over a native encoder
 * handle, and Support.IsStreamValid picks the allowed channel counts, bit depths and sample rates
 * from two static flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Eldelin.Media
{
    /// <summary>
    /// A stream format that also records the detected container format and a frame count; the
    /// Decoder factories set IsFloat after construction because the constructor does not take it.
    /// </summary>
    public class AudioFileInfo : Zalsabex.Audio.StreamFormat
    {
        public readonly FileFormat Format;
        /// <summary>
        /// Nullable, but both Decoder factories always pass the frame count that the native
        /// parameter query reports.
        /// </summary>
        public readonly long? FrameCount;

        /// <summary>
        /// The parameters are taken in the order samplerate, bitspersample, channels but passed to
        /// the base in the order channels, bitspersample, samplerate, so callers must follow this
        /// constructor's order and not the base's.
        /// </summary>
        public AudioFileInfo(FileFormat format, int samplerate, int bitspersample, int channels, Zalsabex.Audio.StreamChannelLayout layout, long? framecount)
        : base(channels, bitspersample, samplerate, layout, false)
        {
            this.Format = format;
            this.FrameCount = framecount;
        }

        public override string ToString()
        {
            // Shows only the stream parameters and the frame count; Format and IsFloat are not
            // printed.
            return string.Format("StreamParams[SampleRate={0}, BitsPerSample={1}, Channels={2}, Layout={3} FrameCount={4}]", SampleRate, BitsPerSample, Channels, ChannelLayout, FrameCount);
        }
    }

    /// <summary>
    /// Optional hints passed to MediaFile.TryCreate by the path/URL Decoder factory; the tag
    /// service passes null instead.
    /// </summary>
    public sealed class CacheHints
    {
        public string Domain { get; set; }
        public int? Ordinal { get; set; }
        public int? LengthSeconds { get; set; }

        public CacheHints()
        {
        }

        /// <summary>
        /// One shared instance with settable properties, so any change made through Default is seen
        /// by every caller that uses Default.
        /// </summary>
        public static readonly CacheHints Default = new CacheHints();
    }

    /// <summary>
    /// Holds the process-wide service instances and the two 64-bit tokens that native code reads
    /// back through the callback registered in Init2.
    /// </summary>
    public static class ServiceManager
    {
        public static IAudioCompressionService AudioCompressionService { get; set; }

        public static IAudioExtractionService AudioExtractionService { get; set; }

        public static ITagExtractionService TagExtractionService { get; set; }


        /// <summary>
        /// Stays zero until SetAccountId is called, so native code reads 0 for index 0 before then.
        /// </summary>
        public static ulong DSPCapsToken = 0;
        /// <summary>
        /// Fixed value returned for index 1; SetAccountId also starts from this same value before
        /// mixing in the account id.
        /// </summary>
        public static ulong PlatformToken = 112913912929292932UL;
        /// <summary>
        /// The services are assigned before Init2 runs, so the first use of any ServiceManager
        /// member also installs the native callback.
        /// </summary>
        static ServiceManager()
        {
            AudioExtractionService = new AudioExtractionService();
            AudioCompressionService = new AudioCompressionService();
            TagExtractionService = new TagExtractionService();
            Init2();
        }

        #region DLLImports

        /// <summary>
        /// Cdecl import whose IntPtr result is ignored by Init2.
        /// </summary>
        [DllImport("roonmedia", EntryPoint = "sooc_install_loginfo_callback", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr sooc_install_loginfo_callback(GetTokenMethod m);

        #endregion

        /// <summary>
        /// Static reference that keeps the delegate alive; without it the garbage collector could
        /// collect the delegate while native code still holds its function pointer.
        /// </summary>
        static GetTokenMethod __del;



        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate ulong GetTokenMethod(int n);

        /// <summary>
        /// Stores the delegate in __del before passing it, so the marshalled pointer stays valid
        /// after this method returns.
        /// </summary>
        private static void Init2()
        {
            __del = GetToken;
            sooc_install_loginfo_callback(__del);
        }

        /// <summary>
        /// Called from native code: index 0 gives DSPCapsToken, index 1 gives PlatformToken, and
        /// any other index throws InvalidOperationException.
        /// </summary>
        private static ulong GetToken(int n)
        {
            if (n == 0)
                return DSPCapsToken;

            if (n == 1)
                return PlatformToken;

            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Splits the 16 bytes of the Guid into two 64-bit halves, read in machine byte order, and
        /// sets the token to PlatformToken's constant XOR both halves. Resetting to the constant
        /// first keeps repeated calls from piling up; because XOR is symmetric, two Guids whose
        /// halves are swapped give the same token.
        /// </summary>
        public static void SetAccountId(Guid account_id)
        {
            byte[] account_id_data = account_id.ToByteArray();

            DSPCapsToken = 112913912929292932UL;
            DSPCapsToken ^= BitConverter.ToUInt64(account_id_data, 0);
            DSPCapsToken ^= BitConverter.ToUInt64(account_id_data, 8);
        }
    }

    public static class Support
    {
        /// <summary>
        /// Only used when IsZalsabexEssentials is false; it widens the accepted channel count from
        /// 1–2 to 1–8.
        /// </summary>
        public static bool EnableMultichannelSupport = false;

        /// <summary>
        /// When true, IsStreamValid uses the narrower rule set and ignores
        /// EnableMultichannelSupport.
        /// </summary>
        public static bool IsZalsabexEssentials = false;

        /// <summary>
        /// Forwards to IsStreamValid with no extra checks.
        /// </summary>
        public static bool IsFileStreamValid(AudioFileInfo sparams)
        {
            return IsStreamValid(sparams);
        }

        /// <summary>
        /// Under the Essentials rules, a stream needs 1 or 2 channels, 16 or 24 bits, and one of 13
        /// PCM rates from 8000 to 192000. Under the other rules it also allows 32 bits, four more
        /// rates up to 768000 (17 in all), 1-bit DSD, and with multichannel on up to 8 channels.
        /// For example, stereo 24-bit at 352800 fails under Essentials but passes otherwise.
        /// </summary>
        public static bool IsStreamValid(AudioFileInfo sparams)
        {
            if (IsZalsabexEssentials)
            {
                if (!(sparams.Channels == 1 || sparams.Channels == 2))
                {
                    return false;
                }

                if (!(sparams.BitsPerSample == 16 || sparams.BitsPerSample == 24))
                {
                    return false;
                }

                if (!(sparams.SampleRate == 8000 || sparams.SampleRate == 11025 ||
                    sparams.SampleRate == 12000 || sparams.SampleRate == 16000 ||
                    sparams.SampleRate == 22050 || sparams.SampleRate == 24000 ||
                    sparams.SampleRate == 32000 || sparams.SampleRate == 44100 ||
                    sparams.SampleRate == 48000 || sparams.SampleRate == 88200 ||
                    sparams.SampleRate == 96000 || sparams.SampleRate == 176400 ||
                    sparams.SampleRate == 192000))
                {
                    return false;
                }
            }
            else
            {
                // With multichannel support, any count from 1 to 8 passes; for example, 6 channels
                // at 24/48000 is accepted here but rejected when the flag is false.
                if (EnableMultichannelSupport)
                {
                    if (sparams.Channels < 1 || sparams.Channels > 8)
                    {
                        return false;
                    }
                }
                else if (!(sparams.Channels == 1 || sparams.Channels == 2))
                {
                    return false;
                }

                // A 1-bit stream returns right away, so only the four DSD rates count and the PCM
                // rate list below is never checked; under the Essentials rules 1-bit streams fail
                // the 16/24 test instead.
                if (sparams.BitsPerSample == 1)
                {
                    return sparams.SampleRate == 2822400 || // DSD64
                        sparams.SampleRate == 5644800 || // DSD128
                        sparams.SampleRate == 11289600 || // DSD256
                        sparams.SampleRate == 22579200; // DSD512
                }

                if (!(sparams.BitsPerSample == 16 || sparams.BitsPerSample == 24 || sparams.BitsPerSample == 32))
                {
                    return false;
                }

                if (!(sparams.SampleRate == 8000 || sparams.SampleRate == 11025 ||
                    sparams.SampleRate == 12000 || sparams.SampleRate == 16000 ||
                    sparams.SampleRate == 22050 || sparams.SampleRate == 24000 ||
                    sparams.SampleRate == 32000 || sparams.SampleRate == 44100 ||
                    sparams.SampleRate == 48000 || sparams.SampleRate == 88200 ||
                    sparams.SampleRate == 96000 || sparams.SampleRate == 176400 ||
                    sparams.SampleRate == 192000 || sparams.SampleRate == 352800 ||
                    sparams.SampleRate == 384000 || sparams.SampleRate == 705600 ||
                    sparams.SampleRate == 768000))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Reads tags and cover art and writes tags through the native library, turning native status
    /// codes into Status values.
    /// </summary>
    public class TagExtractionService : ITagExtractionService
    {
        /// <summary>
        /// Opens the file with no cache hints and delegates; the using block disposes the MediaFile
        /// whether or not tag reading succeeds.
        /// </summary>
        public Status GetTags(string media_file_path, out Tags out_tags)
        {
            out_tags = null;

            MediaFile mediafile = null;
            Status st = MediaFile.TryCreate(media_file_path, out mediafile, null);
            if (st != Status.Success)
                return st;

            using (mediafile)
                return GetTags(media_file_path, mediafile, out out_tags);
        }

        /// <summary>
        /// Detects the format, asks native code for a flat list of name/value entries, decodes each
        /// one as UTF-8, merges "+"-suffixed continuation entries into the previous value, and
        /// copies the result into a Tags object. Any exception inside gives UnknownFailure, and the
        /// native list is freed in every case.
        /// </summary>
        public Status GetTags(string media_file_path, MediaFile mediafile, out Tags out_tags)
        {
            Log.WriteDebug("getting tags for {0}", media_file_path);
            out_tags = null;

            // Starts at zero so the finally block frees the list only if native code actually
            // returned one.
            IntPtr taglist = IntPtr.Zero;
            try
            {
                try
                {
                    // raltadex_mediaformat_detect reads from the start of the stream, so the file has
                    // to be rewound first. A stream that cannot seek and is not already at
                    // position 0 is rejected with ErrorSeekRequired. Any exception from Position
                    // is reported as an I/O failure.
                    if (mediafile.Position != 0)
                    {
                        if (!mediafile.CanSeek)
                            return Native.ConvertDecoderStatus(DecoderStatus.ErrorSeekRequired);

                        mediafile.Position = 0;
                    }
                }
                catch
                {
                    // Any exception from reading or setting Position is reported as IoFailure, not
                    // UnknownFailure.
                    return Status.IoFailure;
                }

                FileFormat format;
                IoStatus ios = Native.raltadex_mediaformat_detect(media_file_path, mediafile, out format);
                Log.WriteDebug($"GetTags after mediaformat_detect, path: {media_file_path}, iostatus: {ios}");
                if (ios != IoStatus.Ok)
                    return Native.ConvertIoStatus(ios);

                TagStatus tags_st;
                // A failed dump that still returned a list is logged and then processed, so
                // partial tags from a damaged file are still returned.
                if ((tags_st = Native.raltadex_dump_tags(mediafile.Handle, format, out taglist)) != TagStatus.Success)
                {
                    Base.Log.WriteWarning("[tagextractionservice] possibly corrupt file ({0}): {1}", Native.ConvertTagStatus(tags_st), media_file_path);

                    // Only return if there is absolutely nothing
                    // This will rarely ever happen
                    if (taglist == IntPtr.Zero)
                        return Native.ConvertTagStatus(tags_st);
                }

                RaltadexTagList soomtaglist = (RaltadexTagList)Marshal.PtrToStructure(taglist, typeof(RaltadexTagList));
                // Strict decoder that throws on invalid bytes, unlike Encoding.UTF8, which
                // replaces bad sequences instead of throwing.
                UTF8Encoding _encoding = new UTF8Encoding(false, true);
                // Makes sure only the first strict-decoding failure in a call is logged; later
                // ones are skipped silently.
                bool disaster = false;
                // Maps each tag name to its separate values; each StringBuilder is one value that
                // continuation entries may extend.
                Dictionary<string, List<StringBuilder>> combined = new Dictionary<string, List<StringBuilder>>();

                Log.WriteDebug($"GetTags after raltadex_dump_tags, path: {media_file_path}, tag count: {soomtaglist.TagCount}");

                // Entries form a packed array, so entry i is read at Tags plus i times the struct
                // size.
                for (int i = 0; i < (int)soomtaglist.TagCount; ++i)
                {
                    RaltadexTag soomtag = (RaltadexTag)Marshal.PtrToStructure(IntPtr.Add(soomtaglist.Tags, i * Marshal.SizeOf(typeof(RaltadexTag))), typeof(RaltadexTag));

                    // A null name or value pointer throws, and the outer catch turns that into
                    // UnknownFailure, so one bad entry throws away every tag in the file.
                    if (soomtag.Name == IntPtr.Zero || soomtag.Value == IntPtr.Zero)
                    {
                        throw new Exception("Invalid dumptags callback invocation name=[" + soomtag.Name.ToString() + "] value=[" + soomtag.Value.ToString() + "]");
                    }

                    // Names are decoded leniently, so invalid bytes in a name never cause the
                    // entry to be skipped.
                    byte[] nameb = new byte[(int)soomtag.NameLength];
                    Marshal.Copy(soomtag.Name, nameb, 0, nameb.Length);
                    string tagname = System.Text.Encoding.UTF8.GetString(nameb);

                    string tagvalue = null;
                    // Values longer than 262144 bytes are dropped completely; nothing is added for
                    // that entry.
                    if ((int)soomtag.ValueLength <= 262144)
                    {
                        byte[] valueb = new byte[(int)soomtag.ValueLength];
                        Marshal.Copy(soomtag.Value, valueb, 0, valueb.Length);

                        // Only values over 1024 bytes are decoded strictly; a long value that is
                        // not valid UTF-8 is skipped through the continue below, while shorter
                        // values are decoded leniently.
                        if ((int)soomtag.ValueLength > 1024)
                        {
                            /*
							Sadly, it's not as simple as asserting that the encoding is "correct", because it is entirely possible (and common) for tags to use a
							local codepage for legacy reasons. That said, I think asserting that these tags should be UTF8 encoded is a good direction to take and 
							will allow us to achieve a significantly higher quality library in the long-term. Asserting that longer tags specifically should be UTF8-
							compatible seems like a resonable compromise while we move towards cleaning up our database.
							*/
                            try
                            {
                                tagvalue = _encoding.GetString(valueb);
                            }
                            catch (ArgumentException ex)
                            {
                                // Can't do anything about corrupted clipart, and crashing is just terrible
                                if (!disaster)
                                {
                                    Log.WriteTrace("probably corrupt {0} tag in file {1}, exception during utf-8 conversion: {2}", tagname, media_file_path, ex.ToString());
                                    disaster = true;
                                }

                                continue;
                            }
                        }
                        else
                        {
                            tagvalue = Encoding.UTF8.GetString(valueb);
                        }

                        bool append = false;
                        // A trailing "+" marks a continuation: for example, "TITLE"="abc" followed
                        // by "TITLE+"="def" produces one TITLE value "abcdef".
                        if (tagname.EndsWith("+", StringComparison.Ordinal))
                        {
                            tagname = tagname.Substring(0, tagname.Length - 1);
                            append = true;
                        }

                        List<StringBuilder> accumulate;
                        if (!combined.TryGetValue(tagname, out accumulate))
                            accumulate = new List<StringBuilder>();

                        // Avoid having too many values for a single tag (e.g. old versions of Songpress wrote thousands of empty TXXX:BARCODE tags)
                        if (append || accumulate.Count <= 1000)
                        {
                            if (append)
                            {
                                // A continuation with no earlier value for that name starts a new
                                // empty value and appends to it.
                                StringBuilder block = accumulate.LastOrDefault();
                                if (block == null)
                                    accumulate.Add(block = new StringBuilder());

                                // Appending stops once a value reaches 262144 characters, but the
                                // check comes before the append, so one append can push it past
                                // that size.
                                if (block.Length < 262144)
                                {
                                    // We have to join these back together to avoid unicode rendering issues in the UI (e.g. broken accented characters,
                                    // valid *sometimes* ligatures being split across multiple values, etc.)
                                    block.Append(tagvalue);
                                }
                            }
                            else
                            {
                                StringBuilder block = new StringBuilder(tagvalue);
                                accumulate.Add(block);
                            }

                            // Needed the first time a name is seen, since TryGetValue created the
                            // list without storing it.
                            combined[tagname] = accumulate;
                        }
                    }
                }

                // We intentionally split the data out of the RaltadexTagList into separate C# objects and then
                // call out to raltadex_free_tags right away to avoid holding on to memory for so long

                out_tags = new Tags(media_file_path);
                // Values of 262144 characters or more are dropped here, so a continuation chain
                // that grew past the limit is lost as a whole and not cut short.
                foreach (var kvp in combined)
                {
                    foreach (StringBuilder block in kvp.Value)
                    {
                        if (block.Length < 262144)
                        {
                            out_tags.Add(kvp.Key, block.ToString());
                        }
                    }
                }

                Log.WriteDebug("GetTags just before return, path: " + media_file_path);

                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[tagextractionservice] unexpected exception in GetTags: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                // Runs on every exit, including the early returns after detection fails and the
                // partial-dump case, so the native list is freed exactly once.
                if (taglist != IntPtr.Zero)
                    Native.raltadex_free_tags(taglist);
            }
        }

        /// <summary>
        /// Opens the file with no cache hints, delegates, and disposes the MediaFile when done.
        /// </summary>
        public Status GetCover(string media_file_path, out Base.ByteBuffer out_cover)
        {
            out_cover = null;

            MediaFile mediafile = null;
            Status st = MediaFile.TryCreate(media_file_path, out mediafile, null);
            if (st != Status.Success)
                return st;

            using (mediafile)
                return GetCover(media_file_path, mediafile, out out_cover);
        }

        /// <summary>
        /// Follows the same rewind-and-detect sequence as GetTags, then copies the single native
        /// cover buffer into a pooled ByteBuffer.
        /// </summary>
        public Status GetCover(string media_file_path, MediaFile mediafile, out Base.ByteBuffer out_cover)
        {
            out_cover = null;

            IntPtr cover = IntPtr.Zero;
            try
            {
                try
                {
                    // Rewinds for the same reason as in GetTags: format detection reads from the
                    // start of the stream.
                    if (mediafile.Position != 0)
                    {
                        if (!mediafile.CanSeek)
                            return Native.ConvertDecoderStatus(DecoderStatus.ErrorSeekRequired);

                        mediafile.Position = 0;
                    }
                }
                catch
                {
                    return Status.IoFailure;
                }

                FileFormat format;
                IoStatus ios = Native.raltadex_mediaformat_detect(media_file_path, mediafile, out format);
                // Format is checked before the I/O status, so an unrecognised file gives
                // UnsupportedFormat even when detection also reported an I/O error.
                if (format == FileFormat.Unknown)
                    return Status.UnsupportedFormat;

                if (ios != IoStatus.Ok)
                    return Native.ConvertIoStatus(ios);

                TagStatus tags_st;
                // As with tags, a failed dump that still returned a cover buffer goes on to be
                // copied.
                if ((tags_st = Native.raltadex_dump_cover(mediafile.Handle, format, out cover)) != TagStatus.Success)
                {
                    Base.Log.WriteWarning("[tagextractionservice] possibly corrupt file ({0}): {1}", Native.ConvertTagStatus(tags_st), media_file_path);

                    // Only return if there is absolutely nothing
                    if (cover == IntPtr.Zero)
                        return Native.ConvertTagStatus(tags_st);
                }

                RaltadexCover cover_tag = (RaltadexCover)Marshal.PtrToStructure(cover, typeof(RaltadexCover));

                out_cover = Base.ByteBuffer.Get((int)cover_tag.Length, false);
                // Copies exactly Length bytes from native memory into the managed buffer's Data
                // array.
                Marshal.Copy(cover_tag.Data, out_cover.Data, 0, (int)cover_tag.Length);

                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[tagextractionservice] unexpected exception in GetCover: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                // Frees the native cover on every path once copying has finished or failed.
                if (cover != IntPtr.Zero)
                    Native.raltadex_free_cover(cover);
            }
        }

        /// <summary>
        /// Opens the file, builds unmanaged copies of the tags and cover, detects the format, and
        /// has native code write them, passing atomic and tempDir through unchanged. If tags or
        /// cover is null, the matching struct stays default with HasValue false.
        /// </summary>
        public Status UpdateTags(string media_file_path, Tags tags, Base.ByteBuffer cover, bool atomic = true, string tempDir = null)
        {
            MediaFile mediafile = null;

            Status st = MediaFile.TryCreate(media_file_path, out mediafile, null);
            if (st != Status.Success)
                return st;

            RaltadexTagList soomtaglist = new RaltadexTagList();
            RaltadexCover coverdata = new RaltadexCover();
            List<IntPtr> memory_allocations = new List<IntPtr>();

            try
            {
                if (tags != null)
                {
                    // Total number of values across all names; this sets the size of the slot
                    // array allocated next.
                    int values_total = tags.ValueCount;

                    soomtaglist.TagCount = (nuint)values_total;
                    // One RaltadexTag slot is allocated per value, not per tag name. Each value is
                    // written to the next slot, so ValueCount must equal the number of values
                    // enumerated below.
                    soomtaglist.Tags = Marshal.AllocHGlobal(values_total * Marshal.SizeOf(typeof(RaltadexTag)));
                    soomtaglist.HasValue = true;
                    memory_allocations.Add(soomtaglist.Tags);

                    int cur_index = 0;
                    // Each group is one tag name, and enumerating it gives that name's values, so
                    // a name with three values takes three slots that share the same name bytes.
                    foreach (var kvp in tags)
                    {
                        byte[] tagnameb = System.Text.Encoding.UTF8.GetBytes(kvp.Key);

                        foreach (string val in kvp)
                        {
                            IntPtr soomtag_ptr = IntPtr.Add(soomtaglist.Tags, (cur_index++) * Marshal.SizeOf(typeof(RaltadexTag)));

                            byte[] valueb = System.Text.Encoding.UTF8.GetBytes(val);

                            // Each buffer gets one extra byte for a terminating zero, while the
                            // stored lengths leave that byte out.
                            RaltadexTag soomtag = new RaltadexTag
                            {
                                Name = Marshal.AllocHGlobal(tagnameb.Length + 1),
                                NameLength = (nuint)tagnameb.Length,
                                Value = Marshal.AllocHGlobal(valueb.Length + 1),
                                ValueLength = (nuint)valueb.Length,
                                HasValue = true
                            };

                            // Pointers are recorded before copying, so the finally block still
                            // frees them if a later step throws.
                            memory_allocations.Add(soomtag.Value);
                            memory_allocations.Add(soomtag.Name);

                            Marshal.Copy(tagnameb, 0, soomtag.Name, tagnameb.Length);
                            Marshal.Copy(valueb, 0, soomtag.Value, valueb.Length);

                            Marshal.WriteByte(soomtag.Name, tagnameb.Length, 0); // correctness for Naming
                            Marshal.WriteByte(soomtag.Value, valueb.Length, 0); // don't know if this is needed

                            // fDeleteOld is false because the slot memory is freshly allocated and
                            // holds no earlier structure to release.
                            Marshal.StructureToPtr(soomtag, soomtag_ptr, false);
                        }
                    }
                }

                if (cover != null)
                {
                    // The cover bytes are copied into unmanaged memory whose length matches
                    // cover.Length.
                    coverdata.Data = Marshal.AllocHGlobal(cover.Length);
                    coverdata.Length = (nuint)cover.Length;
                    coverdata.HasValue = true;
                    memory_allocations.Add(coverdata.Data);

                    Marshal.Copy(cover.Data, 0, coverdata.Data, cover.Length);
                }

                FileFormat format;
                IoStatus ios = Native.raltadex_mediaformat_detect(media_file_path, mediafile, out format);
                if (ios != IoStatus.Ok)
                    return Native.ConvertIoStatus(ios);

                TagStatus ts;
                // Both structs are passed by ref, so native code reads the unmanaged pointers
                // built above during this call.
                if ((ts = Native.raltadex_update_tags(mediafile.Handle, format, media_file_path, ref soomtaglist, ref coverdata, atomic, tempDir)) != TagStatus.Success)
                    return Native.ConvertTagStatus(ts);

                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[tagextractionservice] unexpected exception in GetCover: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                // The MediaFile opened at the start is disposed on every path, including the early
                // returns.
                if (mediafile != null)
                    mediafile.Dispose();

                // The buffers are freed only after raltadex_update_tags has returned, since native
                // code reads them during that call.
                foreach (IntPtr p in memory_allocations)
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        private static Logger Log = new Logger(null, null, "zalsabex.broker.media.tagextractionservice_debug", new string[] { "media", "tagextractionservice" }, new string[] { "tagextractionservicedebug", "mediaservicedebug" }, null, false);
    }

    /// <summary>
    /// Decodes audio through a native handle that reads from a MediaFile. Reads may run while
    /// Dispose is called: a counter under _lock delays releasing the handle and file until the last
    /// read finishes.
    /// </summary>
    internal class Decoder : IDecoder, IDisposable
    {
        private readonly AudioFileInfo _audioparams;

        private IntPtr _handle;
        private MediaFile _mediafile;
        private readonly object _lock = new object();
        private bool _isdisposed = false;
        /// <summary>
        /// Holds the first negative native result; once set, every later read returns it without
        /// calling native code.
        /// </summary>
        private Status _error = Status.Success;
        /// <summary>
        /// Seconds of audio decoded so far; AverageBitRate resets it to zero when it takes its
        /// baseline.
        /// </summary>
        private double _seconds_read = 0;
        /// <summary>
        /// Number of read calls in progress; only changed while holding _lock.
        /// </summary>
        private int _callcount = 0;

        private Decoder(IntPtr handle, MediaFile mediafile, AudioFileInfo audioparams)
        {
            if (handle == IntPtr.Zero) throw new ArgumentNullException("handle");
            if (mediafile == null) throw new ArgumentNullException("mediafile");
            if (audioparams == null) throw new ArgumentNullException("audioparams");

            _handle = handle;
            _mediafile = mediafile;
            _audioparams = audioparams;
        }

        /// <summary>
        /// Returns 0 until 2 seconds have been decoded; on the first call after that, it records
        /// the bytes read so far as a baseline, resets the seconds, and returns 0 again. After that
        /// it returns bits per second since the baseline: for example, 500000 bytes read over 4
        /// seconds gives 500000*8/4 = 1000000.
        /// </summary>
        public int AverageBitRate
        {
            get
            {
                lock (_lock)
                {
                    if (_isdisposed) return 0;
                    if (_seconds_read < 2.0) return 0;
                    if (first)
                    {
                        first = false;
                        byteoff = _mediafile.TotalBytesRead;
                        _seconds_read = 0;
                        return 0;
                    }
                    return (int)((_mediafile.TotalBytesRead - byteoff) * 8.0 / _seconds_read);
                }
            }
        }

        /// <summary>
        /// Flags that the next qualifying AverageBitRate call should take the baseline and not
        /// report a rate.
        /// </summary>
        private bool first = true;
        private int byteoff;

        public FileFormat FileFormat
        {
            get
            {
                return _audioparams.Format;
            }
        }

        /// <summary>
        /// Marks the decoder disposed and closes the media file at once, even with reads in
        /// progress. The handle and file are released now only if no read is running; otherwise the
        /// last read's finally block does it.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed) return;
                _isdisposed = true;

                _mediafile.InternalClose();

                if (_callcount == 0)
                    _DisposeForReal();
            }
        }

        /// <summary>
        /// Runs the same Dispose path during finalization.
        /// </summary>
        ~Decoder()
        {
            Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called at most once: either by Dispose when no reads are running, or by the last read
        /// after Dispose, both under _lock, and reads cannot start once _isdisposed is set.
        /// </summary>
        private void _DisposeForReal()
        {
            _mediafile.Dispose();
            Native.raltadex_decoder_delete(_handle); _handle = IntPtr.Zero;
            _mediafile = null;
        }

        /// <summary>
        /// The counter is raised under the lock, but the native read runs outside it, so Dispose
        /// does not wait for a slow read.
        /// </summary>
        public Status ReadDSD(byte[] buf, int nframes, out int framescopied)
        {
            lock (_lock)
            {
                if (_isdisposed) throw new ObjectDisposedException("Decoder");
                _callcount++;
            }

            try
            {
                if (_error != Status.Success)
                {
                    framescopied = 0;
                    return _error;
                }

                // A negative return is a DecoderStatus code; a non-negative one is the number of
                // frames copied into buf.
                int ret = Native.raltadex_decoder_read_dsd_frames(_handle, buf, nframes);
                if (ret < 0)
                {
                    framescopied = 0;
                    return _error = Native.ConvertDecoderStatus((DecoderStatus)ret);
                }

                framescopied = ret;
                // Each DSD frame counts as 8 samples at SampleRate: 352800 frames at 2822400 Hz
                // adds 352800*8/2822400 = 1 second.
                _seconds_read += (framescopied * 8.0) / (double)_audioparams.SampleRate;

                return Status.Success;
            }
            finally
            {
                lock (_lock)
                {
                    if (--_callcount == 0 && _isdisposed)
                        _DisposeForReal();
                }
            }
        }

        /// <summary>
        /// Same counting and error latching as ReadDSD, but reads integer PCM frames.
        /// </summary>
        public Status Read(int[] buf, int nframes, out int framescopied)
        {
            lock (_lock)
            {
                if (_isdisposed) throw new ObjectDisposedException("Decoder");
                _callcount++;
            }

            try
            {
                if (_error != Status.Success)
                {
                    framescopied = 0;
                    return _error;
                }

                int ret = Native.raltadex_decoder_read_frames(_handle, buf, nframes);
                if (ret < 0)
                {
                    framescopied = 0;
                    return _error = Native.ConvertDecoderStatus((DecoderStatus)ret);
                }

                framescopied = ret;
                // One frame is one sample period: 44100 frames at 44100 Hz adds 1 second.
                _seconds_read += (double)framescopied / _audioparams.SampleRate;

                return Status.Success;
            }
            finally
            {
                lock (_lock)
                {
                    if (--_callcount == 0 && _isdisposed)
                        _DisposeForReal();
                }
            }
        }

        /// <summary>
        /// Same as Read, but native code fills buf with double-precision frames.
        /// </summary>
        public Status ReadFloat(double[] buf, int nframes, out int framescopied)
        {
            lock (_lock)
            {
                if (_isdisposed) throw new ObjectDisposedException("Decoder");
                _callcount++;
            }

            try
            {
                if (_error != Status.Success)
                {
                    framescopied = 0;
                    return _error;
                }

                int ret = Native.raltadex_decoder_read_double_frames(_handle, buf, nframes);
                if (ret < 0)
                {
                    framescopied = 0;
                    return _error = Native.ConvertDecoderStatus((DecoderStatus)ret);
                }

                framescopied = ret;
                _seconds_read += (double)framescopied / _audioparams.SampleRate;

                return Status.Success;
            }
            finally
            {
                lock (_lock)
                {
                    if (--_callcount == 0 && _isdisposed)
                        _DisposeForReal();
                }
            }
        }

        public AudioFileInfo AudioFileInfo { get { return _audioparams; } }

        /// <summary>
        /// Builds a decoder for a stream whose format the caller already knows, so no detection is
        /// done; initial_seek_ms goes straight to the native decoder.
        /// </summary>
        public static Status TryCreate(FileFormat format, Stream stream, int initial_seek_ms, out Decoder decoder)
        {
            decoder = null;

            // Set only once the Decoder is built; until then the finally block deletes the handle
            // and disposes the MediaFile this method created.
            bool streamformatted = false;
            MediaFile mediafile = null;
            IntPtr handle = IntPtr.Zero;

            Status st = MediaFile.TryCreate(stream, out mediafile);
            if (st != Status.Success)
                return st;

            try
            {
                handle = Native.raltadex_decoder_new(format, mediafile, initial_seek_ms);
                if (handle == IntPtr.Zero)
                {
                    Base.Log.WriteDebug("unknown fail 0");
                    return Status.UnknownFailure;
                }
                int samplerate, bitspersample, channels, isfloating = 0;
                long frames;
                Zalsabex.Audio.StreamChannelLayout layout;
                DecoderStatus status = Native.raltadex_decoder_get_params(handle, out samplerate, out bitspersample, out channels, out isfloating, out layout, out frames);
                if (status != DecoderStatus.Success)
                    return Native.ConvertDecoderStatus(status);

                AudioFileInfo audioparams = new AudioFileInfo(format, samplerate, bitspersample, channels, layout, frames);
                audioparams.IsFloat = isfloating != 0;

                streamformatted = true;
                // On success, the Decoder takes ownership of both the handle and the MediaFile and
                // releases them in its own Dispose.
                decoder = new Decoder(handle, mediafile, audioparams);
                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[decoder.trycreate] unexpected error: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                if (!streamformatted)
                {
                    if (handle != IntPtr.Zero)
                        Native.raltadex_decoder_delete(handle);

                    if (mediafile != null)
                        mediafile.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the path or URL with the cache hints, then delegates. The inner overload does not
        /// dispose the MediaFile on failure, so this method does it here.
        /// </summary>
        public static Status TryCreate(string filename_or_url, int seek_ms, out Decoder decoder, CacheHints cachehints)
        {
            decoder = null;

            MediaFile mediafile = null;
            Status st = MediaFile.TryCreate(filename_or_url, out mediafile, cachehints);
            if (st != Status.Success)
                return st;

            st = TryCreate(filename_or_url, mediafile, seek_ms, out decoder);
            if (st != Status.Success && mediafile != null)
                mediafile.Dispose();

            return st;
        }

        /// <summary>
        /// Detects the format from the path and file, then creates and queries the native decoder.
        /// On failure only the handle is deleted and the caller keeps the MediaFile; on success the
        /// Decoder owns it.
        /// </summary>
        public static Status TryCreate(string filename_or_url, MediaFile mediafile, int seek_ms, out Decoder decoder)
        {
            decoder = null;

            bool streamformatted = false;
            IntPtr handle = IntPtr.Zero;

            try
            {
                FileFormat format;

                // Unlike the tag methods, this does not rewind the file before detection, so it
                // relies on the file's current position.
                IoStatus ios = Native.raltadex_mediaformat_detect(filename_or_url, mediafile, out format);
                if (ios != IoStatus.Ok)
                    return Native.ConvertIoStatus(ios);

                handle = Native.raltadex_decoder_new(format, mediafile, seek_ms);
                if (handle == IntPtr.Zero)
                    return Status.UnknownFailure;

                int samplerate, bitspersample, channels;
                int isfloating = 0;
                long frames;
                Zalsabex.Audio.StreamChannelLayout layout;
                DecoderStatus status = Native.raltadex_decoder_get_params(handle, out samplerate, out bitspersample, out channels, out isfloating, out layout, out frames);
                if (status != DecoderStatus.Success)
                    return Native.ConvertDecoderStatus(status);

                var audioparams = new AudioFileInfo(format, samplerate, bitspersample, channels, layout, frames);
                audioparams.IsFloat = isfloating != 0;

                streamformatted = true;
                decoder = new Decoder(handle, mediafile, audioparams);
                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[decoder.trycreate] unexpected error: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                if (!streamformatted && handle != IntPtr.Zero)
                    Native.raltadex_decoder_delete(handle);
            }
        }
    }

    /// <summary>
    /// Passes frames and the finish call straight to the native encoder handle given to the
    /// constructor, converting native encoder status to Status.
    /// </summary>
    internal class Encoder : IEncoder, IDisposable
    {
        private IntPtr _handle;

        public Encoder(IntPtr handle)
        {
            _handle = handle;
        }

        public Status Write(int[] buf, int nframes)
        {
            return Native.ConvertEncoderStatus(Native.raltadex_encoder_write_frames(_handle, buf, nframes));
        }

        public Status Finish()
        {
            return Native.ConvertEncoderStatus(Native.raltadex_encoder_finish(_handle));
        }

        /// <summary>
        /// Zeroes the handle after deleting it, so calling Dispose again does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                Native.raltadex_encoder_delete(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }
}

/*
 * Reads tags and cover art from media files through native calls, and writes them back. The read
 * paths rewind the MediaFile, detect its format, get a tag list or cover structure from native
 * code, copy it into managed objects and free the native memory in a finally. Tag reading decodes
 * UTF-8, joins '+'-suffixed continuation entries onto the previous value of the same name, and
 * caps counts and sizes. UpdateTags does the reverse, copying tags and cover into unmanaged memory
 * that it frees afterwards. The path-only overloads open a MediaFile and dispose it when done.
 */
using Base;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalsabex.Media
{
	public class TagExtractionService : ITagExtractionService
	{
		static readonly Logger Log = new Logger(
			null,
			null,
			Zalsabex.BitsManagement.Bits.Gate(new[] { "zalsabex.broker.media.tagextractionservice_debug" }),
			prefixes: new[] {"media", "tagextractionservice" },
			debugflags: new[] { "tagextractionservicedebug", "mediaservicedebug" },
			false
		);

		public Status GetTags(string media_file_path, out Tags out_tags) 
		{
			out_tags = null;

			MediaFile mf;
			
			var status = MediaFile.TryCreate(media_file_path, out mf);
			if (status != Status.Success) {
				return status;
			}

			using (mf) {
				return GetTags(media_file_path, mf, out out_tags);
			}
		}

		public Status GetTags(string media_file_path, MediaFile mediafile, out Tags out_tags) 
		{
			Log.WriteDebug("getting tags for {0}", media_file_path);

			out_tags = null;

			IntPtr tags = IntPtr.Zero;

			try {
				try {
					// A non-zero position is rewound to the start. A non-seekable file in that
					// state gets the seek-required status, and any exception while touching
					// Position gets IoFailure.
					if (mediafile.Position != 0) {
						if (!mediafile.CanSeek) {
							return Native.ConvertDecoderStatus(DecoderStatus.ErrorSeekRequired);
						}
						else {
							mediafile.Position = 0;
						}
					}
				}
				catch {
					return Status.IoFailure;
				}

				FileFormat fileFormat;

				IoStatus iostatus = Native.raltadex_mediaformat_detect(media_file_path, mediafile, out fileFormat);
				Log.WriteDebug($"GetTags after mediaformat_detect, path: {media_file_path}, iostatus: {iostatus}");
				if (iostatus != IoStatus.Ok) {
					return Native.ConvertIoStatus(iostatus);
				}

				TagStatus tagstatus;

				// A non-Ok status that still yields a list is only logged, and whatever tags were
				// produced are read.
				if ((tagstatus = Native.raltadex_dump_tags(mediafile.Handle, fileFormat, out tags)) != TagStatus.Ok) {
					Base.Log.WriteWarning("[tagextractionservice] possibly corrupt file ({0}): {1}", Native.ConvertTagStatus(tagstatus), media_file_path);
					if (tags == IntPtr.Zero) {
						return Native.ConvertTagStatus(tagstatus);
					}
				}

				var taglist = Marshal.PtrToStructure<RaltadexTagList>(tags);
				var utf8decoder = new UTF8Encoding(false, true);
				var utf8exceptionEncountered = false;
				// Values are grouped by name in order of appearance, one StringBuilder per value,
				// so that continuations can extend the last one.
				var dict = new Dictionary<string, List<StringBuilder>>();

				Log.WriteDebug($"GetTags after raltadex_dump_tags, path: {media_file_path}, tag count: {taglist.TagCount}");

				// Each RaltadexTag is read at offset i times the marshalled struct size from the start
				// of the native array.
				for (int i = 0; i < (int)taglist.TagCount; i++) {
					var tag = Marshal.PtrToStructure<RaltadexTag>(IntPtr.Add(taglist.Tags, i * Marshal.SizeOf<RaltadexTag>()));

					if (tag.Name == IntPtr.Zero || tag.Value == IntPtr.Zero) {
						throw new Exception("Invalid dumptags callback invocation name=[" + tag.Name + "] value=[" + tag.Value + "]");
					}

					// Names use the lenient decoder, which replaces invalid bytes instead of
					// throwing.
					var buf = new byte[tag.NameLength];
					Marshal.Copy(tag.Name, buf, 0, buf.Length);
					var name = Encoding.UTF8.GetString(buf);
					string value = null;

					// bugfix: some tracks contain corrupt (tons of, 512025 zeros) picture (cover art) tags
					// these take a while to process, without any good reason, so we skip the tags if it's longer than 256k (262144 bytes)
					if (tag.ValueLength <= 262144) {
						buf = new byte[tag.ValueLength];
						Marshal.Copy(tag.Value, buf, 0, buf.Length);

						// Values over 1024 bytes use the throwing decoder, and the tag is dropped
						// on invalid UTF-8; only the first such failure per file is logged.
						// Shorter values are decoded leniently.
						if (tag.ValueLength > 1024) {
							try {
								value = utf8decoder.GetString(buf);
							}
							catch (ArgumentException e) {
								if (!utf8exceptionEncountered) {
									Log.WriteTrace("probably corrupt {0} tag in file {1}, exception during utf-8 conversion: {2}", name, media_file_path, e.ToString());
									utf8exceptionEncountered = true;
								}

								continue;
							}
						}
						else {
							value = Encoding.UTF8.GetString(buf);
						}

						// Support for id3v2.yyy tags that span more than 1024 bytes
						// These have a + appended to the tag name and are concatenated to prevent conficts with preexisting tags
						// Currently only supported because UPnP control points use it to identify artwork, see:
						// http://upnp.org/specs/av/UPnP-av-AlbumArtwork-Reference.pdf
						var continued = false;

						// E.g. a name "APIC+" is stored under "APIC", and its value is appended to
						// the last "APIC" value, or to a new empty one if none exists yet.
						if (name.EndsWith('+')) {
							name = name.Substring(0, name.Length - 1);
							continued = true;
						}

						List<StringBuilder> tvs;

						if (!dict.TryGetValue(name, out tvs)) {
							tvs = new List<StringBuilder>();
						}

						// Ignore unusually high numbers of tags, we are parsing somebody's gigantic genre list or something non-scalable.
						if (continued || tvs.Count <= 1000) {
							if (continued) {
								var lasttv = tvs.LastOrDefault();

								if (lasttv == null) {
									tvs.Add(lasttv = new StringBuilder());
								}

								// Appending stops once the builder reaches 256 KiB of characters,
								// though a single append can carry it past that.
								if (lasttv.Length < 256 * 1024) {
									lasttv.Append(value);
								}
							}
							else {
								var tv = new StringBuilder(value);
								tvs.Add(tv);
							}

							// Needed because a list created above is not yet in the dictionary.
							dict[name] = tvs;
						}
					}
				}

				out_tags = new Tags(media_file_path);

				foreach (var kv in dict) {
					foreach (var stringbuilder in kv.Value) {
						// Any value that reached 256 KiB of characters is left out of the result.
						if (stringbuilder.Length < 256 * 1024) {
							out_tags.Add(kv.Key, stringbuilder.ToString());
						}
					}
				}
				
				Log.WriteDebug("GetTags just before return, path: " + media_file_path);
				return Status.Success;
			}
			catch (System.Exception e) {
				Base.Log.WriteError("[tagextractionservice] unexpected exception in GetTags: " + e);
				return Status.UnknownFailure;
			}
			finally {
				// The native list is freed on early returns and exceptions too, after all strings
				// have been copied out of it.
				if (tags != IntPtr.Zero) {
					Native.raltadex_free_tags(tags);
				}
			}
		}

		public Status GetCover(string media_file_path, out ByteBuffer out_cover) 
		{
			out_cover = null;

			MediaFile mf;

			var status = MediaFile.TryCreate(media_file_path, out mf);
			if (status != Status.Success) {
				return status;
			}

			using (mf) {
				return GetCover(media_file_path, mf, out out_cover);
			}
		}

		public Status GetCover(string media_file_path, MediaFile mediafile, out ByteBuffer out_cover)
		{
			out_cover = null;

			IntPtr tags = IntPtr.Zero;

			try {
				try {
					if (mediafile.Position != 0) {
						if (!mediafile.CanSeek) {
							return Native.ConvertDecoderStatus(DecoderStatus.ErrorSeekRequired);
						}
						else {
							mediafile.Position = 0;
						}
					}
				}
				catch {
					return Status.IoFailure;
				}

				FileFormat fileFormat;
				IoStatus iostatus = Native.raltadex_mediaformat_detect(media_file_path, mediafile, out fileFormat);

				// An Unknown format returns UnsupportedFormat before the I/O status is checked.
				if (fileFormat == FileFormat.Unknown) {
					return Status.UnsupportedFormat;
				}

				if (iostatus != IoStatus.Ok) {
					return Native.ConvertIoStatus(iostatus);
				}

				TagStatus tagstatus;

				// As in GetTags, a non-Ok status that still yields a cover is only logged, and its
				// data is still copied.
				if ((tagstatus = Native.raltadex_dump_cover(mediafile.Handle, fileFormat, out tags)) != TagStatus.Ok) {
					Base.Log.WriteWarning("[tagextractionservice] possibly corrupt file ({0}): {1}", Native.ConvertTagStatus(tagstatus), media_file_path);
					if (tags == IntPtr.Zero)
					{
						return Native.ConvertTagStatus(tagstatus);
					}
				}

				var cover = Marshal.PtrToStructure<RaltadexCover>(tags);

				// The native bytes are copied into the pooled buffer's Data before the finally
				// frees the native cover.
				out_cover = ByteBuffer.Get((int)cover.Length);

				Marshal.Copy(cover.Data, out_cover.Data, 0, (int)cover.Length);

				return Status.Success;
			}
			catch (System.Exception e) {
				Base.Log.WriteError("[tagextractionservice] unexpected exception in GetCover: " + e);
				return Status.UnknownFailure;
			}
			finally {
				if (tags != IntPtr.Zero) {
					Native.raltadex_free_cover(tags);
				}
			}
		}

		/// <summary>
		/// A null tags or cover is passed to native code as a structure with HasValue false. Every
		/// unmanaged block is recorded in unmanaged and freed in the finally, together with the
		/// MediaFile, whatever the outcome.
		/// </summary>
		public Status UpdateTags(string media_file_path, Tags tags, ByteBuffer cover, bool atomic = true, string tempDir = null)
		{
			MediaFile mf;
			var status = MediaFile.TryCreate(media_file_path, out mf);
			if (status != Status.Success) {
				return status;
			}

			RaltadexTagList raltadexTagList = new RaltadexTagList(){HasValue = false};
			RaltadexCover raltadexCover = new RaltadexCover(){HasValue = false};
			var unmanaged = new List<IntPtr>();

			try {
				if (tags != null)
				{
					int tagvaluecount = tags.ValueCount;
					// The array has one RaltadexTag slot per value, so it relies on ValueCount
					// matching the total number of values enumerated below across all names.
					raltadexTagList = new RaltadexTagList(){
						TagCount = (nuint)tagvaluecount,
						Tags = Marshal.AllocHGlobal(tagvaluecount * Marshal.SizeOf<RaltadexTag>()),
						HasValue = true,
					};

					unmanaged.Add(raltadexTagList.Tags);

					int taggeri = 0;

					foreach (var kv in tags) {
						var name = Encoding.UTF8.GetBytes(kv.Key);
						foreach (var value in kv) {
							var tagptr = IntPtr.Add(raltadexTagList.Tags, taggeri++ * Marshal.SizeOf<RaltadexTag>());
							var valuebuf = Encoding.UTF8.GetBytes(value);
							// Name and value buffers get one extra byte for the terminating zero
							// written below, while the length fields exclude it.
							var soomtag = new RaltadexTag() {
								Name = Marshal.AllocHGlobal(name.Length + 1),
								NameLength = (nuint) name.Length,
								Value = Marshal.AllocHGlobal(valuebuf.Length + 1),
								ValueLength = (nuint) valuebuf.Length,
								HasValue = true
							};

							unmanaged.Add(soomtag.Value);
							unmanaged.Add(soomtag.Name);

							Marshal.Copy(name, 0, soomtag.Name, name.Length);
							Marshal.Copy(valuebuf, 0, soomtag.Value, valuebuf.Length);
							Marshal.WriteByte(soomtag.Name, name.Length, 0);
							Marshal.WriteByte(soomtag.Value, valuebuf.Length, 0);
							// fDeleteOld is false because the slot is fresh AllocHGlobal memory
							// with no earlier structure to release.
							Marshal.StructureToPtr(soomtag, tagptr, false);
						}
					}
				}

				if (cover != null) {
					raltadexCover = new RaltadexCover() {
						Data = Marshal.AllocHGlobal(cover.Length),
						Length = (nuint) cover.Length,
						HasValue = true,
					};

					unmanaged.Add(raltadexCover.Data);

					Marshal.Copy(cover.Data, 0, raltadexCover.Data, cover.Length);
				}

				FileFormat fileFormat;

				var iostatus = Native.raltadex_mediaformat_detect(media_file_path, mf, out fileFormat);
				if (iostatus != IoStatus.Ok) {
					return Native.ConvertIoStatus(iostatus);
				}

				TagStatus tagstatus;
				if ((tagstatus = Native.raltadex_update_tags(mf.Handle, fileFormat, media_file_path, ref raltadexTagList, ref raltadexCover, atomic, tempDir)) != TagStatus.Ok) {
					return Native.ConvertTagStatus(tagstatus);
				}
				
				return Status.Success;
			}
			catch (System.Exception e) {
				Base.Log.WriteError("[tagextractionservice] unexpected exception in GetCover: " + e);
				return Status.UnknownFailure;
			}
			finally {
				if (mf != null) {
					mf.Dispose();
				}

				foreach (var ptr in unmanaged) {
					Marshal.FreeHGlobal(ptr);
				}
			}
		}
	}
}

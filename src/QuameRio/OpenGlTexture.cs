/*
 * Creates OpenGL textures from encoded images and updates their contents. LoadResourceFull uses an
 * .astc sibling file when the device supports ASTC, memory-maps the file and passes its bytes to
 * LoadFull, which reads image information, chooses swizzle and compression, fills an upload buffer
 * from DeviceTarget, gets a bound texture and copies the buffer into it. LoadFull completes its
 * task after glFinish or after polling a fence. It runs inline when synchronous loading is forced
 * or the target has no loading thread, and otherwise runs on a shared scheduler. Equality and
 * hashing use the GL Id, and Dispose hands the texture back to DeviceTarget.
 */
using QuameRio.OpenGL;
using Base;
using Meltelio;
using MappedFileCache = Base.Utils.MappedFileCache;
using Zalsabex;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace QuameRio;

public class OpenGlTexture: DeviceTexture, IDisposable, IComparable<DeviceTexture>
{
	/// <summary>
	/// OpenGL ES capabilities - maximum texture size
	/// </summary>
	public static int MaxTextureSize
	{
		get
		{
			// The limit is queried on first access and then cached, so a GL context must be
			// current at that moment.
			if (!__maxtexturesize.HasValue)
			{
				// The out argument always overwrites this starting value.
				var val = 2048;
				Gl.glGetIntegerv(Gl.GL_MAX_TEXTURE_SIZE, out val);
				__maxtexturesize = val;
			}
			
			return __maxtexturesize.Value;
		}
	}

	private static Base.ParallelWorkScheduler _loadscheduler;
	
	/// <summary>
	/// These are swizzle masks passed to GetAndBindTexture: the BGRA mask swaps red and blue, and
	/// the R mask copies red into all colour channels with alpha fixed at GL_ONE (1).
	/// </summary>
	static readonly int[]   swizzle_BGRA = [	Gl.GL_BLUE,	Gl.GL_GREEN,	Gl.GL_RED,	Gl.GL_ALPHA	];
	static readonly int[]   swizzle_R    = [	Gl.GL_RED,	Gl.GL_RED,	Gl.GL_RED,	    1	];
	
	static int? __maxtexturesize;

	public static int ParallelTextureLoadJobs { get; }

	static OpenGlTexture()
	{
		// The worker count is clamped to 2..16: with 8 cores it is min(7,16) = 7, with 2 cores
		// min(1,16) = 1 raised to 2, and with 32 cores it is 16.
		ParallelTextureLoadJobs = Math.Max(2, Math.Min(Environment.ProcessorCount - 1, 16));

		Log.WriteDebug($"Maximum parallel texture loading jobs: {ParallelTextureLoadJobs}");

		_loadscheduler = new ParallelWorkScheduler(ParallelTextureLoadJobs);
	}

	public DeviceTarget DeviceTarget { get; }
	public int ContentWidth { get; set; }
	public int ContentHeight { get; set; }
	public ushort ContentUvWidth { get; set; }
	public ushort ContentUvHeight { get; set; }
	
	public bool ContentIsPremultiplied { get; set; }
	public bool ContentIsOpaque { get; set; }

	public uint Id { get; }
	/// <summary>
	/// Of the Parameters tuple, Item1, Item2, Item3, Item5 and Item6 are exposed as properties;
	/// Item4 and Item7 have no accessor here.
	/// </summary>
	public int InternalFormat => Parameters.Item1;
	public int Width => Parameters.Item2;
	public int Height => Parameters.Item3;
	public bool Smooth => Parameters.Item5;
	public bool Wrap => Parameters.Item6;
	public (int, int, int, bool, bool, bool, int[]) Parameters { get; }
	public int MemorySize { get; }

	public OpenGlTexture(DeviceTarget target, uint id, (int, int, int, bool, bool, bool, int[]) parameters, int memorySize)
	{
		DeviceTarget		= target;
		Id				= id;
		Parameters		= parameters;
		MemorySize		= memorySize;
	}
	
	/// <summary>
	/// Textures are ordered by GL Id, and any instance sorts after null.
	/// </summary>
	public int CompareTo(DeviceTexture o) => o is null ? 1 : Id.CompareTo(o.Id);

    // load an image from disk and directly stream it to the gpu
	internal static Task<DeviceTexture> LoadResourceFull(DeviceTarget target, string resourceName, int? txwidth, int? txheight, bool smooth, bool wrap, bool genMipmaps, bool premultiplied, bool srgbEncoded, bool forcesync)
	{
		try
		{
			var dataEncoding = TextureDataEncoding.ENCODED_AUTODETECT;

			if (target.OpenGlCapabilities.HasKHR_texture_compression_astc_ldr)
			{
				var astcName = Path.ChangeExtension(resourceName, "astc");
				var fullPath = AppEnvironment.PathForResource(astcName, false);

				if (File.Exists(fullPath))
				{
					Log.WriteDebug($"Loading ASTC version of resource {resourceName}: {astcName}");
					resourceName = astcName;
					dataEncoding = TextureDataEncoding.COMPRESSED_ASTC;
				}
			}

			// The mapping must outlive LoadFull's work, which may read the pointer on another
			// thread, so it is disposed only in the continuation that runs when loading finishes.
			var mapped = MappedFileCache.AcquireMappedFile(AppEnvironment.PathForResource(resourceName, false), null);
			var task = LoadFull(target, mapped.BytesPtr, (int)mapped.Size, txwidth, txheight, smooth, wrap, genMipmaps, premultiplied, srgbEncoded, forcesync, dataEncoding)
				.ContinueWith(task =>
				{
					mapped.Dispose();
					return task.Result;
				});

			return task;
		}
		catch (Exception e)
		{
			Log.WriteError($"Exception while loading texture from file {resourceName}: {e}");
		}
		
		// A load failure yields a completed task with a null texture rather than a faulted task.
		return Task.FromResult((DeviceTexture)null);
	}

	// decompress source texture into a gpu buffer and ultimately stream it to the gpu
	internal static Task<DeviceTexture> LoadFull(DeviceTarget target, nint dataPtr, int dataLength, int? txwidth, int? txheight, bool smooth, bool wrap, bool genMipmaps, bool premultiplied, bool srgbEncoded, bool forcesync, TextureDataEncoding dataEncoding = TextureDataEncoding.ENCODED_AUTODETECT)
	{
		var tcs = new TaskCompletionSource<DeviceTexture>();
		
		// Without a loading thread, the work runs on the caller's thread.
		forcesync = forcesync || !target.HasTextureLoadingThread;
		
		int[] swizzle = null;
		
		async void DoLoad()
		{
			DeviceTarget.MappedBuffer mb = default;

			int w = 0, h = 0, origw = 0, origh = 0, channels = 0, memsize = 0;
			bool opaque = false;

			(int max_w, int max_h) = (4096, 4096);

			OpenGlTexture texture = null;
			int glInternalFormat = 0, glFormat = 0;
			bool compressed = false;

			var glCaps = target.OpenGlCapabilities;

			bool doScale           = false;
			int scaleW           = 0, scaleH = 0;

			// if true, we'll have read into a temporary buffer and need to expand the channels for gl
			bool expandChannels		= false;

			byte[] tmpBuffer = null;
			GCHandle tmpHandle = default;

			// Stores the size, channel and opacity values in locals captured by Upload, with
			// memsize = w*h*channels (100x50x4 = 20000 bytes). If scaling or 3-channel expansion
			// is needed, it returns a pinned temporary buffer; otherwise it blocks on mapping an
			// upload buffer and returns that buffer's pointer.
			nint AllocateMemory(int allocWidth, int allocHeight, int allocOrigWidth, int allocOrigHeight, int allocChannels, bool isOpaque)
			{
				w			= allocWidth;
				h			= allocHeight;
				origw		= allocOrigWidth;
				origh		= allocOrigHeight;
				channels	= allocChannels;
				memsize		= allocWidth * allocHeight * allocChannels;
				opaque		= isOpaque;

				doScale	= w > max_w || h > max_h;

				if (doScale)
				{
					Meltelio.Utils.FitScaleSize(w, h, max_w, max_h, out scaleW, out scaleH);
				}

				expandChannels	= (channels == 3);

				if (doScale || expandChannels)
				{
					tmpBuffer	= new byte[memsize];
					tmpHandle	= GCHandle.Alloc(tmpBuffer, GCHandleType.Pinned);
					return tmpHandle.AddrOfPinnedObject();
				}

				mb = target.MapTextureUploadBuffer(memsize, !forcesync).Result;
				
				return mb.MappedPtr;
			}

			async void Upload()
			{
				try
				{
					texture = target.GetAndBindTexture(glInternalFormat, glFormat, memsize, compressed, w, h, genMipmaps, smooth, wrap, swizzle, forcesync);

					// texture is bound, now stream the data to the gpu.
					texture.ContentWidth					= w;
					texture.ContentHeight					= h;
					// The UV extent is the content's share of the texture, scaled to 65535:
					// content 300 wide in a 512-wide texture gives 65535*300/512 = 38399.
					texture.ContentUvWidth					= (ushort)(ushort.MaxValue * w / texture.Width);
					texture.ContentUvHeight					= (ushort)(ushort.MaxValue * h / texture.Height);
					texture.ContentIsOpaque					= opaque;
					texture.ContentIsPremultiplied			= premultiplied;

					// While a pixel unpack buffer is bound, the IntPtr.Zero passed to the
					// TexSubImage calls below is an offset into that buffer, not a client pointer.
					Gl.glBindBuffer(Gl.GL_PIXEL_UNPACK_BUFFER, mb.BufferId);
					Gl.glFlushMappedBufferRange(Gl.GL_PIXEL_UNPACK_BUFFER, IntPtr.Zero, mb.MappedSize);
					
					// Without ARB_buffer_storage the buffer must be unmapped before GL reads from
					// it.
					if (!glCaps.HasARB_buffer_storage)
					{
						Gl.glUnmapBuffer(Gl.GL_PIXEL_UNPACK_BUFFER);
					}

					if (compressed)
					{
						Gl.glCompressedTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, w, h, glFormat, memsize, IntPtr.Zero);
					}
					else
					{
						Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, w, h, glFormat, Gl.GL_UNSIGNED_BYTE, IntPtr.Zero);
					}

					// Both bindings are cleared so later texture uploads do not read from this
					// buffer or modify this texture.
					Gl.glBindBuffer(Gl.GL_PIXEL_UNPACK_BUFFER, 0);
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

					// on even more broken devices, glClientWaitSync sometimes blocks forever, and the device goes
					// black as it runs out of memory.
					// 
					// we're just going to wait a little unless we have a definite failure, and after a timeout the
					// texture will just be displayed imperfectly while the upload continues.
					if (forcesync || !glCaps.HasARB_sync)
					{
						Gl.glFinish();

						target.RecycleTextureUploadBuffer(mb);
						tcs.SetResult(texture);
						return;
					}

					var fence							= Gl.glFenceSync(Gl.GL_SYNC_GPU_COMMANDS_COMPLETE, 0);
					var complete						= false;
					var failure							= false;

					// Polls up to 125 times at 8 ms intervals, about one second in all, with a
					// zero timeout so no call blocks; only the first wait sets the flush bit,
					// which submits the fence.
					for (var i = 0 ; i < 125 && !complete && !failure ; i++)
					{
						await Task.Delay(8);

						var waitResult = Gl.glClientWaitSync(fence, i == 0 ? Gl.GL_SYNC_FLUSH_COMMANDS_BIT : 0, 0);

						if (waitResult == Gl.GL_WAIT_FAILED_APPLE)
						{
							Log.WriteError($"glClientWaitSync iteration {i} for sync object {fence} failed!");

							int errorCode;

							// Drains the GL error queue, logging each code until GL_NO_ERROR.
							do
							{
								errorCode = Gl.glGetError();
								Log.WriteError($"glClientWaitSync for sync object {fence} error: 0x{errorCode:X}");
							}
							while (errorCode != Gl.GL_NO_ERROR);

							failure = true;
						}
						else if (waitResult == Gl.GL_TIMEOUT_EXPIRED_APPLE)
						{
							continue;
						}
						else
						{
							tcs.SetResult(texture);
							complete = true;
						}
					}

					// On failure the task resolves to null and the texture is handed back through
					// Dispose.
					if (failure)
					{
						Log.WriteError($"Wait for sync object {fence} failed for texture: {texture}");

						tcs.SetResult(null);
						texture?.Dispose();
					}
					else if (!complete)
					{
						Log.WriteWarning($"Wait for sync object {fence} seems stalled for texture: {texture}. Calling glFinish to flush pending operations.");

						Gl.glFinish();

						tcs.SetResult(texture);
					}

					// Runs on every path that leaves the polling loop, after the fence has
					// completed, failed or been followed by glFinish.
					target.RecycleTextureUploadBuffer(mb);
							
					Gl.glDeleteSync(fence);
				}
				catch (Exception e)
				{
					Log.WriteWarning($"[texture] during load: {e}");

					tcs.SetResult(null);
					texture?.Dispose();
				}
			}

			try
			{
				var info = GdiApi.GetImageInformation(dataPtr, dataLength: dataLength, targetWidth: txwidth ?? 0, targetHeight: txheight ?? 0, dataEncoding: dataEncoding);
				
				if (info.Item1 == TextureDataEncoding.COMPRESSED_ASTC)
				{
					compressed  = true;
					// For ASTC data, the file's own flags replace the caller's srgbEncoded value.
					srgbEncoded = (info.Item8 & ImageInformation.IS_SRGB) == ImageInformation.IS_SRGB;
					swizzle     = Equals(info.Item7, ColourOrder.BGRA) ? swizzle_BGRA : [ Gl.GL_RED, Gl.GL_GREEN, Gl.GL_BLUE, Gl.GL_ALPHA ];
				}
				else
				{
					// Single-channel images whose colour order is pure red replicate red into RGB;
					// other single-channel orders get the BGRA mask.
					if (info.Item6 == 1)
					{
						var justR = info.Item7.R == 255 && info.Item7.G == 0 && info.Item7.B == 0;

						swizzle = justR ? swizzle_R : swizzle_BGRA;
					}
				}

				// The content counts as opaque only when the flags equal IS_OPAQUE exactly, so any
				// other bit set alongside it makes this false.
				AllocateMemory(info.Item2, info.Item3, (int)info.Item4, (int)info.Item5, info.Item6, info.Item8 == ImageInformation.IS_OPAQUE);

				// On the temporary-buffer path the handle is freed and a GPU upload buffer is
				// mapped here, with an await.
				if (tmpHandle.IsAllocated)
				{
					tmpHandle.Free();

					mb = await target.MapTextureUploadBuffer(memsize, !forcesync);
				}

				// Upload is async void, so DoLoad's catch sees only exceptions raised before
				// Upload's first await; Upload handles its own failures.
				Upload();
			}
			catch (Exception e)
			{
				Log.WriteWarning($"[texture] during load: {e}");

				tcs.SetResult(null);
				texture?.Dispose();
			}
		}
		
		// DoLoad is async void, so even inline it can return at its first await, and the task may
		// still be pending when it is returned.
		if (forcesync)
		{
			DoLoad();
		}
		else
		{
			_loadscheduler.Enqueue(DoLoad);
		}

		return tcs.Task;
	}

	// update texture
	public void Update(int x, int y, int w, int h, nint buf, int bufChannels, int bytesPerChannel, bool updateMipmaps = false)
	{
		// The update is timed, and a warning is logged when it takes 50 ms or more.
		var ts			= Stopwatch.GetTimestamp();
		
		// Binding on unit 0 and recording the Id in DeviceTarget.State keeps the cached binding
		// state in line with GL.
		DeviceTarget.State.ActivateTextureUnit(Gl.GL_TEXTURE0);

		// With no unpack buffer bound, buf is read as client memory.
		Gl.glBindBuffer(Gl.GL_PIXEL_UNPACK_BUFFER, 0);
		Gl.glBindTexture(Gl.GL_TEXTURE_2D, Id);
		DeviceTarget.State.Texture0 = Id;
		
		// Channel counts outside 1..4 fall back to the texture's InternalFormat as the format.
		var format = bufChannels switch
		{
			1		=> Gl.GL_RED,
			2		=> Gl.GL_RG,
			3		=> Gl.GL_RGB,
			4		=> Gl.GL_RGBA,
			_		=> InternalFormat
		};

		// Byte widths other than 1, 2 or 4 are sent as unsigned bytes.
		var type = bytesPerChannel switch
		{
			1		=> Gl.GL_UNSIGNED_BYTE,
			2		=> Gl.GL_UNSIGNED_SHORT,
			4		=> Gl.GL_UNSIGNED_INT,
			_		=> Gl.GL_UNSIGNED_BYTE
		};
		
		Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, x, y, w, h, format, type, buf);

		if (updateMipmaps)
		{
			Gl.glGenerateMipmap(Gl.GL_TEXTURE_2D);
		}

		var ms = (long)Stopwatch.GetElapsedTime(ts).TotalMilliseconds;

		if (ms >= 50)
		{
			Log.WriteWarning("update to font texture took {0}ms", ms);
		}
	}
	
	public static bool operator !=(OpenGlTexture aa, OpenGlTexture bb)
	{
		// Casting to object makes the null checks compare references instead of calling this
		// operator again; two nulls count as equal.
		object a = aa;

		object b = bb;
		
		if (a is null && b is null) return false;
		
		if (a is null || b is null) return true;

		return aa.Id != bb.Id;
	}

	public static bool operator ==(OpenGlTexture aa, OpenGlTexture bb)
	{
		object a = aa;

		object b = bb;
		
		if (a is null && b is null) return true;
		
		if (a is null || b is null) return false;

		return aa.Id == bb.Id;
	}

	public override bool Equals(Object o) => Id == ((OpenGlTexture)o).Id;
	
	/// <summary>
	/// The hash is the GL Id, which matches the Id-based equality.
	/// </summary>
	public override int GetHashCode() => (int)Id;
	
	public override string ToString() => $"Texture {Id} size: {MemorySize}, params: {Parameters}";

	bool _disposed;

	/// <summary>
	/// A recycled texture is made usable again by clearing the disposed flag; calling this on a
	/// live texture only logs a warning.
	/// </summary>
	public void Reuse()
	{
		if (_disposed)
		{
			_disposed = false;
		}
		else
		{
			Log.WriteWarning($"Reuse() called on non-disposed texture: {this}");
		}
	}

	/// <summary>
	/// Repeated calls do nothing until Reuse runs; the first call hands the texture to
	/// DeviceTarget.RecycleTexture.
	/// </summary>
	public void Dispose()
	{
		if (_disposed)
		{
			return;
		}

		_disposed = true;

		DeviceTarget.RecycleTexture(this);
	}
}

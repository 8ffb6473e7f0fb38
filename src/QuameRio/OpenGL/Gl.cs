// Plain stand-in for the OpenGL entry points the renderer calls. This machine has no GPU, no
// display and no OpenGL context to render into, so nothing is drawn: calls that create objects
// hand out fresh names, queries answer as a complete OpenGL 3.3 context with 8-bit RGBA, 24-bit
// depth and 8-bit stencil framebuffers would, shaders always compile and link, buffer objects
// hold their storage in process memory (so mapping one gives writable memory), and every other
// call does nothing. The constants carry OpenGL's real values.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace QuameRio.OpenGL
{
	public static class Gl
	{
		public const int GL_NO_ERROR = 0;
		public const int GL_TRUE = 1;
		public const int GL_BACK_LEFT = 0x0402;
		public const int GL_BACK = 0x0405;
		public const int GL_TEXTURE_2D = 0x0DE1;
		public const int GL_MAX_TEXTURE_SIZE = 0x0D33;
		public const int GL_UNSIGNED_BYTE = 0x1401;
		public const int GL_UNSIGNED_SHORT = 0x1403;
		public const int GL_UNSIGNED_INT = 0x1405;
		public const int GL_DEPTH = 0x1801;
		public const int GL_STENCIL = 0x1802;
		public const int GL_RED = 0x1903;
		public const int GL_GREEN = 0x1904;
		public const int GL_BLUE = 0x1905;
		public const int GL_ALPHA = 0x1906;
		public const int GL_RGB = 0x1907;
		public const int GL_RGBA = 0x1908;
		public const int GL_VENDOR = 0x1F00;
		public const int GL_RENDERER = 0x1F01;
		public const int GL_VERSION = 0x1F02;
		public const int GL_EXTENSIONS = 0x1F03;
		public const int GL_BGRA = 0x80E1;
		public const int GL_RG = 0x8227;
		public const int GL_UNSIGNED_INT_8_8_8_8_REV = 0x8367;
		public const int GL_TEXTURE0 = 0x84C0;
		public const int GL_TEXTURE_RECTANGLE = 0x84F5;
		public const int GL_PIXEL_UNPACK_BUFFER = 0x88EC;
		public const int GL_FRAGMENT_SHADER = 0x8B30;
		public const int GL_VERTEX_SHADER = 0x8B31;
		public const int GL_COMPILE_STATUS = 0x8B81;
		public const int GL_LINK_STATUS = 0x8B82;
		public const int GL_INFO_LOG_LENGTH = 0x8B84;
		public const int GL_SHADING_LANGUAGE_VERSION = 0x8B8C;
		public const int GL_SRGB8_ALPHA8 = 0x8C43;
		public const int GL_MAX_ARRAY_TEXTURE_LAYERS = 0x88FF;
		public const int GL_DRAW_FRAMEBUFFER = 0x8CA9;
		public const int GL_FRAMEBUFFER_COMPLETE = 0x8CD5;
		public const int GL_COLOR_ATTACHMENT0 = 0x8CE0;
		public const int GL_DEPTH_ATTACHMENT = 0x8D00;
		public const int GL_FRAMEBUFFER = 0x8D40;
		public const int GL_RENDERBUFFER = 0x8D41;
		public const int GL_DEPTH_COMPONENT24 = 0x81A6;
		public const int GL_FRAMEBUFFER_ATTACHMENT_COLOR_ENCODING = 0x8210;
		public const int GL_FRAMEBUFFER_ATTACHMENT_RED_SIZE = 0x8212;
		public const int GL_FRAMEBUFFER_ATTACHMENT_GREEN_SIZE = 0x8213;
		public const int GL_FRAMEBUFFER_ATTACHMENT_BLUE_SIZE = 0x8214;
		public const int GL_FRAMEBUFFER_ATTACHMENT_ALPHA_SIZE = 0x8215;
		public const int GL_FRAMEBUFFER_ATTACHMENT_DEPTH_SIZE = 0x8216;
		public const int GL_FRAMEBUFFER_ATTACHMENT_STENCIL_SIZE = 0x8217;
		public const int GL_MAJOR_VERSION = 0x821B;
		public const int GL_MINOR_VERSION = 0x821C;
		public const int GL_NUM_EXTENSIONS = 0x821D;
		public const int GL_LOW_FLOAT = 0x8DF0;
		public const int GL_MEDIUM_FLOAT = 0x8DF1;
		public const int GL_HIGH_FLOAT = 0x8DF2;
		public const int GL_LOW_INT = 0x8DF3;
		public const int GL_MEDIUM_INT = 0x8DF4;
		public const int GL_HIGH_INT = 0x8DF5;
		public const int GL_SYNC_GPU_COMMANDS_COMPLETE = 0x9117;
		public const int GL_ALREADY_SIGNALED_APPLE = 0x911A;
		public const int GL_TIMEOUT_EXPIRED_APPLE = 0x911B;
		public const int GL_WAIT_FAILED_APPLE = 0x911D;
		public const int GL_SYNC_FLUSH_COMMANDS_BIT = 0x00000001;
		public const int GL_LINEAR = 0x2601;
		public const int GL_NEAREST = 0x2600;
		public const int GL_LINEAR_MIPMAP_LINEAR = 0x2703;
		public const int GL_TEXTURE_MAG_FILTER = 0x2800;
		public const int GL_TEXTURE_MIN_FILTER = 0x2801;
		public const int GL_TEXTURE_WRAP_S = 0x2802;
		public const int GL_TEXTURE_WRAP_T = 0x2803;
		public const int GL_REPEAT = 0x2901;
		public const int GL_CLAMP_TO_EDGE = 0x812F;
		public const int GL_TEXTURE_SWIZZLE_RGBA = 0x8E46;
		public const int GL_ARRAY_BUFFER = 0x8892;
		public const int GL_STREAM_DRAW = 0x88E0;
		public const int GL_DYNAMIC_DRAW = 0x88E8;
		public const int GL_MAP_WRITE_BIT = 0x0002;
		public const int GL_MAP_INVALIDATE_BUFFER_BIT = 0x0008;
		public const int GL_MAP_FLUSH_EXPLICIT_BIT = 0x0010;
		public const int GL_MAP_UNSYNCHRONIZED_BIT = 0x0020;
		public const int GL_MAP_PERSISTENT_BIT = 0x0040;
		public const int GL_RGBA8 = 0x8058;
		public const int GL_R8 = 0x8229;

		/// <summary>
		/// One counter shared by every object kind, so shaders, programs, textures, buffers,
		/// framebuffers, renderbuffers, uniform locations and fences never share a number with each
		/// other.
		/// </summary>
		static int _lastname;

		static int NewName()
		{
			// Interlocked makes the increment atomic, so names are unique across threads. The
			// first name is 1, so 0, which OpenGL uses for "no object", is never handed out.
			return Interlocked.Increment(ref _lastname);
		}

		public static int glGetError() { return GL_NO_ERROR; }
		public static void glFinish() { }
		public static void glFlush() { }

		public static string glGetString(int name)
		{
			// Only these four names return text. Anything else, including GL_EXTENSIONS, returns
			// the empty default, so extension lookups find nothing.
			switch (name)
			{
				case GL_VENDOR: return "none";
				case GL_RENDERER: return "no renderer (stand-in)";
				case GL_VERSION: return "3.3";
				case GL_SHADING_LANGUAGE_VERSION: return "3.30";
				default: return "";
			}
		}

		public static string glGetStringi(int name, uint index) { return ""; }

		public static void glGetIntegerv(int pname, out int value)
		{
			// The version answers 3.3 to match glGetString. Any other query, such as
			// GL_NUM_EXTENSIONS, answers 0.
			switch (pname)
			{
				case GL_MAX_TEXTURE_SIZE: value = 4096; break;
				case GL_MAX_ARRAY_TEXTURE_LAYERS: value = 256; break;
				case GL_MAJOR_VERSION: value = 3; break;
				case GL_MINOR_VERSION: value = 3; break;
				default: value = 0; break;
			}
		}

		public static void glGetFramebufferAttachmentParameteriv(int target, int attachment, int pname, out int value)
		{
			// The target and attachment are ignored. Depth reports 24 bits and colour encoding
			// reports linear rather than sRGB. Every other parameter, including the red, green,
			// blue, alpha and stencil sizes, reports 8.
			switch (pname)
			{
				case GL_FRAMEBUFFER_ATTACHMENT_DEPTH_SIZE: value = 24; break;
				case GL_FRAMEBUFFER_ATTACHMENT_COLOR_ENCODING: value = GL_LINEAR; break;
				default: value = 8; break;
			}
		}

		public static void glGetShaderPrecisionFormat(int shadertype, int precisiontype, int[] range, out int precision)
		{
			// The three float precisions (0x8DF0 to 0x8DF2) sort below the three int ones (0x8DF3
			// to 0x8DF5). For example, GL_MEDIUM_INT (0x8DF4) is not less than or equal to 0x8DF2,
			// so it gets range 31/30 and precision 0. The caller must pass a range array with at
			// least two elements.
			var isfloat = precisiontype <= GL_HIGH_FLOAT;
			range[0] = isfloat ? 127 : 31;
			range[1] = isfloat ? 127 : 30;
			precision = isfloat ? 23 : 0;
		}

		public static int glCreateShader(int type) { return NewName(); }
		public static void glShaderSource(int shader, int count, string[] code, IntPtr lengths) { }
		public static void glCompileShader(int shader) { }
		public static void glDeleteShader(uint shader) { }

		public static void glGetShaderiv(int shader, int pname, out int value)
		{
			// Only the compile status is true. GL_INFO_LOG_LENGTH therefore reads 0, so callers
			// that size the log from it see no log.
			value = pname == GL_COMPILE_STATUS ? GL_TRUE : 0;
		}

		public static void glGetShaderInfoLog(int shader, int maxlength, out int length, StringBuilder infolog)
		{
			// The infolog builder is left untouched.
			length = 0;
		}

		public static int glCreateProgram() { return NewName(); }
		public static void glAttachShader(int program, int shader) { }
		public static void glBindAttribLocation(int program, int index, string name) { }
		public static void glLinkProgram(int program) { }
		public static void glUseProgram(int program) { }
		public static void glDeleteProgram(uint program) { }

		public static void glGetProgramiv(int program, int pname, out int value)
		{
			// As with shaders, linking always succeeds and every other program query reads 0.
			value = pname == GL_LINK_STATUS ? GL_TRUE : 0;
		}

		/// <summary>
		/// Each call returns a new location, so asking twice for the same uniform in the same
		/// program gives two different numbers.
		/// </summary>
		public static int glGetUniformLocation(int program, string name) { return NewName(); }
		public static void glUniform1i(int location, int v0) { }
		public static void glUniform1f(int location, float v0) { }
		public static void glUniform2f(int location, float v0, float v1) { }
		public static void glUniform3f(int location, float v0, float v1, float v2) { }
		public static void glUniform4f(int location, float v0, float v1, float v2, float v3) { }
		public static unsafe void glUniformMatrix4fv(int location, int count, bool transpose, float* value) { }
		public static void glActiveTexture(int texture) { }
		public static void glEnableVertexAttribArray(int index) { }

		/// <summary>
		/// n is ignored. Only one name is written, which matches the single out parameter.
		/// </summary>
		public static void glGenTextures(int n, out uint texture) { texture = (uint)NewName(); }
		public static void glDeleteTextures(int n, ref uint texture) { }
		public static void glBindTexture(int target, uint texture) { }
		public static void glGenerateMipmap(int target) { }
		public static void glTexParameteri(int target, int pname, int param) { }
		public static void glTexParameteriv(int target, int pname, int[] parameters) { }
		public static void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels) { }
		public static void glCompressedTexImage2D(int target, int level, int internalformat, int width, int height, int border, int imagesize, IntPtr data) { }
		public static void glTexSubImage2D(int target, int level, int x, int y, int width, int height, int format, int type, IntPtr pixels) { }
		public static void glCompressedTexSubImage2D(int target, int level, int x, int y, int width, int height, int format, int imagesize, IntPtr data) { }

		// Buffer objects keep their storage in this process's memory, so what the renderer writes
		// through a mapped pointer lands somewhere real.
		static readonly Dictionary<uint, (IntPtr Data, long Size)> _buffers = new();
		/// <summary>
		/// Maps each target to the buffer name last bound to it. Both dictionaries are guarded by
		/// locking _buffers.
		/// </summary>
		static readonly Dictionary<int, uint> _boundbuffers = new();

		public static void glGenBuffers(int n, out uint buffer) { buffer = (uint)NewName(); }

		public static void glBindBuffer(int target, uint buffer)
		{
			// Binding 0 is recorded too, which later makes glBufferData and glMapBufferRange on
			// that target do nothing.
			lock (_buffers) _boundbuffers[target] = buffer;
		}

		public static void glBufferData(int target, IntPtr size, IntPtr data, int usage)
		{
			lock (_buffers)
			{
				// Without a nonzero buffer bound to the target, no storage is created.
				if (!_boundbuffers.TryGetValue(target, out var name) || name == 0) return;
				// Re-specifying a buffer frees its old storage, so earlier mapped pointers into it
				// no longer point at this buffer.
				if (_buffers.TryGetValue(name, out var old)) Marshal.FreeHGlobal(old.Data);
				// The new block is not filled from data, and usage is ignored, so the contents
				// start undefined whether or not data was passed.
				var mem = Marshal.AllocHGlobal(size);
				_buffers[name] = (mem, (long)size);
			}
		}

		public static IntPtr glMapBufferRange(int target, IntPtr offset, IntPtr length, int access)
		{
			lock (_buffers)
			{
				if (!_boundbuffers.TryGetValue(target, out var name) || !_buffers.TryGetValue(name, out var b)) return IntPtr.Zero;
				// The requested range must fit in the storage. For example, with 1024 bytes,
				// offset 512 and length 512 returns Data+512, while length 513 returns
				// IntPtr.Zero. The access flags are not checked.
				if ((long)offset + (long)length > b.Size) return IntPtr.Zero;
				return b.Data + (nint)offset;
			}
		}

		public static void glDeleteBuffers(int n, ref uint buffer)
		{
			lock (_buffers)
			{
				// n is ignored and only this one name is freed. The name may still be recorded as
				// bound in _boundbuffers, so a later glBufferData on that target allocates storage
				// under it again.
				if (_buffers.Remove(buffer, out var b)) Marshal.FreeHGlobal(b.Data);
			}
		}

		/// <summary>
		/// The mapped pointer refers straight to the storage, so there is nothing to flush.
		/// Unmapping always succeeds and leaves the storage in place.
		/// </summary>
		public static void glFlushMappedBufferRange(int target, IntPtr offset, IntPtr length) { }
		public static bool glUnmapBuffer(int target) { return true; }

		public static void glGenFramebuffers(int n, out uint framebuffer) { framebuffer = (uint)NewName(); }
		public static void glDeleteFramebuffers(int n, ref uint framebuffer) { }
		public static void glBindFramebuffer(int target, uint framebuffer) { }
		/// <summary>
		/// The framebuffer is reported complete whatever is attached to it.
		/// </summary>
		public static int glCheckFramebufferStatus(int target) { return GL_FRAMEBUFFER_COMPLETE; }
		public static void glFramebufferTexture2D(int target, int attachment, int textarget, uint texture, int level) { }
		public static void glFramebufferRenderbuffer(int target, int attachment, int renderbuffertarget, uint renderbuffer) { }

		public static void glGenRenderbuffers(int n, ref uint renderbuffer) { renderbuffer = (uint)NewName(); }
		public static void glDeleteRenderbuffers(int n, ref uint renderbuffer) { }
		public static void glBindRenderbuffer(int target, uint renderbuffer) { }
		public static void glRenderbufferStorage(int target, int internalformat, int width, int height) { }

		/// <summary>
		/// A fence is a fresh name wrapped in a pointer, not a real handle.
		/// </summary>
		public static IntPtr glFenceSync(int condition, int flags) { return new IntPtr(NewName()); }
		/// <summary>
		/// Every wait reports the fence as already signalled, so callers never block or time out,
		/// whatever the timeout.
		/// </summary>
		public static int glClientWaitSync(IntPtr sync, int flags, ulong timeout) { return GL_ALREADY_SIGNALED_APPLE; }
		public static void glDeleteSync(IntPtr sync) { }
	}
}

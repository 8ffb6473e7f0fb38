using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using QuameRio.OpenGL;
using Base;

namespace QuameRio
{
    /// <summary>
    /// Called once per frame with the frame's timestamp in seconds; returning false removes the
    /// call, returning true keeps it for the next frame.
    /// </summary>
    public delegate bool UpdateHandler(double timestamp);

    /// <summary>
    /// The GL device the engine draws on: it owns the GL objects the renderer shares (vertex
    /// buffers, textures, offscreen layers, shader programs), tracks what the context last
    /// received (State), and runs the calls posted to the render thread and the per-frame calls
    /// before each frame.
    /// </summary>
    public partial class DeviceTarget
    {
        public enum ShaderType
        {
            GL_FRAGMENT_SHADER = 0x8B30,
            GL_VERTEX_SHADER = 0x8B31,
        }

        /// <summary>
        /// A GL buffer mapped into memory: what is written at MappedPtr reaches the buffer once the
        /// range is flushed.
        /// </summary>
        public struct MappedBuffer
        {
            public uint BufferId;
            public IntPtr MappedPtr;
            public IntPtr MappedSize;
        }

        /// <summary>
        /// Vertexes a buffer holds. The element indexes of one draw are 16 bits wide, so one
        /// buffer never holds more than these.
        /// </summary>
        public const int VertexesPerBuffer = 65536;

        /// <summary>
        /// One GL vertex buffer, handed out in ranges. MappedBuffer is its mapped memory, or zero
        /// while it is unmapped for drawing.
        /// </summary>
        public unsafe class VertexBuffer
        {
            readonly DeviceTarget _target;
            public readonly uint Id;
            public IntPtr MappedBuffer;
            internal int Next;
            internal readonly Stack<(int, int)> Free = new Stack<(int, int)>();

            internal VertexBuffer(DeviceTarget target)
            {
                _target = target;
                Gl.glGenBuffers(1, out Id);
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, Id);
                Gl.glBufferData(Gl.GL_ARRAY_BUFFER, (IntPtr)(VertexesPerBuffer * sizeof(Vertex)), IntPtr.Zero, Gl.GL_DYNAMIC_DRAW);
                MapBuffer();
            }

            internal void MapBuffer()
            {
                if (MappedBuffer != IntPtr.Zero) return;
                var access = Gl.GL_MAP_WRITE_BIT | Gl.GL_MAP_FLUSH_EXPLICIT_BIT | Gl.GL_MAP_UNSYNCHRONIZED_BIT;
                if (_target.OpenGlCapabilities.HasARB_buffer_storage) access |= Gl.GL_MAP_PERSISTENT_BIT;
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, Id);
                MappedBuffer = Gl.glMapBufferRange(Gl.GL_ARRAY_BUFFER, IntPtr.Zero, (IntPtr)(VertexesPerBuffer * sizeof(Vertex)), access);
            }

            /// <summary>
            /// Unmaps the buffer so GL may draw from it; the next write maps it again.
            /// </summary>
            public void UnmapBuffer()
            {
                if (MappedBuffer == IntPtr.Zero) return;
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, Id);
                Gl.glUnmapBuffer(Gl.GL_ARRAY_BUFFER);
                MappedBuffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A range of one vertex buffer: ElementIndexRange is its first vertex and its length.
        /// VertexesUsed counts the vertexes written so far.
        /// </summary>
        public unsafe class VertexBufferAllocation
        {
            public readonly VertexBuffer VertexBuffer;
            public readonly (int, int) ElementIndexRange;
            public int VertexesUsed;

            public int ElementsUsed => VertexesUsed;

            internal VertexBufferAllocation(VertexBuffer buffer, int first, int count)
            {
                VertexBuffer = buffer;
                ElementIndexRange = (first, count);
            }

            public Vertex* GetMappedPointer()
            {
                VertexBuffer.MapBuffer();
                return (Vertex*)VertexBuffer.MappedBuffer + ElementIndexRange.Item1;
            }

            /// <summary>
            /// Makes what was written to this range visible to GL.
            /// </summary>
            public void Flush()
            {
                if (VertexBuffer.MappedBuffer == IntPtr.Zero) return;
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, VertexBuffer.Id);
                Gl.glFlushMappedBufferRange(Gl.GL_ARRAY_BUFFER, (IntPtr)(ElementIndexRange.Item1 * sizeof(Vertex)), (IntPtr)(ElementIndexRange.Item2 * sizeof(Vertex)));
            }
        }

        /// <summary>
        /// Creates the window the engine draws into and takes what its GL context offers: the
        /// capabilities, and the stock shaders compiled for them.
        /// </summary>
        public DeviceTarget(out Window window)
        {
            var glwindow = new OpenGlWindow();
            glwindow.Init();
            window = glwindow;
            OpenGlCapabilities = OpenGlCapabilities.GetCurrentCapabilities(glwindow.ColorSpaceAware, glwindow.DeepColor);
            GlShaderHelper.Compile(OpenGlCapabilities);
        }

        public OpenGlCapabilities OpenGlCapabilities { get; private set; }

        public readonly GlState State = new GlState();

        /// <summary>
        /// The timestamp, in seconds, of the frame being prepared.
        /// </summary>
        public double FrameTimestamp { get; private set; }

        /// <summary>
        /// Set once the window has shown a frame.
        /// </summary>
        public bool SwappedBufferOnce { get; internal set; }

        /// <summary>
        /// The framebuffer the window draws into when it is not the default one (0), and its size.
        /// </summary>
        public uint TargetFramebufferId { get; internal set; }
        public Size TargetFramebufferSize { get; internal set; }
        public bool TargetFramebufferCurrent { get; internal set; }

        /// <summary>
        /// The offscreen framebuffer frames are drawn into when there is no window to show them.
        /// </summary>
        public uint RenderFboId { get; private set; }
        public Size RenderFboSize { get; private set; }
        public bool HasOffscreenRenderTarget => RenderFboId != 0;

        /// <summary>
        /// Device pixels per engine unit, which offscreen layers are drawn at.
        /// </summary>
        public float LayerScaleFactor { get; set; } = 1f;

        readonly List<UpdateHandler> _framecalls = new List<UpdateHandler>();
        readonly Queue<ThreadStart> _posted = new Queue<ThreadStart>();
        readonly List<VertexBuffer> _vertexbuffers = new List<VertexBuffer>();

        /// <summary>
        /// Runs cb on the render thread before the next frame. Safe to call from any thread.
        /// </summary>
        public void Post(ThreadStart cb)
        {
            lock (_posted) _posted.Enqueue(cb);
        }

        public void RegisterFrameCall(UpdateHandler cb)
        {
            lock (_framecalls) _framecalls.Add(cb);
        }

        public void DeregisterFrameCall(UpdateHandler cb)
        {
            lock (_framecalls) _framecalls.Remove(cb);
        }

        /// <summary>
        /// Starts a frame at timestamp (seconds): runs what was posted, then every frame call,
        /// dropping the calls that return false. Returns whether anything ran, which keeps frames
        /// coming while animations are running.
        /// </summary>
        internal bool BeginFrame(double timestamp)
        {
            FrameTimestamp = timestamp;
            var ran = false;
            while (true)
            {
                ThreadStart cb;
                lock (_posted)
                {
                    if (_posted.Count == 0) break;
                    cb = _posted.Dequeue();
                }
                ran = true;
                try { cb(); }
                catch (Exception e) { Log.WriteError("[device] posted call failed: {0}", e); }
            }
            UpdateHandler[] calls;
            lock (_framecalls) calls = _framecalls.ToArray();
            foreach (var call in calls)
            {
                ran = true;
                bool keep;
                try { keep = call(timestamp); }
                catch (Exception e) { Log.WriteError("[device] frame call failed: {0}", e); keep = false; }
                if (!keep) DeregisterFrameCall(call);
            }
            return ran;
        }

        /// <summary>
        /// Hands out room for vertexCount vertexes, split over as many buffers as it takes.
        /// </summary>
        public VertexBufferAllocation[] AllocateVertexes(int vertexCount)
        {
            var result = new List<VertexBufferAllocation>();
            while (vertexCount > 0)
            {
                var want = Math.Min(vertexCount, VertexesPerBuffer);
                result.Add(Allocate(want));
                vertexCount -= want;
            }
            return result.ToArray();
        }

        VertexBufferAllocation Allocate(int count)
        {
            foreach (var vb in _vertexbuffers)
            {
                // A freed range of exactly this length is taken back first.
                foreach (var range in vb.Free)
                {
                    if (range.Item2 == count)
                    {
                        var kept = new Stack<(int, int)>();
                        while (vb.Free.Count > 0)
                        {
                            var r = vb.Free.Pop();
                            if (r == range) break;
                            kept.Push(r);
                        }
                        while (kept.Count > 0) vb.Free.Push(kept.Pop());
                        return new VertexBufferAllocation(vb, range.Item1, count);
                    }
                }
                if (VertexesPerBuffer - vb.Next >= count)
                {
                    var first = vb.Next;
                    vb.Next += count;
                    return new VertexBufferAllocation(vb, first, count);
                }
            }
            var nb = new VertexBuffer(this);
            _vertexbuffers.Add(nb);
            nb.Next = count;
            return new VertexBufferAllocation(nb, 0, count);
        }

        public void RecycleVertexAllocations(VertexBufferAllocation[] allocations)
        {
            foreach (var a in allocations)
            {
                a.VertexesUsed = 0;
                a.VertexBuffer.Free.Push(a.ElementIndexRange);
            }
        }

        public DeviceShaderProgram CompileShaderProgram(string name, string source)
        {
            return new OpenGlShaderProgram(this, name, source);
        }
    }
}

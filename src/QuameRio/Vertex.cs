using System.Runtime.InteropServices;

namespace QuameRio
{
    /// <summary>
    /// One vertex as the vertex shader reads it: position (inPosition), two sets of texture
    /// coordinates in 0..0xffff of the texture's extent (inTexCoord0, inTexCoord1) and a packed
    /// colour (inColor).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vertex
    {
        public float x;
        public float y;
        public float z;
        public ushort uTex0;
        public ushort vTex0;
        public ushort uTex1;
        public ushort vTex1;
        public uint c;
    }
}

using Color = System.Drawing.Color;
using QuameRio;

namespace Meltelio
{
	/// <summary>
	/// An image placed in a device texture: the texture, the UV rectangle it takes there (0..0xffff
	/// over the whole texture), its size in engine units, whether it has alpha and whether its
	/// pixels are premultiplied, and an optional tint. Atlas entries and single image files both
	/// come as icons.
	/// </summary>
	public class Icon
	{
		public Icon(DeviceTexture texture, ushort u1, ushort v1, ushort u2, ushort v2, SizeF size, bool hasalpha, bool premultiplied)
		{
			Texture = texture;
			U1 = u1;
			V1 = v1;
			U2 = u2;
			V2 = v2;
			Size = size;
			HasAlpha = hasalpha;
			Premultiplied = premultiplied;
		}

		public DeviceTexture Texture { get; }
		public ushort U1 { get; }
		public ushort V1 { get; }
		public ushort U2 { get; }
		public ushort V2 { get; }
		public SizeF Size { get; }
		public bool HasAlpha { get; }
		public bool Premultiplied { get; }
		public Color? Color { get; set; }
	}
}

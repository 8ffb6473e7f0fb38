using System.Drawing;
using System;
using Icon = Meltelio.Icon;

namespace QuameRio
{
    /// <summary>
    /// static methods associated with modifying RenNode objects.
    /// </summary>
    public static class RenNodeHelper
    {
        /// <summary>
        /// allocates 4 vertices and sets the properties of a default rectangle
        /// </summary>
        /// <param name="node">the RenNode to modify</param>
        /// <param name="color">vertex color</param>
        public unsafe static void NewRectangle(this RenNode node, Color color)
        {
            // Must come before GetVertexPointer, which the rectangle helpers write four entries
            // through.
            node.AllocateVertexes(4);
            var c = OGLColor.ToOGL(color, true);
            // Opacity rests on alpha alone; DrawKey.Opaque combines it with the texture and mask
            // flags.
            node.ColorOpaque = color.A == 255;

            Vertex* v = node.GetVertexPointer();
            v[0].c = c;
            v[1].c = c;
            v[2].c = c;
            v[3].c = c;
        }

        /// <summary>
        /// set the x, y, z, width, and height of a rectangle
        /// position-only: leaves vertex color and texcoords untouched.
        /// </summary>
        /// <param name="node">the RenNode to modify</param>
        /// <param name="x">upper left corner x position</param>
        /// <param name="y">upper left corner y position</param>
        /// <param name="z">z index (ordering)</param>
        /// <param name="w">width</param>
        /// <param name="h">height</param>
        public unsafe static void SetRectangle(this RenNode node, float x, float y, int z, float w, float h)
        {
            Vertex* v = node.GetVertexPointer();
            // Corners go top left, top right, bottom right, bottom left; x = 10, w = 5 gives x2 =
            // 15.
            float x2 = x + w, y2 = y + h;

            v[0].x = x;
            v[0].y = y;
            // The z index is stored as a float in each vertex and also kept on the node.
            v[0].z = z;

            v[1].x = x2;
            v[1].y = y;
            v[1].z = z;

            v[2].x = x2;
            v[2].y = y2;
            v[2].z = z;

            v[3].x = x;
            v[3].y = y2;
            v[3].z = z;

            node.Z = z;
            // Hit testing uses the untransformed rectangle given here.
            node.HitTestBounds = new RectangleF(x, y, w, h);
        }

        /// <summary>
        /// sets the texture coordinates of vertices in a rectangle. vertices are oriented counter clockwise from top left
        /// positions are typically assigned by a multiplier n where 0 <= n <= 0xffff. Use 0x10000 to address the complete opposite side of the image.
        /// </summary>
        public unsafe static void SetRectangleTexture(this RenNode node, ushort u1, ushort v1, ushort u2, ushort v2)
        {
            // Corners match SetRectangle: u1/v1 at top left, u2/v2 at bottom right.
            var v = node.GetVertexPointer();
            v[0].uTex0 = u1;
            v[0].vTex0 = v1;
            v[1].uTex0 = u2;
            v[1].vTex0 = v1;
            v[2].uTex0 = u2;
            v[2].vTex0 = v2;
            v[3].uTex0 = u1;
            v[3].vTex0 = v2;
        }

        /// <summary>
        /// sets the texture coordinates of vertices in a rectangle. vertices are oriented counter clockwise from top left
        /// positions are typically assigned as percentage where in the range of 0.0 <= n <= 1.0. Use 1.0 to address the complete opposite side of the image.
        /// </summary>
        public unsafe static void SetRectangleTextureF(RenNode node, float u1f, float v1f, float u2f, float v2f)
        {
            // 1.0 becomes 65535 and 0.5 becomes 32768 after rounding away from zero; values
            // outside 0 to 1 give an unchecked conversion.
            var u1 = (ushort)Math.Round(65535f * u1f, MidpointRounding.AwayFromZero);
            var v1 = (ushort)Math.Round(65535f * v1f, MidpointRounding.AwayFromZero);
            var u2 = (ushort)Math.Round(65535f * u2f, MidpointRounding.AwayFromZero);
            var v2 = (ushort)Math.Round(65535f * v2f, MidpointRounding.AwayFromZero);
            var v = node.GetVertexPointer();
            v[0].uTex0 = u1;
            v[0].vTex0 = v1;
            v[1].uTex0 = u2;
            v[1].vTex0 = v1;
            v[2].uTex0 = u2;
            v[2].vTex0 = v2;
            v[3].uTex0 = u1;
            v[3].vTex0 = v2;
        }

        /// <summary>
        /// sets the texture coordinates of vertices in a rectangle. vertices are oriented counter clockwise from top left
        /// positions are typically assigned by a multiplier n where 0 <= n <= 0xffff. Use 0x10000 to address the complete opposite side of the image.
        /// </summary>
        public unsafe static void SetRectangleMaskTexture(RenNode node, ushort u1, ushort v1, ushort u2, ushort v2)
        {
            var v = node.GetVertexPointer();
            // Same corner layout as SetRectangleTexture, but into the second texture coordinate
            // set.
            v[0].uTex1 = u1;
            v[0].vTex1 = v1;
            v[1].uTex1 = u2;
            v[1].vTex1 = v1;
            v[2].uTex1 = u2;
            v[2].vTex1 = v2;
            v[3].uTex1 = u1;
            v[3].vTex1 = v2;
        }

        /// <summary>
        /// sets the color of a rectangle
        /// </summary>
        /// <param name="node">the RenNode to modify</param>
        /// <param name="color">the color</param>
        public unsafe static void SetRectangleColor(RenNode node, Color color)
        {
            var c = OGLColor.ToOGL(color, true);
            node.ColorOpaque = color.A == 255;
            Vertex* v = node.GetVertexPointer();
            v[0].c = c;
            v[1].c = c;
            v[2].c = c;
            v[3].c = c;
        }

        /// <summary>
        /// sets the color of a rectangle with separate corner colors
        /// </summary>
        /// <param name="node">the RenNode to modify</param>
        /// <param name="ul">upper left color</param>
        /// <param name="ur">upper right color</param>
        /// <param name="ll">lower left color</param>
        /// <param name="lr">lower right color</param>
        public unsafe static void SetRectangleColors(RenNode node, Color ul, Color ur, Color ll, Color lr)
        {
            // Any corner below full alpha makes the whole rectangle non-opaque.
            node.ColorOpaque = ul.A == 255 && ur.A == 255 && ll.A == 255 && lr.A == 255;
            Vertex* v = node.GetVertexPointer();
            v[0].c = OGLColor.ToOGL(ul, true);
            v[1].c = OGLColor.ToOGL(ur, true);
            // Index 2 is the bottom right corner, so lr goes before ll here.
            v[2].c = OGLColor.ToOGL(lr, true);
            v[3].c = OGLColor.ToOGL(ll, true);
        }

        /// <summary>
        /// sets an icon into a node. 
        /// </summary>
        /// <param name="node">the node</param>
        /// <param name="img">the icon</param>
        /// <param name="coloroverride">overrides the color of the Icon object</param>
        public unsafe static void SetIcon(RenNode node, Icon img, Color? coloroverride = null)
        {
            node.Texture = img.Texture.Id;
            // A texture without alpha counts as opaque even when its content flag says otherwise.
            node.TextureOpaque = img.Texture.ContentIsOpaque || !img.HasAlpha;
            node.Premultiplied = img.Premultiplied;
            // Allocating after the texture fields means the colour and texcoord writes below hit
            // freshly allocated vertices.
            node.AllocateVertexes(4);
            var v = node.GetVertexPointer();

            // The override wins over the icon's own colour; with neither, vertices get opaque
            // white, and ColorOpaque is left as it was.
            if (coloroverride != null) SetRectangleColor(node, (Color)coloroverride);
            else if (img.Color != null) SetRectangleColor(node, (Color)img.Color);
            else v[0].c = v[1].c = v[2].c = v[3].c = 0xFFFFFFFF;

            v[0].uTex0 = img.U1;
            v[0].vTex0 = img.V1;
            v[1].uTex0 = img.U2;
            v[1].vTex0 = img.V1;
            v[2].uTex0 = img.U2;
            v[2].vTex0 = img.V2;
            v[3].uTex0 = img.U1;
            v[3].vTex0 = img.V2;
        }

        /// <summary>
        /// publishes a device texture and its content flags to the node.
        /// A null texture leaves Texture 0, opaque and not premultiplied.
        /// </summary>
        public static void SetTexture(this RenNode node, DeviceTexture texture)
        {
            if (texture != null) {
                node.Texture = texture.Id;
                node.TextureOpaque = texture.ContentIsOpaque;
                node.Premultiplied = texture.ContentIsPremultiplied;
            } else {
                node.Texture = 0;
                node.TextureOpaque = true;
                node.Premultiplied = false;
            }
        }

        public static void SetMaskTexture(RenNode node, DeviceTexture maskTexture)
        {
            // A missing mask is stored as id 0 and treated as opaque, so it never makes a draw
            // translucent.
            node.MaskTexture = (uint)(maskTexture != null ? maskTexture.Id : 0);
            node.MaskTextureOpaque = maskTexture != null ? maskTexture.ContentIsOpaque : true;
        }
    }
}

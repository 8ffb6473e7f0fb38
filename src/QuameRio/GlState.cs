using System;

namespace QuameRio
{
    /// <summary>
    /// What the GL context last received: the bound program, the uniforms sent to it and the
    /// texture bound on unit 0. A shader compares its values with these and sends only what
    /// differs; whoever binds through GL directly records it here.
    /// </summary>
    public class GlState
    {
        public int Shader;

        public GlMatrix ModelView;
        public GlMatrix Projection;
        public float Opacity;
        public float Brightness;
        public bool ShaderPremultiplied;

        public RectangleF ClipRect;
        public float ClipRadius;
        public GlMatrix ClipMatrix;

        public float Value;
        public float Saturation;
        public float Hue;
        public float Luma;

        public uint GradientMapColor1, GradientMapColor2, GradientMapColor3;
        public float GradientMapColor2Pos;

        public int ActiveTextureUnit;
        public uint Texture0;

        /// <summary>
        /// Selects the texture unit later binds go to, unless it is already the active one.
        /// </summary>
        public void ActivateTextureUnit(int unit)
        {
            if (ActiveTextureUnit == unit) return;
            ActiveTextureUnit = unit;
            OpenGL.Gl.glActiveTexture(unit);
        }
    }
}

/*
 * Renders a data source as a texture one pixel high, with one byte per item, drawn through a
 * shader program supplied as a string. _Update applies the "data" and "shader" properties: a new
 * data source is subscribed and uploaded, and a changed shader string is recompiled. Each upload
 * either rewrites the current texture in place or awaits a new one and hands it to
 * DataTextureLoaded, which also sets the texture's size as uniforms. The compiled shader holds the
 * same uniform dictionary object, so values stored later by set_uniform reach it without
 * recompiling. OnLayout draws the render node only while a texture exists.
 */
using System;
using System.Collections.Generic;

using Zendazo;
using QuameRio;

using Base;
using Caltevia;

// DataShaderWidget

namespace QuameRio
{
    [ZendazoObject("datashader")]
    public class DataShaderWidget : Widget
    {
        #region Fields

        RenNode _renNode = null;

        IDataSource _data = null;
        DataSourceZendazoProperty _dataProp;
        DeviceTexture _dataTexture = null;
        DeviceShaderProgram _dataShader = null;
        Dictionary<string, object> _uniformDict = null;

        StringZendazoProperty _shaderProp;

        #endregion

        #region Constructor and destructor

        [ZendazoConstructor]
        public
        DataShaderWidget(Engine engine, LoadContext loadcontext)
            : base(engine, loadcontext, "datashader")
        {
            EnsureSelfNode();
            // The render node is attached once here, and OnLayout later removes it or adds it
            // again depending on whether a texture exists.
            _renNode = new RenNode(this);
            Nodes.Self.Add(_renNode);
            _uniformDict = new Dictionary<string, object>();
        }

        protected override void
        _Dispose()
        {
            base._Dispose();
            // Passes the current source and its change handler to ReleaseData before the
            // properties and device resources are disposed.
            ReleaseData(ref _data, evc_datachanged);

            _dataProp.Dispose();
            _shaderProp.Dispose();

            _dataTexture?.Dispose();
            _dataShader?.Dispose();
        }

        [ZendazoProperty("data")]
        public object _dataeq { set { _dataProp.Set(this, value); } }
        public IDataSource property_data { get { return _data; } }

        void evc_datachanged(IDataSource dataSource)
        {
            Log.WriteDebug($"dataSource changed: {dataSource}");
            UpdateDataTexture();
        }

        [ZendazoProperty("shader", Type = typeof(string))]
        public object __shaderProp { set { _shaderProp.Set(this, value); } }

        public string property_shader { get { return _shaderProp.Value; }
                                        set { _shaderProp.Set(this, value); } }

        public void
        method_set_uniform(string name, object value)
        {
            // Doubles are narrowed to float and floats are stored as they are. A colour string
            // becomes four floats: linear red, green and blue, then alpha divided by 255, so an
            // alpha of 255 gives 1.0. Any other type is logged and not stored, but the node is
            // still marked dirty.
            switch (value) {
            case double dval: _uniformDict[name] = (float)dval; break;
            case float fval: _uniformDict[name] = fval; break;
            case string colorstr: {
                var color = LoadContext.ParseColor(colorstr, true);
                _uniformDict[name] =
                    new float[] { OGLColor.GetLinearRf(color),
                                  OGLColor.GetLinearGf(color),
                                  OGLColor.GetLinearBf(color),
                                  (float)color.A/255f };
            }
            break;
            default:
                Log.WriteError($"Unhandled value type in set_uniform: {name}, {value?.GetType()}: {value}");
                break;
            }
            _renNode.MarkDirty();
        }

        #endregion

        #region Methods

        protected override void
        _Update()
        {
            base._Update();

            // The old source is unsubscribed before it is replaced, so its changes stop triggering
            // uploads; only a non-null new source is subscribed and uploaded.
            if (_dataProp.IfDirtyDoClean()) {
                if (_data != null) _data.Changed -= evc_datachanged;
                _data = _dataProp.Value;
                if (_data != null) {
                    _data.Changed += evc_datachanged;
                    UpdateDataTexture();
                }
            }

            if (_shaderProp.IfDirtyDoClean()) {
                UpdateShader();
            }
        }

        void
        DataTextureLoaded(DeviceTexture texture)
        {
            // An old texture that differs from the new one is disposed; passing in the same
            // texture again keeps it.
            if (_dataTexture != null && _dataTexture.CompareTo(texture) != 0) {
                _dataTexture.Dispose();
            }
            _dataTexture = texture;
            _renNode.SetTexture(texture);
            _renNode.TextureOpaque = false;
            if (texture != null) {
                // The content UV extents are integers divided by 65535, so a full extent of 65535
                // reaches the shader as 1.0.
                _uniformDict["data_width"] = (float)texture.ContentUvWidth /
                                             65535f;
                _uniformDict["data_height"] = (float)texture.ContentUvHeight /
                                              65535f;
                Log.WriteTrace($"{Name} texture loaded: {texture.Id}");
            }
            RequestLayout();
        }

        static byte[]
        GetBytesFromDataSource(IDataSource dataSource)
        {
            int len = dataSource.Count;
            var bytes = new byte[len];
            for (int i = 0; i < len; i++) {
                // Convert.ToByte rounds numeric items and throws OverflowException for values
                // outside 0 to 255.
                bytes[i] = Convert.ToByte(dataSource[i]);
            }
            return bytes;
        }

        async void
        UpdateDataTexture()
        {
            // For example, 256 items give a 256 by 1 RAW_R8 texture. A later update with 256 items
            // rewrites that row in place, while one with 300 items awaits a new texture. Null or
            // empty data clears the texture, and the layout that follows then detaches the node.
            if(_data?.Count > 0) {
                var bytes = GetBytesFromDataSource(_data);
                if (_dataTexture != null && _dataTexture.Width == bytes.Length) {
                    unsafe { fixed (byte *ptr = bytes) {
                        _dataTexture.Update(0, 0, bytes.Length, 1, (IntPtr)ptr, 1, 1, false);
                        _renNode.MarkDirty();
                    }}
                } else {
                var texture = await Engine.DeviceTarget.LoadImageIntoTexture(bytes, bytes.Length, 1, format: TextureDataEncoding.RAW_R8);
                        DataTextureLoaded(texture);
                }
            } else {
                Log.WriteDebug($"Data shader widget {Name} null/empty data");
                DataTextureLoaded(null);
            }
        }

        void
        UpdateShader()
        {
            var shaderstr = _shaderProp.Value;
            // A null result still disposes and replaces the previous program, leaving the node
            // with no custom shader; a non-null result gets the shared uniform dictionary.
            var shader = Engine.DeviceTarget.CompileShaderProgram(Name, shaderstr);
            if (shader != null) shader.UniformDict = _uniformDict;
            _dataShader?.Dispose();
            _renNode.CustomShader = _dataShader = shader;
            _renNode.MarkDirty();
        }

        #endregion

        #region Overrides

        protected override void
        OnMeasure(Mezz mw, Mezz mh, RectangleF clip)
        {
            var eng = Engine;
            var pad = GetPadding();
            // The widget has no content size of its own: its natural size is only its padding, and
            // the final size comes from resolving that against the measure specs.
            float w = pad.TotalWidth, h = pad.TotalHeight;
            SetMeasureSize(Mezz.Resolve(w, mw, eng), Mezz.Resolve(h, mh, eng));
        }

        protected override void
        OnLayout(float x, float y, int z, float w, float h,
                 float scrolledx, float scrolledy,
                 float clipx, float clipy, float clipw, float cliph)
        {
            base.OnLayout(x, y, z, w, h, scrolledx, scrolledy,
                          clipx, clipy, clipw, cliph);
            // The textured rectangle fills the whole layout box, with UVs covering only the
            // texture's content area; with no texture the node is detached, so nothing is drawn.
            _renNode.NewRectangle(ColorCache.White);
            if (_dataTexture != null) {
                _renNode.SetRectangle(x, y, z, w, h);
                _renNode.SetRectangleTexture(0, 0, _dataTexture.ContentUvWidth,
                                             _dataTexture.ContentUvHeight);
                _renNode.MarkDirtyGeometry();
                Nodes.Self.Add(_renNode);
            } else {
                if (_renNode.Parent == Nodes.Self) Nodes.Self.Remove(_renNode);
            }
        }

        #endregion
    }
}

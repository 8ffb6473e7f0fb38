/*
 * Shows an image that the engine's DynamicImageLoader fetches asynchronously, and tracks a load
 * state of Loading, Loaded, Failed or None, with an optional placeholder drawable for each state
 * other than Loaded. Property setters only store values into Zendazo properties. _Update handles
 * the dirty ones: it pushes colour adjustments into the render node _op, and when the image spec
 * changes it releases the old image, can blur the source on a worker thread, and then starts a
 * load whose callback sets the new state. ImageStateChanged reacts to state changes and runs the
 * image_action script. OnMeasure and OnLayout size and place either the image or the placeholder.
 * The counters _loadseq and _blurseq make late asynchronous results be thrown away.
 */
using System.Drawing;
#nullable enable
using System;
using Zendazo;
using Base;
using Meltelio;
using System.Linq;
using System.Collections.Generic;
using Caltevia;

#pragma warning disable CS0169 // field not used

namespace QuameRio
{
	/// <summary>
	/// Registers the widget under the name dynamicimage and names OnLoaded as its load hook, which
	/// rejects widgets that mix HSV and gradient map properties.
	/// </summary>
	[ZendazoObject("dynamicimage", OnLoaded = "OnLoaded")]
	public class DynamicImageWidget : Widget
	{
		/// <summary>
		/// None means no image spec is set; Loading is the initial value given in the constructor.
		/// </summary>
		public enum LoadState { Loading, Loaded, Failed, None }
		/// <summary>
		/// Render node that draws the loaded texture and carries the HSV, gradient map and opacity
		/// settings. OnLayout attaches it to Nodes.Self only in the Loaded state and detaches it
		/// otherwise.
		/// </summary>
		private RenNode _op;
		private ImageScaleMode _scalemode;
		/// <summary>
		/// The spec being shown or loaded. Blur work compares against it to detect that the image
		/// changed while it ran.
		/// </summary>
		private ImageSpec _currentImageSpec;
		/// <summary>
		/// Set once by _Dispose; async callbacks check it so they stop touching a disposed widget.
		/// </summary>
		private bool _disposed;
		private NoEquationZendazoProperty<LoadState> _imageStateProp;
		/// <summary>
		/// Holds the loaded image. Whenever it is replaced, and on dispose, the old image goes back
		/// through DynamicImageLoader.ReleaseImmediate.
		/// </summary>
		private ReferenceObjectZendazoProperty<DynamicImage> _dynImageProp;
		private IntZendazoProperty _scaleprop;
		private PaddingZendazoProperty _customcropproperty;
		private StringZendazoProperty _fillalignmentproperty;

		[ZendazoConstructor]
		public DynamicImageWidget(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "dynamicimage")
		{
			// Layout adds _op and the placeholder nodes under Nodes.Self, so the self node has to
			// exist.
			EnsureSelfNode();
			_op = new RenNode(this);
			// Default tint for the image rectangle, kept until the color property parses to
			// another value.
			_color = ColorCache.White;
			// Starting as Loading makes the widget measure and lay out as loading before the first
			// _Update runs.
			_imageStateProp = new NoEquationZendazoProperty<LoadState>(LoadState.Loading);
			_imageProp = new ValueObjectZendazoProperty<ImageSpec>();
			_disposed = false;
		}

		/// <summary>
		/// Required integer; _Update casts it to ImageScaleMode and raises an exception naming the
		/// widget if the conversion fails.
		/// </summary>
		[ZendazoProperty("scalemode", Required = true, Type = typeof(int))]
		public object _ScaleMode { set { _scaleprop.Set(this, value); } }
		[ZendazoProperty("customcrop", Type=typeof(Padding))]
		public object __customcropprop { set { _customcropproperty.Set(this, value); } }
		[ZendazoProperty("fillalignment", Type=typeof(string))]
		public object __fillalignmentprop { set { _fillalignmentproperty.Set(this, value); } }
		private ValueObjectZendazoProperty<ImageSpec> _imageProp;
		/// <summary>
		/// Required; a new value that is not equal under ImageSpec.Equals to the current spec
		/// starts a new load cycle in _Update.
		/// </summary>
		[ZendazoProperty("image", Required=true, Type=typeof(ImageSpec))]
		public object _Image { set { _imageProp.Set(this, value); } }
		public object property_image { get { return _imageProp.Value; } }

		/// <summary>
		/// Parsed from the mask property. Layout accepts only a BaseImageDrawable or null and
		/// throws for any other drawable type.
		/// </summary>
		private Drawable? _maskDrawable;
		private StringZendazoProperty _maskProp;
		[ZendazoProperty("mask", Type=typeof(string))]
		public object Mask { set { _maskProp.Set(this, value); } }
		/// <summary>
		/// Optional cap that OnMeasure applies to the loaded image's natural size.
		/// </summary>
		private NullSizeZendazoProperty _maxsizeprop;
		[ZendazoProperty("imagemaxsize", Type=typeof(NullSize))]
		public object _MaxSize { set { _maxsizeprop.Set(this, value); } }

        //////////////////////////
        // image_process sequencing/cancel
        private int _blurseq = 0;


        /// <summary>
        /// Script run on state notifications with an imageactioneventargs bound to the name args.
        /// </summary>
        [ZendazoProperty("image_action")]
		public IAction? ImageAction { get; set; }


		// HSV
		private DoubleZendazoProperty _valprop;
		/// <summary>
		/// Hue, saturation, value and luma are copied as floats into _op by _Update. OnLoaded
		/// rejects setting hue, saturation or value together with any gradient map property.
		/// </summary>
		[ZendazoProperty("value", Type=typeof(double))]
		public object __valprop { set { _valprop.Set(this, value); } }
		private DoubleZendazoProperty _satprop;
		[ZendazoProperty("saturation", Type=typeof(double))]
		public object __satprop { set { _satprop.Set(this, value); } }
		private DoubleZendazoProperty _hueprop;
		[ZendazoProperty("hue", Type=typeof(double))]
		public object __hueprop { set { _hueprop.Set(this, value); } }
		private DoubleZendazoProperty _lumaprop;
		[ZendazoProperty("luma", Type=typeof(double))]
		public object __lumaprop { set { _lumaprop.Set(this, value); } }

		// Gradient Map
		private BoolZendazoProperty _gradientmapenabledprop;
		/// <summary>
		/// When this flag changes, _Update fills in fallback values for any gradient map colour or
		/// position that was not set.
		/// </summary>
		[ZendazoProperty("gradientmap", Type=typeof(bool))]
		public object __gradientmapenabledprop { set { _gradientmapenabledprop.Set(this, value); } }
		private DoubleZendazoProperty _gradientmapcolor2posprop;
		/// <summary>
		/// Position of the second gradient map colour; it falls back to 1.0 when the map is toggled
		/// without it.
		/// </summary>
		[ZendazoProperty("gm_mid", Type=typeof(double))]
		public object __gradientmapcolor2posprop { set { _gradientmapcolor2posprop.Set(this, value); } }
		private StringZendazoProperty _gradientmapcolor1prop;
		private StringZendazoProperty _gradientmapcolor2prop;
		private StringZendazoProperty _gradientmapcolor3prop;
		[ZendazoProperty("gm_c1", Type=typeof(string))]
		public object __gradientmapcolor1prop { set { _gradientmapcolor1prop.Set(this, value); } }
		[ZendazoProperty("gm_c2", Type=typeof(string))]
		public object __gradientmapcolor2prop { set { _gradientmapcolor2prop.Set(this, value); } }
		[ZendazoProperty("gm_c3", Type=typeof(string))]
		public object __gradientmapcolor3prop { set { _gradientmapcolor3prop.Set(this, value); } }

		/// <summary>
		/// When set and non-empty, the source spec is blurred before loading. ImageBlur.TryParse
		/// turns the string into a radius and a pass count.
		/// </summary>
		private StringZendazoProperty _blurprop;
		[ZendazoProperty("blur", Type=typeof(string))]
		public object __blurprop { set { _blurprop.Set(this, value); } }

		/// <summary>
		/// Last colour string parsed, kept so an unchanged value is not parsed again.
		/// </summary>
		private string? _colorname;
		private Color _color;
		private StringZendazoProperty _colorprop;
		[ZendazoProperty("color", Type=typeof(string))]
		public object __colorprop { set { _colorprop.Set(this, value); } }
		/// <summary>
		/// Overlay drawable, shown above the image at z + 1 only in the Loaded state.
		/// </summary>
		private Drawable? _overlayimgspec;
		private string? _overlayimgname;
		private DrawNode? _overlayimg;
		private StringZendazoProperty _overlayprop;
		[ZendazoProperty("imageoverlay", Type=typeof(string))]
		public object _OverlayImage{set{_overlayprop.Set(this, value);}}
		/// <summary>
		/// Placeholder shown while Loading. The name comes from the loadingimage property or, when
		/// that is unset, from the style; it is parsed again only when the name changes.
		/// </summary>
		private Drawable? _loadingimgspec;
		private string? _loadingimgname;
		private DrawNode? _loadingimg;
		private StringZendazoProperty _loadimageprop;
		[ZendazoProperty("loadingimage", Type=typeof(string))]
		public object _LoadingImage{set{_loadimageprop.Set(this, value);}}
		/// <summary>
		/// Placeholder shown in the Failed state, chosen the same way as the loading placeholder.
		/// </summary>
		private Drawable? _failedimgspec;
		private string? _failedimgname;
		private DrawNode? _failedimg;
		private StringZendazoProperty _failimageprop;
		[ZendazoProperty("failedimage", Type=typeof(string))]
		public object _FailedImage{set{_failimageprop.Set(this, value);}}
		/// <summary>
		/// Placeholder shown when no image spec is set, chosen the same way as the loading
		/// placeholder.
		/// </summary>
		private Drawable? _noneimgspec;
		private string? _noneimgname;
		private DrawNode? _noneimg;
		private StringZendazoProperty _noneimageprop;
		[ZendazoProperty("noneimage", Type=typeof(string))]
		public object _NoneImage{set{_noneimageprop.Set(this, value);}}

		public LoadState property_loadstate { get { return _imageStateProp.Value; } }

		//////////////////////////
		// request sequence and pending request tracking (using main-thread UI object)
		// main-thread counter to discard stale load results
		private int _loadseq = 0;
		/// <summary>
		/// Handle from LoadImmediate. It is cancelled before each new load and on dispose.
		/// </summary>
		private object? _pending_load = null; // opaque object returned by DynamicImageLoader

		// DynamicImageLoader manages entire lifetime of DynamicImage object.
		// manage the lifetime of ImageSpec objects.
		// these are temporary and we release them when the image state changes.
		public void OnLoaded()
		{
			// True if any gradient map property was given explicitly.
			bool gmsetprops = _gradientmapcolor1prop.IsSet ||
				_gradientmapcolor2prop.IsSet ||
				_gradientmapcolor3prop.IsSet ||
				_gradientmapcolor2posprop.IsSet ||
				_gradientmapenabledprop.IsSet;
			bool hsvsetprops = _hueprop.IsSet ||
				_satprop.IsSet ||
				_valprop.IsSet;

			// The two colour pipelines exclude each other, so setting both is an error at load
			// time.
			if(hsvsetprops && gmsetprops)
			{
				throw new Exception(string.Format("dynamicimage '{0}' has both HSV and GradientMap properties set. You can only have one set.", Name));
			}
		}

		protected override void _Dispose()
		{
			// Returns early on a repeat call, so release and dispose happen only once.
			if(_disposed) return; _disposed = true;
			// Cancel/release any pending loader state if still tracked
			if(_pending_load != null)
			{
				// Cancelling the pending load stops its callback from delivering into this widget.
				_engine.DynamicImageLoader.CancelLoadImmediate(_pending_load);
				_pending_load = null;
			}
			// The held image is returned to the loader before the properties are disposed.
			if(_dynImageProp.Value != null) { _engine.DynamicImageLoader.ReleaseImmediate(_dynImageProp.Value); }
			_imageStateProp.Dispose();
			_dynImageProp.Dispose();
			_scaleprop.Dispose();
			_customcropproperty.Dispose();
			_fillalignmentproperty.Dispose();
			_imageProp.Dispose();
			_maskProp.Dispose();
			_maxsizeprop.Dispose();
			_valprop.Dispose();
			_satprop.Dispose();
			_hueprop.Dispose();
			_lumaprop.Dispose();
			_gradientmapenabledprop.Dispose();
			_gradientmapcolor2posprop.Dispose();
			_gradientmapcolor1prop.Dispose();
			_gradientmapcolor2prop.Dispose();
			_gradientmapcolor3prop.Dispose();
			_overlayprop.Dispose();
			_loadimageprop.Dispose();
			_failimageprop.Dispose();
			_noneimageprop.Dispose();
			_blurprop.Dispose();
			_colorprop.Dispose();
			// The base class is disposed last, after all of this widget's own resources.
			base._Dispose();
		}

		public DynamicImage? property_dynamic_image { get { return _dynImageProp.Value; } }
		
    	/// <summary>
    	/// Calls cb with a blurred copy of input, or with null when input is null, the blur string
    	/// fails to parse, or no bitmap is decoded. A null makes the caller load the original spec.
    	/// When the request has gone stale, cb is never called. A cache hit calls cb synchronously;
    	/// otherwise the work runs on the thread pool.
    	/// </summary>
    	private void _CreateBlurImageSpec(ImageSpec input, string boxblurradius, Action<ImageSpec?> cb)
        {
            if(input == null) { cb(null); return; }
            if(!ImageBlur.TryParse(boxblurradius, out int blurradius, out int blurcount))
            {
                Log.WriteWarning("Failed to parse box blur radius: " + boxblurradius); cb(null); return;
            }

            // Cache lookup first (main thread)
            ImageSpec cached;
            // A cache hit returns at once, so the caller's continuation runs inside the current
            // _Update.
            if(BlurredImageCache.Instance != null && BlurredImageCache.Instance.TryGet(input, blurradius, blurcount, out cached))
            {
                cb(cached); return;
            }

            // Each request takes a new number, wrapping unchecked at int.MaxValue. Any earlier
            // request then fails its _blurseq check and is dropped.
            int myseq = unchecked(_blurseq + 1);
            _blurseq = myseq;
            // Captured spec: if the image property changes to a spec that is not equal, every
            // later check treats this request as stale.
            var expectedImageSpec = _currentImageSpec;
            // The calling thread's SynchronizationContext is captured so cb is posted back to it.
            // If there is none, cb runs on the worker thread.
            var uiContext = System.Threading.SynchronizationContext.Current;

            // Caches the result and hands it to the UI thread, unless the request went stale
            void Deliver(ImageSpec? spec, bool put)
            {
                // When put is true, the result, which may be null, is stored in BlurredImageCache
                // under input, radius and count before delivery.
                if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec)) { return; }
                if(put) { BlurredImageCache.Instance.Put(input, blurradius, blurcount, spec); }
                if(uiContext != null)
                {
                    uiContext.Post(__ =>
                    {
                        // Checked again on the UI thread, because the widget may change between
                        // Post and the run.
                        if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec)) { return; }
                        cb(spec);
                    }, null);
                    return;
                }
                cb(spec);
            }

            // Heavy work on background thread
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                // If already stale, Deliver(null, false) returns at its own check, so cb is not
                // called.
                if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec)) { Deliver(null, false); return; }
                Meltelio.Bitmap? bmp = null;
                try
                {
                    // The loader hands over a pointer and length to the encoded data; the bitmap
                    // is decoded from those bytes into bmp.
                    input.GetImageData((dataPtr, dataLength) =>
                    {
                        if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec)) { return; }
                        // A null pointer or a non-positive length leaves bmp null. That path later
                        // delivers null, and the original spec is loaded.
                        if(dataPtr == IntPtr.Zero || dataLength <= 0) { return; }
                        unsafe
                        {
                            bmp = Meltelio.Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength, 512, 512);
                        }
                    }, null);

                    // The staleness check repeats after each costly step so abandoned work stops
                    // early and frees its bitmap.
                    if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec))
                    {
                        // Clean up and exit
                        if(bmp != null) { try { bmp.Dispose(); } catch {} }
                        Deliver(null, false);
                        return;
                    }
                    if(bmp == null) { Deliver(null, true); return; }

                    // prep and cache
                    ImageBlurSteps.Prepare(bmp);
                    if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec))
                    {
                        if(bmp != null) { try { bmp.Dispose(); } catch {} }
                        Deliver(null, false);
                        return;
                    }

                    // The three steps run in order on the same bitmap: Prepare, then Blur with the
                    // parsed radius and count, then ForUpload.
                    Log.WriteTrace($"[blur] COMPUTING blur for key={BlurredImageCache.Instance.MakeKey(input, blurradius, blurcount)}, radius={blurradius}, count={blurcount}");
                    ImageBlurSteps.Blur(bmp, blurradius, blurcount);
                    ImageBlurSteps.ForUpload(bmp);
                }
                catch(Exception ex)
                {
                    // The exception is only logged. The code below still runs with bmp as it
                    // stands, and a null bmp delivers null.
                    Log.WriteWarning("image_process({0}, {1}) resulted in {2}", input, boxblurradius, ex.ToString());
                }
                // A stale result is dropped without calling Deliver, after its bitmap is disposed.
                if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec))
                {
                    if(bmp != null) { try { bmp.Dispose(); } catch {} }
                    return;
                }

                // Convert to ImageSpec
                if(bmp == null) { Deliver(null, true); return; }
                // The blurred spec keeps the input's original size and features, so sizing and
                // face-based cropping still see the source image's values.
                var spec = new BitmapImageSpec(bmp)
                {
                    OriginalWidth = input.OriginalWidth,
                    OriginalHeight = input.OriginalHeight,
                    OriginalFeatures = input.OriginalFeatures
                };
                // The spec holds its own copy of the pixels
                bmp.Dispose();

                if(_blurseq != myseq || _disposed || !ImageSpec.Equals(expectedImageSpec, _currentImageSpec)) { return; }

                // Notify UI
                Deliver(spec, true);
            });
        }

		/// <summary>
		/// Each property is read through IfDirtyDoClean, so a change is handled once per update.
		/// The order counts: gradient map defaults are written before the explicit colours, so
		/// explicit colours win when both change together.
		/// </summary>
		protected override void _Update()
		{
			base._Update();
			if(_scaleprop.IfDirtyDoClean())
			{
				try {
					// The int value goes through uint before becoming the enum; a failed
					// conversion is raised again with the widget name.
					_scalemode = (ImageScaleMode)((uint)_scaleprop.Value);
				} catch {
					throw new Exception(string.Format("Failed to convert '{0}' to ImageScaleMode on widget {1}", _scaleprop.Value, Name));
				}
				// Scale mode changes the texture coordinates computed in OnLayout, so a new layout
				// is needed.
				RequestLayout();
			}
			if(_satprop.IfDirtyDoClean())
			{
				_op.Saturation = (float)_satprop.Value;
				RequestLayout();
			}
			if(_valprop.IfDirtyDoClean())
			{
				_op.Value = (float)_valprop.Value;
				RequestLayout();
			}
			if(_hueprop.IfDirtyDoClean())
			{
				_op.Hue = (float)_hueprop.Value;
				RequestLayout();
			}
			if(_lumaprop.IfDirtyDoClean())
			{
				_op.Luma = (float)_lumaprop.Value;
				RequestLayout();
			}
			if(_gradientmapenabledprop.IfDirtyDoClean())
			{
				// Tri.Yes or Tri.No follows the bool value.
				if(_gradientmapenabledprop.Value) { _op.GradientMap = Tri.Yes; }
				else { _op.GradientMap = Tri.No; }
				// Fallbacks are written only for values left unset; a set value is written by its
				// own block below.
				if(!_gradientmapcolor2posprop.IsSet)
				{
					_op.GradientMapColor2Pos = 1.0f;
				}
				if(!_gradientmapcolor1prop.IsSet)
				{
					// Fallbacks are written straight in the packed form that ToOGLShader produces
					// for explicit colours.
					_op.GradientMapColor1 = 0xff000000;
				}
				if(!_gradientmapcolor2prop.IsSet)
				{
					_op.GradientMapColor2 = 0xffffffff;
				}
				if(!_gradientmapcolor3prop.IsSet)
				{
					_op.GradientMapColor3 = 0xffffffff;
				}
				RequestLayout();
			}
			if(_colorprop.IfDirtyDoClean())
			{
				string color = _colorprop.Value;
				// A new colour is parsed into _color, which takes effect the next time OnLayout
				// runs.
				if(color != _colorname)
				{
					_colorname = color;
					_color = _loadcontext.ParseColor(_colorname, true);
				}
			}
			if(_gradientmapcolor1prop.IfDirtyDoClean())
			{
				// The colour string is parsed through the load context and then packed for the
				// shader.
				_op.GradientMapColor1 = OGLColor.ToOGLShader(_loadcontext.ParseColor(_gradientmapcolor1prop.Value, true), false);
				RequestLayout();
			}
			if(_gradientmapcolor2prop.IfDirtyDoClean())
			{
				_op.GradientMapColor2 = OGLColor.ToOGLShader(_loadcontext.ParseColor(_gradientmapcolor2prop.Value, true), false);
				RequestLayout();
			}
			if(_gradientmapcolor3prop.IfDirtyDoClean())
			{
				_op.GradientMapColor3 = OGLColor.ToOGLShader(_loadcontext.ParseColor(_gradientmapcolor3prop.Value, true), false);
				RequestLayout();
			}
			if(_gradientmapcolor2posprop.IfDirtyDoClean())
			{
				_op.GradientMapColor2Pos = (float)_gradientmapcolor2posprop.Value;
				RequestLayout();
			}
			// Custom crop and fill alignment are read only during layout, so a change just
			// requests one.
			if(_customcropproperty.IfDirtyDoClean())
			{
				RequestLayout();
			}
			if(_fillalignmentproperty.IfDirtyDoClean())
			{
				RequestLayout();
			}
			if(_maskProp.IfDirtyDoClean())
			{
				// The mask is parsed again on every change; OnLayout checks its type.
				_maskDrawable = Drawable.Parse(_loadcontext, _maskProp.Value);
				RequestLayout();
			}
			if(_overlayprop.IfDirtyDoClean())
			{
				string name = _overlayprop.Value;
				// The overlay is rebuilt only when the name differs. CreateHelper receives the
				// previous node along with the new drawable.
				if(name != _overlayimgname)
				{
					_overlayimgname = name;
					_overlayimgspec = Drawable.Parse(_loadcontext, _overlayimgname);
					_overlayimg = DrawNode.CreateHelper(this, _overlayimgspec, this.State, _overlayimg, Nodes.Self);
					RequestLayout();
				}
			}
			if(_imageProp.IfDirtyDoClean())
			{
				// A null value always enters this block, even when the current spec is already
				// null, so clearing the image re-runs the None transition.
				if(!ImageSpec.Equals(_imageProp.Value, _currentImageSpec) || _imageProp.Value == null)
				{
					// A new image is eminent.
					_currentImageSpec = _imageProp.Value;
					// The script sees Loading first, before None or the eventual Loaded or Failed.
					_imageStateProp.Set(this, LoadState.Loading);
					RunImageAction(_imageStateProp.Value.ToString(), null);
					// The previous image is released and cleared before any new load starts.
					_engine.DynamicImageLoader.ReleaseImmediate(_dynImageProp.Value);
					this._dynImageProp.Set(this, null);
					// With no spec there is nothing to load, and the state moves straight to None.
					if(_currentImageSpec == null)
					{
						_imageStateProp.Set(this, LoadState.None);
						RunImageAction(_imageStateProp.Value.ToString(), null);
					}
					else
					{
						ImageSpec originalSpec = _imageProp.Value;
						// Inline continuation: choose final spec and dispatch async load
						Action<ImageSpec?> proceed = processedSpec =>
						{
							// A null processedSpec falls back to the unblurred original. That
							// happens when there is no blur, the blur string does not parse, or no
							// bitmap is decoded.
							var specToLoad = processedSpec ?? originalSpec;
							void Load(ImageLoadOptions opts)
							{
								// Each load takes a new number; the callback accepts only a result
								// whose number is still the latest.
								int myseq = unchecked(++_loadseq);
								// Only one load is tracked at a time, so the previous one is
								// cancelled first.
								if(_pending_load != null) { _engine.DynamicImageLoader.CancelLoadImmediate(_pending_load); _pending_load = null; }
								_pending_load = _engine.DynamicImageLoader.LoadImmediate(specToLoad, result =>
								{
									// A stale result, or one arriving after dispose, is released
									// at once because nothing will hold it.
									if(myseq != _loadseq || _disposed)
									{
										_engine.DynamicImageLoader.ReleaseImmediate(result?.Image);
										return;
									}
									// A null image means Failed. On success, the previously held
									// image is released unless it is the same object. If the
									// result is quick and dirty, Load runs again with default
									// options, taking a new number so that only the fuller result
									// is accepted afterwards.
									if(result?.Image == null) { _imageStateProp.Set(this, LoadState.Failed); }
									else { _imageStateProp.Set(this, LoadState.Loaded); if(_dynImageProp.Value != null && !ReferenceEquals(_dynImageProp.Value, result.Image)) { _engine.DynamicImageLoader.ReleaseImmediate(_dynImageProp.Value); } _dynImageProp.Set(this, result.Image); if(result.IsQuickAndDirty) { Load(ImageLoadOptions.Default); } }
									// Applies the new state: placeholders, texture and script
									// action.
									ImageStateChanged();
								}, opts);
							}
							// The first request allows a quick and dirty result so something
							// appears early.
							Load(new ImageLoadOptions { EnableQuickAndDirtyLoad = true });
						};
						// The blur path may call proceed synchronously on a cache hit or parse
						// failure, later from the UI context, or not at all when stale.
						if(_blurprop.IsSet && !string.IsNullOrEmpty(_blurprop.Value)) { _CreateBlurImageSpec(originalSpec, _blurprop.Value, proceed); }
						else { proceed(null); }
					}
					// Runs with the Loading or None state set above so its placeholder is applied
					// at once.
					ImageStateChanged();
				}
			}

		}

		
		/// <summary>
		/// Applies an opacity factor to the image.
		/// </summary>
		internal override void ApplyImplicitOpacity(double opacity)
		{
			// An unchanged opacity returns early, which avoids marking the node dirty.
			float value = (float)opacity;
			if (_op.Opacity == value)
				return;
			
			_op.Opacity = value;
			_op.MarkDirty();
		}

		/// <summary>
		/// Acts only when the state property is dirty. Each state then acts only when its own
		/// placeholder property, or for Loaded the image property, is also dirty. _NotifyChanged
		/// runs every time.
		/// </summary>
		private void ImageStateChanged()
		{
			if(_imageStateProp.IfDirtyDoClean())
			{
				switch(_imageStateProp.Value)
				{
					case LoadState.Loading:
					{
						// The placeholder is parsed and the action run only when the property is
						// dirty and the name actually differs.
						if(_loadimageprop.IfDirtyDoClean())
						{
							string name = _loadimageprop.Value;
							if(name != _loadingimgname)
							{
								_loadingimgname = name;
								_loadingimgspec = Drawable.Parse(_loadcontext, _loadingimgname);
								_loadingimg = DrawNode.CreateHelper(this, _loadingimgspec, this.State, _loadingimg, Nodes.Self);
								RequestLayout();
								RunImageAction(_imageStateProp.Value.ToString(), null);
							}
						}
					} break;

					case LoadState.Failed:
					{
						if(_failimageprop.IfDirtyDoClean())
						{
							string name = _failimageprop.Value;
							if(name != _failedimgname)
							{
								_failedimgname = name;
								_failedimgspec = Drawable.Parse(_loadcontext, _failedimgname);
								_failedimg = DrawNode.CreateHelper(this, _failedimgspec, this.State, _failedimg, Nodes.Self);
								RequestLayout();
								RunImageAction(_imageStateProp.Value.ToString(), null);
							}
						}
					} break;

					case LoadState.None:
					{
						if(_noneimageprop.IfDirtyDoClean())
						{
							string name = _noneimageprop.Value;
							if(name != _noneimgname)
							{
								_noneimgname = name;
								_noneimgspec = Drawable.Parse(_loadcontext, _noneimgname);
								_noneimg = DrawNode.CreateHelper(this, _noneimgspec, this.State, _noneimg, Nodes.Self);
								RequestLayout();
								RunImageAction(_imageStateProp.Value.ToString(), null);
							}
						}
					} break;

					case LoadState.Loaded:
					{
						// Loaded is set only together with a non-null result image, so dimg is
						// available for the texture.
						if(_dynImageProp.IfDirtyDoClean())
						{
							DynamicImage dimg = _dynImageProp.Value;
							RenNodeHelper.SetTexture(_op, dimg.Texture);
							RequestLayout();
							RunImageAction(_imageStateProp.Value.ToString(), dimg);
						}
					} break;
				}
				RequestLayout();
			}
			_NotifyChanged();
		}

		/// <summary>
		/// Arguments given to the image_action script: the state as the enum name, such as Loaded,
		/// and the image, which is non-null only when passed from the Loaded case.
		/// </summary>
		public class imageactioneventargs : uieventargs
		{
			public imageactioneventargs(Widget self, string state, DynamicImage? img) : base(null, self)
			{
				_state = state;
				_img = img;
			}
			DynamicImage? _img;
			public DynamicImage? property_image => _img;
			private string _state;
			public string property_state => _state;
		}	
		/// <summary>
		/// Does nothing without an action. Otherwise it creates a fresh scope per call and binds
		/// the arguments as args.
		/// </summary>
		private void RunImageAction(string state, DynamicImage? img)
		{
			if(this.ImageAction != null)
			{
#pragma warning disable 8604
				var scope = this.ImageAction.CreateScope();
#pragma warning restore 8604
				scope.Set("args", new imageactioneventargs(this, state, img));
				scope.Run();
			}
		}
		/// <summary>
		/// The style supplies names for the none, loading, overlay and failed drawables, but only
		/// where the matching property is unset, so explicit properties always take precedence.
		/// Layout is requested once, and only if any name changed.
		/// </summary>
		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			bool request_layout = false;
			if(!_noneimageprop.IsSet)
			{
				string name = Style.GetNoneImage(_styleproperty.Value, State);
				if(_noneimgname != name)
				{
					_noneimgname = name;
					_noneimgspec = Drawable.Parse(_loadcontext, name);
					_noneimg = DrawNode.CreateHelper(this, _noneimgspec, this.State, _noneimg, Nodes.Self);
					request_layout = true;
				}
			}
			if(!_loadimageprop.IsSet)
			{
				string name = Style.GetLoadingImage(_styleproperty.Value, State);
				if(_loadingimgname != name)
				{
					_loadingimgname = name;
					_loadingimgspec = Drawable.Parse(_loadcontext, name);
					_loadingimg = DrawNode.CreateHelper(this, _loadingimgspec, this.State, _loadingimg, Nodes.Self);
					request_layout = true;
				}
			}
			if(!_overlayprop.IsSet)
			{
				string name = Style.GetOverlayImage(_styleproperty.Value, State);
				if(_overlayimgname != name)
				{
					_overlayimgname = name;
					_overlayimgspec = Drawable.Parse(_loadcontext, name);
					_overlayimg = DrawNode.CreateHelper(this, _overlayimgspec, this.State, _overlayimg, Nodes.Self);
					request_layout = true;
				}
			}
			if(!_failimageprop.IsSet)
			{
				string name = Style.GetFailedImage(_styleproperty.Value, State);
				if(_failedimgname != name)
				{
					_failedimgname = name;
					_failedimgspec = Drawable.Parse(_loadcontext, name);
					_failedimg = DrawNode.CreateHelper(this, _failedimgspec, this.State, _failedimg, Nodes.Self);
					request_layout = true;
				}
			}
			if(request_layout)
			{
				RequestLayout();
			}
		}

		/// <summary>
		/// z is raised by BaseThickness. In the three non-Loaded states, _op is detached, only the
		/// matching placeholder is shown over the full rectangle, and the overlay is hidden. In
		/// Loaded, texture coordinates and the drawn rectangle are computed from the scale mode.
		/// </summary>
		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			z += BaseThickness;
			if(_imageStateProp.Value == LoadState.Failed)
			{
				if(_op.Parent != null)
				{
					_op.Parent.Remove(_op);
				}
				if(_noneimg != null)
				{
					_noneimg.Hide();
				}
				if(_loadingimg != null)
				{
					_loadingimg.Hide();
				}
				if(_failedimg != null)
				{
					_failedimg.Show(Nodes.Self, x, y, w, h, z);
				}
				if(_overlayimg != null)
				{
					_overlayimg.Hide();
				}
			}
			else if(_imageStateProp.Value == LoadState.Loading)
			{
				if(_op.Parent != null)
				{
					_op.Parent.Remove(_op);
				}
				if(_noneimg != null)
				{
					_noneimg.Hide();
				}
				if(_loadingimg != null)
				{
					_loadingimg.Show(Nodes.Self, x, y, w, h, z);
				}
				if(_failedimg != null)
				{
					_failedimg.Hide();
				}
				if(_overlayimg != null)
				{
					_overlayimg.Hide();
				}
			}
			else if(_imageStateProp.Value == LoadState.None)
			{
				if(_op.Parent != null)
				{
					_op.Parent.Remove(_op);
				}
				if(_noneimg != null)
				{
					_noneimg.Show(Nodes.Self, x, y, w, h, z);
				}
				if(_loadingimg != null)
				{
					_loadingimg.Hide();
				}
				if(_failedimg != null)
				{
					_failedimg.Hide();
				}
				if(_overlayimg != null)
				{
					_overlayimg.Hide();
				}
			}
			else
			{
				// Loaded state: the image node is attached and every placeholder is hidden.
				Nodes.Self.Add(_op);
				if(_noneimg != null)
				{
					_noneimg.Hide();
				}
				if(_loadingimg != null)
				{
					_loadingimg.Hide();
				}
				if(_failedimg != null)
				{
					_failedimg.Hide();
				}
				var dimg = _dynImageProp.Value;
				var scalemode = _scalemode;
				float nx = 0, ny = 0;
				float nw2 = w;
				float nh2 = h;
				// Texture coordinates are stored as 16-bit values. Dividing by 65535 maps 0..65535
				// to 0.0..1.0; for example, U2 = 65535 gives 1.0.
				float u1 = ((uint)dimg.U1) / 65535.0f;
				float v1 = ((uint)dimg.V1) / 65535.0f;
				float u2 = ((uint)dimg.U2) / 65535.0f;
				float v2 = ((uint)dimg.V2) / 65535.0f;
				// Takes the bounding box of all faces in the spec's original features, converts it
				// to texture space, and crops the axis that is too long. Example: a 2000x1000
				// image in a 100x100 widget with u from 0 to 1 gives newwidth 0.5. With faces
				// centred at 0.8, u becomes 0.55..1.05, which is clamped to 0.5..1.
				if(scalemode == ImageScaleMode.PerformerImageSmart)
				{
					var features = _currentImageSpec?.OriginalFeatures;
					if(features != null && features.Faces.Count > 0)
					{
						int iw = dimg.OriginalWidth;
						int ih = dimg.OriginalHeight;
						var faceArea = new List<Rectangle>();
						faceArea.AddRange(features.Faces);
						var rect = RectangleF.FromLTRB(
							faceArea.Min(r => r.Left),
							faceArea.Min(r => r.Top),
							faceArea.Max(r => r.Right),
							faceArea.Max(r => r.Bottom));
						var dimw = u2 - u1;
						var dimh = v2 - v1;
						var facerect = new RectangleF(
							rect.X / dimg.OriginalWidth * dimw,
							rect.Y / dimg.OriginalHeight * dimh,
							rect.Width / dimg.OriginalWidth * dimw,
							rect.Height / dimg.OriginalHeight * dimh);
						var imgar = ((float)dimg.OriginalWidth) / dimg.OriginalHeight;
						var screenar = ((float)w) / h;
						if(imgar > screenar)
						{
							var newwidth = screenar / imgar * (u2 - u1);
							var cy = (facerect.Left + facerect.Right) / 2;
							u1 = cy - newwidth / 2;
							u2 = cy + newwidth / 2;
							if(u1 < 0) { u1 = 0; u2 = newwidth; }
							if(u2 > dimw) { u2 = dimw; u1 = dimw- newwidth; }
						}
						else
						{
							// Vertical case: the window is 5% taller than an exact fit, capped at
							// 1, and the face centre sits 40% down it. Example: a 1000x2000 image
							// in a square widget gives window 0.525; with the face centre at 0.3,
							// v becomes 0.09..0.615.
							var otherar = imgar / screenar;
							var newwidth = System.Math.Min(1, otherar * (v2 - v1) * 1.05f);
							var cy = (facerect.Top + facerect.Bottom) / 2;
							v1 = cy - newwidth * 0.4f;
							v2 = cy + newwidth * 0.6f;
							if(v1 < 0) { v1 = 0; v2 = newwidth; }
							if(v2 > dimh) { v2 = dimh; v1 = dimh - newwidth; }
						}													
						nw2 = w;
						nh2 = h;
					}
					else
					{
						// Without faces, the smart mode falls back to aspect-fill cropping.
						scalemode = ImageScaleMode.MaintainAspectRatioFill;
					}
				}
				if(scalemode == ImageScaleMode.PerformerImageSmart)
				{
					// texture coordinates already fitted around the faces
				}
				// or, apply an augmented scaling mode if that helps
				else if(scalemode == ImageScaleMode.PerformerImage)
				{
					// Every side is first inset by 1% of the span, so u from 0 to 1 becomes
					// 0.01..0.99.
					int iw = dimg.OriginalWidth;
					int ih = dimg.OriginalHeight;
					// first contract texcoords per mip map artifacts, to avoid debilitating linear border bleed
					var u1o = (u2 - u1) * 0.01f;
					var v1o = (v2 - v1) * 0.01f;
					u1 += u1o;
					u2 -= u1o;
					v1 += v1o;
					v2 -= v1o;
					// modest wiggle room
					int iwowh = System.Math.Max(iw, ih);
					int iwend = System.Math.Min(iw, ih);
					// Near-square means the sides differ by under 10% of the longer side; for
					// example, 1000x950 gives 0.05. Vertical crops in this mode take 20% of the
					// excess from the top and 80% from the bottom.
					if(1.0 * (iwowh - iwend) / iwowh < 0.10)
					{
						if(iw > ih)
						{
							var widthreduction = 6.0f / w * u2 - u1;
							u1 += widthreduction;
							u2 -= widthreduction;
							iw -= 12;
						}
						else if(ih > iw)
						{
							var heightreduction = 6.0f / h * v2 - v1;
							u1 += heightreduction;
							u2 -= heightreduction;
							ih -= 12;
						}
						else
						{
							var widthreduction = 6.0f / w * u2 - u1;
							var heightreduction = 6.0f / h * v2 - v1;
							u1 += widthreduction;
							u2 -= widthreduction;
							u1 += heightreduction;
							u2 -= heightreduction;
							iw -= 12;
							ih -= 12;
						}
						// needs to fit dimensionally
						var origar = ((float)iw) / ih;
						var destar = ((float)w) / h;
						if(origar > destar)
						{
							var newwidth = destar / origar * (u2 - u1);
							var newu1 = (u2 - u1 - newwidth) / 2;
							u1 += newu1;
							u2 -= newu1;
						}
						else
						{
							var newheight = origar / destar * (v2 - v1);
							var newoffset = System.Math.Abs((v2 - v1 - newheight) * 0.2f);
							var newotheroffset = System.Math.Abs((v2 - v1 - newheight) * 0.8f);
							v1 += newoffset;
							v2 -= newotheroffset;
						}
					}
					// height dependent wiggle room
					else if(iw > ih && 1.0 * iw / ih < 1.5)
					{
						var origar = ((float)iw) / ih;
						var destar = ((float)w) / h;
						var newheight = destar / origar * (v2 - v1);
						var newoffset = System.Math.Abs((v2 - v1 - newheight) * 0.0f);
						var newotheroffset = System.Math.Abs((v2 - v1 - newheight) * 1.0f);
						v1 += newoffset;
						v2 -= newotheroffset;
					}
					else if(iw > ih)
					{
						var origar = ((float)iw) / ih;
						var destar = ((float)w) / h;
						var newwidth = destar / origar * (u2 - u1);
						var newu1 = System.Math.Abs((u2 - u1 - newwidth) / 2.0f);
						u1 += newu1;
						u2 -= newu1;
					}
					else
					{
						// Tall case. Example: an 800x1200 image in a square widget, after the
						// inset, has v span 0.98 and newheight 0.653. Of the 0.327 excess, 0.065
						// comes off the top and 0.261 off the bottom, giving 0.075..0.729.
						var origar = ((float)iw) / ih;
						var destar = ((float)w) / h;
						var newheight = origar / destar * (v2 - v1);
						var newoffset = System.Math.Abs((v2 - v1 - newheight) * 0.2f);
						var newotheroffset = System.Math.Abs((v2 - v1 - newheight) * 0.8f);
						v1 += newoffset;
						v2 -= newotheroffset;
					}
					nw2 = w;
					nh2 = h;
				}
				else if(scalemode == ImageScaleMode.CustomCrop)
				{
					// Percent crops of the current span. u2 uses the already moved u1, so Left =
					// Right = 10 on 0..1 gives u1 = 0.1 and u2 = 1 - 0.9 * 0.1 = 0.91.
					u1 = u1 + (u2-u1) * ((float)_customcropproperty.Value.Left) / 100.0f;
					u2 = u2 - (u2-u1) * ((float)_customcropproperty.Value.Right) / 100.0f;
					v1 = v1 + (v2-v1) * ((float)_customcropproperty.Value.Top) / 100.0f;
					v2 = v2 - (v2-v1) * ((float)_customcropproperty.Value.Bottom) / 100.0f;
					nw2 = w;
					nh2 = h;
				}
				else
				{
					// The Crop flag insets each side by 1.5%, so 0..1 becomes 0.015..0.985. The
					// flag is then cleared, and the remaining bits select the base mode.
					if((scalemode & ImageScaleMode.Crop) != 0)
					{
						var uw = (u2-u1) * 0.015f;
						var vw = (v2-v1) * 0.015f;
						u1 += uw;
						u2 -= uw;
						v1 += vw;
						v2 -= vw;
					}
					scalemode &= (ImageScaleMode)(~(uint)(ImageScaleMode.Crop));
					var wd = (float)dimg.OriginalWidth;
					var hd = (float)dimg.OriginalHeight;
					// Auto picks Stretch when shorter / longer is above 0.85, such as 1000x900
					// giving 0.9. Otherwise it picks MaintainAspectRatio, such as 1600x900 giving
					// 0.5625.
					if(scalemode == ImageScaleMode.Auto)
					{
						float h1, h2;
						if(wd > hd) { h1 = wd; h2 = hd; }
						else { h1 = hd; h2 = wd; }
						if((h2 / h1) > 0.85f)
						{
							scalemode = ImageScaleMode.Stretch;
						}
						else
						{
							scalemode = ImageScaleMode.MaintainAspectRatio;
						}
					}
					float ow = w;
					float oh = h;
					switch(scalemode)
					{
						case ImageScaleMode.Stretch:
						{
							nw2 = ow;
							nh2 = oh;
						}
						break;

						// Letterboxes by shrinking the drawn rectangle and centring it, with
						// values snapped by GridFitClosest. Example: a 2:1 image in a 200x200
						// widget gives height 100 at y offset 50.
						case ImageScaleMode.MaintainAspectRatio:
						{
							float d = wd / hd;
							var oarra = ow / oh;
							if(d > oarra)
							{
								nw2 = ow;
								nh2 = this.Engine.GridFitClosest(oh * oarra / d);
								ny = this.Engine.GridFitClosest((oh - oh * oarra / d) / 2);
							}
							else
							{
								nw2 = this.Engine.GridFitClosest(ow * d / oarra);
								nh2 = oh;
								nx = this.Engine.GridFitClosest((ow - ow * d / oarra) / 2);
							}
						}
						break;

						// Fills the widget by cropping texture coordinates. The alignment suffix
						// (center, left or right) places horizontal crops, and the prefix (middle,
						// top or bottom) places vertical ones. An empty value means middlecenter,
						// and anything else throws. Example: a 2:1 image in a square widget has
						// changew 0.5, so center gives u 0.25..0.75 and left gives 0..0.5.
						case ImageScaleMode.MaintainAspectRatioFill:
						{
							nw2 = ow;
							nh2 = oh;
							var fa = _fillalignmentproperty.Value;
							if(fa == null || fa == "")
							{
								fa = "middlecenter";
							}
							var oimgar = wd / hd;
							var orealar = ow / oh;
							if(oimgar > orealar)
							{
								var changew = orealar / oimgar * (u2 - u1);
								if(fa.EndsWith("center", StringComparison.Ordinal))
								{
									var newu1 = (u2 - u1 - changew) / 2;
									u1 += newu1;
									u2 -= newu1;
								}
								else if(fa.EndsWith("left", StringComparison.Ordinal))
								{
									u2 = u1 + changew;
								}
								else if(fa.EndsWith("right", StringComparison.Ordinal))
								{
									u1 = u2 - changew;

								}
								else
								{
									throw new Exception("invalid fillalignment:" + fa);
								}
							}
							else
							{
								var changeh = oimgar / orealar * (v2 - v1);
								if(fa.StartsWith("middle", StringComparison.Ordinal))
								{
									var newv1 = (v2 - v1 - changeh) / 2;
									v1 += newv1;
									v2 -= newv1;
								}
								else if(fa.StartsWith("top", StringComparison.Ordinal))
								{
									v2 = v1 + changeh;
								}
								else if(fa.StartsWith("bottom", StringComparison.Ordinal))
								{
									v1 = v2 - changeh;
								}
								else
								{
									throw new Exception("invalid fillalignment:" + fa);
								}
							}
						}
						break;
						
						// Any other mode value remaining after the Crop bit is removed is
						// rejected.
						default: throw new InvalidOperationException();
					}
				}
				// The image rectangle is tinted with _color and offset by any letterbox offset.
				RenNodeHelper.NewRectangle(_op, _color);
				RenNodeHelper.SetRectangle(_op, nx + x, ny + y, z, nw2, nh2);
				RenNodeHelper.SetRectangleTextureF(_op, u1, v1, u2, v2);
				DeviceTexture? maskTexture = null;
				// If the mask is a still image, set the mask texture & coords
				if (_maskDrawable is BaseImageDrawable @bid)
				{
					Meltelio.Icon ftex = @bid.Image;
					if (ftex != null) {
						maskTexture = ftex.Texture; // ARC IGNORE
						RenNodeHelper.SetRectangleMaskTexture(_op, ftex.U1, ftex.V1, ftex.U2, ftex.V2);
					}
				}
				else if (_maskDrawable == null) { }
				else { throw new Exception($"Unhandled mask drawable type: {_maskDrawable.GetType()}"); }
				RenNodeHelper.SetMaskTexture(_op, maskTexture); // ARC IGNORE
				_op.MarkDirtyGeometry(true);
				// The overlay covers the drawn image rectangle, one level above it.
				if(_overlayimg != null)
				{
					_overlayimg.Show(Nodes.Self, nx + x, ny + y, nw2, nh2, z + 1);
				}
			}
		}
		/// <summary>
		/// In Loaded, the size is the image's original size plus padding. When that exceeds
		/// imagemaxsize, the size is scaled to fit while keeping the aspect ratio. Example: an
		/// 800x400 image, no padding and max width 200 with no height gives width 200 and height
		/// 100.
		/// </summary>
		protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip)
		{
			Padding p = GetPadding();
			if(_imageStateProp.Value == LoadState.Loaded)
			{
			    DynamicImage image = _dynImageProp.Value;
				if(_maxsizeprop.IsSet)
				{
					if(_maxsizeprop.Value.Width.HasValue || _maxsizeprop.Value.Height.HasValue)
					{
						// A missing dimension becomes float.MaxValue, meaning that side is
						// unbounded.
						float wwidth = (float)_maxsizeprop.Value.Width.GetValueOrDefault(float.MaxValue);
						float hheight = (float)_maxsizeprop.Value.Height.GetValueOrDefault(float.MaxValue);
						if(image.OriginalWidth + p.TotalWidth <= wwidth &&
							image.OriginalHeight + p.TotalHeight <= hheight)
						{
							SetMeasureSize(Mezz.Resolve(image.OriginalWidth + p.TotalWidth, mw, this.Engine), Mezz.Resolve(image.OriginalHeight + p.TotalHeight, mh, this.Engine));
						}
						else
						{
							float awidth = wwidth - p.TotalWidth;
							float aheight = hheight - p.TotalHeight;
							float imagear = ((float)image.OriginalWidth) / image.OriginalHeight;
							float screenar = ((float)awidth) / aheight;
							if(imagear > screenar)
							{
								SetMeasureSize(Mezz.Resolve(wwidth, mw, this.Engine), Mezz.Resolve(awidth / imagear, mh, this.Engine));
							}
							else
							{
								SetMeasureSize(Mezz.Resolve(aheight * imagear, mw, this.Engine), Mezz.Resolve(hheight, mh, this.Engine));
							}
						}
					}
					else
					{
						SetMeasureSize(Mezz.Resolve(image.OriginalWidth + p.TotalWidth, mw, this.Engine), Mezz.Resolve(image.OriginalHeight + p.TotalHeight, mh, this.Engine));
					}
				}
				else
				{
					SetMeasureSize(Mezz.Resolve(image.OriginalWidth + p.TotalWidth, mw, this.Engine), Mezz.Resolve(image.OriginalHeight + p.TotalHeight, mh, this.Engine));
				}
			}
			else if(_imageStateProp.Value == LoadState.Loading)
			{
				// Placeholders are measured at their intrinsic size plus padding; with no
				// placeholder, only the padding counts.
				if(_loadingimgspec != null)
				{
					SetMeasureSize(Mezz.Resolve(_loadingimgspec.IntrinsicSize.Width + p.TotalWidth, mw, this.Engine), Mezz.Resolve(_loadingimgspec.IntrinsicSize.Height + p.TotalHeight, mh, this.Engine));
				}
				else
				{
					SetMeasureSize(Mezz.Resolve(p.TotalWidth, mw, this.Engine), Mezz.Resolve(p.TotalHeight, mh, this.Engine));
				}
			}
			else if(_imageStateProp.Value == LoadState.Failed)
			{
				if(_failedimgspec != null)
				{
					SetMeasureSize(Mezz.Resolve(_failedimgspec.IntrinsicSize.Width + p.TotalWidth, mw, this.Engine), Mezz.Resolve(_failedimgspec.IntrinsicSize.Height + p.TotalHeight, mh, this.Engine));
				}
				else
				{
					SetMeasureSize(Mezz.Resolve(p.TotalWidth, mw, this.Engine), Mezz.Resolve(p.TotalHeight, mh, this.Engine));
				}
			}
			else if(_imageStateProp.Value == LoadState.None)
			{
				if(_noneimgspec != null)
				{
					var nw = Mezz.Resolve(_noneimgspec.IntrinsicSize.Width + p.TotalWidth, mw, this.Engine);
					var nh = Mezz.Resolve(_noneimgspec.IntrinsicSize.Height + p.TotalHeight, mh, this.Engine);
					SetMeasureSize(nw, nh);
				}
				else
				{
					SetMeasureSize(Mezz.Resolve(p.TotalWidth, mw, this.Engine), Mezz.Resolve(p.TotalHeight, mh, this.Engine));
				}
			}
			else
			{
				// Reached only by a state value outside the four handled.
				throw new InvalidOperationException();
			}
		}
	}
}

/*
 * Loads images on the UI thread, merges identical concurrent requests and keeps loaded images
 * cached within a memory budget. LoadImmediate answers from _image_cache when it can. Otherwise it
 * attaches the callback to a _PendingLoad keyed by spec and options, which a FIFO queue feeds into
 * _UiThread_Update while fewer than MaxImageSpecLoads loads are running. A finished load passes
 * through _UiThread_CacheImage, and each handler gets one immediate reference and the result.
 * Images that become Unreferenced wait in _mru, and _UiThread_FreeImagesIfOverMemoryLimit disposes
 * them from the front once _mrumemory passes _maxmrumemory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace QuameRio
{
    public class ImageLoadException : Exception
    {
        public ImageLoadException()
            : base()
        { }
    }

    public sealed class DynamicImageLoader : IImageSpecHelper
    {
        internal DynamicImageLoader(Engine engine)
        {
            _engine = engine;
        }

        readonly Engine _engine;

        /// <summary>
        /// o is the token LoadImmediate returned; null means the request was answered from the
        /// cache. Removing the handler leaves the load queued, but _UiThread_Update drops it
        /// without loading if no handlers remain when it is dequeued.
        /// </summary>
        public void CancelLoadImmediate(object o)
        {
            if (o == null)
                return;
            var t = (Tuple<_PendingLoad, DynamicImageLoadDelegate>)o;
            t.Item1.Handlers.Remove(t.Item2);
        }

        /// <summary>
        /// Should not need to be very performant. Used for scrolling behind artist photos and such.
        /// </summary>
        public object LoadImmediate(ImageSpec spec, DynamicImageLoadDelegate cb_result_user, ImageLoadOptions opts = null)
        {
            if (opts == null) opts = ImageLoadOptions.Default;
            ArgumentNullException.ThrowIfNull(spec);
            ArgumentNullException.ThrowIfNull(cb_result_user);
            if (_image_cache.TryGetValue(spec, out var entry))
            {
                // A cached quick-and-dirty result is served only to callers who also accept one;
                // other callers fall through to a real load.
                if (!entry.Result.IsQuickAndDirty || opts.EnableQuickAndDirtyLoad)
                {
                    // Fills in original dimensions and features on the caller's spec from the
                    // cached spec, but only where the caller's spec has none.
                    if (entry.Spec.OriginalWidth.HasValue) { if (!spec.OriginalWidth.HasValue) spec.OriginalWidth = entry.Spec.OriginalWidth; }
                    if (entry.Spec.OriginalHeight.HasValue) { if (!spec.OriginalHeight.HasValue) spec.OriginalHeight = entry.Spec.OriginalHeight; }
                    if (entry.Spec.OriginalFeatures != null) { if (spec.OriginalFeatures == null) spec.OriginalFeatures = entry.Spec.OriginalFeatures; }
                    // The caller receives one immediate reference before its callback runs and
                    // balances it with ReleaseImmediate.
                    RetainImmediate(entry.Image);
                    cb_result_user(entry.Result);
                    return null;
                }
            }
            var key = new PendingLoadKey(spec, opts);
            // A request with an equal spec and options pair only gains another handler, so one
            // load serves every caller.
            if (_pending_loads_dict.TryGetValue(key, out var pending))
            {
                pending.Handlers.Add(cb_result_user);
                return Tuple.Create(pending, cb_result_user);
            }
            else
            {
                pending = new _PendingLoad(spec, opts);
                pending.Handlers.Add(cb_result_user);
                _pending_loads_dict[key] = pending;
                _pending_loads_q.Enqueue(pending);
                _UiThread_Update();
                return Tuple.Create(pending, cb_result_user);
            }
        }

        void RetainImmediate(DynamicImage image)
        {
            if (image == null)
                return;
            // The increment reports whether the image's state changed, and only a change needs MRU
            // bookkeeping.
            if (image._IncrementImmediateReferenceCount(out var oldstate))
                _UiThread_ImageStateChanged(image, oldstate, image._State);
        }

        public void ReleaseImmediate(DynamicImage image)
        {
            if (image == null)
                return;
            if (image._DecrementImmediateReferenceCount(out var oldstate))
                _UiThread_ImageStateChanged(image, oldstate, image._State);
        }

        void _UiThread_ImageStateChanged(DynamicImage image, DynamicImageState oldstate, DynamicImageState newstate)
        {
            // The Remove and Add results keep an image's memory from being counted twice. An image
            // leaving Unreferenced leaves the MRU. An image entering it is disposed at once if its
            // spec is not cacheable, or else appended to the MRU to wait for memory pressure.
            if(oldstate == DynamicImageState.Unreferenced && _mru.Remove(image))
                _mrumemory -= image._MemoryConsumption;
            if (newstate == DynamicImageState.Unreferenced)
            {
                if (image.Spec != null && !image.Spec.Cacheable)
                    _UiThread_DisposeImage(image);
                else
                {
                    if (_mru.Add(image))
                        _mrumemory += image._MemoryConsumption;
                }
            }
        }

        #region Queue-based image mass-loading (used for most browse level images, artists, etc.)

        private int _loads_working;
        private const int MaxImageSpecLoads = 32;

        void _UiThread_Update()
        {
            // Nothing starts while 32 loads run; each finished load calls back here to start the
            // next one.
            if (_loads_working >= MaxImageSpecLoads)
                return;
            int count = 0;
            _PendingLoad pendingload;
            while (true)
            {
                // Work runs on passes 1 to 99; the 100th pass reposts the call to the current
                // SynchronizationContext and returns. The method must therefore run on a thread
                // that has a context.
                if (++count == 100)
                {
                    // This operation is expensive (primarily due to low-memory image freeing), so if we've already run
                    // for a while, let something else do work for a bit.
                    var cx = System.Threading.SynchronizationContext.Current;
                    if (cx == null)
                        throw new InvalidOperationException("null cx");
                    cx.Post(_ => _UiThread_Update(), null);
                    return;
                }
                // Freeing before every dequeue reclaims memory from earlier loads before new
                // images arrive.
                _UiThread_FreeImagesIfOverMemoryLimit();

                if (_pending_loads_q.Count == 0)
                    return;
                pendingload = _pending_loads_q.Dequeue();
                // A load whose handlers were all cancelled is removed from the dictionary and
                // skipped.
                if (pendingload.Handlers.Count != 0)
                    break;
                _pending_loads_dict.Remove(new PendingLoadKey(pendingload.Spec, pendingload.Opts));
                // continue and process next pending request...
            }
            _loads_working += 1;
            pendingload.Spec.Load(this, loadresult =>
            {
                _loads_working -= 1;
                if (loadresult.Image != null)
                {
                    // When the spec is already cached and usable, _UiThread_CacheImage frees the
                    // new image and returns the cached one, so the result is replaced by what it
                    // returns.
                    loadresult.Image = _UiThread_CacheImage(pendingload.Spec, loadresult, pendingload.Opts);
                    _pending_loads_dict.Remove(new PendingLoadKey(pendingload.Spec, pendingload.Opts));
                    // One immediate reference per handler, matching what each callback receives on
                    // the cache-hit path.
                    for (int i = 0; i < pendingload.Handlers.Count; i++)
                        RetainImmediate(loadresult.Image);
                    // With no handlers, the retain then release still reaches
                    // _UiThread_ImageStateChanged, which moves the image into the MRU or disposes
                    // it.
                    if (pendingload.Handlers.Count == 0)
                    {
                        // this is sooooo clunky:
                        RetainImmediate(loadresult.Image);
                        ReleaseImmediate(loadresult.Image);
                    }
                    _UiThread_Update(); // try to start next load even though we have a lot of work resulting from the load as well
                    pendingload.Invoke(loadresult);
                }
                else
                {
                    // Failures whose message contains "(404)" are not logged, and handlers receive
                    // null instead of a result.
                    if (loadresult.ErrorMessage != null && !loadresult.ErrorMessage.Contains("(404)"))
                        Log.WriteWarning("Error loading image (immediate): " + loadresult.ErrorMessage);
                    _pending_loads_dict.Remove(new PendingLoadKey(pendingload.Spec, pendingload.Opts));
                    pendingload.Invoke(null);
                    _UiThread_Update(); // try to start next load even though we have a lot of work resulting from the load as well
                }
            }, pendingload.Opts);
        }

        void _UiThread_FreeImagesIfOverMemoryLimit()
        {
            // An image freed here is removed from _mru before _UiThread_DisposeImage runs, so that
            // method's state-change call finds it gone and does not subtract its memory again.
            while (_mrumemory > _maxmrumemory && _mru.Count > 0)
            {
                var toFree = _mru.RemoveFirst();
                _mrumemory -= toFree._MemoryConsumption;
                _UiThread_DisposeImage(toFree);
            }
        }

        public delegate void DynamicImageLoadDelegate(ImageSpecLoadResult result);

        class _PendingLoad
        {
            public readonly ImageSpec Spec;
            public readonly ImageLoadOptions Opts;
            public readonly List<DynamicImageLoadDelegate> Handlers = new List<DynamicImageLoadDelegate>();

            public _PendingLoad(ImageSpec spec, ImageLoadOptions opts)
            {
                Spec = spec;
                Opts = opts ?? ImageLoadOptions.Default;
            }

            public void Invoke(ImageSpecLoadResult image)
            {
                // Iterates over a copy so that handlers can cancel or add handlers while being
                // called.
                foreach (var handler in Handlers.ToList())
                {
                    handler(image);
                }
            }
        }

        readonly Dictionary<PendingLoadKey, _PendingLoad> _pending_loads_dict = new Dictionary<PendingLoadKey, _PendingLoad> ();
        readonly Queue<_PendingLoad> _pending_loads_q = new Queue<_PendingLoad>();
        
        readonly Dictionary<ImageSpec, ImageCacheEntry> _image_cache = new Dictionary<ImageSpec, ImageCacheEntry>();

        /// <summary>
        /// Null options normalise to Default, and ImageLoadOptions compares by value, so requests
        /// with equal option values share one pending load.
        /// </summary>
        private struct PendingLoadKey
        {
            ImageSpec _spec;
            ImageLoadOptions _opts;
            public PendingLoadKey(ImageSpec spec, ImageLoadOptions opts)
            {
                _spec = spec;
                _opts = opts ?? ImageLoadOptions.Default;
            }
            public override bool Equals(object o)
            {
                var other = (PendingLoadKey)o;
                return other._spec.Equals(_spec) && other._opts.Equals(_opts);
            }
            public override int GetHashCode()
            {
                return _spec.GetHashCode() ^ _opts.GetHashCode();
            }
        }
        #endregion

        public class ImageCacheEntry
        {
            public ImageSpec Spec;
            public ImageSpecLoadResult Result;

            public DynamicImage Image => Result.Image;
            public bool IsQuickAndDirty => Result.IsQuickAndDirty;
        }

        readonly HashedLinkedList<DynamicImage> _mru = new HashedLinkedList<DynamicImage>();
        /// <summary>
        /// The budget is 256 MiB. _imagememory counts every loaded image, while _mrumemory counts
        /// only those waiting unreferenced in _mru.
        /// </summary>
        long _maxmrumemory = 256 * 1024 * 1024;
        long _imagememory = 0;
        long _mrumemory = 0;

        DynamicImage _UiThread_CacheImage(ImageSpec spec, ImageSpecLoadResult result, ImageLoadOptions opts)
		{
			// If a usable entry already exists, the new image is freed and the cached one is
			// returned. A quick-and-dirty entry is replaced when the options refuse
			// quick-and-dirty results. Otherwise the new image is added to _imagememory, and it is
			// cached only if its spec is Cacheable.
			if(_image_cache.TryGetValue(spec, out var olditem))
			{
				if (!olditem.IsQuickAndDirty || opts.EnableQuickAndDirtyLoad)
				{
					if (result.Image != null)
						_UiThread_FreeTexture(result.Image);
					return olditem.Image;
				}
				else
				{
					// we took a dirty image, but we got called back with a pristine one. Memory count is already correct.
					_image_cache[spec] = new ImageCacheEntry { Spec = spec, Result=result };
					return result.Image;
				}
			}
			if(result.Image != null)
			{
                if (spec.Cacheable)
                    _image_cache[spec] = new ImageCacheEntry { Spec = spec, Result = result };
				_imagememory += result.Image._MemoryConsumption;
            }
            return result.Image;
		}

        void _UiThread_DisposeImage(DynamicImage image)
        {
            // The image must be Unreferenced. Moving it to Final drops it from the MRU if it is
            // still there, and then it leaves the cache and its texture is disposed.
            _imagememory -= image._MemoryConsumption;
            if (image._State != DynamicImageState.Unreferenced)
                throw new InvalidOperationException("DynamicImageState.Unreferenced");
            _UiThread_ImageStateChanged(image, DynamicImageState.Unreferenced, DynamicImageState.Final);
            _image_cache.Remove(image.Spec);
            _UiThread_FreeTexture(image);
        }

		void _UiThread_FreeTexture(DynamicImage image)
		{
			image.Dispose ();
		}
        
        Engine IImageSpecHelper.Engine => _engine;
    }

    public interface IImageSpecHelper
    {
        Engine Engine { get; }
    }
}

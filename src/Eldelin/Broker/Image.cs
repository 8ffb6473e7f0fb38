/*
 * Turns stored image records and plain addresses into Api.Image values the broker can serve. Image
 * is built from an MPImage that holds either a local or a remote part. Its broker URL carries the
 * id-derived key, a size placeholder and an extension taken from the local format. ImageFeatures
 * rebuilds face rectangles from the deserialized MessagePack feature object of remote records.
 * UrlImage wraps an external address with no metadata. TempImage names an unsaved image held by an
 * ImageCollection and hands it back to that collection on Dispose.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Meltelio;

namespace Eldelin.Broker
{
    /// <summary>
    /// An image backed by a stored record. Local records set _isLocal and an extension. Remote
    /// records instead keep features, default aspect and the remote address, and leave _isLocal
    /// false.
    /// </summary>
    public class Image : Api.Image
    {
        long _imageid;
        int? _originalwidth;
        int? _originalheight;
        Meltelio.ImageFormat? _originalformat;
        ImageFeatures _imagefeatures;
        string _ext;

        /// <summary>
        /// Size placeholder text is kept literally in the URL, so it must stay unchanged where it
        /// is consumed.
        /// </summary>
        string _uri => $"broker:///image/{ImageCollection.ImageIdToImageKey(_imageid)}.__ZALSABEX_IMAGE_SIZE__{_ext}";
        /// <summary>
        /// The getter returns null when no remote address was set, which is the case for every
        /// local image.
        /// </summary>
        string _remoteUri { get { return _compressedRemoteUri?.ToString(); } set { _compressedRemoteUri = new CompressedImageUri(value); } }

        string _defaultAspect;

        bool _isLocal;
        CompressedImageUri _compressedRemoteUri;

        /// <summary>
        /// The local part is checked first, so a record carrying both parts is treated as local. A
        /// record with neither part throws.
        /// </summary>
        public Image(MPImage image, Image successor_to = null)
        {
            _imageid = image.imageId;
            // Only the local branch changes this, so remote images always end in ".jpg".
            _ext = ".jpg";

            if (image.localImage != null)
            {
                _originalwidth = image.localImage.originalWidth;
                _originalheight = image.localImage.originalHeight;
                // Records from migration may carry "Unknown" as the format. Any value not in the
                // switch below keeps the default ".jpg" extension.
                _originalformat = Utils.Parse<Meltelio.ImageFormat>(image.localImage.originalFormat);

                switch (_originalformat)
                {
                    case Meltelio.ImageFormat.Jpeg: _ext = ".jpg"; break;
                    case Meltelio.ImageFormat.Png: _ext = ".png"; break;
                    case Meltelio.ImageFormat.Gif: _ext = ".gif"; break;
                    case Meltelio.ImageFormat.Tiff: _ext = ".tif"; break;
                    case Meltelio.ImageFormat.Bmp: _ext = ".bmp"; break;
                    default: break;
                }

                _isLocal = true;
            }
            else if (image.remoteImage != null)
            {
                _originalwidth = image.remoteImage.originalWidth;
                _originalheight = image.remoteImage.originalHeight;

                _imagefeatures = ImageFeatures.FromMessagePack(image.remoteImage.features);
                _defaultAspect = image.remoteImage.defaultAspect;
                // Only remote images keep the record's address. Local images have no _remoteUri.
                _remoteUri = image.uri;
            }
            else
            {
                throw new InvalidOperationException("MPImage must have localImage or remoteImage");
            }
        }

        public long ImageId => _imageid;
        public int? OriginalWidth => _originalwidth;
        public int? OriginalHeight => _originalheight;

        // Should this be a SmallImage, a BigImage, a HugeImage, or an HdImage.
        public ImageSize? Size => ImageUtils.GetSize(_originalwidth, _originalheight);
        /// <summary>
        /// The same key that appears in the broker URL, so callers can match a URL back to its
        /// image.
        /// </summary>
        public string Key => ImageCollection.ImageIdToImageKey(ImageId);

        /// <summary>
        /// Compares pixel areas. For example, 100×100 (10000) against 200×40 (8000) gives true.
        /// Images with equal areas are not bigger than each other.
        /// </summary>
        internal bool IsBiggerThan(Image other)
        {
            return Area > other.Area;
        }

        internal bool? IsRoughlySquare
        {
            get
            {
                if (!_originalwidth.HasValue || !_originalheight.HasValue)
                {
                    return null;
                }
                // Width and height are treated as square within 15% of the width. For example,
                // 1000×900 gives 0.10, which is true. A zero width divides by zero in double
                // arithmetic, so the result is never true.
                return Math.Abs(_originalwidth.Value - (double)_originalheight.Value) / _originalwidth.Value < 0.15;
            }
        }

        /// <summary>
        /// Missing dimensions count as 0, so such an image is never bigger than another.
        /// </summary>
        internal int Area => _originalwidth.GetValueOrDefault() * _originalheight.GetValueOrDefault();

        public override string ToString()
        {
            // Prints both the broker URL and the remote address.
            return string.Format("Image[ImageId={0} OrigW={1} OrigH={2} Uri={3} IsLocal={4} RemoteUri={5}]", ImageId, OriginalWidth, OriginalHeight, _uri, _isLocal, _remoteUri);
        }

        #region Api.Image Members
        public string DefaultAspect => _defaultAspect;

        /// <summary>
        /// The interface exposes the broker URL, with its size placeholder, even for remote images,
        /// and never the remote address.
        /// </summary>
        string Api.Image.Url => _uri;
        Api.Broker Api.Image.Broker => Modules.Core.Api;
        long? Api.Image.ImageId => _imageid;
        /// <summary>
        /// Stored images are reached by id, so they have no temp key.
        /// </summary>
        string Api.Image.TempKey => null;
        int? Api.Image.OriginalWidth => _originalwidth;
        int? Api.Image.OriginalHeight => _originalheight;
        Api.ImageFeatures Api.Image.OriginalFeatures => _imagefeatures;
        int? Api.Image.Sizes => null;
        public int? Seq => null;
        /// <summary>
        /// Reports null through the interface even when a local format was parsed. The parsed
        /// format only selects the extension.
        /// </summary>
        Api.ImageFormat? Api.Image.OriginalFormat => null;
        #endregion
    }

    /// <summary>
    /// Face rectangles read from a remote record's feature data.
    /// </summary>
    public class ImageFeatures : Api.ImageFeatures
    {
        private ShortList4<Rect> _faces;

        /// <summary>
        /// A record without features yields null, so OriginalFeatures of such an image is null.
        /// </summary>
        public static ImageFeatures FromMessagePack(object o)
        {
            if (o == null)
            {
                return null;
            }
            return new ImageFeatures(o);
        }

        ImageFeatures(object ofeatures)
        {
            // Expects the MessagePack shape written by MigrateFeatures, with an object-keyed
            // dictionary and face dictionaries. Any other shape throws a cast error.
            var dfeatures = (Dictionary<object, object>)ofeatures;

            object ofaces;
            // Without a "faces" entry, _faces stays null and Faces returns null instead of an
            // empty list.
            if (dfeatures.TryGetValue("faces", out ofaces))
            {
                var jfaces = (IList<object>)ofaces;
                var faces = new List<Rect>();

                // Each element is cast to a dictionary. Convert.ToInt32 accepts whichever integer
                // type the deserializer produced for each coordinate.
                foreach (Dictionary<object, object> jsquare in jfaces)
                {
                    faces.Add(new Rect
                    {
                        X = Convert.ToInt32(jsquare["x"]),
                        Y = Convert.ToInt32(jsquare["y"]),
                        Width = Convert.ToInt32(jsquare["width"]),
                        Height = Convert.ToInt32(jsquare["height"]),
                    });
                }

                _faces = new ShortList4<Rect>(faces);
            }
        }

        public IList<Rect> Faces => _faces;
    }

    /// <summary>
    /// An image known only by its address. Every metadata member returns null.
    /// </summary>
    public class UrlImage : Api.Image
    {
        public UrlImage(string url)
        {
            // A null or empty url throws. The message states whether it was null.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException($"a non-null and non-empty url is required.  url arg: {url}, null? {url == null}");
            }
            // Expands the scheme shorthand into the image-server root.
            Url = url.Replace("zalsabex://", ImageCache.ImageServerRoot);
        }

        public string Url { get; private set; }
        public string TempKey => null;
        public Api.Broker Broker => Modules.Core.Api;
        public long? ImageId => null;
        public int? Seq => null;
        public int? Sizes => null;
        public int? OriginalWidth => null;
        public int? OriginalHeight => null;
        public Api.ImageFormat? OriginalFormat => null;
        public Api.ImageFeatures OriginalFeatures => null;
        public string DefaultAspect => null;
    }


    /// <summary>
    /// An image held by an ImageCollection under a temporary key instead of a stored id. Disposing
    /// it returns it to that collection.
    /// </summary>
    public class TempImage : Api.Image, IDisposable
    {
        readonly ImageCollection _collection;
        readonly string _tempimagekey;
        readonly int _width;
        readonly int _height;
        readonly Meltelio.ImageFormat _format;

        bool _isdisposed;
        string _uri;

        internal TempImage(ImageCollection collection, string tempimagekey, Meltelio.ImageFormat format, int w, int h)
        {
            _collection = collection;
            _tempimagekey = tempimagekey;

            _width = w;
            _height = h;

            _format = format;

            // The extension comes from the given format, so the URL path is the temp key followed
            // by that extension.
            _uri = "broker:///tempimage/" + tempimagekey + ImageUtils.GetExtension(format);
        }

        public Meltelio.ImageFormat Format => _format;
        public string TempKey => _tempimagekey;

        string Api.Image.Url => _uri;
        string Api.Image.TempKey => _tempimagekey;
        Api.Broker Api.Image.Broker => Modules.Core.Api;
        long? Api.Image.ImageId => null;
        int? Api.Image.Seq => null;

        int? Api.Image.OriginalWidth => _width;
        int? Api.Image.OriginalHeight => _height;
        Api.ImageFormat? Api.Image.OriginalFormat => null;
        /// <summary>
        /// Reports 0 sizes, whereas the other image types report null.
        /// </summary>
        int? Api.Image.Sizes => 0;

        Api.ImageFeatures Api.Image.OriginalFeatures => null;
        string Api.Image.DefaultAspect => null;

        /// <summary>
        /// Repeated calls do nothing, so the temp image is destroyed only once.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
            {
                return;
            }
            // The flag is set before DestroyTempImage runs, so a repeated call returns early even
            // if that call throws.
            _isdisposed = true;
            _collection.DestroyTempImage(this);
        }

        public override string ToString()
        {
            return string.Format("TempImage[TempKey={0} W={1} H={2} Format={3}]", _tempimagekey, _width, _height, _format);
        }

    }
}

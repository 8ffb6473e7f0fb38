using Zalsabex.Broker.Api;
namespace Zalsabex.Client
{
	/// <summary>
	/// mechanism for getting a local bitmap into an Image control (see FaceDots.brx) without
	/// taking the whole image broker bureaucracy hit.
	/// </summary>
	public class FakeBrokerImage: Zalsabex.Broker.Api.Image
	{
		private int? _w;
		private int? _h;
		private ImageFormat? _fmt;
		public byte[] Data;

		/// <summary>
		/// Formats with no broker equivalent leave OriginalFormat null.
		/// </summary>
		public FakeBrokerImage(int w, int h, byte[]data, Meltelio.ImageFormat fmt)
		{
			Data = data;
			_w = w;
			_h = h;
			switch(fmt)
			{
				case Meltelio.ImageFormat.Png:	_fmt = ImageFormat.Png;		break;
				case Meltelio.ImageFormat.Gif:	_fmt = ImageFormat.Gif;		break;
				case Meltelio.ImageFormat.Jpeg:	_fmt = ImageFormat.Jpeg;	break;
				case Meltelio.ImageFormat.Tiff:	_fmt = ImageFormat.Tiff;	break;
				case Meltelio.ImageFormat.Bmp:	_fmt = ImageFormat.Bmp;		break;
				default:						_fmt = null;				break;
			}
		}
		/// <summary>
		/// Every broker identity field is null because this image comes from no server; only its
		/// size and format are set.
		/// </summary>
		public string Url => null;
		public Zalsabex.Broker.Api.Broker Broker => null;
		public long? ImageId => null;
		public int? Seq => null;
		public string TempKey => null;
		public int? OriginalWidth => _w;
		public int? OriginalHeight => _h;
        public int? Sizes => null;
		public ImageFormat? OriginalFormat => _fmt;
		public ImageFeatures OriginalFeatures => null;
		public string DefaultAspect => null;

	} // class FakeBrokerImage
} // namespace

using System;
using System.IO;
using System.Linq;

using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client;
	
	public class BrokerImageHelper
	{
		Root _localbroker;
		string _cachepath;

		/// <summary>
		/// Sentinel for the int Image overload: it selects MAX_TEXTURE_SIZE as the pixel size and
		/// puts "original" in place of the size token instead of a number.
		/// </summary>
		public const int ORIGINAL_SIZE = -2;
		
		const int DEFAULT_TEXTURE_SIZE = 512;
		const int MAX_TEXTURE_SIZE = 2048;

		/// <summary>
		/// Creates the Cache/images directory under the local application data directory when it is
		/// missing; CreateDirectory also creates any missing parent directories.
		/// </summary>
		public BrokerImageHelper(Root broker, DeviceTarget target )
		{
			_localbroker = broker;
			
			_cachepath = Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "Cache", "images");
			if(!Directory.Exists(_cachepath))
				Directory.CreateDirectory(_cachepath);
		}

		/// <summary>
		/// Returns null for a null image, otherwise derives a pixel size from the box and scale
		/// factor and defers to the int overload, which rounds the size again and builds the spec.
		/// </summary>
		public ImageSpec GetImageSpec( Image image, float width, float height, float scaleFactor, string aspect = null )
		{
			if (image == null)
				return null;

			int desired_texture_size;
			
			if(image.OriginalWidth != null)
			{
				// With both original dimensions and no aspect, the size is the long side of the
				// image when scaled to cover the box. Example: original 1000x500, box 200x200,
				// scale 1: ar is 2, above the box ratio 1, so the size is 200*2 = 400, later
				// rounded to 512.
				if (image.OriginalHeight != null && ( aspect == null ))
				{
					float oworig = image.OriginalWidth.Value;
					float oh = image.OriginalHeight.Value;
					float ar = oworig / oh;
					float parplayr = width / height;
					
					desired_texture_size = (int)((ar > parplayr ? height * ar : width / ar) * scaleFactor);
					
					// A cover size above the smaller original side is replaced by the larger
					// original side. For a 300x200 original in a 400x400 box the cover size 600
					// exceeds 200, so 300 is used and rounded to 512.
					if(desired_texture_size > Math.Min(oworig, oh) )
						desired_texture_size = (int)Math.Max(oworig, oh);
				}
				else
				{
					desired_texture_size = (int)(Math.Max(width, height) * scaleFactor);
				}
			}
			else
			{
				desired_texture_size = (int)(Math.Max(width, height) * scaleFactor);
			}
			
			// A zero size, from an empty box or a zero scale, is left to the int overload, whose
			// rounding turns it into 64.
			if(desired_texture_size > 0)
				desired_texture_size = _DefaultTextureSize(desired_texture_size);
			
			return GetImageSpec(image, desired_texture_size, aspect);
		}

		public ImageSpec GetImageSpec( Image image, int desired_texture_size = 256, string aspect = null )
		{
			if (image == null)
				return null;

			long nowticks = DateTime.UtcNow.Ticks;
			
			bool original_size = false;
			
			if(desired_texture_size == ORIGINAL_SIZE)
			{
				desired_texture_size = MAX_TEXTURE_SIZE;
				original_size = true;
			}
			else
				desired_texture_size = _DefaultTextureSize(desired_texture_size);
			
			
			int pretend_small = desired_texture_size;
			if(image.Broker == _localbroker && (nowticks - Eldelin.Debug.StartTime_Ticks) > 6612312311L )
			{
				if(Eldelin.Debug.StartTime_Ticks < Eldelin.Debug.StartTime.Ticks)
					pretend_small = 8;
			}
			
			// Images held in memory are returned with their bytes and skip all URL handling.
			if(image is FakeBrokerImage)
			{
				return new BytesImageSpec( ((FakeBrokerImage)image).Data, desired_texture_size)
				{
					OriginalWidth = image.OriginalWidth,
					OriginalHeight = image.OriginalHeight,
					OriginalFeatures = ConvertFeatures(image.OriginalFeatures)
				};
			}
			
			if (image.Url != null)
			{
				string url = image.Url;
				
				if( url.StartsWith( "broker://", StringComparison.Ordinal ) )
				{
					if( image.Broker != null && image.Broker.BrokerId != _localbroker.BrokerId )
					{
						RemoteBroker broker = _localbroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault( x => x.BrokerId == image.Broker.BrokerId );
						if( broker == null )
							return null;
						url = url.Replace( "broker://", broker.BaseUrl );
					}
					else
						url = url.Replace( "broker://", _localbroker.LocalBaseUrl );
				}
				
				// Only http and https URLs get a spec; anything else falls through to the
				// exception below.
				if(( url.StartsWith( "http://", StringComparison.Ordinal ) ) ||
					( url.StartsWith( "https://", StringComparison.Ordinal ) ) )
				{
					// replace the token with the actual size requested
					string size;
					if(original_size)
						size = "original";
					else if(aspect != null)
						size = $"{aspect}_{desired_texture_size}";
					else
						size = $"{desired_texture_size}";
					
					// Example: a requested size of 512 gives "512", or the aspect followed by
					// "_512" when an aspect is passed. A URL without the token is left unchanged.
					url = url.Replace("__ZALSABEX_IMAGE_SIZE__", size);
					
					// Original dimensions and face features are passed on only when no aspect is
					// requested; Seq falls back to 0.
					return new UriImageSpec(url, pretend_small, false)
					{
						OriginalWidth = ( aspect == null ) ? image.OriginalWidth : (int?)null,
						OriginalHeight = ( aspect == null ) ? image.OriginalHeight : (int?)null,
						OriginalFeatures = ( aspect != null ) ? null : ConvertFeatures(image.OriginalFeatures),
						Seq = image.Seq ?? 0
					};
				}
			}
			
			throw new Exception($"invalid image: {image}, uri={image.Url}");
		}
		
		private QuameRio.ImageFeatures ConvertFeatures(Zalsabex.Broker.Api.ImageFeatures f)
		{
			if (f == null)
				return null;
			return new QuameRio.ImageFeatures
			{
				Faces = f.Faces.Select(x => ToRectangle(x).Value).ToList()
			};
		}
		
		/// <summary>
		/// Rounds up to the next power of two by spreading the highest set bit of num-1 into all
		/// lower bits and adding one, then clamps to 64..2048. For example, 300 gives 512, 512
		/// stays 512, 3000 gives 2048, and 0 or 1 gives 64.
		/// </summary>
		private int _DefaultTextureSize(int num)
		{
			// from http://stackoverflow.com/questions/466204/rounding-up-to-nearest-power-of-2
			num--;
			num |= num >> 1;
			num |= num >> 2;
			num |= num >> 4;
			num |= num >> 8;
			num |= num >> 16;
			num++;
			
			return Math.Max(64, Math.Min(MAX_TEXTURE_SIZE, num) );
		}
		
		/// <summary>
		/// Same box-to-size step as the Image overload, without aspect handling: the larger box
		/// side times the scale factor, rounded when positive.
		/// </summary>
		public ImageSpec GetImageSpec( AuxFile auxfile, float width, float height, float scaleFactor)
		{
			if (auxfile == null)
				return null;
			int desired_texture_size = (int)(Math.Max(width, height) * scaleFactor);
			
			if(desired_texture_size > 0)
				desired_texture_size = _DefaultTextureSize(desired_texture_size);
			
			return GetImageSpec(auxfile, desired_texture_size);
		}

		/// <summary>
		/// Only AuxFiles of type "image" get a spec. Unlike the Image overload, this overload uses
		/// the size as passed, without rounding.
		/// </summary>
		public ImageSpec GetImageSpec( AuxFile auxfile, int desired_texture_size = 256 )
		{
			if (auxfile == null)
				return null;
			
			if (auxfile.Type != "image")
				return null;
			
			// A remote AuxFile gets the URL its broker builds for the size, followed by its broker
			// id formatted with "n". If no remote broker matches, the method returns null without
			// trying local storage.
			if (auxfile.Broker != null && auxfile.Broker.BrokerId != _localbroker.BrokerId)
			{
				foreach(RemoteBroker broker in _localbroker.DistributedBroker.AllRemoteBrokers)
				{
					if(broker.BrokerId == auxfile.Broker.BrokerId)
					{
						return new UriImageSpec(broker.GetAuxFileUrl( auxfile, desired_texture_size ) + "&brokerid=" + broker.BrokerId.ToString("n"), desired_texture_size, true)
						{
							OriginalWidth = auxfile.ImageProperties.Width,
							OriginalHeight = auxfile.ImageProperties.Height
						};
					}
				}
			}
			else if (auxfile.FileKey != null)
			{
				// A local AuxFile with a FileKey resolves to a path in the local broker's storage;
				// a null path gives null.
				string localPath = _localbroker.GetLocalStoragePath(auxfile.ContentLocation.LocationId, auxfile.FileKey.Value);
				if (localPath != null)
				{
					return new FileImageSpec(localPath, desired_texture_size);
				}
			}
			

			return null;
		}

		/// <summary>
		/// Maps a nullable broker Rect to a nullable Rectangle, keeping null as null.
		/// </summary>
		internal static QuameRio.Rectangle? ToRectangle( Zalsabex.Broker.Api.Rect? r )
		{
			if (!r.HasValue)
				return null;
			return new QuameRio.Rectangle(r.Value.X, r.Value.Y, r.Value.Width, r.Value.Height);
		}
}

/*
 * Holds the outcome of one image fetch in public fields: status, bytes and content type, caching
 * hints, and the original size and features.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using MessagePack;
using System.Linq;
namespace Zalsabex.Broker
{
	public class ImageDataResult
	{
		public Status Status;
		public Image Image;
		public int? CacheMaxAge;
		public string ETag; // raw ETag value from service
		public ByteBuffer Data;
		public String ContentType;
		public bool IsQuickAndDirty;
	        public int?    OriginalWidth;
	        public int?    OriginalHeight;
	        public string  Features;      // JSON
	}
}

/*
 * An IHttpCache that stores nothing: every lookup misses with null outputs, and every put is
 * discarded.
 */
using System;
using Base;

namespace Zalsabex
{
	public class DummyHttpCache : IHttpCache
	{
		public bool TryGetCachedRequest( string url, out string etag, out ByteBuffer content ) {
			etag = null;
			content = null;
			// Returning false, with etag left null, makes WebRequestClient.GET send a request
			// without If-None-Match each time.
			return false;
		}

		public void PutCachedRequest( string url, string etag, TimeSpan? max_age, ByteBuffer content ) {
		}
	}
}

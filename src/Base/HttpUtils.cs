/*
 * Reads ETag and Cache-Control caching hints from response headers. The response overloads forward
 * to, or repeat, the header-collection overloads. The TimeSpan forms return max-age as a duration,
 * and the DateTime forms turn it into an absolute UTC expiry based on the current clock. Only
 * max-age is parsed, through _TryParseInt.
 */
using System;
using System.Net;

namespace Base {
    public static class HttpUtils {
        #region sync ETag/CacheControl

        static public void GetETag( WebResponse response, out string etag) {
            GetETag( response.Headers, out etag);
        }

        static public void GetCacheControlExpiration( WebResponse response, out TimeSpan? expiration) {
            GetCacheControlExpiration( response.Headers, out expiration);
        }

        static public void GetETag( WebHeaderCollection headers, out string etag) {
            // Yields null when the header is absent.
            etag = headers[ "ETag"];
        }

        static public void GetCacheControlExpiration( WebHeaderCollection headers, out TimeSpan? expiration) {
            expiration = null;

            string cachecontrol = headers[ "Cache-Control"];
            if( cachecontrol != null) {
                // At this point, we only support "max-age"
                var tokens = cachecontrol.Split( ',');
                // Every max-age token is checked, so a later one overwrites an earlier one. For
                // example, "no-cache, max-age=60" gives 60 seconds.
                foreach( var token in tokens) {
                    string value = token.Trim();

                    if( value.StartsWith( "max-age=", StringComparison.Ordinal)) {
                        int s;
                        // Substring(8) skips "max-age=". Unparseable text and zero both leave
                        // expiration null, while a signed value such as -5 parses and gives a
                        // negative span.
                        if( _TryParseInt( value.Substring( 8), out s) && s != 0) {
                            expiration = TimeSpan.FromSeconds( s);
                        }
                    }
                }
            }
        }

        #endregion

        #region util

        static bool _TryParseInt(string s, out int d) {
			// The invariant culture keeps parsing the same in every locale.
			return int.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d);
		}
        #endregion

        #region async ETag/CacheControl

        static public void GetCacheControlExpiration( WebResponse response, out DateTime? expiration) {
            expiration = null;

            var cachecontrol = response.Headers[ "Cache-Control"];
            if( cachecontrol != null) {
                // At this point, we only support "max-age"
                var tokens = cachecontrol.Split( ',');
                foreach( var token in tokens) {
                    var value = token.Trim();

                    if( value.StartsWith( "max-age=", StringComparison.Ordinal)) {
                        int s;
                        if( _TryParseInt( value.Substring( 8), out s) && s != 0) {
                            // Gives an absolute UTC expiry: max-age=60 read now gives the current
                            // UTC time plus 60 seconds.
                            expiration = DateTime.UtcNow + TimeSpan.FromSeconds( s);
                        }
                    }
                }
            }
        }

        static public void GetCacheControlExpiration( WebHeaderCollection headers, out DateTime? expiration) {
            expiration = null;

            var cachecontrol = headers[ "Cache-Control"];
            if( cachecontrol != null) {
                // At this point, we only support "max-age"
                var tokens = cachecontrol.Split( ',');
                foreach( var token in tokens) {
                    var value = token.Trim();

                    if( value.StartsWith( "max-age=", StringComparison.Ordinal)) {
                        int s;
                        if( _TryParseInt( value.Substring( 8), out s) && s != 0) {
                            expiration = DateTime.UtcNow + TimeSpan.FromSeconds( s);
                        }
                    }
                }
            }
        }		
        #endregion
    }
}

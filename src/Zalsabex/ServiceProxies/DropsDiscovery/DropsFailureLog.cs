/*
 * Builds log lines for failed Drops API calls with secrets masked. Redact runs a fixed pipeline:
 * an over-long input is replaced whole, URL user-info is masked, and JSON members with sensitive
 * names lose their values. Sensitive name=value pairs and scheme credentials are then masked.
 * SummarizeBody and RedactUrl feed that into FailureLine, and RouteKey gives the short route name
 * that FailureLine, RepeatLine and ShapeLine put after the prefix.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex.ServiceProxies.DropsDiscovery
{
    public static class DropsFailureLog
    {
        public const string Prefix = "[Drops][api]";

        public const int MaxBodyChars = 300;

        public const int MaxBodyReadBytes = 2048;

        public const string Redacted = "[redacted]";

        static readonly string[] SensitiveMarkers = {
            "token", "secret", "signature", "sig", "password", "passwd",
            "credential", "auth", "apikey", "api_key", "session", "cookie",
            "bearer", "jwt", "hmac", "nonce", "private", "key", "pwd", "pass",
            "authorization", "authentication"
        };

        /// <summary>
        /// Shorter markers such as "key" or "sig" must equal a whole segment, so "keyboard" is not
        /// sensitive while "accesstoken" is, via "token".
        /// </summary>
        const int MinMarkerLengthForContainment = 5;

        static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds( 250 );

        /// <summary>
        /// The lookbehind makes a name start at the beginning of its run of name characters, and
        /// the atomic group stops backtracking into that run. The value ends at &amp;, quotes,
        /// whitespace, comma, closing brackets, ?, # or ;, so "?token=abc&amp;page=2" yields
        /// "?token=[redacted]&amp;page=2".
        /// </summary>
        static readonly Regex QueryParamRx = new Regex(
            @"(?<![A-Za-z0-9_.\-])(?>[A-Za-z0-9_.\-]+)=[^&""'\s,}\]?#;]*",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout );

        /// <summary>
        /// The scheme word is kept as written, so "Bearer abc.def" becomes "Bearer [redacted]".
        /// </summary>
        static readonly Regex BearerRx = new Regex(
            @"\b(?:bearer|basic|roonv1)\s+[A-Za-z0-9._~+/=:\-]+",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout );

        static readonly Regex UserInfoRx = new Regex(
            @"://[^/?#\s@]*@", RegexOptions.CultureInvariant, RegexTimeout );

        static readonly Regex WhitespaceRunRx = new Regex(
            @"\s+", RegexOptions.CultureInvariant );

        /// <summary>
        /// Longer inputs are not scanned; Redact returns the marker alone.
        /// </summary>
        public const int MaxRedactChars = 8192;

        /// <summary>
        /// Copies s into the builder, replacing the value of each member whose quoted name is
        /// sensitive, and returns how many were replaced. Quoted strings not followed by a colon,
        /// or with harmless names, are copied whole, so their contents are never read as structure.
        /// For example, {"apiKey": "abc", "n": 1} becomes {"apiKey":"[redacted]", "n": 1}.
        /// </summary>
        static int _RedactJsonMembers( string s, StringBuilder into )
        {
            var nredacted = 0;
            var i = 0;
            while( i < s.Length )
            {
                if( s[i] != '"' )
                {
                    into.Append( s[i++] );
                    continue;
                }

                var end = _EndOfString( s, i );
                var name = s.Substring( i, Math.Min( end, s.Length ) - i );
                var k = end;
                while( k < s.Length && char.IsWhiteSpace( s[k] ) )
                    k++;

                if( k >= s.Length || s[k] != ':' || !_IsSensitiveKey( name ) )
                {
                    into.Append( s, i, Math.Min( end, s.Length ) - i );
                    i = end;
                    continue;
                }

                var v0 = k + 1;
                while( v0 < s.Length && char.IsWhiteSpace( s[v0] ) )
                    v0++;

                // Any value, whether string, number, literal, object or array, is skipped and
                // replaced by one quoted marker.
                into.Append( name ).Append( ":\"" ).Append( Redacted ).Append( '"' );
                i = _EndOfValue( s, v0 );
                nredacted++;
            }
            return nredacted;
        }

        /// <summary>
        /// Returns the index just past the closing quote, stepping over backslash escapes so that
        /// \" does not end the string; an unterminated string runs to the end.
        /// </summary>
        static int _EndOfString( string s, int at )
        {
            var i = at + 1;
            while( i < s.Length )
            {
                if( s[i] == '\\' ) { i += 2; continue; } 
                if( s[i] == '"' ) return i + 1;
                i++;
            }
            return s.Length;
        }

        /// <summary>
        /// Strings end at their closing quote. Objects and arrays end where bracket depth returns
        /// to zero, with quoted strings skipped so brackets inside them don't count. Other tokens
        /// end at a comma, closing bracket or whitespace.
        /// </summary>
        static int _EndOfValue( string s, int at )
        {
            if( at >= s.Length ) return s.Length;
            if( s[at] == '"' ) return _EndOfString( s, at );
            if( s[at] == '{' || s[at] == '[' )
            {
                var depth = 0;
                var k = at;
                while( k < s.Length )
                {
                    var c = s[k];
                    if( c == '"' ) { k = _EndOfString( s, k ); continue; }
                    if( c == '{' || c == '[' ) depth++;
                    else if( c == '}' || c == ']' )
                    {
                        depth--;
                        if( depth == 0 ) return k + 1;
                    }
                    k++;
                }
                return s.Length;
            }

            var end = at;
            while( end < s.Length && s[end] != ',' && s[end] != '}' && s[end] != ']'
                && !char.IsWhiteSpace( s[end] ) )
                end++;
            return end;
        }

        static bool _IsSensitiveKey( string quotedKey )
        {
            var bare = quotedKey.Trim( '"' );
            foreach( var seg in _Segments( bare ) )
                foreach( var marker in SensitiveMarkers )
                    if( _SegmentIs( seg, marker ) )
                        return true;
            return false;
        }

        /// <summary>
        /// Matches in any of three ways: equal ignoring case; the marker plus one trailing s, so
        /// "Tokens" matches "token"; or, for long markers only, containment.
        /// </summary>
        static bool _SegmentIs( string seg, string marker )
        {
            if( string.Equals( seg, marker, StringComparison.OrdinalIgnoreCase ) )
                return true;

            if( seg.Length == marker.Length + 1 && ( seg[seg.Length - 1] == 's'
                || seg[seg.Length - 1] == 'S' )
                && string.Compare( seg, 0, marker, 0, marker.Length,
                    StringComparison.OrdinalIgnoreCase ) == 0 )
                return true;

            return marker.Length >= MinMarkerLengthForContainment
                && seg.IndexOf( marker, StringComparison.OrdinalIgnoreCase ) >= 0;
        }

        /// <summary>
        /// Splits at -, _ and ., and before an uppercase letter that follows a lowercase one or
        /// that starts a word after an acronym. So "X-Auth-Token" gives X, Auth, Token, and
        /// "APIKey" gives API, Key. Separators are dropped, while case boundaries keep the letter.
        /// The loop runs one past the end to flush the last segment.
        /// </summary>
        static System.Collections.Generic.List<string> _Segments( string key )
        {
            var parts = new System.Collections.Generic.List<string>();
            var start = 0;
            for( var i = 0; i <= key.Length; i++ )
            {
                var sep = i == key.Length || key[i] == '-' || key[i] == '_' || key[i] == '.'
                    || ( i > 0 && char.IsLower( key[i - 1] ) && char.IsUpper( key[i] ) )
                    || ( i > 0 && i + 1 < key.Length && char.IsUpper( key[i - 1] )
                        && char.IsUpper( key[i] ) && char.IsLower( key[i + 1] ) );
                if( !sep )
                    continue;

                if( i > start )
                    parts.Add( key.Substring( start, i - start ) );
                start = i < key.Length && ( key[i] == '-' || key[i] == '_' || key[i] == '.' )
                    ? i + 1 : i;
            }
            return parts;
        }

        /// <summary>
        /// Null or empty input comes back unchanged. A timeout in the query or bearer pass returns
        /// the marker alone instead of a partly masked string.
        /// </summary>
        public static string Redact( string s )
        {
            if( string.IsNullOrEmpty( s ) )
                return s;
            if( s.Length > MaxRedactChars )
                return Redacted;

            s = UserInfoRx.Replace( s, "://[redacted]@" );

            var bounded = new StringBuilder( s.Length );
            // The rebuilt text is used only when at least one member was redacted.
            if( _RedactJsonMembers( s, bounded ) > 0 )
                s = bounded.ToString();

            try
            {
                s = QueryParamRx.Replace( s, m => {
                    var name = _NameOf( m.Value );
                    return _IsSensitiveKey( name ) ? name + "=[redacted]" : m.Value;
                } );

                s = BearerRx.Replace( s, m => _SchemeOf( m.Value ) + " [redacted]" );
            }
            catch( RegexMatchTimeoutException )
            {
                return Redacted;
            }

            return s;
        }

        static string _NameOf( string pair )
        {
            var i = pair.IndexOf( '=' );
            return i < 0 ? pair : pair.Substring( 0, i );
        }

        static readonly char[] SchemeSeparators = { ' ', '\t' };

        static string _SchemeOf( string header )
        {
            var i = header.IndexOfAny( SchemeSeparators );
            return i < 0 ? header : header.Substring( 0, i );
        }

        /// <summary>
        /// Flattens the body to one line by turning control characters and DEL into spaces and
        /// collapsing whitespace runs. It then redacts before cutting to MaxBodyChars, so the cut
        /// never splits a masked value. With readtruncated, an empty result reads
        /// &lt;unreadable&gt; and the tail omits the count. For example, a 450-char redacted body
        /// gives its first 300 chars plus "…[truncated, 150 more chars]".
        /// </summary>
        public static string SummarizeBody( string body, bool readtruncated = false )
        {
            if( body == null )
                return "<none>";

            var sb = new StringBuilder( body.Length );
            foreach( var c in body )
                sb.Append( c < 0x20 || c == 0x7f ? ' ' : c );

            var ctrl = WhitespaceRunRx.Replace( sb.ToString(), " " ).Trim();
            if( ctrl.Length == 0 )
                return readtruncated ? "<unreadable>" : "<empty>";

            var bounded = Redact( ctrl );

            if( bounded.Length <= MaxBodyChars )
                return readtruncated ? bounded + "…[truncated]" : bounded;

            var totalremaining = bounded.Length - MaxBodyChars;
            return string.Concat( bounded.AsSpan( 0, MaxBodyChars ),
                readtruncated ? "…[truncated]" : "…[truncated, " + totalremaining + " more chars]" );
        }

        public static string RedactUrl( string url )
            => string.IsNullOrEmpty( url ) ? "<none>" : Redact( url );

        public static string RouteKey( string url )
        {
            if( string.IsNullOrEmpty( url ) )
                return "discovery";

            var u = url;
            var q = u.IndexOf( '?' );
            if( q >= 0 )
                u = u.Substring( 0, q );
            u = u.TrimEnd( '/' );

            if( u.EndsWith( "/popular-drops", StringComparison.OrdinalIgnoreCase ) )
                return "popular-drops";
            if( u.EndsWith( "/drop-counts", StringComparison.OrdinalIgnoreCase ) )
                return "drop-counts";

            var slash = u.LastIndexOf( '/' );
            var leaf = slash >= 0 ? u.Substring( slash + 1 ) : u;
            return string.IsNullOrEmpty( leaf ) ? "discovery" : leaf;
        }

        /// <summary>
        /// A missing method prints as "?", and a positive repeats count is appended through
        /// WithRepeats.
        /// </summary>
        public static string FailureLine( string method, string url, int httpstatus, string body,
            bool readtruncated = false, int repeats = 0 )
            => WithRepeats( Prefix + " " + RouteKey( url ) + " failed: " + ( method ?? "?" ) + " http " + httpstatus
                + " body=" + SummarizeBody( body, readtruncated ) + " url=" + RedactUrl( url ), repeats );

        public static string WithRepeats( string line, int repeats )
            => repeats <= 0 ? line : line + " (the previous line repeated " + repeats + " more time(s))";

        public static string RepeatLine( string url, int httpstatus, int repeats )
            => Prefix + " " + RouteKey( url ) + " still failing: http " + httpstatus + " (x" + repeats + ")";

        /// <summary>
        /// Takes the route name as given rather than deriving it from a URL.
        /// </summary>
        public static string RecoveryLine( string route, int repeats )
            => Prefix + " " + route + " recovered"
                + ( repeats > 0 ? " (the failure above repeated " + repeats + " more time(s) first)" : "" );

        public const int MaxShapeKeys = 20;

        public const int MaxShapeKeyLength = 40;

        /// <summary>
        /// Shows up to MaxShapeKeys keys, each cut to MaxShapeKeyLength chars plus … and with
        /// whitespace collapsed. Extra keys are only counted, so 25 keys show 20 and ", …+5 more".
        /// Null keys print as &lt;null&gt;, and a null or empty sequence prints none.
        /// </summary>
        public static string ShapeLine( string url, int httpstatus, string expectedkey,
            System.Collections.Generic.IEnumerable<string> keys )
        {
            var sb = new StringBuilder();
            var shown = 0;
            var hidden = 0;
            if( keys != null )
                foreach( var k in keys )
                {
                    if( shown >= MaxShapeKeys )
                    {
                        hidden++;
                        continue;
                    }

                    if( shown > 0 )
                        sb.Append( ", " );

                    var name = k ?? "<null>";
                    if( name.Length > MaxShapeKeyLength )
                        name = string.Concat( name.AsSpan( 0, MaxShapeKeyLength ), "…" );

                    sb.Append( WhitespaceRunRx.Replace( name, " " ) );
                    shown++;
                }
            if( hidden > 0 )
                sb.Append( ", …+" ).Append( hidden ).Append( " more" );
            if( shown == 0 && hidden == 0 )
                sb.Append( "none" );

            return Prefix + " " + RouteKey( url ) + ": http " + httpstatus
                + " but the response has no \"" + expectedkey + "\" — top-level keys: [" + sb + "] url=" + RedactUrl( url );
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Base;

namespace Zalsabex.Broker.Music {
/// <summary>
/// The result of one census call: the classified outcome, the raw status (zero when the request
/// never reached the wire), any server wait, and fields that only some calls fill in.
/// </summary>
internal readonly struct Phase2UploadResult
{
   public Phase2UploadOutcome Outcome { get; }
   public int StatusCode { get; }
   public TimeSpan? RetryAfter { get; }
   // Present only for an accepted snapshot start: the service's server-minted snapshot id.
   public string SnapshotId { get; }
   // Present only on a Conflict outcome: how many batches the service actually holds.
   public int? PresentBatches { get; }

   /// <summary>
   /// Every field is stored as given, with no checks; the uploader decides which optional fields
   /// are set for each outcome.
   /// </summary>
   public Phase2UploadResult( Phase2UploadOutcome outcome, int status_code, TimeSpan? retry_after, string snapshot_id, int? present_batches )
   {
      Outcome = outcome;
      StatusCode = status_code;
      RetryAfter = retry_after;
      SnapshotId = snapshot_id;
      PresentBatches = present_batches;
   }

   // A duplicate batch is accepted too: the service already holds that payload.
   public bool IsAccepted => Outcome == Phase2UploadOutcome.Accepted || Outcome == Phase2UploadOutcome.Duplicate;
}

/// <summary>
/// Who is sending: a machine id and token, with an optional profile id.
/// </summary>
internal readonly struct Phase2CensusIdentity
{
   public string MachineId { get; }
   public string Token { get; }
   public string ProfileId { get; }   // nullable: sent as null when absent

   public Phase2CensusIdentity( string machine_id, string token, string profile_id )
   {
      MachineId = machine_id;
      Token = token;
      ProfileId = profile_id;
   }

   public static Phase2CensusIdentity From( Phase0CensusIdentity id, string profile_id ) => new Phase2CensusIdentity( id.MachineId, id.Token, profile_id );

   /// <summary>
   /// The profile id is not needed here; only machine id and token make an identity usable for a
   /// snapshot start.
   /// </summary>
   public bool IsComplete => !string.IsNullOrEmpty( MachineId ) && !string.IsNullOrEmpty( Token );
}

internal readonly struct Phase2HttpResponse
{
   public int StatusCode { get; }
   public string RetryAfter { get; }
   public string Body { get; }

   public Phase2HttpResponse( int status_code, string retry_after, string body )
   {
      StatusCode = status_code;
      RetryAfter = retry_after;
      Body = body;
   }
}

/// <summary>
/// Sends a JSON POST through EasyHttp and blocks until it finishes. It returns the status, the
/// Retry-After header and a body trimmed to MaxBodyChars.
/// </summary>
internal sealed class EasyHttpPhase2CensusHttp : IPhase2CensusHttp
{
   private const int MaxBodyChars = 4096;

   public Phase2HttpResponse PostJson( string url, IDictionary<string, string> headers, JDictionary body )
   {
      var p = new EasyHttp.Params
      {
         Url = url,
         Headers = new Dictionary<string, string>( headers ),
         Content = EasyHttp.ContentFromJSON( body ),
         // This request carries an auth header. Tracing stays off.
         Trace = false
      };

      // Blocking on the async query keeps this method synchronous for IPhase2CensusHttp callers.
      IHttpResult res = EasyHttp.QueryAsync( System.Net.Http.HttpMethod.Post, p ).GetAwaiter().GetResult();
      // The finally block disposes the result on every path, including the transport throw.
      try
      {
         // The body is read before the transport check so its first line can go into the exception
         // message.
         string text = _Body( res );
         // Transport-layer failures (TLS, DNS, connection refused) arrive as a result with a
         // transport status rather than a throw; raise them as an exception.
         if( Phase0CensusTransportException.IsTransportStatus( res.StatusCode ) )
            throw new Phase0CensusTransportException( res.StatusCode, _FirstLine( text ) );
         return new Phase2HttpResponse( res.StatusCode, _RetryAfter( res ), text );
      }
      finally
      {
         res?.Dispose();
      }
   }

   // Header collection unavailable: retry strictly by backoff.
   private static string _RetryAfter( IHttpResult res )
   {
      try { return res.Headers?[ "Retry-After" ]; }
      catch( Exception ) { return null; }
   }

   // Unreadable body: empty.
   private static string _Body( IHttpResult res )
   {
      try
      {
         string t = res.GetStringAsync().GetAwaiter().GetResult() ?? "";
         // Caps the text at 4096 chars; a body cut mid-JSON then fails to decode and reads as
         // having no fields.
         return t.Length > MaxBodyChars ? t.Substring( 0, MaxBodyChars ) : t;
      }
      catch( Exception ) { return ""; }
   }

   /// <summary>
   /// Gives at most 200 chars of the first line, so a multi-line body cannot spread across log
   /// lines.
   /// </summary>
   private static string _FirstLine( string text )
   {
      if( string.IsNullOrEmpty( text ) )
         return "";
      int cut = text.IndexOfAny( new char[] { '\r', '\n' } );
      if( cut >= 0 )
         text = text.Substring( 0, cut );
      return text.Length > 200 ? text.Substring( 0, 200 ) : text;
   }
}

// An unparseable header reads as absent.
internal static class Phase2RetryAfter
{
   /// <summary>
   /// Reads both Retry-After forms: delta-seconds and HTTP-date. Returns null for a blank or
   /// unparseable header. Waits are never negative.
   /// </summary>
   public static TimeSpan? Parse( string header, DateTime utc_now )
   {
      if( string.IsNullOrWhiteSpace( header ) )
         return null;
      string s = header.Trim();
      // The invariant culture is named explicitly so the process culture cannot change how
      // the value is read. An integer is never an HTTP-date.
      if( long.TryParse( s, NumberStyles.None, CultureInfo.InvariantCulture, out long secs ) )
      {
         if( secs <= 0 )
            return TimeSpan.Zero;
         // A huge integer saturates at TimeSpan.MaxValue instead of throwing; Phase2Backoff later
         // clamps it to 30 minutes.
         return secs > (long)TimeSpan.MaxValue.TotalSeconds ? TimeSpan.MaxValue : TimeSpan.FromSeconds( secs );
      }
      if( DateTime.TryParse( s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime when ) )
      {
         // A date in the past gives a wait of zero, so the retry can go straight away.
         TimeSpan wait = when - utc_now;
         return wait <= TimeSpan.Zero ? TimeSpan.Zero : wait;
      }
      return null;
   }
}

/// <summary>
/// Backoff schedule for the generic failure: 2s, doubling per attempt, capped at five
/// minutes. A server Retry-After replaces the schedule for that one wait, clamped to
/// [0, 30 minutes].
/// </summary>
internal static class Phase2Backoff
{
   public static readonly TimeSpan First      = TimeSpan.FromSeconds( 2 );
   public static readonly TimeSpan MaxBackoff = TimeSpan.FromMinutes( 5 );
   public static readonly TimeSpan MaxRetryAfter = TimeSpan.FromMinutes( 30 );
   private const int MaxShift = 8;   // 2 << 8 = 512s, past the cap

   /// <summary>
   /// Example: attempt 0 gives 2s, attempt 3 gives 16s, attempt 7 gives 256s, and attempt 8 or more
   /// gives 512s, capped to 300s. A negative attempt counts as 0.
   /// </summary>
   public static TimeSpan Next( int attempt, TimeSpan? retry_after )
   {
      if( retry_after.HasValue )
      {
         TimeSpan ra = retry_after.Value;
         if( ra < TimeSpan.Zero )
            return TimeSpan.Zero;
         return ra > MaxRetryAfter ? MaxRetryAfter : ra;
      }
      // Clamping the shift before shifting keeps the long shift from overflowing on large attempt
      // counts.
      int shift = attempt < 0 ? 0 : ( attempt > MaxShift ? MaxShift : attempt );
      TimeSpan delay = TimeSpan.FromSeconds( (long)First.TotalSeconds << shift );
      return delay > MaxBackoff ? MaxBackoff : delay;
   }
}

/// <summary>
/// Runs the three-step snapshot protocol: start, then indexed batches, then complete. Each step
/// validates its input locally, and a local rejection comes back as BadRequest with status 0 and no
/// request sent.
/// </summary>
internal sealed class HttpPhase2CensusUploader : IPhase2CensusUploader
{
   public const int LayoutVersion = 2;

   private readonly IPhase2CensusHttp _http;
   private readonly Func<string> _baseurl;
   private readonly Func<DateTime> _utcnow;
   private readonly IPhase2CensusLogger _log;

   public HttpPhase2CensusUploader()
      : this( new EasyHttpPhase2CensusHttp(), Phase0CensusEndpoint.BaseUrl, () => DateTime.UtcNow, new BasePhase2CensusLogger() )
   { }

   public HttpPhase2CensusUploader( IPhase2CensusLogger log )
      : this( new EasyHttpPhase2CensusHttp(), Phase0CensusEndpoint.BaseUrl, () => DateTime.UtcNow, log )
   { }

   /// <summary>
   /// All four dependencies are injectable, and baseurl is read again on every call, so tests can
   /// fake the transport, the endpoint and the clock.
   /// </summary>
   public HttpPhase2CensusUploader( IPhase2CensusHttp http, Func<string> baseurl, Func<DateTime> utcnow, IPhase2CensusLogger log )
   {
      _http = http;
      _baseurl = baseurl;
      _utcnow = utcnow;
      _log = log;
   }

   /// <summary>
   /// On Accepted, the result carries the GUID snapshot id that UploadBatch and Complete require.
   /// </summary>
   public Phase2UploadResult Start( Phase2CensusIdentity id, int censusEpoch, string target )
   {
      if( !id.IsComplete )
      {
         _log.Warning( $"[phase2census] snapshot start skipped: incomplete identity at epoch {censusEpoch}" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      // A negative epoch is malformed input; it never goes on the wire.
      if( censusEpoch < 0 )
      {
         _log.Warning( $"[phase2census] snapshot start skipped: negative census epoch {censusEpoch}" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }

      // The body carries study_id, target, machine_id, census_epoch, layout_version and
      // profile_id, in that order; profile_id is sent as null when absent.
      var body = new JDictionary
      {
         [ "study_id" ]       = "audio-signature-census-2026",
         [ "target" ]         = target,
         [ "machine_id" ]     = id.MachineId,
         [ "census_epoch" ]   = censusEpoch,
         [ "layout_version" ] = LayoutVersion,
         [ "profile_id" ]     = string.IsNullOrEmpty( id.ProfileId ) ? null : id.ProfileId
      };

      Phase2UploadResult r = _Send( "snapshot start", _StartUrl( _baseurl() ), id.Token, body, out Phase2HttpResponse raw );
      // Only a 2xx result goes on to body parsing; every other outcome is passed through as it was
      // classified.
      if( r.Outcome != Phase2UploadOutcome.Accepted )
         return r;

      string snapshot_id = _ReadString( raw.Body, "snapshot_id" );
      // A 2xx without a usable GUID counts as Transient, not Accepted, so the caller retries the
      // start instead of uploading batches under a bad id.
      if( string.IsNullOrEmpty( snapshot_id ) || !Guid.TryParse( snapshot_id, out _ ) )
      {
         _log.Warning( $"[phase2census] snapshot start returned no snapshot_id, or not a valid GUID" );
         return new Phase2UploadResult( Phase2UploadOutcome.Transient, raw.StatusCode, r.RetryAfter, null, null );
      }
      _log.Info( $"[phase2census] snapshot start accepted at epoch {censusEpoch}, snapshot {snapshot_id}" );
      return new Phase2UploadResult( Phase2UploadOutcome.Accepted, raw.StatusCode, r.RetryAfter, snapshot_id, null );
   }

   /// <summary>
   /// The snapshot id must be a GUID, the index must not be negative, the payload must not be
   /// empty, and the hex checksum must match the bytes exactly, case included.
   /// </summary>
   public Phase2UploadResult UploadBatch( string token, string snapshotId, int batchIndex, byte[] gzipBody, string sha256Hex )
   {
      if( string.IsNullOrEmpty( token ) )
      {
         _log.Warning( $"[phase2census] batch {batchIndex} upload skipped: no token" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      if( !_IsSnapshotId( snapshotId ) )
      {
         _log.Warning( $"[phase2census] batch {batchIndex} upload skipped: snapshot id is not a GUID" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      // A negative index is malformed input; it never goes on the wire.
      if( batchIndex < 0 )
      {
         _log.Warning( $"[phase2census] batch upload skipped: negative batch index {batchIndex}" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      if( gzipBody == null || gzipBody.Length == 0 )
      {
         _log.Warning( $"[phase2census] batch {batchIndex} upload skipped: empty payload" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      // The checksum is recomputed here and compared against the one handed in.
      string computed = Phase2CensusPayload.Sha256Hex( gzipBody );
      // The comparison is ordinal, so an uppercase hex digest from the caller is rejected whenever
      // this helper gives lowercase, and the other way round.
      if( !string.Equals( computed, sha256Hex, StringComparison.Ordinal ) )
      {
         _log.Warning( $"[phase2census] batch {batchIndex} upload skipped: payload checksum does not match the bytes to send" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }

      var body = new JDictionary
      {
         [ "study_id" ]         = "audio-signature-census-2026",
         [ "payload_checksum" ] = computed,
         [ "rows" ]             = Convert.ToBase64String( gzipBody )
      };

      string url = _BatchUrl( _baseurl(), snapshotId, batchIndex );
      string context = $"batch {batchIndex} upload";
      Phase2UploadResult r = _Send( context, url, token, body, out Phase2HttpResponse raw );
      if( r.Outcome != Phase2UploadOutcome.Accepted )
         return r;
      // A 2xx body with duplicate=true turns into the Duplicate outcome; IsAccepted still counts
      // it as success.
      if( _ReadBool( raw.Body, "duplicate" ) )
      {
         _log.Info( $"[phase2census] {context}: duplicate, the service already holds this batch" );
         return new Phase2UploadResult( Phase2UploadOutcome.Duplicate, raw.StatusCode, r.RetryAfter, null, null );
      }
      return r;
   }

   /// <summary>
   /// Tells the service how many batches and rows the snapshot should hold, along with file
   /// tallies. A Conflict result carries the batch count the service reports, when the body gives
   /// one.
   /// </summary>
   public Phase2UploadResult Complete( string token, string snapshotId, int batchCount, long rowCount,
                                       long filesOpened, long filesSkipped, IReadOnlyDictionary<string, long> skippedByReason )
   {
      if( string.IsNullOrEmpty( token ) )
      {
         _log.Warning( $"[phase2census] snapshot complete skipped: no token" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      if( !_IsSnapshotId( snapshotId ) )
      {
         _log.Warning( $"[phase2census] snapshot complete skipped: snapshot id is not a GUID" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }
      // A negative count is malformed input; it never goes on the wire.
      if( batchCount < 0 || rowCount < 0 || filesOpened < 0 || filesSkipped < 0 )
      {
         _log.Warning( $"[phase2census] snapshot complete skipped: negative count" );
         return _Local( Phase2UploadOutcome.BadRequest );
      }

      var skipped = new JDictionary();
      // A null reason map is sent as an empty object, not omitted.
      if( skippedByReason != null )
         foreach( KeyValuePair<string, long> kv in skippedByReason )
            skipped[ kv.Key ] = kv.Value;

      var body = new JDictionary
      {
         [ "study_id" ]          = "audio-signature-census-2026",
         [ "batch_count" ]       = batchCount,
         [ "row_count" ]         = rowCount,
         [ "files_opened" ]      = filesOpened,
         [ "files_skipped" ]     = filesSkipped,
         [ "skipped_by_reason" ] = skipped
      };

      string url = _CompleteUrl( _baseurl(), snapshotId );
      Phase2UploadResult r = _Send( "snapshot complete", url, token, body, out Phase2HttpResponse raw );
      if( r.Outcome == Phase2UploadOutcome.Accepted )
         _log.Info( $"[phase2census] snapshot complete accepted: {batchCount} batches, {rowCount} rows, {filesOpened} files opened, {filesSkipped} files skipped" );
      else if( r.Outcome == Phase2UploadOutcome.Conflict )
      {
         int? found = _ParseFoundCount( raw.Body );
         _log.Warning( $"[phase2census] snapshot complete conflict: declared {batchCount} batches, service found {(found.HasValue ? found.Value.ToString( CultureInfo.InvariantCulture ) : "an unstated number")}" );
         // The found count lets the caller see how far the service's batch count differs from the
         // declared one.
         return new Phase2UploadResult( Phase2UploadOutcome.Conflict, raw.StatusCode, r.RetryAfter, null, found );
      }
      return r;
   }

   // One POST, classified; a throw is Transient with no status.
   private Phase2UploadResult _Send( string context, string url, string token, JDictionary body, out Phase2HttpResponse raw )
   {
      // Starts as the default response (status 0, null body) so the out value is set even on the
      // throw path.
      raw = new Phase2HttpResponse();
      var headers = new Dictionary<string, string> { { "x-zalsabex-auth-token", token } };
      try
      {
         raw = _http.PostJson( url, headers, body );
      }
      catch( Exception ex )
      {
         _log.Warning( $"[phase2census] {context} failure: {_Class( ex )} throw, no response: {ex.Message}" );
         return new Phase2UploadResult( Phase2UploadOutcome.Transient, 0, null, null, null );
      }

      // The clock is read after the response arrives, so an HTTP-date wait is measured from the
      // reply.
      TimeSpan? retry_after = Phase2RetryAfter.Parse( raw.RetryAfter, _utcnow() );
      Phase2UploadOutcome outcome = _Classify( raw.StatusCode );
      _LogStatus( context, raw.StatusCode, outcome, retry_after );
      return new Phase2UploadResult( outcome, raw.StatusCode, retry_after, null, null );
   }

   // Any unlisted 4xx, 404 included, is BadRequest; any other unlisted status is Transient.
   private static Phase2UploadOutcome _Classify( int status )
   {
      // The 2xx check comes before the switch, so no 2xx value can reach the 4xx default.
      if( status >= 200 && status < 300 ) return Phase2UploadOutcome.Accepted;
      switch( status )
      {
         case 400: return Phase2UploadOutcome.BadRequest;
         case 401: return Phase2UploadOutcome.Unauthorized;
         case 403: return Phase2UploadOutcome.Forbidden;
         case 409: return Phase2UploadOutcome.Conflict;
         case 413: return Phase2UploadOutcome.TooLarge;
         case 408: return Phase2UploadOutcome.Transient;
         case 429: return Phase2UploadOutcome.Throttled;
         case 503: return Phase2UploadOutcome.Throttled;
         default:
            if( status >= 400 && status < 500 ) return Phase2UploadOutcome.BadRequest;
            return Phase2UploadOutcome.Transient;
      }
   }

   private void _LogStatus( string context, int status, Phase2UploadOutcome outcome, TimeSpan? retry_after )
   {
      if( outcome == Phase2UploadOutcome.Accepted )
         return;
      // 401 is checked before the other branches so the token message wins over the generic 4xx
      // line.
      if( status == 401 )
         _log.Warning( $"[phase2census] {context} failure: 401 unauthorized, token invalid, rotated or revoked" );
      else if( outcome == Phase2UploadOutcome.Throttled )
         _log.Warning( $"[phase2census] {context} throttled: status={status}, retry-after={(retry_after.HasValue ? retry_after.Value.ToString() : "absent")}" );
      else if( status >= 400 && status < 500 )
         _log.Warning( $"[phase2census] {context} failure: 4xx status={status}, not retried" );
      else if( status >= 500 && status < 600 )
         _log.Warning( $"[phase2census] {context} failure: 5xx status={status}, retryable" );
      else
         _log.Warning( $"[phase2census] {context} failure: unexpected status={status}" );
   }

   // Only a transport exception flagged as a timeout is classed as a timeout; every other
   // throw is classed as transport.
   private static string _Class( Exception e )
   {
      if( e is Phase0CensusTransportException tx && tx.IsTimeout )
         return "timeout";
      return "transport";
   }

   private static Phase2UploadResult _Local( Phase2UploadOutcome outcome ) =>
      new Phase2UploadResult( outcome, 0, null, null, null );

   // ============ URL composition ============

   private static string _StartUrl( string baseurl ) => $"{baseurl}/snapshots/start";
   /// <summary>
   /// The invariant culture keeps the index as plain ASCII digits in the path.
   /// </summary>
   private static string _BatchUrl( string baseurl, string snapshot_id, int batch_index ) =>
      $"{baseurl}/snapshots/{snapshot_id}/batches/{batch_index.ToString( CultureInfo.InvariantCulture )}";
   private static string _CompleteUrl( string baseurl, string snapshot_id ) => $"{baseurl}/snapshots/{snapshot_id}/complete";

   // ============ Helpers ============

   private static bool _IsSnapshotId( string value ) => !string.IsNullOrEmpty( value ) && Guid.TryParse( value, out _ );

   /// <summary>
   /// Only a JSON object counts; arrays, scalars and decode failures all give null.
   /// </summary>
   private static JDictionary _Decode( string body )
   {
      if( string.IsNullOrWhiteSpace( body ) )
         return null;
      try { return JSON.JsonDecode( body ) as JDictionary; }
      catch( Exception ) { return null; }
   }

   private static string _ReadString( string body, string field )
   {
      JDictionary d = _Decode( body );
      if( d == null || !d.TryGetValue( field, out object v ) || v == null )
         return null;
      // A non-string value is turned into text, so a numeric snapshot_id becomes a string and then
      // fails the GUID check.
      return v as string ?? v.ToString();
   }

   private static bool _ReadBool( string body, string field )
   {
      JDictionary d = _Decode( body );
      if( d == null || !d.TryGetValue( field, out object v ) || v == null )
         return false;
      // Convert.ToBoolean accepts true/false values, the strings "true"/"false", and numbers
      // (nonzero is true); anything else reads as false.
      try { return Convert.ToBoolean( v, CultureInfo.InvariantCulture ); }
      catch( Exception ) { return false; }
   }

   // The M of a "found M" in the body's error field, or in the raw body when there is no
   // error field; null when there is none.
   private static int? _ParseFoundCount( string body )
   {
      // When the body is not JSON, the raw text is searched instead, so a plain-text error still
      // gives a count.
      string error = _ReadString( body, "error" );
      if( string.IsNullOrEmpty( error ) )
         error = body;
      if( string.IsNullOrEmpty( error ) )
         return null;
      Match m = Regex.Match( error, @"found\s+([0-9]+)" );
      if( !m.Success )
         return null;
      // A digit run too long for int gives null rather than a wrong count.
      return int.TryParse( m.Groups[ 1 ].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int n ) ? n : (int?)null;
   }
}

/// <summary>
/// The yearinsound upload bits. Default off; dev builds may override the upload target and
/// server from the command line.
/// </summary>
internal static class YearInSoundBits
{
   public const string UploadBit  = "zalsabex.broker.yearinsound.upload";
   public const string ServerBit  = "zalsabex.broker.yearinsound.server";
   public const string StagingServer = "https://yearinsound.stg.vendor.example";

   public const string Off        = "off";
   public const string Staging    = "stg";
   public const string Production = "prd";

   /// <summary>
   /// Matching is exact and case-sensitive: "PRD" or " prd" normalizes to off.
   /// </summary>
   public static string Normalize( string value )
   {
      // Anything unrecognised fails safe to off, so a mistyped bit value cannot turn an
      // upload on by accident.
      return value == Staging || value == Production ? value : Off;
   }

   // The https:// URL the payload is sent to. A command-line override wins; a bit value that
   // is not an https URL on the service's domain falls back to the staging server, and that
   // is logged once.
   public static string Server( string value, string over )
   {
      // Any non-null override is used as given, with none of the https or domain checks below.
      if( over != null )
         return over;
      // The host must be exactly vendor.example or end with ".vendor.example"; a lookalike such as
      // "evilvendor.example" fails the suffix test.
      if( Uri.TryCreate( value, UriKind.Absolute, out Uri u )
          && u.Scheme == Uri.UriSchemeHttps
          && ( u.Host.Equals( "vendor.example", StringComparison.OrdinalIgnoreCase )
               || u.Host.EndsWith( ".vendor.example", StringComparison.OrdinalIgnoreCase ) ) )
         return value.TrimEnd( '/' );
      // Interlocked.Exchange lets only the first bad read log, across all threads, for the life of
      // the process.
      if( System.Threading.Interlocked.Exchange( ref _invalid_server_logged, 1 ) == 0 )
         Log.WriteWarning( "[yearinsound] invalid server bit, using staging server" );
      return StagingServer;
   }

   private static int _invalid_server_logged;

   public static string ReadServer()
   {
      // The command-line override is a dev-test knob; outside a dev environment it is
      // ignored, so a forgotten flag cannot redirect uploads.
      string value = Zalsabex.BitsManagement.Bits.Get( ServerBit ).GetString( StagingServer );
      return Server( value, Zalsabex.AppEnvironment.IsDevEnvironment ? Zalsabex.CommandLine.Get( "yearinsoundserver" ) : null );
   }

   /// <summary>
   /// Used to tell whether the target came from the command line; outside dev builds it is always
   /// false.
   /// </summary>
   public static bool HasTargetOverride => Zalsabex.AppEnvironment.IsDevEnvironment && Zalsabex.CommandLine.Get( "yearinsoundtarget" ) != null;

   public static string ReadTarget()
   {
      // The command-line override is dev-only, as with the server.
      string value = Zalsabex.AppEnvironment.IsDevEnvironment ? Zalsabex.CommandLine.Get( "yearinsoundtarget" ) : null;
      if( value == null )
         value = Zalsabex.BitsManagement.Bits.Get( UploadBit ).GetString( Off );
      return Normalize( value );
   }

   // Command-line override of the settle window, -yearinsoundsettle=<seconds>, at least one
   // second.
   public static TimeSpan? ReadSettleOverride()
   {
      // A missing or non-integer value gives null, meaning no override. Zero or a negative number
      // is raised to one second.
      if( !int.TryParse( Zalsabex.CommandLine.Get( "yearinsoundsettle" ), NumberStyles.Integer,
                         CultureInfo.InvariantCulture, out int seconds ) )
         return null;
      return TimeSpan.FromSeconds( Math.Max( 1, seconds ) );
   }
}

internal static class YearInSoundTime
{
   // Invariant-culture parse, read as UTC when no zone is given.
   public static bool TryParse( string text, out DateTime utc )
   {
      utc = default( DateTime );
      // An empty string returns false without parsing. A string carrying an offset is converted to
      // UTC.
      return !string.IsNullOrEmpty( text )
         && DateTime.TryParse( text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc );
   }
}

internal sealed class YearInSoundReceipt
{
   public string UploadId { get; }
   public string ManifestSha256 { get; }
   public int ResendEpoch { get; }

   public YearInSoundReceipt( string upload_id, string manifest_sha256, int resend_epoch )
   {
      UploadId = upload_id;
      ManifestSha256 = manifest_sha256;
      ResendEpoch = resend_epoch;
   }

   internal JDictionary ToJson() => new JDictionary
   {
      { "upload_id", UploadId },
      { "manifest_sha256", ManifestSha256 },
      { "resend_epoch", ResendEpoch }
   };

   /// <summary>
   /// Returns null unless the node is an object with a string upload_id. A missing or non-numeric
   /// resend_epoch reads as 0. A non-string sha reads as null.
   /// </summary>
   internal static YearInSoundReceipt FromJson( object node )
   {
      if( !( node is JDictionary d ) )
         return null;
      d.TryGetValue( "upload_id", out object id );
      d.TryGetValue( "manifest_sha256", out object sha );
      d.TryGetValue( "resend_epoch", out object epoch );
      if( !( id is string ) )
         return null;
      int resend = 0;
      try
      {
         if( epoch != null )
            resend = Convert.ToInt32( epoch, CultureInfo.InvariantCulture );
      }
      catch( Exception ) { }
      return new YearInSoundReceipt( (string)id, sha as string, resend );
   }
}

/// <summary>What the most recent upload attempt concluded.</summary>
internal sealed class YearInSoundLastAttempt
{
   public string Result { get; }           // completed | unsettled | rejected | failed | not_signed_in | none
   public string Detail { get; }
   public int Attempts { get; }
   public DateTime AtUtc { get; }

   // Results are a closed vocabulary: an unrecognised value read back reads as absent.
   private static readonly HashSet<string> Results = new HashSet<string>( StringComparer.Ordinal )
   {
      "completed", "unsettled", "rejected", "failed", "not_signed_in", "none"
   };

   public YearInSoundLastAttempt( string result, string detail, int attempts, DateTime at_utc )
   {
      Result = result;
      Detail = detail;
      Attempts = attempts;
      AtUtc = at_utc;
   }

   public static YearInSoundLastAttempt None( DateTime at_utc ) => new YearInSoundLastAttempt( "none", "no previous upload attempt", 0, at_utc );

   internal JDictionary ToJson() => new JDictionary
   {
      { "result", Result },
      { "detail", Detail },
      { "attempts", Attempts },
      { "at", YearInSoundPayloadSerializer.UtcTimestamp( AtUtc ) }
   };

   /// <summary>
   /// Any missing or invalid required field, or a negative attempt count, rejects the whole record
   /// as null, so partial state is never returned.
   /// </summary>
   internal static YearInSoundLastAttempt FromJson( object node )
   {
      if( !( node is JDictionary d ) )
         return null;
      d.TryGetValue( "result", out object result );
      d.TryGetValue( "detail", out object detail );
      d.TryGetValue( "attempts", out object attempts );
      d.TryGetValue( "at", out object at );
      if( !( result is string r ) || !Results.Contains( r ) || !( detail is string dt )
         || !YearInSoundTime.TryParse( at as string, out DateTime when ) )
         return null;
      int n;
      try { n = Convert.ToInt32( attempts, CultureInfo.InvariantCulture ); }
      catch( Exception ) { return null; }
      if( n < 0 )
         return null;
      return new YearInSoundLastAttempt( r, dt, n, when );
   }
}

/// <summary>The yearinsound state, one registry value per field. Absent values read as
/// absent; unreadable values are logged and read as absent; a failed write throws.</summary>
internal sealed class RegistryYearInSoundStore : IYearInSoundStore
{
   public const string Product                = "Core";
   public const string NextDueKey             = "yearinsound_next_due_utc";
   public const string NextCheckinKey         = "yearinsound_next_checkin_after_utc";
   public const string UnsettledAttemptsKey    = "yearinsound_unsettled_attempts";
   public const string LastAttemptKey         = "yearinsound_last_attempt";
   public const string LegacyWatermarksKey    = "yearinsound_watermarks";   // retired
   public const string ReceiptKey             = "yearinsound_receipt";

   private readonly string _root;
   private readonly IPhase2CensusLogger _log;

   public RegistryYearInSoundStore() : this( null, new BasePhase2CensusLogger() ) { }

   // A null root means the default registry tree; the injectable form is for tests.
   public RegistryYearInSoundStore( string root, IPhase2CensusLogger log )
   {
      _root = root;
      _log = log;
   }

   /// <summary>
   /// A fresh registry handle is made on each access, so nothing is cached between reads and
   /// writes.
   /// </summary>
   private Eldelin.EldelinRegistry _Registry( string key ) =>
      _root == null ? new Eldelin.EldelinRegistry( Product, key ) : new Eldelin.EldelinRegistry( _root, Product, key );

   public DateTime? NextDueUtc
   {
      get { return _ReadTime( NextDueKey ); }
      // Assigning null deletes the value through _Write.
      set { _Write( NextDueKey, value.HasValue ? YearInSoundPayloadSerializer.UtcTimestamp( value.Value ) : null ); }
   }

   public DateTime? NextCheckinAfterUtc
   {
      get { return _ReadTime( NextCheckinKey ); }
      set { _Write( NextCheckinKey, value.HasValue ? YearInSoundPayloadSerializer.UtcTimestamp( value.Value ) : null ); }
   }

   // The unsettled retry counter; absent reads as zero (first attempt).
   public int UnsettledAttempts
   {
      get { return _ReadInt( UnsettledAttemptsKey ); }
      // A negative count is stored as 0, matching the reader, which rejects negatives.
      set { _Write( UnsettledAttemptsKey, Math.Max( 0, value ).ToString( CultureInfo.InvariantCulture ) ); }
   }

   // Last Attempt detail; null is absent.
   public YearInSoundLastAttempt LastAttempt
   {
      get { return YearInSoundLastAttempt.FromJson( _ReadJson( LastAttemptKey ) ); }
      set { _Write( LastAttemptKey, value == null ? null : value.ToJson().ToOneLine() ); }
   }

   // Removes the retired combined watermark value.
   public void DeleteLegacyWatermarks()
   {
      _Write( LegacyWatermarksKey, null );
   }

   // The last upload's receipt; null clears it.
   public YearInSoundReceipt Receipt
   {
      get { return YearInSoundReceipt.FromJson( _ReadJson( ReceiptKey ) ); }
      set { _Write( ReceiptKey, value == null ? null : value.ToJson().ToOneLine() ); }
   }

   // Absent reads as null; an unparseable value is logged and treated as absent, so a
   // corrupted registry entry cannot wedge the feature.
   private DateTime? _ReadTime( string key )
   {
      Eldelin.EldelinRegistry r = _Registry( key );
      if( !r.Exists )
         return null;
      if( YearInSoundTime.TryParse( r.String, out DateTime when ) )
         return when;
      _log.Warning( $"[yearinsound] ignoring an unreadable time in {key}" );
      return null;
   }

   private int _ReadInt( string key )
   {
      Eldelin.EldelinRegistry r = _Registry( key );
      if( !r.Exists )
         return 0;
      if( int.TryParse( r.String, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n ) && n >= 0 )
         return n;
      _log.Warning( $"[yearinsound] ignoring an unreadable count in {key}" );
      return 0;
   }

   // Absent reads as null; JSON that decodes to nothing is logged and treated as absent.
   private object _ReadJson( string key )
   {
      Eldelin.EldelinRegistry r = _Registry( key );
      if( !r.Exists )
         return null;
      string text = r.String;
      if( string.IsNullOrEmpty( text ) )
         return null;
      // A decoded value that is not an object is still returned here; the FromJson readers turn it
      // into null.
      object decoded = JSON.JsonDecode( text );
      if( decoded == null )
         _log.Warning( $"[yearinsound] ignoring unreadable JSON in {key}" );
      return decoded;
   }

   // Null deletes the value, so the key reads back as absent. A failed write or delete
   // throws.
   private void _Write( string key, string text )
   {
      Eldelin.EldelinRegistry r = _Registry( key );
      Exception ex;
      // A null text deletes the key instead of writing an empty string, so it reads back as
      // absent, not as an empty value.
      if( text == null )
      {
         if( !r.TryDelete( out ex ) )
            throw new IOException( $"could not delete {key}", ex );
      }
      else if( !r.TrySetString( text, out ex ) )
         throw new IOException( $"could not write {key}", ex );
   }
}
}

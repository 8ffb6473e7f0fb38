/*
 * Client-side proxy calls that forward library queries to a remote object through the broker
 * context `_cx`. Each public method posts its work to `_cx` and writes its arguments into a
 * MemoryStream. It then invokes `CallMethod` with this proxy's `_oid` and a fixed method number.
 * When the reply arrives, it decodes one object from the returned bytes with `GetObject` and casts
 * it to the expected type. The caller's callback is posted back through the `ClientContext`
 * supplied to the posted delegate, wrapped in a `Result` that holds either the decoded value or
 * the failed byte result.
 */
using System;

using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
  /// <summary>
  /// Serializes the track with `PutObject` and sends method number 622; on success the reply is
  /// decoded as a `Folder`. A null `cb_result` is allowed: the reply is still decoded, but nothing
  /// is delivered.
  /// </summary>
  public void GetFolderForTrack( Zalsabex.Broker.Api.TrackBase track, ResultCallback<Zalsabex.Broker.Api.Folder> cb_result )
  {
    // The argument writing and the call run inside the posted delegate. The `clientcx` it receives
    // is captured so that the callback can later be posted through it rather than invoked directly
    // from the reply handler.
    _cx.Post( delegate ( ClientContext clientcx )
    {
      // The stream only lives for this delegate. `ToArray` copies its bytes into a new array
      // before `CallMethod` receives them, so the disposal at the end of the using block does not
      // affect the request payload.
      using ( var stream = new System.IO.MemoryStream() )
      {
        _cx.PutObject( track, stream, false );
        {
          // Method numbers identify the remote operation. The methods here use 622 through 632,
          // one each, in declaration order.
          _cx.CallMethod(_oid, 622, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              // Decoding starts at byte 0 because the reply carries only the return value.
              // `GetObject` advances `offset` by reference, but nothing reads the advanced value
              // afterwards.
              int offset = 0;
              var data = result.Value;
              // The explicit cast throws `InvalidCastException` if the decoded object is another
              // type; a null reference passes through the cast. If the cast throws, this lambda
              // posts no callback.
              var ret = (Zalsabex.Broker.Api.Folder)_cx.GetObject( data, ref offset );
              // `ret` is captured by the posted lambda, so the callback receives the decoded value
              // when `clientcx` runs it.
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.Folder>( ret ) ) );
              // Returning here keeps the success path from also reaching the failure post below,
              // so each reply leads to at most one callback.
              return;
            }
            // On failure, the `Folder` result is built from the failed byte result instead of a
            // value, so the caller learns of the failure through its own result type.
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.Folder>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Same flow as `GetFolderForTrack`, except that the album is written with `PutObject` and the
  /// method number is 623.
  /// </summary>
  public void GetFolderForAlbum( Zalsabex.Broker.Api.AlbumBase album, ResultCallback<Zalsabex.Broker.Api.Folder> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        _cx.PutObject( album, stream, false );
        {
          _cx.CallMethod(_oid, 623, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.Folder)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.Folder>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.Folder>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends only the profile id, written with `WriteSooid`, under method number 624, and decodes a
  /// `DataList` of `AlbumWithExtras`.
  /// </summary>
  public void GetFeaturedAlbums( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 624, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// The payload is the profile id followed by the text, in that order, under method number 625.
  /// The order of the writes fixes the byte layout of the request.
  /// </summary>
  public void GetFeaturedAlbumsFromSources( System.Sooid profileid, string textsources, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        // Written directly after the Sooid with no separator or length bracket of its own in this
        // method, so the receiver reads it at the position where the Sooid ends.
        RemotingUtils.WriteString( textsources, stream );
        {
          _cx.CallMethod(_oid, 625, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 626 and decodes a single
  /// `OneBox_FeaturedCoveredPerformer` rather than a list.
  /// </summary>
  public void GetFeaturedCoveredPerformer( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 626, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 627 and decodes a single
  /// `OneBox_FeaturedCollaboration`.
  /// </summary>
  public void GetFeaturedCollaboration( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 627, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 628 and decodes a `DataList` of `OneBox_GenreForYou`.
  /// </summary>
  public void GetGenresForYou( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 628, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 629 and decodes a `DataList` of `PerformerLite`. The
  /// request and reply types match `GetRecommendedPerformers`; only the method number differs.
  /// </summary>
  public void GetFeaturedPerformers( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 629, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 630. It has the same shape as
  /// `GetFeaturedPerformers`, so only the number tells the two calls apart.
  /// </summary>
  public void GetRecommendedPerformers( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 630, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// Sends the profile id under method number 631 and decodes a `DataList` of
  /// `PerformerWithExtras`.
  /// </summary>
  public void GetPerformersWithExtras( System.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          _cx.CallMethod(_oid, 631, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>( ret ) ) );
              return;
            }
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>( result ) ) );
          } );
        }
      }
    } );
  }

  /// <summary>
  /// The only method here that writes a collection. The profile id is followed by a bracketed block
  /// holding the language count and then each language string. A null `preferredLanguages` throws
  /// `NullReferenceException` at `Count` inside the posted delegate, before any call is made.
  /// </summary>
  public void GetFeaturedArtists( System.Sooid profileid, System.Collections.Generic.IList<string> preferredLanguages, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {
    _cx.Post( delegate ( ClientContext clientcx )
    {
      using ( var stream = new System.IO.MemoryStream() )
      {
        RemotingUtils.WriteSooid( profileid, stream );
        {
          // The int returned here is handed back to `EndLengthPrefix` together with the stream.
          // The pair brackets exactly the count and strings written between them, so all of the
          // list's bytes sit inside the prefixed block.
          int __written_length = RemotingUtils.BeginLengthPrefix(stream);
          // The count comes first so the elements that follow can be read as a known number of
          // strings. For example, the list "en", "fr" writes 2, then "en", then "fr". An empty
          // list writes only 0.
          RemotingUtils.WriteInteger( preferredLanguages.Count, stream );
          // For an `IList`, this loop enumerates in the list's own order, and that order is
          // preserved on the wire. Changing the list during enumeration may throw, depending on
          // the list type.
          foreach ( var v in preferredLanguages )
          {
            RemotingUtils.WriteString( v, stream );
          }
          // Closes the bracket opened above. It must come after the last string and before
          // `ToArray`, or the request would carry an incomplete prefixed block.
          RemotingUtils.EndLengthPrefix(stream, __written_length);
        }
        {
          // Sends the assembled payload under method number 632. The reply is decoded as a
          // `DataList` of `PerformerWithExtras`, the same result type as
          // `GetPerformersWithExtras`.
          _cx.CallMethod(_oid, 632, stream.ToArray(),
          ( Result<byte[]> result ) =>
          {
            if ( result.IsSuccess )
            {
              int offset = 0;
              var data = result.Value;
              var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( data, ref offset );
              if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>( ret ) ) );
              return;
            }
            // As elsewhere, a failed reply is passed on wrapped in the caller's result type, and
            // `cb_result` is checked for null before posting.
            if ( cb_result != null ) clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>( result ) ) );
          } );
        }
      }
    } );
  }
}

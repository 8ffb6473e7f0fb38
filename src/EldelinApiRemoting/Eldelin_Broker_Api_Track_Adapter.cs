/*
 * Connects the Track type to the remoting layer. Create wraps an object id and the shared context
 * in a Track proxy, and Populate hands buffer decoding to that proxy. Serialize writes each
 * non-default property as a flex-int tag (1 to 64) followed by its value and closes with tag 0. It
 * delegates nested objects and collections to the context, and it passes custom value types to
 * registered writers wrapped in a length prefix. Call dispatches the single supported method id,
 * 785, and throws for any other.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Base;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using MusicDb;
using Zalsabex.Broker.Remoting;
using static Zalsabex.Broker.Remoting.RemotingUtils;


#pragma warning disable 1591

public class Eldelin_Broker_Api_Track_Adapter : ITypeAdapter {

  /// <summary>
  /// Shared by Create, which passes it to every proxy, and by Serialize, which writes nested
  /// objects and collections through PutObject.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Track_Adapter( IRemotingContext cx ) {
    _cx = cx;
  }

  /// <summary>
  /// The oid identifies the remote object. Create itself reads no data; property values reach the
  /// proxy only through Populate.
  /// </summary>
  public object Create( long oid ) {
    return new Eldelin_Broker_Api_Track_Proxy( _cx, oid );
  }

  /// <summary>
  /// obj must be the proxy made by Create, or the cast throws. props and initial pass through
  /// unchanged, and pos is passed by ref so the caller sees how far the proxy read.
  /// </summary>
  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Eldelin_Broker_Api_Track_Proxy)obj;
    h.Populate( props, initial, r, ref pos );
  }

  /// <summary>
  /// False booleans, zero numbers, null references and empty nullables are all skipped, so an
  /// absent tag stands for the default value. For example, a track with only TrackNumber 3 and
  /// IsPlayable true writes tag 22, int 3, tag 25, true, tag 0.
  /// </summary>
  public void Serialize( object obj, System.IO.Stream stream ) {
    Track h = (Track)obj;
    if( h.MediaTitle != null ) {
      RemotingUtils.WriteFlexInt( 1, stream );
      RemotingUtils.WriteString( h.MediaTitle, stream );
    }
    // Collections and object references such as Playlists go through the context's PutObject
    // rather than a direct write, so their encoding is decided there.
    if( h.Playlists != null ) {
      RemotingUtils.WriteFlexInt( 2, stream );
      _cx.PutObject( h.Playlists, stream, false );
    }
    if( h.SourceTrackIds != null ) {
      RemotingUtils.WriteFlexInt( 3, stream );
      _cx.PutObject( h.SourceTrackIds, stream, false );
    }
    if( h.PerformanceDetails != null ) {
      RemotingUtils.WriteFlexInt( 4, stream );
      _cx.PutObject( h.PerformanceDetails, stream, false );
    }
    // Nullable numbers are tested with HasValue, so a present 0 is still sent. MQASampleRate 0
    // writes tag 5 and then 0, while null writes nothing.
    if( h.MQASampleRate.HasValue ) {
      RemotingUtils.WriteFlexInt( 5, stream );
      RemotingUtils.WriteOptionalInteger( h.MQASampleRate, stream );
    }
    if( h.LossyBitRate.HasValue ) {
      RemotingUtils.WriteFlexInt( 6, stream );
      RemotingUtils.WriteOptionalInteger( h.LossyBitRate, stream );
    }
    if( h.IsTrackHidden ) {
      RemotingUtils.WriteFlexInt( 7, stream );
      RemotingUtils.WriteBoolean( h.IsTrackHidden, stream );
    }
    if( h.PersistentTrackId != null ) {
      RemotingUtils.WriteFlexInt( 8, stream );
      _cx.PutObject( h.PersistentTrackId, stream, false );
    }
    if( h.ZalsabexTrackId.HasValue ) {
      RemotingUtils.WriteFlexInt( 9, stream );
      WriteOptionalLong( h.ZalsabexTrackId, stream );
    }
    // ContentSource is compared by its integer value. The enum member with value 0 is omitted, and
    // any other member is written as its int.
    if( (int)h.ContentSource != 0U ) {
      RemotingUtils.WriteFlexInt( 10, stream );
      RemotingUtils.WriteInteger( (int)h.ContentSource, stream );
    }
    if( h.IsDownloadSupported ) {
      RemotingUtils.WriteFlexInt( 11, stream );
      RemotingUtils.WriteBoolean( h.IsDownloadSupported, stream );
    }
    if( h.Title != null ) {
      RemotingUtils.WriteFlexInt( 12, stream );
      RemotingUtils.WriteString( h.Title, stream );
    }
    if( h.FilterKey != null ) {
      RemotingUtils.WriteFlexInt( 13, stream );
      RemotingUtils.WriteString( h.FilterKey, stream );
    }
    if( h.SortKey != null ) {
      RemotingUtils.WriteFlexInt( 14, stream );
      RemotingUtils.WriteString( h.SortKey, stream );
    }
    if( h.HasLyrics ) {
      RemotingUtils.WriteFlexInt( 15, stream );
      RemotingUtils.WriteBoolean( h.HasLyrics, stream );
    }
    if( h.HasLRC ) {
      RemotingUtils.WriteFlexInt( 16, stream );
      RemotingUtils.WriteBoolean( h.HasLRC, stream );
    }
    if( h.Album != null ) {
      RemotingUtils.WriteFlexInt( 17, stream );
      _cx.PutObject( h.Album, stream, false );
    }
    if( h.Tags != null ) {
      RemotingUtils.WriteFlexInt( 18, stream );
      _cx.PutObject( h.Tags, stream, false );
    }
    if( h.Credits != null ) {
      RemotingUtils.WriteFlexInt( 19, stream );
      _cx.PutObject( h.Credits, stream, false );
    }
    if( h.LengthSeconds != 0 ) {
      RemotingUtils.WriteFlexInt( 20, stream );
      RemotingUtils.WriteInteger( h.LengthSeconds, stream );
    }
    if( h.IsPick ) {
      RemotingUtils.WriteFlexInt( 21, stream );
      RemotingUtils.WriteBoolean( h.IsPick, stream );
    }
    if( h.TrackNumber != 0 ) {
      RemotingUtils.WriteFlexInt( 22, stream );
      RemotingUtils.WriteInteger( h.TrackNumber, stream );
    }
    if( h.MediaNumber != 0 ) {
      RemotingUtils.WriteFlexInt( 23, stream );
      RemotingUtils.WriteInteger( h.MediaNumber, stream );
    }
    if( h.Popularity.HasValue ) {
      RemotingUtils.WriteFlexInt( 24, stream );
      // Popularity uses the double form of the optional writer and is skipped when null.
      WriteOptionalDouble( h.Popularity, stream );
    }
    if( h.IsPlayable ) {
      RemotingUtils.WriteFlexInt( 25, stream );
      RemotingUtils.WriteBoolean( h.IsPlayable, stream );
    }
    if( h.IsAvailable ) {
      RemotingUtils.WriteFlexInt( 26, stream );
      RemotingUtils.WriteBoolean( h.IsAvailable, stream );
    }
    if( h.IsIdentified ) {
      RemotingUtils.WriteFlexInt( 27, stream );
      RemotingUtils.WriteBoolean( h.IsIdentified, stream );
    }
    if( h.IsDuplicate ) {
      RemotingUtils.WriteFlexInt( 28, stream );
      RemotingUtils.WriteBoolean( h.IsDuplicate, stream );
    }
    if( h.IsHidden ) {
      RemotingUtils.WriteFlexInt( 29, stream );
      RemotingUtils.WriteBoolean( h.IsHidden, stream );
    }
    if( h.IsDeleted ) {
      RemotingUtils.WriteFlexInt( 30, stream );
      RemotingUtils.WriteBoolean( h.IsDeleted, stream );
    }
    if( h.ContainsExplicitContent ) {
      RemotingUtils.WriteFlexInt( 31, stream );
      RemotingUtils.WriteBoolean( h.ContainsExplicitContent, stream );
    }
    if( h.LibraryTrackId.HasValue ) {
      RemotingUtils.WriteFlexInt( 32, stream );
      WriteOptionalLong( h.LibraryTrackId, stream );
    }
    if( h.IsExportSupported ) {
      RemotingUtils.WriteFlexInt( 33, stream );
      RemotingUtils.WriteBoolean( h.IsExportSupported, stream );
    }
    if( h.IsCorrupt ) {
      RemotingUtils.WriteFlexInt( 34, stream );
      RemotingUtils.WriteBoolean( h.IsCorrupt, stream );
    }
    if( h.IsLive ) {
      RemotingUtils.WriteFlexInt( 35, stream );
      RemotingUtils.WriteBoolean( h.IsLive, stream );
    }
    if( h.LoudnessRange.HasValue ) {
      RemotingUtils.WriteFlexInt( 36, stream );
      WriteOptionalDouble( h.LoudnessRange, stream );
    }
    // Optional DateTime values such as ImportDate are written only when they hold a value.
    if( h.ImportDate.HasValue ) {
      RemotingUtils.WriteFlexInt( 37, stream );
      WriteOptionalDateTime( h.ImportDate, stream );
    }
    if( h.PerformanceStartDate != (NullDate)null ) {
      RemotingUtils.WriteFlexInt( 38, stream );
      // BeginLengthPrefix returns the position that EndLengthPrefix needs once the custom writer
      // has run. The two calls must bracket exactly the WriteTo output so that the prefix matches
      // those bytes.
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue ).WriteTo( h.PerformanceStartDate, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PerformanceEndDate != (NullDate)null ) {
      RemotingUtils.WriteFlexInt( 39, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue ).WriteTo( h.PerformanceEndDate, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PerformanceLocation != null ) {
      RemotingUtils.WriteFlexInt( 40, stream );
      RemotingUtils.WriteString( h.PerformanceLocation, stream );
    }
    if( h.RecordingId.HasValue ) {
      RemotingUtils.WriteFlexInt( 41, stream );
      WriteOptionalLong( h.RecordingId, stream );
    }
    if( h.Format != null ) {
      RemotingUtils.WriteFlexInt( 42, stream );
      RemotingUtils.WriteString( h.Format, stream );
    }
    if( h.FileFormat != null ) {
      RemotingUtils.WriteFlexInt( 43, stream );
      RemotingUtils.WriteString( h.FileFormat, stream );
    }
    if( h.SampleRate.HasValue ) {
      RemotingUtils.WriteFlexInt( 44, stream );
      RemotingUtils.WriteOptionalInteger( h.SampleRate, stream );
    }
    if( h.BitDepth.HasValue ) {
      RemotingUtils.WriteFlexInt( 45, stream );
      RemotingUtils.WriteOptionalInteger( h.BitDepth, stream );
    }
    if( h.Channels.HasValue ) {
      RemotingUtils.WriteFlexInt( 46, stream );
      RemotingUtils.WriteOptionalInteger( h.Channels, stream );
    }
    if( h.SectionName != null ) {
      RemotingUtils.WriteFlexInt( 47, stream );
      RemotingUtils.WriteString( h.SectionName, stream );
    }
    if( h.PartName != null ) {
      RemotingUtils.WriteFlexInt( 48, stream );
      RemotingUtils.WriteString( h.PartName, stream );
    }
    if( h.Performance != null ) {
      RemotingUtils.WriteFlexInt( 49, stream );
      _cx.PutObject( h.Performance, stream, false );
    }
    // IsFavorite, IsBanned and IsListenLater share the ProfileData<bool> writer, each under its
    // own tag and length prefix. A null ProfileData is skipped entirely, whatever bool it would
    // have held.
    if( h.IsFavorite != null ) {
      RemotingUtils.WriteFlexInt( 50, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsFavorite, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.IsBanned != null ) {
      RemotingUtils.WriteFlexInt( 51, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsBanned, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.IsListenLater != null ) {
      RemotingUtils.WriteFlexInt( 52, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsListenLater, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    // PlayInfo and PlayInfoAggregated use the ProfileData<PlayInfo> writer in the same bracketed
    // form.
    if( h.PlayInfo != null ) {
      RemotingUtils.WriteFlexInt( 53, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue ).WriteTo( h.PlayInfo, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PlayInfoAggregated != null ) {
      RemotingUtils.WriteFlexInt( 54, stream );
      int __sz_pos = RemotingUtils.BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue ).WriteTo( h.PlayInfoAggregated, stream );
      RemotingUtils.EndLengthPrefix( stream, __sz_pos );
    }
    if( h.DebugType != null ) {
      RemotingUtils.WriteFlexInt( 55, stream );
      RemotingUtils.WriteString( h.DebugType, stream );
    }
    // TrackId is a plain long and is omitted when 0, so on the wire a track id of 0 looks the same
    // as an absent one.
    if( h.TrackId != 0L ) {
      RemotingUtils.WriteFlexInt( 56, stream );
      RemotingUtils.WriteLong( h.TrackId, stream );
    }
    if( h.Broker != null ) {
      RemotingUtils.WriteFlexInt( 57, stream );
      _cx.PutObject( h.Broker, stream, false );
    }
    if( (int)h.Source != 0U ) {
      RemotingUtils.WriteFlexInt( 58, stream );
      RemotingUtils.WriteInteger( (int)h.Source, stream );
    }
    if( h.PathName != null ) {
      RemotingUtils.WriteFlexInt( 59, stream );
      RemotingUtils.WriteString( h.PathName, stream );
    }
    if( h.FileSize.HasValue ) {
      RemotingUtils.WriteFlexInt( 60, stream );
      WriteOptionalLong( h.FileSize, stream );
    }
    if( h.TrackCount.HasValue ) {
      RemotingUtils.WriteFlexInt( 61, stream );
      RemotingUtils.WriteOptionalInteger( h.TrackCount, stream );
    }
    if( h.ModificationTime.HasValue ) {
      RemotingUtils.WriteFlexInt( 62, stream );
      WriteOptionalDateTime( h.ModificationTime, stream );
    }
    if( h.AddedTime.HasValue ) {
      RemotingUtils.WriteFlexInt( 63, stream );
      WriteOptionalDateTime( h.AddedTime, stream );
    }
    if( h.ContentLocation != null ) {
      RemotingUtils.WriteFlexInt( 64, stream );
      _cx.PutObject( h.ContentLocation, stream, false );
    }
    // Tag 0 closes the list even when no property was written, so an all-default track serializes
    // to this terminator alone.
    RemotingUtils.WriteFlexInt( 0, stream );
  }

  /// <summary>
  /// Bind and Unbind keep no per-object state for Track, so both do nothing.
  /// </summary>
  public void Bind( object obj ) {
  }

  public void Unbind( object obj ) {
  }

  /// <summary>
  /// The buffer r, starting at pos, holds the call's arguments, which are read according to the
  /// chosen method id.
  /// </summary>
  public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
    Track h = (Track)obj;
    {
      switch( methodid ) {
        case 785: {
          // Reads the Guid argument at pos, then calls GetIsListenLater on the Track viewed as
          // ListenLaterLite. That cast throws if the object does not implement ListenLaterLite.
          Guid ifTrackListenLaterChanged_id = ReadGuid( r, ref pos );
          ( (ListenLaterLite)h ).GetIsListenLater( ifTrackListenLaterChanged_id );
          // Returns without invoking cb_result, so this method sends no result bytes back.
          return;
        }
      }
    }
    // Reached for any id other than 785. For example, id 12 gives the message "unknown method id:
    // 12".
    throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
  }
}

#pragma warning restore 1591

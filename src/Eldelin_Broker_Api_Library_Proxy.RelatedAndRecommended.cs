/*
 * Proxies a group of asynchronous remote calls that look up suggestions, related performers and
 * recommended albums for a performer or an album. Each public method waits in do_when_connected
 * until a ClientContext is available. It then serialises its arguments into a MemoryStream in a
 * fixed order and sends the bytes through _cx.CallMethod, together with _oid and a method number
 * that is unique within this file. The reply bytes are decoded with _cx.GetObject and cast to the
 * expected type. Success or failure is then delivered to the caller's callback through
 * clientcx.Post, and no result is ever returned directly.
 */
using System;
using System.IO;
using Eldelin.Broker;
using Eldelin.Concurrency;
public partial class Eldelin_Broker_Api_Library_Proxy :
   SharedObject< Eldelin_Broker_Api_Library_Proxy, RemotingThread>,
   Zalsabex.Broker.Remoting.IReferenceTypeProxy,
   Zalsabex.Broker.Api.Library
{
  /// <summary>
  /// Sends the performer and the profile id under method number 637 and reports a DataList of
  /// PerformerWithExtras to cb_result. The call returns at once, and the result arrives only
  /// through the callback.
  /// </summary>
  public void GetPerformerOneBoxSuggestions( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      // The stream only gathers arguments; ToArray copies them out before CallMethod, so disposing
      // the stream here does not affect the pending reply.
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    // Argument order is part of the wire contract: the performer object goes first and the profile
    // id second, and the receiving side reads them in that order.
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    // The reply delegate runs later, after this method and the using block have finished, so it
    // touches only the result, _cx and the captured clientcx and cb_result.
    _cx.CallMethod( _oid, 637, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      // Decoding starts at offset 0 of the reply; GetObject advances os_index by reference, but
      // nothing reads it afterwards because the reply holds a single object.
      int os_index = 0;
      byte[] bytes           = result.Value;
      // If the decoded object is not this DataList type, the cast throws InvalidCastException
      // inside the reply delegate, and cb_result is not called.
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> )_cx.GetObject( bytes, ref os_index );

      // A null callback means the decoded result is simply dropped; the remote call has still been
      // made.
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ); } );
      } else
      {
      // On failure nothing is decoded; the failed byte[] result is wrapped into a result of the
      // caller's type so that its error reaches cb_result.
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Same flow as the method above, but it uses method number 633 and decodes a single
  /// OneBox_HeydayAlbums object instead of a list.
  /// </summary>
  public void GetPerformerHeydayAlbums( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.OneBox_HeydayAlbums> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    _cx.CallMethod( _oid, 633, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.OneBox_HeydayAlbums ret                = (Zalsabex.Broker.Api.OneBox_HeydayAlbums )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Like GetPerformerHeydayAlbums, but it uses method number 634 and sends textsources as a third
  /// argument.
  /// </summary>
  public void GetPerformerHeydayAlbumsFromPerformerWithExtras( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, string textsources, Base.ResultCallback<Zalsabex.Broker.Api.OneBox_HeydayAlbums> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    // textsources is written after the profile id, and moving it would shift what the receiving
    // side reads for each argument.
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString( textsources, os_arg_list );
    _cx.CallMethod( _oid, 634, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.OneBox_HeydayAlbums ret                = (Zalsabex.Broker.Api.OneBox_HeydayAlbums )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Sends the performer and the profile id under method number 635 and reports a DataList of
  /// PerformerWithExtras, just as the suggestions call does.
  /// </summary>
  public void GetPerformerRelatedPerformers( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    _cx.CallMethod( _oid, 635, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Adds a list of language preferences to the performer and profile arguments and uses method
  /// number 636. The list must not be null: languagePreferences.Count would throw
  /// NullReferenceException inside the connected delegate, before any call is sent.
  /// </summary>
  public void GetPerformerRelatedPerformersTagNormal( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, System.Collections.Generic.IList<String> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    // size_prefix - languagePreferences
    int os_length_languagePreferences = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(os_arg_list);
    // The count is written after BeginLengthPrefix, so the prefixed length covers the count and
    // all the strings. With two entries, the stream holds the prefix, then 2, then both strings in
    // list order.
    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(languagePreferences.Count, os_arg_list);
    foreach( System.String el_languagePreferences in languagePreferences )
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteString(el_languagePreferences, os_arg_list);
    }
    // This closes the prefix opened above with the value BeginLengthPrefix returned, so it must
    // come after the last element and before ToArray.
    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(os_arg_list, os_length_languagePreferences);
    _cx.CallMethod( _oid, 636, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// The album version of the related-performers call: an AlbumLite is sent in place of a
  /// performer, under method number 638.
  /// </summary>
  public void GetAlbumRelatedPerformers( Zalsabex.Broker.Api.AlbumLite album, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( album, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    _cx.CallMethod( _oid, 638, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// The album version of the language-aware call, using method number 639. The language list is
  /// framed the same way as in GetPerformerRelatedPerformersTagNormal and must also not be null.
  /// </summary>
  public void GetAlbumRelatedPerformersTagNormal( Zalsabex.Broker.Api.AlbumLite album, System.Sooid profileid, System.Collections.Generic.IList<String> languagePreferences, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( album, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    // size_prefix - languagePreferences
    int os_length_languagePreferences = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(os_arg_list);
    // An empty list still writes a count of 0 inside the prefix, so the receiver sees an empty
    // collection rather than a missing argument.
    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(languagePreferences.Count, os_arg_list);
    foreach( System.String el_languagePreferences in languagePreferences )
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteString(el_languagePreferences, os_arg_list);
    }
    // Every BeginLengthPrefix needs a matching EndLengthPrefix with its own saved value before the
    // arguments are copied out.
    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(os_arg_list, os_length_languagePreferences);
    _cx.CallMethod( _oid, 639, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras> )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Although the name refers to an album, the argument sent is a PerformerLite. The profile id
  /// follows it, and the call uses method number 640 and decodes a DataList of AlbumWithExtras.
  /// </summary>
  public void GetAlbumRecommendedAlbums( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    _cx.CallMethod( _oid, 640, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras> ret                = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras> )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(result) ); } );
      }}) ; }} );
  }
  
  /// <summary>
  /// Sends the performer and the profile id under method number 641 and decodes a single
  /// PerformerRecommendedAlbums object, not a DataList.
  /// </summary>
  public void GetPerformerRecommendedAlbums( Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.PerformerRecommendedAlbums> cb_result )
  {     do_when_connected( delegate( ClientContext clientcx )
    {
      using( MemoryStream os_arg_list = new MemoryStream() )
    {
    _cx.PutObject( performer, os_arg_list, false );
    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid( profileid, os_arg_list );
    _cx.CallMethod( _oid, 641, os_arg_list.ToArray(), delegate( Base.Result<byte[]> result ){      if( result.IsSuccess )
      {
      int os_index = 0;
      byte[] bytes           = result.Value;
      // As in the other methods, the reply is cast directly, so a reply of a different type throws
      // inside the delegate and skips cb_result.
      Zalsabex.Broker.Api.PerformerRecommendedAlbums ret                = (Zalsabex.Broker.Api.PerformerRecommendedAlbums )_cx.GetObject( bytes, ref os_index );

      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.PerformerRecommendedAlbums>(ret) ); } );
      } else
      {
      if( cb_result != null )
      clientcx.Post( delegate { cb_result( new Base.Result<Zalsabex.Broker.Api.PerformerRecommendedAlbums>(result) ); } );
      }}) ; }} );
  }
  
}

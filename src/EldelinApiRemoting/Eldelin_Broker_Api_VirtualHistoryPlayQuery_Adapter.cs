/*
 * Bridges a VirtualHistoryPlayQuery to the remoting layer in both directions. Create and Populate
 * build and fill client-side proxies from an object id and received bytes, while Serialize writes
 * the query's state as tagged fields. Bind and Unbind attach and detach the two event handlers,
 * which encode Page and DataChanged events and send them through the remoting context. Call
 * decodes a method id and its arguments from a byte buffer, invokes the matching query method and
 * converts the asynchronous outcome into a byte-array result. The one remoting context passed to
 * the constructor is shared by every step: it encodes and decodes nested objects, delivers events
 * and is handed to each proxy.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_VirtualHistoryPlayQuery_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context used for proxy creation, nested object encoding (PutObject), decoding
    /// (GetObject) and event delivery (NotifyEvent).
    /// </summary>
    private readonly IRemotingContext    _cx;

    public  Eldelin_Broker_Api_VirtualHistoryPlayQuery_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy bound to the same context, so calls and events for object id oid go through
    /// _cx.
    /// </summary>
    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy( _cx, oid );
    }

    /// <summary>
    /// Reads an element count and checks it against the bytes left after pos, so a corrupt or
    /// hostile count is rejected before an array or list of that size is allocated. Example: with
    /// r.Length 10 and pos 4 after the read, a count of 7 throws InvalidDataException, 6 passes,
    /// and any negative count throws.
    /// </summary>
    private static int ReadCount( byte[] r, ref int pos )
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);
        if ( count < 0 || count > r.Length - pos )
        {
            throw new InvalidDataException( "invalid element count: " + count );
        }
        return count;
    }

    /// <summary>
    /// Casts to the proxy type, so an object of any other type throws InvalidCastException; the
    /// proxy does the actual decoding and advances pos.
    /// </summary>
    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        var me = (Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy)obj;
        me.Populate( props, initial, r, ref pos );
    }

    /// <summary>
    /// Writes each field as a flex-int tag followed by its value, and skips fields holding their
    /// default value: false booleans, zero counts and null objects. The tag number is the only
    /// thing identifying a field in the stream, so renumbering or reusing a tag changes the
    /// encoding. A query with every field at its default writes only the closing 0 tag.
    /// </summary>
    public void Serialize( object obj, Stream stream )
    {
        var me   = (VirtualHistoryPlayQuery)obj;

        // Because the flag is written only when true, the boolean value that follows a tag from 1
        // to 4 or 11 to 13 is always true.
        if ( me.SelectionContainsLibraryItems )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteBoolean( me.SelectionContainsLibraryItems, stream );
        }

        if ( me.SelectionContainsLocalItems )
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( me.SelectionContainsLocalItems, stream );
        }

        if ( me.SelectionSupportsExport )
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( me.SelectionSupportsExport, stream );
        }

        if ( me.SelectionSupportsAddToLibrary )
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteBoolean( me.SelectionSupportsAddToLibrary, stream );
        }

        // Integer counts use tags 5 to 10, 15 and 16 and appear only when nonzero; a receiver that
        // finds the tag absent has to treat the count as 0.
        if ( me.SelectionEditableCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteInteger( me.SelectionEditableCount, stream );
        }

        if ( me.SelectionExportableCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteInteger( me.SelectionExportableCount, stream );
        }

        if ( me.SelectionIsFavoriteCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            RemotingUtils.WriteInteger( me.SelectionIsFavoriteCount, stream );
        }

        if ( me.SelectionIsBannedCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 8, stream );
            RemotingUtils.WriteInteger( me.SelectionIsBannedCount, stream );
        }

        if ( me.SelectionIsHiddenCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 9, stream );
            RemotingUtils.WriteInteger( me.SelectionIsHiddenCount, stream );
        }

        if ( me.SelectionNotIsHiddenCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 10, stream );
            RemotingUtils.WriteInteger( me.SelectionNotIsHiddenCount, stream );
        }

        if ( me.SelectionIsAllTidal )
        {
            RemotingUtils.WriteFlexInt( 11, stream );
            RemotingUtils.WriteBoolean( me.SelectionIsAllTidal, stream );
        }

        if ( me.SelectionIsAllQobuz )
        {
            RemotingUtils.WriteFlexInt( 12, stream );
            RemotingUtils.WriteBoolean( me.SelectionIsAllQobuz, stream );
        }

        if ( me.SelectionIsAllKKBox )
        {
            RemotingUtils.WriteFlexInt( 13, stream );
            RemotingUtils.WriteBoolean( me.SelectionIsAllKKBox, stream );
        }

        // Nested objects go through the context rather than RemotingUtils, so their encoding
        // depends on how _cx handles the object's type.
        if ( me.SelectionTags != null )
        {
            RemotingUtils.WriteFlexInt( 14, stream );
            _cx.PutObject( me.SelectionTags, stream, false );
        }

        if ( me.Count != 0 )
        {
            RemotingUtils.WriteFlexInt( 15, stream );
            RemotingUtils.WriteInteger( me.Count, stream );
        }

        if ( me.SelectedCount != 0 )
        {
            RemotingUtils.WriteFlexInt( 16, stream );
            RemotingUtils.WriteInteger( me.SelectedCount, stream );
        }

        if ( me.Sections != null )
        {
            RemotingUtils.WriteFlexInt( 17, stream );
            _cx.PutObject( me.Sections, stream, false );
        }

        // Tag 0 ends the field list and must come last, after all present fields.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    /// <summary>
    /// Subscribes this adapter's own handlers. Unbind removes the same method groups, so both
    /// methods must list the same events or a handler stays attached to the query after Unbind.
    /// </summary>
    public void Bind( object obj )
    {
        var me   = (VirtualHistoryPlayQuery)obj;

        me.Page                            += ev_Page;
        me.DataChanged                     += ev_DataChanged;
    }

    public void Unbind( object obj )
    {
        var me   = (VirtualHistoryPlayQuery)obj;

        me.Page                            -= ev_Page;
        me.DataChanged                     -= ev_DataChanged;
    }

    /// <summary>
    /// Encodes a Page event: the page number comes first, then a length-prefixed block holding the
    /// element count and each element encoded through the context. Example: page 3 with two
    /// elements writes 3, a prefix covering the count 2 and both objects, then sends it as event
    /// 162 on the query that raised it.
    /// </summary>
    public void ev_Page( VirtualQuery<HistoryPlay, HistoryPlayBase> arg1, int arg2, IList<VirtualQueryElement<HistoryPlay>> arg3 )
    {
        using ( var data = new MemoryStream() )
        {
            RemotingUtils.WriteInteger( arg2, data );

            // BeginLengthPrefix returns the position that EndLengthPrefix later fills in, so both
            // calls must use the same stream and everything between them counts toward the prefix.
            var outer_length_pos = RemotingUtils.BeginLengthPrefix( data );

            RemotingUtils.WriteInteger( arg3.Count, data );
            foreach ( var r in arg3 )
            {
                _cx.PutObject( r, data, false );
            }

            RemotingUtils.EndLengthPrefix( data, outer_length_pos );

            _cx.NotifyEvent( arg1, 162, data.ToArray() );
        }
    }

    /// <summary>
    /// DataChanged carries no arguments besides the query, so event 164 is sent with an empty
    /// payload.
    /// </summary>
    public void ev_DataChanged( VirtualQuery<HistoryPlay, HistoryPlayBase> obj )
    {
        _cx.NotifyEvent( obj, 164, RemotingUtils.EmptyBytes );
    }

    /// <summary>
    /// Reads the arguments for methodid from r starting at pos, in the order each case lists them,
    /// then calls the query method. Every callback turns a failed Result into a failed
    /// Result&lt;byte[]&gt; and a success into either EmptyBytes or the encoded return value. An
    /// unknown id throws instead of reporting through cb_result.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        var me   = (VirtualHistoryPlayQuery)obj;

        switch ( methodid )
        {
            case 857: // RetainPage
            {
                var page = RemotingUtils.ReadInteger(r, ref pos);

                // The page number is passed through unchecked; the query's RetainPage decides how
                // out-of-range pages are handled.
                me.RetainPage( page, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 858: // ReleasePage
            {
                var page = RemotingUtils.ReadInteger(r, ref pos);

                me.ReleasePage( page, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 859: // GetSelected
            {

                // A successful result is encoded like a Page event's element block: a length
                // prefix around the count and each element encoded through the context.
                me.GetSelected( delegate( Result<IList<HistoryPlayBase>> result ) {
                    if ( result.IsSuccess )
                    {
                        using ( var data = new MemoryStream() )
                        {
                            var outer_length_pos = RemotingUtils.BeginLengthPrefix( data );
                            RemotingUtils.WriteInteger( result.Value.Count, data );
                            foreach ( var element in result.Value )
                            {
                                _cx.PutObject( element, data, false );
                            }
                            RemotingUtils.EndLengthPrefix( data, outer_length_pos );

                            cb_result( new Result<byte[]>( data.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 860: // SelectAll
            {

                me.SelectAll( delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 861: // SelectNone
            {

                me.SelectNone( delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 862: // Select
            {
                // An integer that comes before the element count is read and not used; only the
                // count from ReadCount sets the array size.
                RemotingUtils.ReadInteger(r, ref pos);
                var items = new VirtualQueryElement<HistoryPlay>[ReadCount(r, ref pos)];
                for (var a=0; a<items.Length; a++)
                {
                    // Each element is decoded by the context and cast, so an encoded object of
                    // another type throws InvalidCastException before Select is called.
                    var t = (VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
                    items[a] = t;
                }

                me.Select( items, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 863: // Deselect
            {
                // Same argument layout as case 862: an unused leading integer, a checked count,
                // then that many context-encoded elements.
                RemotingUtils.ReadInteger(r, ref pos);
                var items = new VirtualQueryElement<HistoryPlay>[ReadCount(r, ref pos)];
                for (var a=0; a<items.Length; a++)
                {
                    var t = (VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
                    items[a] = t;
                }

                me.Deselect( items, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 864: // NumericIndexOf
            {
                var item = RemotingUtils.ReadInteger(r, ref pos);

                // The integer result of NumericIndexOf is returned as a bare integer, without a
                // length prefix.
                me.NumericIndexOf( item, delegate( Result<Int32> result ) {
                    if ( result.IsSuccess )
                    {
                        using ( var data = new MemoryStream() )
                        {
                            RemotingUtils.WriteInteger( result.Value, data );

                            cb_result( new Result<byte[]>( data.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 865: // AlphaIndexOf
            {
                var item = RemotingUtils.ReadString(r, ref pos);
                // The mode travels as a plain integer and is converted straight to
                // AlphaIndexOfMode after the string argument has been read.
                var mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);

                me.AlphaIndexOf( item, mode, delegate( Result<Int32> result ) {
                    if ( result.IsSuccess )
                    {
                        using ( var data = new MemoryStream() )
                        {
                            RemotingUtils.WriteInteger( result.Value, data );

                            cb_result( new Result<byte[]>( data.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 866: // AlphaNavNextChars
            {
                // Decodes a list of char lists. The outer list and each inner list are each
                // preceded by an unused integer and a count. Example: the prefixes ['a'] and
                // ['b','c'] read as an outer count 2, then count 1 with 'a', then count 2 with 'b'
                // and 'c'.
                RemotingUtils.ReadInteger(r, ref pos);
                var prefixs = new IList<char>[ReadCount(r, ref pos)];
                for (var b=0; b<prefixs.Length; b++)
                {
                    RemotingUtils.ReadInteger(r, ref pos);
                    // Each inner count is checked against the bytes left at that point, so a bad
                    // inner count throws even when the outer count passed.
                    var count = ReadCount(r, ref pos);
                    var array = new List<Char>(count);
                    for (var a=0; a<count; a++)
                    {
                        var t = RemotingUtils.ReadChar(r, ref pos);
                        array.Add(t);
                    }
                    prefixs[b] = array;
                }

                // Histogram items are returned in the same length-prefixed count-and-elements
                // layout used by GetSelected.
                me.AlphaNavNextChars( prefixs, delegate( Result<IList<HistogramItem<Char>>> result ) {
                    if ( result.IsSuccess )
                    {
                        using ( var data = new MemoryStream() )
                        {
                            var outer_length_pos = RemotingUtils.BeginLengthPrefix( data );
                            RemotingUtils.WriteInteger( result.Value.Count, data );
                            foreach ( var element in result.Value )
                            {
                                _cx.PutObject( element, data, false );
                            }
                            RemotingUtils.EndLengthPrefix( data, outer_length_pos );

                            cb_result( new Result<byte[]>( data.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 867: // AlphaNavIndexOf
            {
                // The argument layout is identical to AlphaNavNextChars; only the result differs,
                // a single integer instead of a list.
                RemotingUtils.ReadInteger(r, ref pos);
                var prefixs = new IList<char>[ReadCount(r, ref pos)];
                for (var b=0; b<prefixs.Length; b++)
                {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var count = ReadCount(r, ref pos);
                    var array = new List<Char>(count);
                    for (var a=0; a<count; a++)
                    {
                        var t = RemotingUtils.ReadChar(r, ref pos);
                        array.Add(t);
                    }
                    prefixs[b] = array;
                }

                me.AlphaNavIndexOf( prefixs, delegate( Result<Int32> result ) {
                    if ( result.IsSuccess )
                    {
                        using ( var data = new MemoryStream() )
                        {
                            RemotingUtils.WriteInteger( result.Value, data );

                            cb_result( new Result<byte[]>( data.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 868: // SelectToggle
            {
                // The element is decoded before the focus flag, so that is the order the two must
                // appear in the buffer.
                var item = (VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
                var focus = RemotingUtils.ReadBoolean(r, ref pos);

                me.SelectToggle( item, focus, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            case 869: // SelectRange
            {
                // Arguments are read in the order first element, second element, focus flag.
                var index0 = (VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
                var index1 = (VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
                var focus = RemotingUtils.ReadBoolean(r, ref pos);

                me.SelectRange( index0, index1, focus, delegate( Result result )
                {
                    if ( result.IsSuccess )
                    {
                        cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else
                    {
                        cb_result( new Result<byte[]>( result ) );
                    }
                } );
                break;
            }

            // Dispose runs synchronously and this case returns without invoking cb_result.
            case 870: // Dispose
            {
                me.Dispose();
                break;
            }

            default:
            {
                // This MissingMethodException is the broker remoting type, not
                // System.MissingMethodException.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
            }
        }
    }
}

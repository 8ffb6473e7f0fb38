/*
 * Three remoting adapters connect backup status, backup management and Swim objects to a
 * byte-level remoting context shared through the injected _cx. Each adapter builds a proxy for an
 * object id and hands incoming property bytes to that proxy. It serializes a live object as tagged
 * fields ending with a zero tag and dispatches numbered method calls by reading arguments from a
 * buffer at a moving position. Calls that report back asynchronously encode their value into a
 * byte array for cb_result, or pass a failure on unchanged. Only the backup status adapter
 * forwards an event, turning Done into notification 48.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using Base;
using Zalsabex.Broker.Remoting;
using System.IO;
using Zalsabex.Broker;
using P = Zalsabex.Broker.Remoting.PropertyMapping;
using I = Zalsabex.Broker.Remoting.RemotingUtils;
using V = System.Collections.Generic.IList<Zalsabex.Broker.Api.RestoreItem>;
using R = Zalsabex.Broker.Api.RestoreItem;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for BackupStatus; it also relays the object's Done event as a remote notification.
/// </summary>
public class
Eldelin_Broker_Api_BackupStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	/// <summary>
	/// Context shared by every member: it builds proxies, receives event notifications and is
	/// passed into each proxy.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	
	public Eldelin_Broker_Api_BackupStatus_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx )
	{
		_cx = cx;
	}
	
	/// <summary>
	/// Proxies get the same context as the adapter, so a proxy and its adapter always talk through
	/// one connection state.
	/// </summary>
	public object Create( long oid ) 
	{
		return new Eldelin_Broker_Api_BackupStatus_Proxy( _cx, oid );
	}
	
	/// <summary>
	/// obj must be the proxy built by Create; any other type fails the cast. pos is passed by
	/// reference, so the proxy advances the caller's read position past the bytes it consumes.
	/// </summary>
	public void Populate( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) 
	{
		var t = (Eldelin_Broker_Api_BackupStatus_Proxy)obj;
		t.Populate(props, initial, r, ref pos );
	}
	
	/// <summary>
	/// Each field is written as a flex-int tag followed by its value, in ascending tag order, with
	/// a null field omitted entirely. Tag 0 ends the record.
	/// </summary>
	public void
	Serialize(object obj, Stream stream) 
	{
		var d = (Zalsabex.Broker.Api.BackupStatus)obj;
		// The value writer matches the field type: strings use WriteString, ProgressPercent uses
		// WriteOptionalInteger, and the six time fields use WriteOptionalDateTime.
		if( d.ProgressState != null )
		{
			RemotingUtils.WriteFlexInt( 1, stream );
			RemotingUtils.WriteString(d.ProgressState, stream);
		}
		if( d.ProgressPercent != null )
		{
			RemotingUtils.WriteFlexInt( 2, stream );
			RemotingUtils.WriteOptionalInteger(d.ProgressPercent, stream);
		}
		if( d.LastSuccessfulBackupTime != null )
		{
			RemotingUtils.WriteFlexInt( 3, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastSuccessfulBackupTime, stream);
		}
		if( d.LastSuccessfulAutoBackupTime != null )
		{
			RemotingUtils.WriteFlexInt( 4, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastSuccessfulAutoBackupTime, stream);
		}
		if( d.LastFailedBackupTime != null )
		{
			RemotingUtils.WriteFlexInt( 5, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastFailedBackupTime, stream);
		}
		if( d.LastSuccessfulBackupTimeUtc != null )
		{
			RemotingUtils.WriteFlexInt( 6, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastSuccessfulBackupTimeUtc, stream);
		}
		if( d.LastSuccessfulAutoBackupTimeUtc != null )
		{
			RemotingUtils.WriteFlexInt( 7, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastSuccessfulAutoBackupTimeUtc, stream);
		}
		if( d.LastFailedBackupTimeUtc != null )
		{
			RemotingUtils.WriteFlexInt( 8, stream );
			RemotingUtils.WriteOptionalDateTime(d.LastFailedBackupTimeUtc, stream);
		}
		if( d.LastFailedBackupError != null )
		{
			RemotingUtils.WriteFlexInt( 9, stream );
			RemotingUtils.WriteString(d.LastFailedBackupError, stream);
		}
		// The closing zero tag is written even when every field was null, so an empty status
		// serializes to just this terminator.
		RemotingUtils.WriteFlexInt( 0, stream );
	}
    
	/// <summary>
	/// Each Bind adds one subscription. Binding the same object twice would send every Done
	/// notification twice until Unbind is called the same number of times.
	/// </summary>
	public void Bind( object obj ) 
	{
		var b = (Zalsabex.Broker.Api.BackupStatus)obj;
		b.Done += ev_Done;
	}
	
	/// <summary>
	/// Removes the handler added by Bind; ev_Done is a method group, so the removal matches the
	/// delegate added earlier on this same adapter instance.
	/// </summary>
	public void Unbind( object obj )
	{
		var b = (Zalsabex.Broker.Api.BackupStatus)obj;
		b.Done -= ev_Done;
	}
	
	/// <summary>
	/// The message string is the only payload; the status object itself identifies the source
	/// through the first argument of NotifyEvent.
	/// </summary>
	public void ev_Done( Zalsabex.Broker.Api.BackupStatus arg1, string arg2 )
	{
		using( var stream = new MemoryStream() )
		{
			RemotingUtils.WriteString( arg2, stream );
			// 48 is the event number sent with the notification, and the payload is exactly the
			// bytes written by WriteString above.
			_cx.NotifyEvent(arg1, 48, stream.ToArray() );
		}
	}
	
	/// <summary>
	/// Both methods here are fire-and-forget, so cb_result is never invoked and neither case reads
	/// anything from r.
	/// </summary>
	public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) 
	{
		var d = (Zalsabex.Broker.Api.BackupStatus)obj;
		switch( methodid )
		{
			case 188:
			{
				// Cancel
                d.Cancel();
                break;
			}
			case 189:
			{
				// BreakDelay
                d.BreakDelay();
                break;
			}
			// Any id other than 188 or 189 throws before touching the object.
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
		}
	}
}

/// <summary>
/// Adapter for Backups; it has no events, so Bind and Unbind do nothing, and most of its methods
/// answer through cb_result.
/// </summary>
public class
Eldelin_Broker_Api_Backups_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	
	public Eldelin_Broker_Api_Backups_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create( long oid ) 
	{
		return new Eldelin_Broker_Api_Backups_Proxy( _cx, oid );
	}
	
	public void Populate( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) 
	{
		var t = (Eldelin_Broker_Api_Backups_Proxy)obj;
		t.Populate(props, initial, r, ref pos );
	}
	
	/// <summary>
	/// Tags 1 to 3 hold object references written through the context's PutObject rather than
	/// inline values; tag 4 is a boolean.
	/// </summary>
	public void
	Serialize(object obj, Stream stream) 
	{
		var d = (Zalsabex.Broker.Api.Backups)obj;
		if( d.AutomaticBackups != null )
		{
			RemotingUtils.WriteFlexInt( 1, stream );
			_cx.PutObject(d.AutomaticBackups, stream);
		}
		if( d.ImmediateBackup != null )
		{
			RemotingUtils.WriteFlexInt( 2, stream );
			_cx.PutObject(d.ImmediateBackup, stream);
		}
		if( d.RestoreProgress != null )
		{
			RemotingUtils.WriteFlexInt( 3, stream );
			_cx.PutObject(d.RestoreProgress, stream);
		}
		// A false value writes no bytes, exactly like an unset field, so only true is ever sent
		// for tag 4.
		if( d.IsRestoreBackup2Supported != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 4, stream );
			RemotingUtils.WriteBoolean(d.IsRestoreBackup2Supported, stream);
		}
		// The terminator keeps the record readable even when all four fields are skipped.
		RemotingUtils.WriteFlexInt( 0, stream );
	}
    
	/// <summary>
	/// Backups raises no events that are forwarded here, so binding and unbinding have nothing to
	/// attach.
	/// </summary>
	public void Bind( object obj ) 
	{
	}
	
	public void Unbind( object obj )
	{
	}
	
	/// <summary>
	/// Arguments are read in the declared parameter order, each read moving pos forward. Reordering
	/// the reads would shift every later argument.
	/// </summary>
	public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) 
	{
		var d = (Zalsabex.Broker.Api.Backups)obj;
		switch( methodid )
		{
			case 178:
			{
				// AddAutomaticBackupDestination
        		var config = (Zalsabex.Broker.Api.AutomaticBackupDestinationConfig)_cx.GetObject( r, ref pos );
                d.AddAutomaticBackupDestination(config, result =>
                {
                	// On success the returned object is written with PutObject and its bytes
                	// become the reply; on failure the failed result is wrapped as a byte[] result
                	// instead.
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			_cx.PutObject(result.Value, arg);
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 179:
			{
				// RemoveAutomaticBackupDestination
        		var destination = (Zalsabex.Broker.Api.AutomaticBackupDestination)_cx.GetObject( r, ref pos );
                d.RemoveAutomaticBackupDestination(destination, result =>
                {
                	// A successful call with no return value replies with
                	// RemotingUtils.EmptyBytes, so the caller still receives an answer.
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 180:
			{
				// EditAutomaticBackupDestination
        		var destination = (Zalsabex.Broker.Api.AutomaticBackupDestination)_cx.GetObject( r, ref pos );
        		var config = (Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig)_cx.GetObject( r, ref pos );
                d.EditAutomaticBackupDestination(destination, config, result =>
                {
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 181:
			{
				// StartAutomaticBackupNow
        		var destination = (Zalsabex.Broker.Api.AutomaticBackupDestination)_cx.GetObject( r, ref pos );
                // StartAutomaticBackupNow, StartImmediateBackupNow, RestoreBackup2 and
                // ClearRestoreProgress take no callback, so cb_result stays uninvoked for them.
                d.StartAutomaticBackupNow(destination);
                break;
			}
			case 182:
			{
				// StartImmediateBackupNow
        		var folder = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject( r, ref pos );
                d.StartImmediateBackupNow(folder);
                break;
			}
			case 183:
			{
				// GetRestoreItems
        		var destination = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject( r, ref pos );
                d.GetRestoreItems(destination, result =>
                {
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			// The length prefix surrounds the count and all the items, so Begin
                			// must come first and End last. For 3 items the bytes inside the
                			// prefix are the integer 3 followed by three PutObject records.
                			var prefix = RemotingUtils.BeginLengthPrefix(arg);
                			RemotingUtils.WriteInteger( result.Value.Count, arg );
                			foreach( var restoreItem in result.Value )
                			{
                				_cx.PutObject(restoreItem, arg);
                			}
                			RemotingUtils.EndLengthPrefix(arg, prefix );
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 184:
			{
				// RestoreBackup
        		var source = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject( r, ref pos );
				// downloadPath and restoreDate are plain strings that follow the source object in
				// the buffer; the same three-part layout is read again for RemoveBackup.
				var downloadPath = RemotingUtils.ReadString(r, ref pos);
				var restoreDate = RemotingUtils.ReadString(r, ref pos);
                d.RestoreBackup(source, downloadPath, restoreDate, result =>
                {
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			_cx.PutObject(result.Value, arg);
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 185:
			{
				// RestoreBackup2
        		var source = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject( r, ref pos );
				var downloadPath = RemotingUtils.ReadString(r, ref pos);
				var restoreDate = RemotingUtils.ReadString(r, ref pos);
                // Same arguments as case 184, but no result is sent back through cb_result.
                d.RestoreBackup2(source, downloadPath, restoreDate);
                break;
			}
			case 186:
			{
				// ClearRestoreProgress
                d.ClearRestoreProgress();
                break;
			}
			case 187:
			{
				// RemoveBackup
        		var destination = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject( r, ref pos );
				var downloadPath = RemotingUtils.ReadString(r, ref pos);
				var restoreDate = RemotingUtils.ReadString(r, ref pos);
                // The reply carries whatever object RemoveBackup returns, encoded the same way as
                // the RestoreBackup result.
                d.RemoveBackup(destination, downloadPath, restoreDate, result =>
                {
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			_cx.PutObject(result.Value, arg);
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			// Ids outside 178 to 187 throw without reading from r.
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
		}
	}
}

/// <summary>
/// Adapter for Swim; like Backups it forwards no events and mixes fire-and-forget calls with
/// callback calls.
/// </summary>
public class
Eldelin_Broker_Api_Swim_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	
	public Eldelin_Broker_Api_Swim_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create( long oid ) 
	{
		return new Eldelin_Broker_Api_Swim_Proxy( _cx, oid );
	}
	
	public void Populate( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) 
	{
		var t = (Eldelin_Broker_Api_Swim_Proxy)obj;
		t.Populate(props, initial, r, ref pos );
	}
	
	/// <summary>
	/// Thirteen tagged fields in ascending order: strings inline, Zone and Description as object
	/// references, and the rest as booleans sent only when true.
	/// </summary>
	public void
	Serialize(object obj, Stream stream) 
	{
		var d = (Zalsabex.Broker.Api.Swim)obj;
		if( d.SwimType != null )
		{
			RemotingUtils.WriteFlexInt( 1, stream );
			RemotingUtils.WriteString(d.SwimType, stream);
		}
		if( d.SwimStatus != null )
		{
			RemotingUtils.WriteFlexInt( 2, stream );
			RemotingUtils.WriteString(d.SwimStatus, stream);
		}
		// Every boolean field follows this rule, so a Swim with all flags false writes none of
		// tags 3, 4 and 7 to 12.
		if( d.IsEnabled != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 3, stream );
			RemotingUtils.WriteBoolean(d.IsEnabled, stream);
		}
		if( d.IsRecomputing != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 4, stream );
			RemotingUtils.WriteBoolean(d.IsRecomputing, stream);
		}
		// Object-valued fields go through the context so references are encoded the same way as
		// method results.
		if( d.Zone != null )
		{
			RemotingUtils.WriteFlexInt( 5, stream );
			_cx.PutObject(d.Zone, stream);
		}
		if( d.Description != null )
		{
			RemotingUtils.WriteFlexInt( 6, stream );
			_cx.PutObject(d.Description, stream);
		}
		if( d.SupportsFeedback != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 7, stream );
			RemotingUtils.WriteBoolean(d.SupportsFeedback, stream);
		}
		if( d.SupportsGetLog != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 8, stream );
			RemotingUtils.WriteBoolean(d.SupportsGetLog, stream);
		}
		if( d.SupportsExplicitFilter != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 9, stream );
			RemotingUtils.WriteBoolean(d.SupportsExplicitFilter, stream);
		}
		if( d.ExplicitFilter != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 10, stream );
			RemotingUtils.WriteBoolean(d.ExplicitFilter, stream);
		}
		if( d.SupportsLibraryOnly != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 11, stream );
			RemotingUtils.WriteBoolean(d.SupportsLibraryOnly, stream);
		}
		if( d.LibraryOnly != default(bool) )
		{
			RemotingUtils.WriteFlexInt( 12, stream );
			RemotingUtils.WriteBoolean(d.LibraryOnly, stream);
		}
		if( d.DebugId != null )
		{
			RemotingUtils.WriteFlexInt( 13, stream );
			RemotingUtils.WriteString(d.DebugId, stream);
		}
		// Tag 0 closes the record whatever was written before it.
		RemotingUtils.WriteFlexInt( 0, stream );
	}
    
	/// <summary>
	/// No handlers are attached, so Unbind has nothing to remove either.
	/// </summary>
	public void Bind( object obj ) 
	{
	}
	
	public void Unbind( object obj )
	{
	}
	
	/// <summary>
	/// Cases 168, 169 and 173 read a list, while the others read at most one object plus a string
	/// or boolean.
	/// </summary>
	public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) 
	{
		var d = (Zalsabex.Broker.Api.Swim)obj;
		switch( methodid )
		{
			case 166:
			{
				// Clear
                d.Clear();
                break;
			}
			case 167:
			{
				// ThumbsUp
        		var item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
                d.ThumbsUp(item);
                break;
			}
			case 168:
			{
				// AddToQueue
				RemotingUtils.ReadInteger(r, ref pos);
				IList<Zalsabex.Broker.Api.TransportItem> items;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					// Capacity is the count clamped to the bytes left and to zero. For example, a
					// count of 1000 with 40 bytes remaining gives 40, and a count of -3 gives 0,
					// in which case the loop also runs zero times.
					items = new List<Zalsabex.Broker.Api.TransportItem>( Math.Max( 0, Math.Min( count, r.Length - pos ) ) );
					// Each element is read with GetObject in order, so after the loop pos sits
					// just past the last item.
					for( int i = 0; i < count; i++ )
					{
					var element = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
					items.Add( element );
					}
				}
                d.AddToQueue(items, result =>
                {
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 169:
			{
				// PickAnother
				RemotingUtils.ReadInteger(r, ref pos);
				// Same list layout and capacity rule as AddToQueue; only the called method
				// differs.
				IList<Zalsabex.Broker.Api.TransportItem> items;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					items = new List<Zalsabex.Broker.Api.TransportItem>( Math.Max( 0, Math.Min( count, r.Length - pos ) ) );
					for( int i = 0; i < count; i++ )
					{
					var element = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
					items.Add( element );
					}
				}
                d.PickAnother(items, result =>
                {
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 170:
			{
				// SetThumbsUp
        		var item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
				var thumbsUp = RemotingUtils.ReadBoolean(r, ref pos);
                d.SetThumbsUp(item, thumbsUp);
                break;
			}
			case 171:
			{
				// ThumbsDown
        		var item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
                d.ThumbsDown(item);
                break;
			}
			case 172:
			{
				// Feedback
        		var item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
				var comment = RemotingUtils.ReadString(r, ref pos);
                d.Feedback(item, comment);
                break;
			}
			case 173:
			{
				// RemoveItems
				RemotingUtils.ReadInteger(r, ref pos);
				// The list is built as a List and then exposed as IEnumerable, because RemoveItems
				// takes that type and replies with no callback.
				IEnumerable<Zalsabex.Broker.Api.TransportItem> items;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					var list = new List<Zalsabex.Broker.Api.TransportItem>( Math.Max( 0, Math.Min( count, r.Length - pos ) ) );
					for( int i = 0; i < count; i++ )
					{
					var element = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject( r, ref pos );
					list.Add( element );
					}
					// items gets the finished list only after all count elements have been read,
					// so it is never seen half-filled.
					items = list;
				}
                d.RemoveItems(items);
                break;
			}
			case 174:
			{
				// GetLog
                d.GetLog(result =>
                {
                	// The log string is written with WriteString, and the resulting bytes alone
                	// form the reply.
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			RemotingUtils.WriteString(result.Value, arg);
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 175:
			{
				// SetExplicitFilter
				var value = RemotingUtils.ReadBoolean(r, ref pos);
                // Only a single boolean follows in the buffer; success replies with empty bytes.
                d.SetExplicitFilter(value, result =>
                {
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 176:
			{
				// SetLibraryOnly
				var value = RemotingUtils.ReadBoolean(r, ref pos);
                d.SetLibraryOnly(value, result =>
                {
                	if( result.IsSuccess )  cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			case 177:
			{
				// UpcomingItemsQuery
                d.UpcomingItemsQuery(result =>
                {
                	// The query result is encoded as one object through PutObject; a failure is
                	// forwarded the same way as in the other callback cases.
                	if( result.IsSuccess )
                	{
                		using( var arg = new MemoryStream() )
                		{
                			_cx.PutObject(result.Value, arg);
                			cb_result.Invoke(new Result<byte[]>(arg.ToArray()));
                		}
                	}
				    else cb_result.Invoke(new Result<byte[]>(result));
                }); 
                break;
			}
			// Ids outside 166 to 177 throw before any argument is read.
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
		}
	}
}

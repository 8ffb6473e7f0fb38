/*
 * Converts VoiceSearchParameters to and from the remoting byte format. The format is a list of
 * flex-int keys with values, ending at key 0. Most members are plain strings, flags or integers
 * read and written through RemotingUtils. The genre and mood name lists instead go through the
 * remoting context, which reads and writes whole objects. Create gives a blank instance for
 * Populate to fill, and Serialize writes members in key order 1 to 12. The type holds data only,
 * so Bind and Unbind are empty and calls are refused.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_VoiceSearchParameters_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context used to read and write the two DataList&lt;String&gt; members as nested
		/// objects.
		/// </summary>
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_VoiceSearchParameters_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.VoiceSearchParameters();
		}

		/// <summary>
		/// Keys until 0 index props, and LocalId selects the member. Unknown ids are skipped so pos
		/// stays aligned. Absent members are left unchanged.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.VoiceSearchParameters)obj;
			int k;
			while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
			{
				var p = props[k];
				switch (p.LocalId)
				{
				case 1:
					h.ProfileId = RemotingUtils.ReadSooid( r, ref pos );
					break;
				case 2:
					h.IncludeHiddenItems = RemotingUtils.ReadBoolean( r, ref pos );
					break;
				case 3:
					h.Assistant = RemotingUtils.ReadString( r, ref pos );
					break;
				case 4:
					h.MediaName = RemotingUtils.ReadString( r, ref pos );
					break;
				case 5:
					h.ArtistName = RemotingUtils.ReadString( r, ref pos );
					break;
				case 6:
					h.AlbumName = RemotingUtils.ReadString( r, ref pos );
					break;
				case 7:
					// The context decodes the nested object, and the result is cast to
					// DataList<String>. Any other type read here throws InvalidCastException.
					h.GenreNames = (Zalsabex.Broker.Api.DataList<String>)_cx.GetObject( r, ref pos );
					break;
				case 8:
					h.MoodNames = (Zalsabex.Broker.Api.DataList<String>)_cx.GetObject( r, ref pos );
					break;
				case 9:
					h.MediaType = RemotingUtils.ReadString( r, ref pos );
					break;
				case 10:
					h.SortOrder = RemotingUtils.ReadString( r, ref pos );
					break;
				case 11:
					h.ResultCount = RemotingUtils.ReadInteger( r, ref pos );
					break;
				case 12:
					h.UiLanguage = RemotingUtils.ReadString( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// Null strings and lists, a false flag, a ResultCount of 0 and a default ProfileId are all
		/// omitted. Example: MediaName "song" and ResultCount 5 give key 4, "song", key 11, 5, then
		/// 0.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.VoiceSearchParameters)obj;
			if ( h.ProfileId != default(Sooid) )
			{
				RemotingUtils.WriteFlexInt( 1, stream );
				RemotingUtils.WriteSooid( h.ProfileId, stream );
			}

			if (h.IncludeHiddenItems)
			{
				RemotingUtils.WriteFlexInt( 2, stream );
				RemotingUtils.WriteBoolean( h.IncludeHiddenItems, stream );
			}

			if ( h.Assistant != null )
			{
				RemotingUtils.WriteFlexInt( 3, stream );
				RemotingUtils.WriteString( h.Assistant, stream );
			}

			if ( h.MediaName != null )
			{
				RemotingUtils.WriteFlexInt( 4, stream );
				RemotingUtils.WriteString( h.MediaName, stream );
			}

			if ( h.ArtistName != null )
			{
				RemotingUtils.WriteFlexInt( 5, stream );
				RemotingUtils.WriteString( h.ArtistName, stream );
			}

			if ( h.AlbumName != null )
			{
				RemotingUtils.WriteFlexInt( 6, stream );
				RemotingUtils.WriteString( h.AlbumName, stream );
			}

			// Lists are written by the context rather than RemotingUtils, so they are decoded with
			// GetObject in Populate. A null list sends no key at all.
			if ( h.GenreNames != null )
			{
				RemotingUtils.WriteFlexInt( 7, stream );
				_cx.PutObject( h.GenreNames, stream, false );
			}

			if ( h.MoodNames != null )
			{
				RemotingUtils.WriteFlexInt( 8, stream );
				_cx.PutObject( h.MoodNames, stream, false );
			}

			if ( h.MediaType != null )
			{
				RemotingUtils.WriteFlexInt( 9, stream );
				RemotingUtils.WriteString( h.MediaType, stream );
			}

			if ( h.SortOrder != null )
			{
				RemotingUtils.WriteFlexInt( 10, stream );
				RemotingUtils.WriteString( h.SortOrder, stream );
			}

			if ( h.ResultCount != default(System.Int32) )
			{
				RemotingUtils.WriteFlexInt( 11, stream );
				RemotingUtils.WriteInteger( h.ResultCount, stream );
			}

			if ( h.UiLanguage != null )
			{
				RemotingUtils.WriteFlexInt( 12, stream );
				RemotingUtils.WriteString( h.UiLanguage, stream );
			}

			RemotingUtils.WriteFlexInt( 0, stream );
		}

		public void Bind( object obj )
		{
		}

		public void Unbind( object obj )
		{
		}

		/// <summary>
		/// Refuses every method id with NotSupported.
		/// </summary>
		public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
		{
			cb_result(Status.NotSupported);
		}
	}
}

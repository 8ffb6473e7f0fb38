/*
 * Exposes broker radio types to the Zendazo scripting layer through static extension classes.
 * Their attributes pair a lower-case name with a property of the extended type, and their static
 * methods add computed properties and callable methods. Most asynchronous methods wrap one broker
 * call and turn its Result into a status string plus the value, or into null when the call failed.
 * Ids passed in from scripts go through ConvertId. Saving a channel with a new image takes the
 * longest path. The image, whether built locally or fetched over HTTP, is first uploaded to the
 * broker, and the channel is then saved with the stored image.
 */
namespace Zalsabex.Client.Models
{
	using System;
	using System.Linq;

	using Base;

	using Zalsabex.Broker.Api;

	[Zendazo.Extension( typeof( RadioBrowseCriteria ) )]
	[Zendazo.ExposeProperty( "ordering", "Ordering" )]
	[Zendazo.ExposeProperty( "require_is_explicit", "RequireIsExplicit" )]
	[Zendazo.ExposeProperty( "exclude_is_explicit", "ExcludeIsExplicit" )]
	[Zendazo.ExposeProperty( "require_has_advertising", "RequireHasAdvertising" )]
	[Zendazo.ExposeProperty( "exclude_has_advertising", "ExcludeHasAdvertising" )]
	[Zendazo.ExposeProperty( "require_languages", "RequireLanguages" )]
	[Zendazo.ExposeProperty( "category", "Category" )]
	[Zendazo.ExposeProperty( "genre", "Genre" )]
	[Zendazo.ExposeProperty( "max_distance", "MaxDistance" )]
	public static class brooexposure_BROKERRadioBrowseCriteria
	{
		public static RadioBrowseCriteria method_copy( RadioBrowseCriteria r )
		{
			return r.Copy();
		}
	}

	[Zendazo.Extension( typeof( ChannelData ) )]
	[Zendazo.ExposeProperty( "name", "Name" )]
	[Zendazo.ExposeProperty( "website", "Website" )]
	[Zendazo.ExposeProperty( "location", "Location" )]
	[Zendazo.ExposeProperty( "band", "Band" )]
	[Zendazo.ExposeProperty( "frequency", "Frequency" )]
	[Zendazo.ExposeProperty( "description", "Description" )]
	[Zendazo.ExposeProperty( "image", "Image" )]
	[Zendazo.ExposeProperty( "media_urls", "MediaUrls" )]
	[Zendazo.ExposeProperty( "source_ids", "SourceIds" )]
	public static class brooexposure_ChannelData
	{
		/// <summary>
		/// A shared separator array for Split, so the setter does not build a new one on every
		/// call.
		/// </summary>
		static readonly char[] _comma = new char[] { ',' };

		public static string property_get_languages( ChannelData cd )
		{
			// Joins with a comma and a space. The setter splits on the comma and trims, so the two
			// round-trip.
			return string.Join( ", ", cd.Languages );
		}

		public static void property_set_languages( ChannelData cd, string value )
		{
			// Null or blank parts become an empty list. For example " en, ,fr" gives [en, fr].
			cd.Languages = ( value ?? "" ).Split( _comma, StringSplitOptions.RemoveEmptyEntries ).Select( x => x.Trim() ).Where( x => !string.IsNullOrEmpty( x ) ).ToList();
		}
	}

	[Zendazo.Extension( typeof( Channel ) )]
	[Zendazo.ExposeProperty( "channel_id", "ChannelId" )]
	[Zendazo.ExposeProperty( "content_location", "ContentLocation" )]
	[Zendazo.ExposeProperty( "name", "Name" )]
	[Zendazo.ExposeProperty( "type", "Type" )]
	[Zendazo.ExposeProperty( "website", "Website" )]
	[Zendazo.ExposeProperty( "location", "Location" )]
	[Zendazo.ExposeProperty( "band", "Band" )]
	[Zendazo.ExposeProperty( "frequency", "Frequency" )]
	[Zendazo.ExposeProperty( "description", "Description" )]
	[Zendazo.ExposeProperty( "image", "Image" )]
	[Zendazo.ExposeProperty( "is_in_library", "IsInLibrary" )]
	[Zendazo.ExposeProperty( "is_deletable", "IsDeletable" )]
	[Zendazo.ExposeProperty( "is_editable", "IsEditable" )]
	[Zendazo.ExposeProperty( "keywords", "Keywords" )]
	[Zendazo.ExposeProperty( "categories", "Categories" )]
	[Zendazo.ExposeProperty( "streams", "Streams" )]
	[Zendazo.ExposeProperty( "has_advertising", "HasAdvertising" )]
	[Zendazo.ExposeProperty( "is_explicit", "IsExplicit" )]
	public static class brooexposure_Channel
	{
		public static bool property_get_is_ad_free( Channel channel )
		{
			// Only an explicit false counts as ad-free, so an unknown value is reported as not
			// ad-free.
			return channel.HasAdvertising == false;
		}

		/// <summary>
		/// Returns null when the channel has no import date. Otherwise the stored time is converted
		/// to local time before it becomes a NullDate, so the date follows the device's time zone.
		/// </summary>
		public static Zalsabex.NullDate property_get_import_date( Channel album )
		{
			return album.ImportDate.HasValue ? album.ImportDate.Value.ToLocalTime().ToNullDate() : null;
		}

		/// <summary>
		/// Joined the same way as ChannelData's languages, with a comma and a space.
		/// </summary>
		public static string property_get_languages( Channel c )
		{
			return string.Join( ", ", c.Languages );
		}
	}

	[Zendazo.Extension( typeof( Radio ) )]
	[Zendazo.ExposeProperty( "country_code", "CountryCode" )]
	public static class brooexposure_BROKERRadio
	{
		public static void method_add_channel_by_url( Radio r, string url, Action<string, ChannelData> cb )
		{
			r.AddChannelByUrl( url, delegate( Result< ChannelData > result )
			{
				// The value is handed on only on success. On failure the callback gets the status
				// and null.
				cb( result.Status, result.IsSuccess ? result.Value : null );
			} );
		}

		/// <summary>
		/// The lookup uses only the channel's id, so ch needs nothing else to be set.
		/// </summary>
		public static void method_get_channel_data( Radio r, Channel ch, Action<string, ChannelData> cb )
		{
			r.GetChannelData( ch.ChannelId, delegate( Result< ChannelData > result )
			{
				cb( result.Status, result.IsSuccess ? result.Value : null );
			} );
		}

		/// <summary>
		/// Because the method is async void, the caller gets no task, and the outcome arrives only
		/// through cb. On each path below cb is called once, with the status of the upload, the
		/// save or the network check.
		/// </summary>
		public static async void method_create_or_edit( Radio r, ChannelData data, Action<string> cb )
		{
			// A locally built image must be uploaded first, and the channel is saved only with the
			// stored image that comes back.
			if( data.Image is FakeBrokerImage )
			{
				// Upload the image
				Zalsabex.Client.RootBase.Instance.Broker.Images.AddImage( ( ( FakeBrokerImage )( object )data.Image ).Data, delegate( Result<Zalsabex.Broker.Api.Image> imgres )
				{
					// If the upload fails, the channel is not saved and cb gets the upload's
					// status.
					if( imgres.IsSuccess )
					{
						// The uploaded image replaces the local one in data itself, so the
						// caller's object holds the stored image from here on.
						data.Image = imgres.Value;

						r.CreateOrEdit( data, delegate( Result result )
						{
							cb( result.Status );
						} );
						// This return keeps the failure callback below from also running after a
						// successful upload.
						return;
					}
					
					cb( imgres.Status);
				} );
			}
			else if( data.Image != null && data.Image.Url != null && data.Image.ImageId == null )
			{
				// An image that has a URL but no image id is downloaded first and then uploaded,
				// just like a local image.
				EasyHttp.Params hurl = new EasyHttp.Params();
				hurl.Url = data.Image.Url;
				System.Threading.CancellationToken ct;
				// A default token means this download cannot be cancelled from here.
				ct = default( System.Threading.CancellationToken );
				// The HTTP result is disposed when this block ends. By then the body has already
				// been read into buf, before the upload starts.
				using( IHttpResult hres = await EasyHttp.GetAsync( hurl, ct ) )
				{
					// Any status other than 200 is reported as a network error, and the channel is
					// not saved.
					if( hres.StatusCode == 200 )
					{
						ByteBuffer buf;
						try
						{
							// Any failure while reading the body is reported as a network error,
							// whatever the exception was.
							buf = await hres.GetByteBufferAsync( default( System.Threading.CancellationToken ) );
						}
						catch
						{
							cb( Status.NetworkError );
							return;
						}

						// Upload the image
						Zalsabex.Client.RootBase.Instance.Broker.Images.AddImage( buf.ToArray(), delegate( Result<Zalsabex.Broker.Api.Image> imgres )
						{
							if( imgres.IsSuccess )
							{
								data.Image = imgres.Value;

								r.CreateOrEdit( data, delegate( Result result )
								{
									cb( result.Status );
								} );
								return;
							}

							cb( imgres.Status );
						} );
					}
					else
					{
						cb( Status.NetworkError );
					}
				}
			}
			else
			{
				// An image that is already stored, or no image at all, is saved directly.
				r.CreateOrEdit( data, delegate( Result result )
				{
					cb( result.Status );
				} );
			}
		}

		public static bool constmethod_validate_url( Radio r, string url )
		{
			Uri uri;
			// Only absolute http and https URLs pass. Relative URLs and other schemes fail.
			if( Uri.TryCreate( url, UriKind.Absolute, out uri ) )
			{
				if( uri.Scheme == "http" || uri.Scheme == "https" )
				{
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Scripts may pass either an id or its string form. Any other type throws.
		/// </summary>
		static Sooid ConvertId( object o )
		{
			if( o is Sooid )
			{
				return ( Sooid )o;
			}
			else if( o is string )
			{
				return new Sooid( ( string )o );
			}
			else
			{
				throw new ArgumentException( "o" );
			}
		}

		/// <summary>
		/// A categoryid of the wrong type makes ConvertId throw before the broker is called, so cb
		/// is never called.
		/// </summary>
		public static void method_get_category( Radio radio, object categoryid, Action<string, RadioCategory> cb )
		{
			radio.GetCategory( ConvertId( categoryid ), delegate( Result<RadioCategory> r )
			{
				cb( r.Status, r.IsSuccess ? r.Value : null );
			} );
		}

		/// <summary>
		/// Takes the channel id in either form that ConvertId accepts, and fails the same way on
		/// any other type.
		/// </summary>
		public static void method_get_channel( Radio radio, object channelid, Action<string, Channel> cb )
		{
			radio.GetChannel( ConvertId( channelid ), delegate( Result<Channel> r )
			{
				cb( r.Status, r.IsSuccess ? r.Value : null );
			} );
		}

		/// <summary>
		/// Browsing is scoped to the given profile's id. count is passed to the broker as is, null
		/// included.
		/// </summary>
		public static void method_browse_channels( Radio radio, Profile profile, RadioBrowseCriteria criteria, int? count, Action<string, DataList<Channel>> cb )
		{
			radio.BrowseChannels( profile.ProfileId, criteria, count, delegate( Result<DataList<Channel>> r )
			{
				cb( r.Status, r.IsSuccess ? r.Value : null );
			} );
		}

		public static void method_browse_languages( Radio radio, Profile profile, RadioBrowseCriteria criteria, Action<string, DataList<string>> cb )
		{
			radio.BrowseLanguages( profile.ProfileId, criteria, delegate( Result<DataList<string>> r )
			{
				cb( r.Status, r.IsSuccess ? r.Value : null );
			} );
		}

		public static void method_browse_categories( Radio radio, Profile profile, RadioBrowseCriteria criteria, Action<string, DataList<RadioCategory>> cb )
		{
			radio.BrowseCategories( profile.ProfileId, criteria, delegate( Result<DataList<RadioCategory>> r )
			{
				cb( r.Status, r.IsSuccess ? r.Value : null );
			} );
		}

		public static RadioBrowseCriteria method_new_browse_criteria( Radio radio )
		{
			return new RadioBrowseCriteria();
		}

		/// <summary>
		/// The channel and stream objects are passed to the broker themselves, rather than their
		/// ids.
		/// </summary>
		public static void method_make_stream_default( Radio radio, Channel channel, ChannelStream stream, Action<string> cb )
		{
			radio.MakeStreamDefault( channel, stream, delegate( Result r )
			{
				cb( r.Status );
			} );
		}

		public static void method_remove_from_library( Radio radio, System.Collections.Generic.IList<Channel> channels, Action<string> cb )
		{
			radio.RemoveFromLibrary( channels, delegate( Result result )
			{
				// The callback is optional here, unlike the other methods.
				if( cb != null )
				{
					cb( result.Status );
				}
			} );
		}

		/// <summary>
		/// Like method_remove_from_library, this accepts a null cb.
		/// </summary>
		public static void method_add_to_library( Radio radio, System.Collections.Generic.IList<Channel> channels, Action<string> cb )
		{
			radio.AddToLibrary( channels, delegate( Result result )
			{
				if( cb != null )
				{
					cb( result.Status );
				}
			} );
		}
	}
}

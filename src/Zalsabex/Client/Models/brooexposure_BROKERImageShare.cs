/*
 * Adds share-image operations to ImageShare for the binding layer. The three generate methods zip
 * parallel lists into credit, related-artist or content records and build a quote only from
 * non-blank text. They then call the broker, passing the user's language preferences, and report
 * the result status string to the callback. The Imgur upload and the save methods read the image
 * stream on the thread pool. They post every callback back to the calling thread captured
 * beforehand, and call NotifyShared only after a success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models;

[Extension(typeof(Zalsabex.Broker.Api.ImageShare))]
[ExposeProperty("imageobj", "Image")]
[ExposeMethod("discard", "Destroy")]
public static class brooexposure_BROKERImageShare
{
	/// <summary>
	/// relations must have at least as many items as artists, and contents at least as many as
	/// headers. Otherwise the indexer throws.
	/// </summary>
	public static void method_generate_artist_image(Zalsabex.Broker.Api.ImageShare o, Zalsabex.Broker.Api.PerformerBase artistbase, String artistname, String quote, String author, IList<Zalsabex.Broker.Api.AlbumBase> albums, IList<Zalsabex.Broker.Api.PerformerBase> artists, IList<String> relations, IList<String> genres, IList<String> headers, IList<String> contents, Action<String> cb)
	{
		List<Zalsabex.Broker.Api.SharingRelatedArtist> similar;
		List<Zalsabex.Broker.Api.SharingArtistContent> artistcontents;
		similar = new List<Zalsabex.Broker.Api.SharingRelatedArtist>();
		if(artists != null)
		{
			int i = 0;
			for(; i < artists.Count; i++)
			{
				similar.Add(new Zalsabex.Broker.Api.SharingRelatedArtist
				{
					Performer = artists[i],
					Relationship = relations[i]
				});
			}
		}
		artistcontents = new List<Zalsabex.Broker.Api.SharingArtistContent>();
		if(headers != null)
		{
			int j = 0;
			for(; j < headers.Count; j++)
			{
				artistcontents.Add(new Zalsabex.Broker.Api.SharingArtistContent
				{
					Header = headers[j],
					Content = contents[j]
				});
			}
		}
		(o).GenerateArtistImage(new GenerateArtistImageParameters
		{
			Artist = artistbase,
			ArtistName = artistname,
			Quote = (String.IsNullOrWhiteSpace(quote)
				? null
				: new SharingQuote { Quote = quote.Trim(), Author = author }),
			Albums = albums,
			Similar = similar,
			Genres = genres,
			Contents = artistcontents,
			LanguagePreferences = (IList<String>)RootBase.Instance.Localization.LanguagePreferences
		}, result => cb((String)result.Status));
	}

	/// <summary>
	/// roles is read by the same index as performers, so it must be at least as long.
	/// </summary>
	public static void method_generate_track_image(Zalsabex.Broker.Api.ImageShare o, Zalsabex.Broker.Api.TrackBase track, String artistname, String albumtitle, String tracktitle, String quote, String author, String date, String location, IList<String> lyrics, IList<Zalsabex.Broker.Api.PerformerBase> performers, IList<String> roles, Action<String> cb)
	{
		List<Zalsabex.Broker.Api.SharingCredit> credits;
		credits = new List<Zalsabex.Broker.Api.SharingCredit>();
		if(performers != null)
		{
			int i = 0;
			for(; i < performers.Count; i++)
			{
				credits.Add(new Zalsabex.Broker.Api.SharingCredit
				{
					Performer = performers[i],
					Role = roles[i]
				});
			}
		}
		(o).GenerateTrackImage(new GenerateTrackImageParameters
		{
			Track = track,
			ArtistName = artistname,
			AlbumTitle = albumtitle,
			TrackTitle = tracktitle,
			Quote = (String.IsNullOrWhiteSpace(quote)
				? null
				: new SharingQuote { Quote = quote.Trim(), Author = author }),
			Date = date,
			Location = location,
			Credits = credits,
			Lyrics = lyrics,
			LanguagePreferences = (IList<String>)RootBase.Instance.Localization.LanguagePreferences
		}, result => cb((String)result.Status));
	}

	public static void method_generate_album_image(Zalsabex.Broker.Api.ImageShare o, Zalsabex.Broker.Api.Album album, String artistname, String albumtitle, Int32? rating, String date, String quote, String author, IList<Zalsabex.Broker.Api.PerformerBase> performers, IList<String> roles, IList<String> genres, Boolean addreview, String reviewsourcehint, String location, Action<String> cb)
	{
		List<Zalsabex.Broker.Api.SharingCredit> credits;
		String reviewtext = null;
		credits = new List<Zalsabex.Broker.Api.SharingCredit>();
		if(performers != null)
		{
			int i = 0;
			for(; i < performers.Count; i++)
			{
				credits.Add(new Zalsabex.Broker.Api.SharingCredit
				{
					Performer = performers[i],
					Role = roles[i]
				});
			}
		}
		// With addreview set, image generation waits for the localized review callback. Otherwise
		// it starts at once with no review text.
		if(addreview)
		{
			Action<Zalsabex.Broker.Api.LocalizedDescriptionContainer> onreview = container =>
			{
				if(container == null)
				{
					reviewtext = null;
				}
				else
				{
					// Text from sources with this prefix is used as is. Any other text is treated
					// as markdown, rendered without links, and reduced to its first text chunk.
					if(container.SelectedBlob.Source.StartsWith("Rovi", StringComparison.Ordinal))
					{
						reviewtext = container.SelectedBlob.Text;
					}
					else
					{
						MarkdownConverter.BrooDocument doc = (MarkdownConverter.ConvertMarkdownToBroo(container.SelectedBlob.Text, false));
						reviewtext = (doc.FirstDisplayChunk.Text);
					}
				}
				this_generate_album_image();
			};
			(RootBase.Instance.Localization).GetLocalizedTextForBroo(album.ExternalAlbumId, ((Zalsabex.Broker.Api.AlbumBase)album).AlbumId, "review", onreview, reviewsourcehint);
		}
		else
		{
			reviewtext = null;
			this_generate_album_image();
		}

		// This local function reads reviewtext and credits when it runs, so it sees whatever the
		// review callback set.
		void this_generate_album_image()
		{
			(o).GenerateAlbumImage(new GenerateAlbumImageParameters
			{
				Album = album,
				ArtistName = artistname,
				AlbumTitle = albumtitle,
				Rating = rating,
				Date = date,
				Quote = (String.IsNullOrWhiteSpace(quote)
					? null
					: new SharingQuote { Quote = quote.Trim(), Author = author }),
				Credits = credits,
				Genres = genres,
				ReviewText = reviewtext,
				Location = location,
				LanguagePreferences = (IList<String>)RootBase.Instance.Localization.LanguagePreferences
			}, result => cb((String)result.Status));
		}
	}

	public static void method_share_to_imgur(Zalsabex.Broker.Api.ImageShare share, Action<String, String> cb)
	{
		var svc = new Zalsabex.Imgur.Imgur();
		var spec = RootBase.Instance.ImageHelper.GetImageSpec(share.Image);
		// Captured before Task.Run so the callback and NotifyShared run back on the caller's
		// thread.
		var cx = CallingThread.Current;
		Task.Run(async () =>
		{
			var res = await svc.UploadImage(spec.GetImageStream(null));
			if(res.IsFailure)
			{
				Log.WriteWarning("[client/share/imgur] upload image failed: {0}", res);
				// On failure the callback gets the status and a null URL, and the share is not
				// marked as shared.
				cx.Post(() =>
				{
					cb((String)res.Status, null);
				});
				return;
			}
			cx.Post(() =>
			{
				share.NotifyShared(RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile());
				cb((String)res.Status, res.Value);
			});
		});
	}

	public static void method_save(Zalsabex.Broker.Api.ImageShare share, Action<String, String> cb)
	{
		var spec = RootBase.Instance.ImageHelper.GetImageSpec(share.Image);
		var cx = CallingThread.Current;
		Task.Run(async () =>
		{
			try
			{
				// Ticks give a name unique per call, e.g.
				// ZalsabexShareImage-638000000000000000.png, so earlier saves are not overwritten.
				var filename = $"ZalsabexShareImage-{DateTime.Now.Ticks}.png";
				var path = Path.Combine(AppEnvironment.GetDesktopDirectory(), filename);
				// OpenWrite does not truncate. The tick-based name keeps this from writing over an
				// older, longer file.
				using(var fs = File.OpenWrite(path))
				{
					await spec.GetImageStream(null).CopyToAsync(fs);
				}
				cx.Post(() =>
				{
					share.NotifyShared(RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile());
					// On success the callback gets "Success" and the full path. On an exception it
					// gets "UnexpectedError" and the exception text.
					cb("Success", path);
				});
			}
			catch(Exception e)
			{
				Log.WriteWarning("[client/sharing/savetodesktop] failed to write file: {0}", e);
				cx.Post(() =>
				{
					cb("UnexpectedError", e.ToString());
				});
			}
		});
	}

	public static void method_share_via_platform(Zalsabex.Broker.Api.ImageShare share, Int32 origin_x, Int32 origin_y, Int32 width, Int32 height, Action<String, String> cb)
	{
		var spec = RootBase.Instance.ImageHelper.GetImageSpec(share.Image);
		var cx = CallingThread.Current;
		Task.Run(async () =>
		{
			try
			{
				var filename = $"ZalsabexShareImage-{DateTime.Now.Ticks}.png";
			}
			catch(Exception e)
			{
				Log.WriteWarning("[client/sharing/shareviaplatform] failed: {0}", e);
				cx.Post(() =>
				{
					cb("UnexpectedError", e.ToString());
				});
			}
		});
	}
}

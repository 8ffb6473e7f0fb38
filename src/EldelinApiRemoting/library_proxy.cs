/*
 * Forwards each call on the Library interface as a remote call and, where the method has a
 * callback, hands the reply back to the caller. Each method runs its work inside Post, which gives
 * it a client context, clientcx. Arguments are written in a fixed order into a MemoryStream, and
 * the bytes go to CallMethod on _cx together with _oid and a fixed method number. Reply handlers
 * re-post through clientcx to call the caller's callback with a Result, and methods that return
 * data also pass a reader lambda that decodes the reply. Methods without a callback pass no reply
 * handler at all. The argument order and the method numbers together make up the bytes sent, so
 * changing either one changes the request.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public partial class
Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
	/// <summary>
	/// Writes a count followed by each track, all between BeginLengthPrefix and EndLengthPrefix,
	/// and sends it as method 647. The callback, if one is given, receives a plain Result built
	/// from the reply.
	/// </summary>
	void Zalsabex.Broker.Api.Library.ReAnalyze(IEnumerable<TrackBase> tracks, ResultCallback cb_result)
	{
		// The lambda captures tracks, so the sequence is read only when Post runs this lambda.
		// What is sent is its content at that point, which may not match its content when
		// ReAnalyze was called.
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// BeginLengthPrefix returns a position that must be passed back to EndLengthPrefix
				// after the last element. The count and the elements written between the two calls
				// form one block.
				int prefixPos = RemotingUtils.BeginLengthPrefix(ms);
				// tracks is enumerated twice: once here by Count() and once by the loop. A lazily
				// built sequence is therefore evaluated twice, and both passes must yield the same
				// items for the count to match the elements written.
				RemotingUtils.WriteInteger(tracks.Count(), ms);
				foreach (var element in tracks)
				{
					_cx.PutObject(element, ms);
				}
				RemotingUtils.EndLengthPrefix(ms, prefixPos);
				// The reply handler does not call cb_result directly. It re-posts through
				// clientcx, so the callback runs through the client context that Post supplied.
				_cx.CallMethod(_oid, 647, ms.ToArray(),
					(result) =>
					{
						// If cb_result is null, the request is still sent and the reply is
						// ignored.
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Uses the same layout as ReAnalyze but with AlbumBase elements and method 648.
	/// </summary>
	void Zalsabex.Broker.Api.Library.ReScan(IEnumerable<AlbumBase> albums, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				int prefixPos = RemotingUtils.BeginLengthPrefix(ms);
				RemotingUtils.WriteInteger(albums.Count(), ms);
				foreach (var element in albums)
				{
					_cx.PutObject(element, ms);
				}
				RemotingUtils.EndLengthPrefix(ms, prefixPos);
				_cx.CallMethod(_oid, 648, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// The payload has the same shape as ReAnalyze's, so the method number, 649 against 647, is the
	/// only difference in what is sent.
	/// </summary>
	void Zalsabex.Broker.Api.Library.ReScan(IEnumerable<TrackBase> tracks, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				int prefixPos = RemotingUtils.BeginLengthPrefix(ms);
				RemotingUtils.WriteInteger(tracks.Count(), ms);
				foreach (var element in tracks)
				{
					_cx.PutObject(element, ms);
				}
				RemotingUtils.EndLengthPrefix(ms, prefixPos);
				_cx.CallMethod(_oid, 649, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// This method takes no arguments, so null is passed as the payload. The reply is decoded by
	/// reading one object and casting it with as, which yields null instead of throwing when the
	/// object is of another type.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetMaintenanceInfo(ResultCallback<LibraryMaintenanceInfo> cb_result)
	{
		Post(clientcx =>
		{
			_cx.CallMethod(_oid, 650, null,
				(result) =>
				{
					// The ms here is the reader lambda's own parameter and is separate from any
					// request stream. Result receives both the reply and this reader.
					if (cb_result != null)
						clientcx.Post(() => cb_result(new Result<LibraryMaintenanceInfo>(result, (ms) => _cx.GetObject(ms) as LibraryMaintenanceInfo)));
				});
		});
	}
	/// <summary>
	/// The single object argument is written with PutObject alone, with no count and no length
	/// prefix.
	/// </summary>
	void Zalsabex.Broker.Api.Library.PerformMaintenance(LibraryMaintenance maintenance, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(maintenance, ms);
				_cx.CallMethod(_oid, 651, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Follows the same pattern as GetMaintenanceInfo, using method 652 and expecting a
	/// LibrarySettingsInfo reply.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetSettingsInfo(ResultCallback<LibrarySettingsInfo> cb_result)
	{
		Post(clientcx =>
		{
			_cx.CallMethod(_oid, 652, null,
				(result) =>
				{
					if (cb_result != null)
						clientcx.Post(() => cb_result(new Result<LibrarySettingsInfo>(result, (ms) => _cx.GetObject(ms) as LibrarySettingsInfo)));
				});
		});
	}
	/// <summary>
	/// Sends the edit object alone as method 653. The outcome comes back only as a plain Result
	/// with no decoded value.
	/// </summary>
	void Zalsabex.Broker.Api.Library.EditSettings(LibrarySettingsEdit edit, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(edit, ms);
				_cx.CallMethod(_oid, 653, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// The reply is decoded as a list: ReadList calls the per-item reader, which reads one object
	/// and casts it to SkippedFile. For an object of another type, that reader returns null.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetSkippedFiles(ResultCallback<IList<SkippedFile>> cb_result)
	{
		Post(clientcx =>
		{
			_cx.CallMethod(_oid, 654, null,
				(result) =>
				{
					if (cb_result != null)
						clientcx.Post(() => cb_result(new Result<IList<SkippedFile>>(result, (ms) => RemotingUtils.ReadList(() => _cx.GetObject(ms) as SkippedFile, ms))));
				});
		});
	}
	/// <summary>
	/// album is written before auxfile, so swapping the two arguments changes the payload.
	/// </summary>
	void Zalsabex.Broker.Api.Library.SetMainImage(AlbumBase album, AuxFileBase auxfile, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(album, ms);
				_cx.PutObject(auxfile, ms);
				_cx.CallMethod(_oid, 655, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Writes profile and then the mode string. The reply is read as a single object and cast to
	/// DataList of RecentItem.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetRecents(Profile profile, string mode, ResultCallback<DataList<RecentItem>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				RemotingUtils.WriteString(mode, ms);
				_cx.CallMethod(_oid, 656, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<RecentItem>>(result, (ms) => _cx.GetObject(ms) as DataList<RecentItem>)));
					});
			}
		});
	}
	/// <summary>
	/// Appends a language list after mode, compared with GetRecents. Unlike the track and album
	/// lists, this list has no length prefix: it is just a count followed by the strings.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetRecentsv2(Profile profile, string mode, IList<string> languageSettings, ResultCallback<DataList<RecentItem>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				RemotingUtils.WriteString(mode, ms);
				// A null list is written as the count -1 with no strings after it, which keeps it
				// distinct from an empty list, written as 0. For example, ["en","fr"] writes 2,
				// "en", "fr", while null writes only -1.
				if (languageSettings == null)
					RemotingUtils.WriteInteger(-1, ms);
				else
				{
					RemotingUtils.WriteInteger(languageSettings.Count, ms);
					foreach (var language in languageSettings)
					{
						RemotingUtils.WriteString(language, ms);
					}
				}
				_cx.CallMethod(_oid, 657, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<RecentItem>>(result, (ms) => _cx.GetObject(ms) as DataList<RecentItem>)));
					});
			}
		});
	}
	/// <summary>
	/// The current time comes from the caller and is written with WriteDateTime after profile,
	/// rather than being read here.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetProfileListening(Profile profile, DateTime nowtime, ResultCallback<ProfileListening> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				RemotingUtils.WriteDateTime(nowtime, ms);
				_cx.CallMethod(_oid, 658, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<ProfileListening>(result, (ms) => _cx.GetObject(ms) as ProfileListening)));
					});
			}
		});
	}
	/// <summary>
	/// Writes the period string after profile and sends it as method 659, decoding a ProfileStats
	/// reply.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetProfileStats(Profile profile, string period, ResultCallback<ProfileStats> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				RemotingUtils.WriteString(period, ms);
				_cx.CallMethod(_oid, 659, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<ProfileStats>(result, (ms) => _cx.GetObject(ms) as ProfileStats)));
					});
			}
		});
	}
	/// <summary>
	/// There is no callback parameter, and no reply handler is passed to CallMethod, so the caller
	/// learns nothing about the outcome. The two Sooid values are written on either side of the
	/// type string, in argument order.
	/// </summary>
	void Zalsabex.Broker.Api.Library.NotifyLongNav(System.Sooid profileid, string type, System.Sooid id)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				RemotingUtils.WriteString(type, ms);
				RemotingUtils.WriteSooid(id, ms);
				_cx.CallMethod(_oid, 660, ms.ToArray());
			}
		});
	}
	/// <summary>
	/// Because this takes an IList, the count comes from the Count property. The list is then
	/// enumerated only once, by the loop, unlike in the IEnumerable overloads.
	/// </summary>
	void Zalsabex.Broker.Api.Library.ReportJunkContent(IList<AlbumBase> albums, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				int prefixPos = RemotingUtils.BeginLengthPrefix(ms);
				RemotingUtils.WriteInteger(albums.Count, ms);
				foreach (var element in albums)
				{
					_cx.PutObject(element, ms);
				}
				RemotingUtils.EndLengthPrefix(ms, prefixPos);
				_cx.CallMethod(_oid, 661, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Each AddRecentSearch overload writes profile and then one value, and they differ on the wire
	/// only by method number: 662 for text through 670 for a genre. None of them takes a callback
	/// or attaches a reply handler.
	/// </summary>
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, string text)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				RemotingUtils.WriteString(text, ms);
				_cx.CallMethod(_oid, 662, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, AlbumBase album)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(album, ms);
				_cx.CallMethod(_oid, 663, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, TrackBase track)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(track, ms);
				_cx.CallMethod(_oid, 664, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, PerformerBase performer)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(performer, ms);
				_cx.CallMethod(_oid, 665, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, WorkBase work)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(work, ms);
				_cx.CallMethod(_oid, 666, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, TagBase tag)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(tag, ms);
				_cx.CallMethod(_oid, 667, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, PlaylistBase playlist)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(playlist, ms);
				_cx.CallMethod(_oid, 668, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, Channel channel)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(channel, ms);
				_cx.CallMethod(_oid, 669, ms.ToArray());
			}
		});
	}
	void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, BrowserGenre genre)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(profile, ms);
				_cx.PutObject(genre, ms);
				_cx.CallMethod(_oid, 670, ms.ToArray());
			}
		});
	}
	/// <summary>
	/// Writes the item as a single object and sends it without a reply handler.
	/// </summary>
	void Zalsabex.Broker.Api.Library.RemoveRecent(Zalsabex.Broker.Api.RecentItem item)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(item, ms);
				_cx.CallMethod(_oid, 671, ms.ToArray());
			}
		});
	}
	/// <summary>
	/// Sends the empty byte array of an unused stream, where GetMaintenanceInfo and the other
	/// argument-free getters pass null. No reply handler is attached.
	/// </summary>
	void Zalsabex.Broker.Api.Library.SimulateCorruptDatabase()
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.CallMethod(_oid, 672, ms.ToArray());
			}
		});
	}
	/// <summary>
	/// Writes the Guid with WriteUUID and then the relative path string, and decodes a Folder from
	/// the reply.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetFolder(Guid locationid, string relativepath, ResultCallback<Folder> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteUUID(locationid, ms);
				RemotingUtils.WriteString(relativepath, ms);
				_cx.CallMethod(_oid, 673, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<Folder>(result, (ms) => _cx.GetObject(ms) as Folder)));
					});
			}
		});
	}
	void Zalsabex.Broker.Api.Library.GetFolderBrowserToplevel(System.Sooid profileid, ResultCallback<FolderBrowserToplevel> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 674, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<FolderBrowserToplevel>(result, (ms) => _cx.GetObject(ms) as FolderBrowserToplevel)));
					});
			}
		});
	}
	/// <summary>
	/// The state enum is cast to int and written as an integer. Its numeric values are therefore
	/// part of the payload, and renumbering FavoriteBanState changes what is sent.
	/// </summary>
	void Zalsabex.Broker.Api.Library.FavoriteOrBan(Sooid profileid, Folder folder, FavoriteBanState state, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.PutObject(folder, ms);
				RemotingUtils.WriteInteger((int)(state), ms);
				_cx.CallMethod(_oid, 675, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// In this overload, profileid comes before the length-prefixed folder block and state comes
	/// after it. As in ReAnalyze, folders is enumerated once by Count() and once by the loop.
	/// </summary>
	void Zalsabex.Broker.Api.Library.FavoriteOrBan(Sooid profileid, IEnumerable<Folder> folders, FavoriteBanState state, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				int prefixPos = RemotingUtils.BeginLengthPrefix(ms);
				RemotingUtils.WriteInteger(folders.Count(), ms);
				foreach (var element in folders)
				{
					_cx.PutObject(element, ms);
				}
				RemotingUtils.EndLengthPrefix(ms, prefixPos);
				RemotingUtils.WriteInteger((int)(state), ms);
				_cx.CallMethod(_oid, 676, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Sends just the track as method 677 and decodes a Folder, as the location-based GetFolder
	/// does.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetFolder(TrackBase track, ResultCallback<Folder> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(track, ms);
				_cx.CallMethod(_oid, 677, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<Folder>(result, (ms) => _cx.GetObject(ms) as Folder)));
					});
			}
		});
	}
	/// <summary>
	/// Sends just the album as method 678, with the same Folder decoding as the other GetFolder
	/// overloads.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetFolder(AlbumBase album, ResultCallback<Folder> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_cx.PutObject(album, ms);
				_cx.CallMethod(_oid, 678, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<Folder>(result, (ms) => _cx.GetObject(ms) as Folder)));
					});
			}
		});
	}
	/// <summary>
	/// This and the following profile queries write profileid as their first argument and decode
	/// the reply as one object cast with as.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetNewReleasesForYou(System.Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 679, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(result, (ms) => _cx.GetObject(ms) as DataList<AlbumWithExtras>)));
					});
			}
		});
	}
	/// <summary>
	/// textsources is written after profileid. Apart from that and method 680, the request matches
	/// GetNewReleasesForYou.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetNewReleasesForYouLocalized(System.Sooid profileid, string textsources, ResultCallback<DataList<AlbumWithExtras>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				RemotingUtils.WriteString(textsources, ms);
				_cx.CallMethod(_oid, 680, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(result, (ms) => _cx.GetObject(ms) as DataList<AlbumWithExtras>)));
					});
			}
		});
	}
	/// <summary>
	/// Sends only profileid as method 681 and reads back a single OneBox_FeaturedCoveredPerformer
	/// object.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCoveredPerformer(System.Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 681, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<OneBox_FeaturedCoveredPerformer>(result, (ms) => _cx.GetObject(ms) as OneBox_FeaturedCoveredPerformer)));
					});
			}
		});
	}
	/// <summary>
	/// Sends only profileid as method 682 and reads back a single OneBox_FeaturedCollaboration
	/// object.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCollaboration(System.Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 682, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<OneBox_FeaturedCollaboration>(result, (ms) => _cx.GetObject(ms) as OneBox_FeaturedCollaboration)));
					});
			}
		});
	}
	/// <summary>
	/// The DataList reply is read as one object through GetObject, not item by item through
	/// ReadList as in GetSkippedFiles.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetOneBoxGenresForYou(System.Sooid profileid, ResultCallback<DataList<OneBox_GenreForYou>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 683, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<OneBox_GenreForYou>>(result, (ms) => _cx.GetObject(ms) as DataList<OneBox_GenreForYou>)));
					});
			}
		});
	}
	/// <summary>
	/// Sends only profileid as method 684 and casts the reply to a DataList of PerformerLite,
	/// giving null if the object is of another type.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetOneBoxTopPerformers(System.Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, ms);
				_cx.CallMethod(_oid, 684, ms.ToArray(),
					(result) =>
					{
						if (cb_result != null)
							clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(result, (ms) => _cx.GetObject(ms) as DataList<PerformerLite>)));
					});
			}
		});
	}
}

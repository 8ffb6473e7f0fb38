/*
 * Forwards Library calls to a remote object by turning each call into a serialized request. Every
 * method queues its work through Post. Inside that work it writes the arguments into a
 * MemoryStream in a fixed order, using RemotingUtils for primitives and _cx.PutObject for objects.
 * It then hands the bytes to _cx.CallMethod along with _oid and a numeric method id. Methods that
 * take a ResultCallback pass a reply handler, which wraps the reply in a Result and posts the
 * callback through clientcx, the context given to the Post lambda; the other methods send no
 * handler. Collections are framed by a length prefix that holds an element count.
 */
using System;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
/// <summary>
/// Sends the albums as one length-prefixed list and reports completion through cb_result. For two
/// albums, the payload is the prefix opened by BeginLengthPrefix, the integer 2, both albums
/// written by PutObject, and then the prefix closed at pos.
/// </summary>
void Zalsabex.Broker.Api.Library.ReportJunkContent(IList<AlbumBase> albums, ResultCallback cb_result)
{
// Serialization and the call both run inside the posted lambda, so a null albums list throws
// there, when Count is read. The clientcx captured here is where the callback is later posted.
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		// pos marks where the prefix began, and EndLengthPrefix must get the same pos. Every write
		// belonging to the list has to happen between these two calls.
		var pos = RemotingUtils.BeginLengthPrefix(ms);
		// The count is written before the elements, so the payload states how many PutObject
		// entries follow.
		RemotingUtils.WriteInteger(albums.Count, ms);
		foreach (var elem1 in albums)
		{
			_cx.PutObject(elem1, ms, false);
		}
		RemotingUtils.EndLengthPrefix(ms, pos);
		// The non-generic Result wraps the reply object as a whole, unlike the typed methods
		// below, which decode result.Result from a stream.
		_cx.CallMethod(_oid, 606, ms.ToArray(), (result) =>
		{
			// A null callback does not cancel the call: the request is still sent and the reply is
			// dropped here. When a callback exists, it is posted to clientcx rather than invoked
			// directly inside this handler.
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result(result)));
		});

	}
});
}

/// <summary>
/// This is fire-and-forget: CallMethod gets no reply handler, so the caller cannot learn whether
/// the search was recorded. The profile is written first and the text second, and that write order
/// fixes the payload layout.
/// </summary>
void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, String text)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		RemotingUtils.WriteString(text, ms);
		_cx.CallMethod(_oid, 607, ms.ToArray());

	}
});
}

/// <summary>
/// The object overloads of AddRecentSearch all write two PutObject entries, profile then item, so
/// their payloads have the same shape. Each overload sends its own method id; this one sends 608.
/// </summary>
void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, AlbumBase album)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(album, ms, false);
		_cx.CallMethod(_oid, 608, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, TrackBase track)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(track, ms, false);
		_cx.CallMethod(_oid, 609, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, PerformerBase performer)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(performer, ms, false);
		_cx.CallMethod(_oid, 610, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, WorkBase work)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(work, ms, false);
		_cx.CallMethod(_oid, 611, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, TagBase tag)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(tag, ms, false);
		_cx.CallMethod(_oid, 612, ms.ToArray());

	}
});
}

/// <summary>
/// The playlist, channel and genre overloads keep the same profile-then-object layout, with method
/// ids 613, 614 and 615.
/// </summary>
void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, PlaylistBase playlist)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(playlist, ms, false);
		_cx.CallMethod(_oid, 613, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, Channel channel)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(channel, ms, false);
		_cx.CallMethod(_oid, 614, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.AddRecentSearch(Profile profile, BrowserGenre genre)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(profile, ms, false);
		_cx.PutObject(genre, ms, false);
		_cx.CallMethod(_oid, 615, ms.ToArray());

	}
});
}

/// <summary>
/// Sends only the RecentItem object. Unlike the AddRecentSearch overloads, no profile is written.
/// </summary>
void Zalsabex.Broker.Api.Library.RemoveRecent(RecentItem item)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(item, ms, false);
		_cx.CallMethod(_oid, 616, ms.ToArray());

	}
});
}

void Zalsabex.Broker.Api.Library.SimulateCorruptDatabase()
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		// Nothing is written to ms, so ToArray yields a zero-length payload. No reply handler is
		// passed.
		_cx.CallMethod(_oid, 617, ms.ToArray());

	}
});
}

/// <summary>
/// Looks up a folder from a location Guid and a relative path. The Guid is written before the
/// string.
/// </summary>
void Zalsabex.Broker.Api.Library.GetFolder(Guid locationid, string relativepath, ResultCallback<Folder> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteGuid(locationid, ms);
		RemotingUtils.WriteString(relativepath, ms);
		// Folder replies are decoded from a fresh MemoryStream over result.Result. A lambda
		// returning _cx is passed instead of _cx itself, so _cx is read only when the Result asks
		// for it, not when the handler is built.
		_cx.CallMethod(_oid, 618, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<Folder>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetFolderBrowserToplevel(Sooid profileid, ResultCallback<FolderBrowserToplevel> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 619, ms.ToArray(), (result) =>
		{
			// Unlike the Folder methods, this one passes result.Result straight to the Result
			// constructor, with no stream and no _cx accessor.
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<FolderBrowserToplevel>(result.Result)));
		});

	}
});
}

/// <summary>
/// Single-folder variant: it writes the profile id, then the folder object, then state as an
/// integer.
/// </summary>
void Zalsabex.Broker.Api.Library.FavoriteOrBan(Sooid profileid, Folder folder, FavoriteBanState state, ResultCallback cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.PutObject(folder, ms, false);
		// The enum travels as its underlying int, so changing the numeric values of
		// FavoriteBanState changes the bytes sent.
		RemotingUtils.WriteInteger((int)state, ms);
		_cx.CallMethod(_oid, 620, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result(result)));
		});

	}
});
}

/// <summary>
/// List variant with its own method id. The folders sit inside a length prefix, between the profile
/// id and state.
/// </summary>
void Zalsabex.Broker.Api.Library.FavoriteOrBan(Sooid profileid, IEnumerable<Folder> folders, FavoriteBanState state, ResultCallback cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		var pos = RemotingUtils.BeginLengthPrefix(ms);
		// folders is enumerated twice, once by Count() and once by foreach, so it must yield the
		// same items both times for the count to match the objects written. For an array of three
		// folders, Count() is 3 and three PutObject entries follow.
		RemotingUtils.WriteInteger(folders.Count(), ms);
		foreach (var elem1 in folders)
		{
			_cx.PutObject(elem1, ms, false);
		}
		RemotingUtils.EndLengthPrefix(ms, pos);
		// state is written after EndLengthPrefix, so it sits outside the framed list.
		RemotingUtils.WriteInteger((int)state, ms);
		_cx.CallMethod(_oid, 621, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result(result)));
		});

	}
});
}

/// <summary>
/// The track and album overloads of GetFolder differ only in the object written and the method id.
/// Their replies decode the same way as the Guid and path overload.
/// </summary>
void Zalsabex.Broker.Api.Library.GetFolder(TrackBase track, ResultCallback<Folder> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(track, ms, false);
		_cx.CallMethod(_oid, 622, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<Folder>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetFolder(AlbumBase album, ResultCallback<Folder> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(album, ms, false);
		_cx.CallMethod(_oid, 623, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<Folder>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Sends only the profile id and decodes a DataList of AlbumWithExtras from the reply stream.
/// </summary>
void Zalsabex.Broker.Api.Library.GetNewReleasesForYou(Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 624, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Works like GetNewReleasesForYou, except that textsources is written after the profile id and the
/// method id differs.
/// </summary>
void Zalsabex.Broker.Api.Library.GetNewReleasesForYouLocalized(Sooid profileid, string textsources, ResultCallback<DataList<AlbumWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		RemotingUtils.WriteString(textsources, ms);
		_cx.CallMethod(_oid, 625, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// The OneBox getters from here down to GetOneBoxRecommendedPerformers take only a profile id and
/// share one pattern. Each writes the Sooid, makes the call, and decodes a typed reply with the _cx
/// accessor; they differ only in method id and reply type.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCoveredPerformer(Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 626, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<OneBox_FeaturedCoveredPerformer>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCollaboration(Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 627, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<OneBox_FeaturedCollaboration>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxGenresForYou(Sooid profileid, ResultCallback<DataList<OneBox_GenreForYou>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 628, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<OneBox_GenreForYou>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxTopPerformers(Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 629, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedPerformers(Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 630, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers(Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 631, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// In the signature the callback comes before preferredLanguages, but on the wire the profile id is
/// written first and the language list last.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers(Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		RemotingUtils.WriteSooid(profileid, ms);
		// A null list throws at Count inside the posted work. Each language string is written with
		// PutObject rather than WriteString, unlike the single text arguments elsewhere.
		var pos = RemotingUtils.BeginLengthPrefix(ms);
		RemotingUtils.WriteInteger(preferredLanguages.Count, ms);
		foreach (var elem1 in preferredLanguages)
		{
			_cx.PutObject(elem1, ms, false);
		}
		RemotingUtils.EndLengthPrefix(ms, pos);
		_cx.CallMethod(_oid, 632, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Performer-based getters write the performer object before the profile id, so their order is the
/// reverse of the profile-first methods above.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbums(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_HeydayAlbums> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 633, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Adds textsources after the profile id. Apart from that and the method id, the request matches
/// GetOneBoxHeydayAlbums.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbumsLocalized(PerformerLite performer, Sooid profileid, string textsources, ResultCallback<OneBox_HeydayAlbums> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		RemotingUtils.WriteString(textsources, ms);
		_cx.CallMethod(_oid, 634, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 635, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// In this signature the language list comes before the callback. It is framed the same way as in
/// GetOneBoxRecommendedPerformers, after the performer and the profile id.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		var pos = RemotingUtils.BeginLengthPrefix(ms);
		// An empty list still writes the prefix and a count of 0, with no entries after it.
		RemotingUtils.WriteInteger(languagePreferences.Count, ms);
		foreach (var elem1 in languagePreferences)
		{
			_cx.PutObject(elem1, ms, false);
		}
		RemotingUtils.EndLengthPrefix(ms, pos);
		_cx.CallMethod(_oid, 636, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxSimilarComposers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 637, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Takes an AlbumLite in place of a PerformerLite and writes it first, just as its neighbours write
/// the performer first.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(album, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 638, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(album, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		var pos = RemotingUtils.BeginLengthPrefix(ms);
		RemotingUtils.WriteInteger(languagePreferences.Count, ms);
		foreach (var elem1 in languagePreferences)
		{
			_cx.PutObject(elem1, ms, false);
		}
		RemotingUtils.EndLengthPrefix(ms, pos);
		_cx.CallMethod(_oid, 639, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// The reply is a DataList of AlbumWithExtras, the same type as GetNewReleasesForYou, but this
/// request also carries the performer.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxPerformerNewReleases(PerformerLite performer, Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 640, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Decodes a single PerformerRecommendedAlbums rather than a DataList.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxPerformerRecommendedAlbums(PerformerLite performer, Sooid profileid, ResultCallback<PerformerRecommendedAlbums> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 641, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<PerformerRecommendedAlbums>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// The three composer getters that follow send identical payloads, performer then profile id. Only
/// their method ids, 642, 643 and 644, tell the requests apart.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxComposerTopPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 642, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxComposerTopConductors(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 643, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

void Zalsabex.Broker.Api.Library.GetOneBoxComposerTopEnsembles(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 644, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}

/// <summary>
/// Sends the same request as the other composer getters. Only the method id and the WorkLite
/// element type of the reply differ.
/// </summary>
void Zalsabex.Broker.Api.Library.GetOneBoxComposerTopWorks(PerformerLite performer, Sooid profileid, ResultCallback<DataList<WorkLite>> cb_result)
{
Post((clientcx) =>
{
	using (var ms = new MemoryStream())
	{
		_cx.PutObject(performer, ms, false);
		RemotingUtils.WriteSooid(profileid, ms);
		_cx.CallMethod(_oid, 645, ms.ToArray(), (result) =>
		{
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<WorkLite>>(new MemoryStream(result.Result), () => _cx)));
		});

	}
});
}
}

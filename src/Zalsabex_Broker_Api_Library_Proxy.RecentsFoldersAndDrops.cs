/*
 * Forwards each call on the Library interface to the object identified by _oid through _cx, under
 * consecutive method numbers from 0x271 to 0x29C in declaration order. Every method hands Post a
 * delegate that receives a ClientContext. That delegate writes the arguments into a fresh
 * MemoryStream in parameter order and passes the bytes with the method number to _cx.CallMethod.
 * Void methods send nothing back to the caller. Methods with a ResultCallback also hand CallMethod
 * a reply handler that posts the wrapped reply to cb_result through the same ClientContext. A few
 * of those handlers first decode the reply payload.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;

public partial class Zalsabex_Broker_Api_Library_Proxy : SharedObject<Zalsabex_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
	/// <summary>
	/// Sends without waiting for a reply: no handler goes to CallMethod, so nothing about the
	/// outcome reaches the caller. The four AddRecentSearch overloads differ only in the second
	/// argument's type and method number (0x271 to 0x274).
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.AddRecentSearch	(global::Zalsabex.Broker.Api.Profile profile,global::Zalsabex.Broker.Api.TagBase tag)
	{
		// The serialization and the call both run inside the delegate given to Post, so argument
		// errors such as a null list surface there rather than at this call site.
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				// Profile is written before the item, and the payload is just these two objects
				// back to back, so the write order fixes the byte layout.
				_cx.PutObject (profile, memstr); 
				_cx.PutObject (tag, memstr); 
				// The number selects the target method; overloads with the same name still get
				// distinct numbers, which is how the four AddRecentSearch variants stay apart.
				_cx.CallMethod (_oid, (int)0x271, memstr.ToArray ());
			}
		});

	}

	/// <summary>
	/// Same layout as the tag overload, a profile followed by one object, but sent under 0x272 for
	/// a playlist.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.AddRecentSearch	(global::Zalsabex.Broker.Api.Profile profile,global::Zalsabex.Broker.Api.PlaylistBase playlist)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (profile, memstr); 
				_cx.PutObject (playlist, memstr); 
				_cx.CallMethod (_oid, (int)0x272, memstr.ToArray ());
			}
		});

	}

	/// <summary>
	/// Profile then channel, under 0x273.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.AddRecentSearch	(global::Zalsabex.Broker.Api.Profile profile,global::Zalsabex.Broker.Api.Channel channel)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (profile, memstr); 
				_cx.PutObject (channel, memstr); 
				_cx.CallMethod (_oid, (int)0x273, memstr.ToArray ());
			}
		});

	}

	/// <summary>
	/// Profile then genre, under 0x274.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.AddRecentSearch	(global::Zalsabex.Broker.Api.Profile profile,global::Zalsabex.Broker.Api.BrowserGenre genre)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (profile, memstr); 
				_cx.PutObject (genre, memstr); 
				_cx.CallMethod (_oid, (int)0x274, memstr.ToArray ());
			}
		});

	}

	/// <summary>
	/// A single serialized RecentItem is the whole payload.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.RemoveRecent(global::Zalsabex.Broker.Api.RecentItem item)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (item, memstr); 
				_cx.CallMethod (_oid, (int)0x275, memstr.ToArray ());
			}
		});

	}

	/// <summary>
	/// Nothing is written to the stream, so ToArray yields a zero-length array and the call carries
	/// no arguments.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.SimulateCorruptDatabase()
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.CallMethod (_oid, (int)0x276, memstr.ToArray ());
			}
		});
	}


	/// <summary>
	/// Request and reply variant: a handler is registered with the ClientContext before the call
	/// and then passed to CallMethod along with the bytes.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetFolder (System.Guid locationid, string relativepath, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Folder > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				// The handler is built before any argument is written, so it already exists when
				// CallMethod is reached. The 0x0 argument is passed as it stands in every
				// GetCallback call here.
				var handle_result = clientcx.GetCallback ((result) =>
				{
					// If cb_result is null the request is still sent and the reply is simply
					// dropped. Otherwise delivery is posted back through clientcx rather than
					// invoked directly inside the handler.
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				// The Guid goes through PutObject while the path uses WriteString, so the two
				// arguments are encoded by different writers even though they share one stream.
				_cx.PutObject (locationid, memstr); 				RemotingUtils.WriteString (relativepath, memstr);
				_cx.CallMethod (_oid, (int)0x277, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The reply payload is decoded here: ReadObject turns result.Data into a FolderBrowserToplevel
	/// before it is wrapped for the caller.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetFolderBrowserToplevel (System.Sooid profileid, global::Base.ResultCallback<global::Zalsabex.Broker.Api.FolderBrowserToplevel > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						// ReadObject receives the same number, 0x278, that the call was made with,
						// tying the decoding to this method's reply. The cast assumes the decoded
						// object has that type.
						cb_result (new Result(result, (FolderBrowserToplevel)_cx.ReadObject(clientcx, result.Data, 0x0, (int)0x278)));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x278, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The reply lambda goes straight to CallMethod here instead of through clientcx.GetCallback as
	/// in the getters. The callback carries no value, only the wrapped result.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.FavoriteOrBan (System.Sooid profileid, global::Zalsabex.Broker.Api.Folder folder, global::Zalsabex.Broker.Api.FavoriteBanState state, global::Base.ResultCallback  cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				// The enum is written as its integer value after the folder object. For example a
				// state whose underlying value is 2 is sent as the integer 2.
				_cx.PutObject (folder, memstr); 				RemotingUtils.WriteInteger ((int)state, memstr);
				_cx.CallMethod (_oid, (int)0x279, memstr.ToArray (), (result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
					cb_result (new Result(result));
					});
				});
			}
		});
	}

	/// <summary>
	/// List form of FavoriteOrBan: the same profile and state surround a bracketed run of folders,
	/// sent under 0x27A instead of 0x279.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.FavoriteOrBan (System.Sooid profileid, global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.Folder> folders, global::Zalsabex.Broker.Api.FavoriteBanState state, global::Base.ResultCallback  cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				// BeginLengthPrefix returns a stream position that EndLengthPrefix takes back
				// after the elements are written. Everything between the two calls, the count and
				// every folder, falls inside that bracket.
				int pos_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				// Count() walks the sequence once and the foreach walks it again. The sequence
				// must therefore yield the same folders on both passes, or the written count will
				// not match the elements. A null sequence makes Count() throw inside the posted
				// delegate.
				RemotingUtils.WriteInteger (folders.Count(), memstr);
				foreach(var elem in folders) {
					_cx.PutObject (elem, memstr); 				}
				RemotingUtils.EndLengthPrefix (memstr, pos_listlen);
				// The state is written only after the bracket is closed, so it lies outside the
				// length-prefixed region.
				RemotingUtils.WriteInteger ((int)state, memstr);
				_cx.CallMethod (_oid, (int)0x27A, memstr.ToArray (), (result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
					cb_result (new Result(result));
					});
				});
			}
		});
	}

	/// <summary>
	/// Looks up a folder from a track. The payload is just the serialized track, under 0x27B.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetFolder (global::Zalsabex.Broker.Api.TrackBase track, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Folder > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (track, memstr); 				_cx.CallMethod (_oid, (int)0x27B, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Same as the track overload but with an album, under 0x27C.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetFolder (global::Zalsabex.Broker.Api.AlbumBase album, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Folder > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (album, memstr); 				_cx.CallMethod (_oid, (int)0x27C, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The long performer id is written before the profile id. The reply is decoded with ReadObject
	/// under 0x27D into ArtistDrops.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetArtistDrops	(long performerId,System.Sooid profileId,global::Base.ResultCallback<global::Zalsabex.Broker.Api.ArtistDrops > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result, (ArtistDrops)_cx.ReadObject(clientcx, result.Data, 0x0, (int)0x27D)));
					});
				}, 0x0);
				RemotingUtils.WriteLongInteger (performerId, memstr);
				RemotingUtils.WriteSooid (profileId, memstr);
				_cx.CallMethod (_oid, (int)0x27D, memstr.ToArray (), handle_result);
			}
		});

	}

	/// <summary>
	/// Profile id, then the performer object, then the flag as a boolean. Completion is reported
	/// through a lambda handed directly to CallMethod.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.SetDiscoveryStripHidden	(System.Sooid profileid,global::Zalsabex.Broker.Api.PerformerBase performer,bool hidden,global::Base.ResultCallback  cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteBoolean (hidden, memstr);
				_cx.CallMethod (_oid, (int)0x27E, memstr.ToArray (), (result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
					cb_result (new Result(result));
					});
				});
			}
		});
	}

	/// <summary>
	/// Only the profile id is sent. The callback learns completion but gets no value.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.ShowDiscoveryStripForAllPerformers(System.Sooid profileid, global::Base.ResultCallback  cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x27F, memstr.ToArray (), (result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
					cb_result (new Result(result));
					});
				});
			}
		});
	}

	/// <summary>
	/// The reply payload is read as a single integer with RemotingUtils.ReadInteger and handed to
	/// the caller as the result value.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetHiddenDiscoveryStripCount (System.Sooid profileid, global::Base.ResultCallback<int> cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result, RemotingUtils.ReadInteger (result.Data)));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x280, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The track id travels as a string via WriteString. The reply is wrapped without a separate
	/// decoding step in this method.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetDropsTrack (string zalsabexTrackId, global::Base.ResultCallback<global::Zalsabex.Broker.Api.TrackLite > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteString (zalsabexTrackId, memstr);
				_cx.CallMethod (_oid, (int)0x281, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Sends the profile id under 0x282 and returns without a reply handler.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.AddDropsPlay (System.Sooid profileid)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x282, memstr.ToArray ());
			}
		});
	}

	/// <summary>
	/// The only argument is the boolean, so the payload is a single encoded flag.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.SetDropsForceForYou(bool on)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (on, memstr);
				_cx.CallMethod (_oid, (int)0x283, memstr.ToArray ());
			}
		});
	}

	/// <summary>
	/// Same shape as AddDropsPlay, a lone profile id, but sent under 0x284.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.ResetDropsPlays (System.Sooid profileid)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x284, memstr.ToArray ());
			}
		});
	}

	/// <summary>
	/// The request object is serialized whole with PutObject, and no reply is awaited.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.ReportDropPlaybackStarted(global::Zalsabex.Broker.Api.DropPlaybackStartedRequest req)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (req, memstr); 
				_cx.CallMethod (_oid, (int)0x285, memstr.ToArray ());
			}
		});
	}

	/// <summary>
	/// Mirror of the started report, using its own request type and 0x286.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.ReportDropPlaybackEnded(global::Zalsabex.Broker.Api.DropPlaybackEndedRequest req)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				_cx.PutObject (req, memstr); 
				_cx.CallMethod (_oid, (int)0x286, memstr.ToArray ());
			}
		});
	}

	/// <summary>
	/// Only the profile id is sent. The list result reaches the caller through the generic Result
	/// wrapper.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetNewReleasesForYou	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x287, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Adds the textsources string after the profile id, so the localized variant's payload starts
	/// exactly like the plain one and then carries one extra string.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetNewReleasesForYouLocalized	(System.Sooid profileid,string textsources,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				RemotingUtils.WriteString (textsources, memstr);
				_cx.CallMethod (_oid, (int)0x288, memstr.ToArray (), handle_result);
			}
		});

	}

	/// <summary>
	/// Decodes the reply with ReadObject under 0x289 and casts it to
	/// OneBox_FeaturedCoveredPerformer.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCoveredPerformer	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result, (OneBox_FeaturedCoveredPerformer)_cx.ReadObject(clientcx, result.Data, 0x0, (int)0x289)));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x289, memstr.ToArray (), handle_result);
			}
		});

	}

	/// <summary>
	/// Same decode pattern as the covered-performer call, under 0x28A, cast to
	/// OneBox_FeaturedCollaboration.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxFeaturedCollaboration	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result, (OneBox_FeaturedCollaboration)_cx.ReadObject(clientcx, result.Data, 0x0, (int)0x28A)));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x28A, memstr.ToArray (), handle_result);
			}
		});

	}

	/// <summary>
	/// Profile-only request under 0x28B. The list result is wrapped without a ReadObject step here.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxGenresForYou	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OneBox_GenreForYou> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x28B, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Profile-only request under 0x28C, with the same reply handling as the genre list.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxTopPerformers	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x28C, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Identical in shape to GetOneBoxTopPerformers but sent under 0x28D.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxFeaturedPerformers	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x28D, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Profile-only form. The overload below adds a language list and uses 0x28F instead of 0x28E.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x28E, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Here cb_result comes before the language list in the parameter order, unlike
	/// GetOneBoxSimilarPerformers, where the list precedes the callback.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers	(System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result,global::System.Collections.Generic.IList<string> preferredLanguages)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				RemotingUtils.WriteSooid (profileid, memstr);
				// Two brackets are opened, one inside the other. The inner one is closed first and
				// the outer one last, so the closing calls must stay in reverse order of the
				// opening calls.
				int pos_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				int pos_count_for_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				// The count goes inside both brackets, ahead of the strings. An empty list still
				// writes the two brackets and a count of 0.
				RemotingUtils.WriteInteger (preferredLanguages.Count(), memstr);
				foreach(var elem in preferredLanguages) {
				RemotingUtils.WriteString (elem, memstr);
				}
				RemotingUtils.EndLengthPrefix (memstr, pos_count_for_listlen);
				
				// Closing the outer bracket last makes it enclose the inner bracket together with
				// everything inside it.
				RemotingUtils.EndLengthPrefix (memstr, pos_listlen);
				_cx.CallMethod (_oid, (int)0x28F, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The performer object is written before the profile id here, the reverse of GetArtistDrops,
	/// where the id comes first.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbums	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.OneBox_HeydayAlbums > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x290, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Same as GetOneBoxHeydayAlbums plus the textsources string written after the profile id,
	/// under 0x291.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbumsLocalized	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,string textsources,global::Base.ResultCallback<global::Zalsabex.Broker.Api.OneBox_HeydayAlbums > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				RemotingUtils.WriteString (textsources, memstr);
				_cx.CallMethod (_oid, (int)0x291, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Performer then profile id under 0x292. The overload below appends a language list and uses
	/// 0x293.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxSimilarPerformers	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x292, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The language list follows the profile id, wrapped in the same pair of nested brackets as in
	/// GetOneBoxRecommendedPerformers.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxSimilarPerformers	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::System.Collections.Generic.IList<string> languagePreferences,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				// The performer object and profile id precede the bracketed list, so they stay
				// outside both length prefixes.
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				int pos_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				int pos_count_for_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				RemotingUtils.WriteInteger (languagePreferences.Count(), memstr);
				foreach(var elem in languagePreferences) {
				RemotingUtils.WriteString (elem, memstr);
				}
				RemotingUtils.EndLengthPrefix (memstr, pos_count_for_listlen);
				
				RemotingUtils.EndLengthPrefix (memstr, pos_listlen);
				_cx.CallMethod (_oid, (int)0x293, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Same payload as GetOneBoxSimilarPerformers (performer, then profile id) but sent under
	/// 0x294.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxSimilarComposers	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x294, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// The album takes the performer's place in the payload. The overload below adds a language
	/// list under 0x296.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxAlbumSimilarPerformers	(global::Zalsabex.Broker.Api.AlbumLite album,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (album, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x295, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Album, profile id, then the nested-bracket language list. A null list throws from Count()
	/// inside the posted delegate, before CallMethod is reached.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxAlbumSimilarPerformers	(global::Zalsabex.Broker.Api.AlbumLite album,System.Sooid profileid,global::System.Collections.Generic.IList<string> languagePreferences,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (album, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				int pos_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				int pos_count_for_listlen = RemotingUtils.BeginLengthPrefix (memstr);
				RemotingUtils.WriteInteger (languagePreferences.Count(), memstr);
				foreach(var elem in languagePreferences) {
				RemotingUtils.WriteString (elem, memstr);
				}
				RemotingUtils.EndLengthPrefix (memstr, pos_count_for_listlen);
				
				RemotingUtils.EndLengthPrefix (memstr, pos_listlen);
				_cx.CallMethod (_oid, (int)0x296, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Performer then profile id under 0x297. The album list is wrapped for the caller without
	/// separate decoding.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxPerformerNewReleases	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x297, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// One of the few methods that decode the reply: ReadObject under 0x298 produces a
	/// PerformerRecommendedAlbums.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxPerformerRecommendedAlbums	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.PerformerRecommendedAlbums > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result, (PerformerRecommendedAlbums)_cx.ReadObject(clientcx, result.Data, 0x0, (int)0x298)));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x298, memstr.ToArray (), handle_result);
			}
		});

	}

	/// <summary>
	/// The four composer calls that follow share one payload, performer then profile id, and differ
	/// only in method number, 0x299 to 0x29C.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxComposerTopPerformers	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x299, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Composer call under 0x29A with the same payload as the top-performers call.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxComposerTopConductors	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x29A, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Composer call under 0x29B with the same payload as the top-performers call.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxComposerTopEnsembles	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerWithExtras> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x29B, memstr.ToArray (), handle_result);
			}
		});
	}

	/// <summary>
	/// Last composer call, under 0x29C. The caller expects a list of WorkLite rather than
	/// performers.
	/// </summary>
	void global::Zalsabex.Broker.Api.Library.GetOneBoxComposerTopWorks	(global::Zalsabex.Broker.Api.PerformerLite performer,System.Sooid profileid,global::Base.ResultCallback<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.WorkLite> > cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using(MemoryStream memstr = new MemoryStream ()) {
				var handle_result = clientcx.GetCallback ((result) =>
				{
					if(cb_result != null) clientcx.Post (delegate { 
						cb_result (new Result(result));
					});
				}, 0x0);
				_cx.PutObject (performer, memstr); 				RemotingUtils.WriteSooid (profileid, memstr);
				_cx.CallMethod (_oid, (int)0x29C, memstr.ToArray (), handle_result);
			}
		});
	}
}

/*
 * Client-side proxy calls for mixes, daily picks, playlists, tags and track deletion, each
 * forwarded to a remote object over the remoting connection held in _cx. Every method captures the
 * caller's client context, posts the serialization work onto it, writes the arguments into a
 * MemoryStream in a fixed order, and sends them with CallMethod using the shared _oid and a
 * numeric method code. When the reply arrives, the bytes are decoded with GetObject (or as a
 * counted list) and the success value or the failure is posted back through the same client
 * context to cb_result. A null cb_result still sends the request and decodes the reply, but
 * nothing is delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy :
	SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>,
	IReferenceTypeProxy,
	Library
{
	/// <summary>
	/// The mix id goes first, then the language list inside a length-prefixed block; with two
	/// preferences the block holds the count 2 followed by two strings.
	/// </summary>
	public void CreateMix(Sooid mixid, IList<string> languagePreferences, ResultCallback<Mix> cb_result)
	{
		// The context is captured on the calling thread so that both the request work and the
		// later callback run through the same context.
		ClientContext clientcx = _cx.GetClientContext();
		// The arguments are read when this posted delegate runs, not when CreateMix is called, so
		// a change to languagePreferences before then is what gets sent.
		clientcx.Post(delegate {
			using (MemoryStream memoryStream = new MemoryStream())
			{
				RemotingUtils.WriteSooid(mixid, memoryStream);
				// The value returned here must be handed to EndLengthPrefix to close the block
				// that wraps the count and the strings.
				int num = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(languagePreferences.Count, memoryStream);
				foreach (string value in languagePreferences)
				{
					RemotingUtils.WriteString(value, memoryStream);
				}
				RemotingUtils.EndLengthPrefix(memoryStream, num);
				// The write order above has to match the order in which method 556 reads its
				// arguments on the remote side.
				_cx.CallMethod(_oid, 556, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						// GetObject advances index past the bytes it consumes, starting from the
						// beginning of the reply.
						int index = 0;
						byte[] value2 = result.Value;
						Mix ret = (Mix)_cx.GetObject(value2, ref index);
						// Without a callback, the decoded mix is dropped after deserialization.
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Mix>(ret));
							});
						}
					}
					else
					{
						// A failed call is rewrapped as a Result<Mix> built from the failed result
						// instead of being decoded.
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Mix>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// The profile id, local time string and cache flag are written back to back with no length
	/// prefix; method 557 must read them in that same order.
	/// </summary>
	public void GetDailyPicksBoxes(Sooid profileid, string localtime, bool overridecache, ResultCallback<DataList<DailyPicksBox>> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream stream = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, stream);
				RemotingUtils.WriteString(localtime, stream);
				RemotingUtils.WriteBoolean(overridecache, stream);
				_cx.CallMethod(_oid, 557, stream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						DataList<DailyPicksBox> ret = (DataList<DailyPicksBox>)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<DailyPicksBox>>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<DailyPicksBox>>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// Only the profile id is sent; the reply decodes as a single DataList of playlists.
	/// </summary>
	public void GetPlaylists(Sooid profileid, ResultCallback<DataList<Playlist>> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream stream = new MemoryStream())
			{
				RemotingUtils.WriteSooid(profileid, stream);
				_cx.CallMethod(_oid, 558, stream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						DataList<Playlist> ret = (DataList<Playlist>)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<Playlist>>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<Playlist>>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// The profile is serialized as an object through PutObject rather than by id, unlike the
	/// Sooid-based calls above.
	/// </summary>
	public void GetTagsLite(Profile p, ResultCallback<DataList<TagLite>> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.PutObject(p, memoryStream, false);
				_cx.CallMethod(_oid, 560, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						DataList<TagLite> ret = (DataList<TagLite>)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<TagLite>>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<DataList<TagLite>>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// The profile and the tag are written as two consecutive objects, profile first, for method
	/// 561.
	/// </summary>
	public void CreateTag(Profile p, TagBase tag, ResultCallback<Tag> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.PutObject(p, memoryStream, false);
				_cx.PutObject(tag, memoryStream, false);
				_cx.CallMethod(_oid, 561, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						Tag ret = (Tag)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Tag>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Tag>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// An object and a raw Sooid share one stream here; the profile comes first, then the tag id.
	/// </summary>
	public void GetTag(Profile p, Sooid tag_id, ResultCallback<Tag> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream stream = new MemoryStream())
			{
				_cx.PutObject(p, stream, false);
				RemotingUtils.WriteSooid(tag_id, stream);
				_cx.CallMethod(_oid, 562, stream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						Tag ret = (Tag)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Tag>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<Tag>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// This overload packs everything into one parameter object and uses method code 563, which
	/// keeps it apart from the profile-and-tag version on 561.
	/// </summary>
	public void CreateTag(CreateTagParameters ps, ResultCallback<CreateTagResult> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream stream = new MemoryStream())
			{
				_cx.PutObject(ps, stream, false);
				_cx.CallMethod(_oid, 563, stream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						CreateTagResult ret = (CreateTagResult)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<CreateTagResult>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<CreateTagResult>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// The tag and the edit parameters travel as two objects, tag first, and the reply decodes as
	/// an EditTagResult.
	/// </summary>
	public void EditTag(TagBase tag, EditTagParameters ps, ResultCallback<EditTagResult> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream stream = new MemoryStream())
			{
				_cx.PutObject(tag, stream, false);
				_cx.PutObject(ps, stream, false);
				_cx.CallMethod(_oid, 564, stream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						EditTagResult ret = (EditTagResult)_cx.GetObject(value, ref index);
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<EditTagResult>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<EditTagResult>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// mediaids is enumerated twice, once by Count() for the count and once by the loop for the
	/// values, so the sequence must yield the same items both times.
	/// </summary>
	public void PreviewDeleteTrack(IEnumerable<long> mediaids, ResultCallback<IList<DeletePreview>> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// The count and the ids are wrapped in a length-prefixed block, following the same
				// layout used for the language list in CreateMix.
				int num = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(mediaids.Count(), memoryStream);
				foreach (long value in mediaids)
				{
					RemotingUtils.WriteLong(value, memoryStream);
				}
				RemotingUtils.EndLengthPrefix(memoryStream, num);
				_cx.CallMethod(_oid, 567, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value2 = result.Value;
						// The first integer of the reply is read and discarded; the second is the
						// number of DeletePreview objects that follow.
						RemotingUtils.ReadInteger(value2, ref index);
						int num2 = RemotingUtils.ReadInteger(value2, ref index);
						// The list is presized to the element count; with a count of 3, the loop
						// below calls GetObject three times, and each call moves index forward.
						IList<DeletePreview> ret = new List<DeletePreview>(num2);
						for (int i = 0; i < num2; i++)
						{
							DeletePreview item = (DeletePreview)_cx.GetObject(value2, ref index);
							ret.Add(item);
						}
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<IList<DeletePreview>>(ret));
							});
						}
					}
					else
					{
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<IList<DeletePreview>>(result));
							});
						}
					}
				});
			}
		});
	}
	/// <summary>
	/// Each DeletePreview, the same item type that PreviewDeleteTrack returns, is serialized as an
	/// object inside a length-prefixed, counted block.
	/// </summary>
	public void DeleteTracks(IList<DeletePreview> tracks, ResultCallback<IList<DeleteResult>> cb_result)
	{
		ClientContext clientcx = _cx.GetClientContext();
		clientcx.Post(delegate {
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int num = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(tracks.Count, memoryStream);
				foreach (DeletePreview item in tracks)
				{
					_cx.PutObject(item, memoryStream, false);
				}
				RemotingUtils.EndLengthPrefix(memoryStream, num);
				_cx.CallMethod(_oid, 568, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int index = 0;
						byte[] value = result.Value;
						// The reply uses the same layout as in PreviewDeleteTrack: a skipped
						// integer, then the count, then that many DeleteResult objects.
						RemotingUtils.ReadInteger(value, ref index);
						int num2 = RemotingUtils.ReadInteger(value, ref index);
						IList<DeleteResult> ret = new List<DeleteResult>(num2);
						for (int i = 0; i < num2; i++)
						{
							DeleteResult item2 = (DeleteResult)_cx.GetObject(value, ref index);
							ret.Add(item2);
						}
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<IList<DeleteResult>>(ret));
							});
						}
					}
					else
					{
						// On failure, the error is posted as-is and no partial list is built.
						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<IList<DeleteResult>>(result));
							});
						}
					}
				});
			}
		});
	}
}

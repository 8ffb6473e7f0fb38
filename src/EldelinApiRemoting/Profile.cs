/*
 * Connects Profile and Account objects to the broker's remoting layer. Each adapter creates
 * proxies for remote object ids and serializes its object as flex-int tagged fields ending in tag
 * 0. Each also dispatches incoming calls by method id, reading arguments from the request bytes at
 * pos and answering through cb_result. The Account adapter forwards ProfileDeleted as event 31
 * while an account is bound. Success replies carry empty bytes or a serialized object, and
 * failures are wrapped into a byte result built from the original result.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Base;

/// <summary>
/// Adapter between the remoting context and Profile objects: writes Profile state as tagged fields
/// and dispatches Edit (62), Delete (63) and the scrobbler calls (64-67) from clients.
/// </summary>
public class Eldelin_Broker_Api_Profile_Adapter : ITypeAdapter
{
	/// <summary>
	/// The context is shared with every proxy created here and handles the object reads and writes
	/// in Call and Serialize.
	/// </summary>
	readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Profile_Adapter(IRemotingContext cx)
        {
		_cx = cx;
        }

        public object Create(long oid)
        {
		return new Eldelin_Broker_Api_Profile_Proxy(_cx, oid);
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
		var proxy = (Eldelin_Broker_Api_Profile_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, System.IO.Stream stream)
        {
		var target = (Zalsabex.Broker.Api.Profile)obj;
                // ProfileId is compared with its default, so a default id is never written and the
                // field is absent from the stream.
                if (target.ProfileId != default(System.Sooid))
                {
                        RemotingUtils.WriteFlexInt(1, stream);
                        RemotingUtils.WriteSooid(target.ProfileId, stream);
                }
                if (target.Name != null)
                {
                        RemotingUtils.WriteFlexInt(2, stream);
                        RemotingUtils.WriteString(target.Name, stream);
                }
                if (target.Image != null)
                {
                        RemotingUtils.WriteFlexInt(3, stream);
                        // Image is an object, so it goes through PutObject and lands inline before
                        // tag 4.
                        _cx.PutObject(target.Image, stream, false);
                }
                if (target.BirthDate != null)
                {
                        RemotingUtils.WriteFlexInt(4, stream);
                        RemotingUtils.WriteString(target.BirthDate, stream);
                }
                if (target.ScrobblerToken != null)
                {
                        RemotingUtils.WriteFlexInt(5, stream);
                        RemotingUtils.WriteString(target.ScrobblerToken, stream);
                }
                if (target.FacebookAuth != null)
                {
                        RemotingUtils.WriteFlexInt(6, stream);
                        RemotingUtils.WriteString(target.FacebookAuth, stream);
                }
                if (target.TwitterAuth != null)
                {
                        RemotingUtils.WriteFlexInt(7, stream);
                        RemotingUtils.WriteString(target.TwitterAuth, stream);
                }
                // Tag 0 ends the field list, so a Profile with every field unset writes only this
                // terminator.
                RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
                var target = (Zalsabex.Broker.Api.Profile)obj;
                switch (methodid)
                {
                        // Arguments are read from r in order because each read advances pos. Here
                        // the ProfileEdit is read and cast before Edit is called, so an object of
                        // another type throws before Edit runs.
                        case 62: // Zalsabex.Broker.Api.Profile.Edit
                        {
                                Zalsabex.Broker.Api.ProfileEdit _0 = (Zalsabex.Broker.Api.ProfileEdit)_cx.GetObject(r, ref pos);
                                // Edit yields no value, so success is answered with EmptyBytes. A
                                // failure builds the byte result from the original result, so the
                                // failure reaches the caller.
                                target.Edit(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 63: // Zalsabex.Broker.Api.Profile.Delete
                        {
                                // Delete takes no arguments, so nothing is read from r and pos is
                                // left unchanged.
                                target.Delete(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 64: // Zalsabex.Broker.Api.Profile.SetScrobbleRadioTracksLastFm
                        {
                                // A single boolean is read at pos. Cases 64 and 65 share this
                                // shape and differ only in the method they call.
                                bool _0 = RemotingUtils.ReadBoolean(r, ref pos);
                                target.SetScrobbleRadioTracksLastFm(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 65: // Zalsabex.Broker.Api.Profile.SetScrobbleRadioTracksListenBrainz
                        {
                                bool _0 = RemotingUtils.ReadBoolean(r, ref pos);
                                target.SetScrobbleRadioTracksListenBrainz(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 66: // Zalsabex.Broker.Api.Profile.RetryLastFmConnection
                        {
                                // Both retry calls (66 and 67) take no arguments and reply like
                                // Edit, with empty bytes on success.
                                target.RetryLastFmConnection(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 67: // Zalsabex.Broker.Api.Profile.RetryListenBrainzConnection
                        {
                                target.RetryListenBrainzConnection(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        default:
                        {
                                // Any id outside 62 to 67 throws before cb_result is invoked, so
                                // the caller gets an exception rather than a failed result.
                                throw new MissingMethodException("unknown method id: " + methodid.ToString());
                        }
                }
        }
}

/// <summary>
/// Serves Account objects with the same tagged serialization and id dispatch as the Profile
/// adapter, and adds a bridge that forwards ProfileDeleted as a remoting event.
/// </summary>
public class Eldelin_Broker_Api_Account_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Account_Adapter(IRemotingContext cx)
        {
		_cx = cx;
        }

        public object Create(long oid)
        {
		return new Eldelin_Broker_Api_Account_Proxy(_cx, oid);
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
		var proxy = (Eldelin_Broker_Api_Account_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, System.IO.Stream stream)
        {
		var target = (Zalsabex.Broker.Api.Account)obj;
                if (target.UserId != null)
                {
                        RemotingUtils.WriteFlexInt(1, stream);
                        RemotingUtils.WriteString(target.UserId, stream);
                }
                if (target.Token != null)
                {
                        RemotingUtils.WriteFlexInt(2, stream);
                        RemotingUtils.WriteString(target.Token, stream);
                }
                if (target.FirstName != null)
                {
                        RemotingUtils.WriteFlexInt(3, stream);
                        RemotingUtils.WriteString(target.FirstName, stream);
                }
                if (target.LastName != null)
                {
                        RemotingUtils.WriteFlexInt(4, stream);
                        RemotingUtils.WriteString(target.LastName, stream);
                }
                if (target.Country2ISO != null)
                {
                        RemotingUtils.WriteFlexInt(5, stream);
                        RemotingUtils.WriteString(target.Country2ISO, stream);
                }
                if (target.Email != null)
                {
                        RemotingUtils.WriteFlexInt(6, stream);
                        RemotingUtils.WriteString(target.Email, stream);
                }
                // Booleans are compared with default(bool), so JoinMailingList (tag 7) and
                // IsBurnIn (tag 10) are written only when true. A false value produces no tag at
                // all.
                if (target.JoinMailingList != default(bool))
                {
                        RemotingUtils.WriteFlexInt(7, stream);
                        RemotingUtils.WriteBoolean(target.JoinMailingList, stream);
                }
                if (target.ExpiringSoon != null)
                {
                        RemotingUtils.WriteFlexInt(8, stream);
                        // ExpiringSoon, Nag and Profiles are objects and take the PutObject path,
                        // the same one used for Profile.Image.
                        _cx.PutObject(target.ExpiringSoon, stream, false);
                }
                if (target.Nag != null)
                {
                        RemotingUtils.WriteFlexInt(9, stream);
                        _cx.PutObject(target.Nag, stream, false);
                }
                if (target.IsBurnIn != default(bool))
                {
                        RemotingUtils.WriteFlexInt(10, stream);
                        RemotingUtils.WriteBoolean(target.IsBurnIn, stream);
                }
                if (target.Profiles != null)
                {
                        RemotingUtils.WriteFlexInt(11, stream);
                        _cx.PutObject(target.Profiles, stream, false);
                }
                RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
                // Bind subscribes this adapter's handler, and Unbind removes it. Both use the same
                // instance method on the same adapter, so the removal matches the earlier
                // subscription and events stop after Unbind.
                var ev_sender = (Zalsabex.Broker.Api.Account)obj;
                ev_sender.ProfileDeleted += ev_ProfileDeleted;
        }

        public void Unbind(object obj)
        {
                var ev_sender = (Zalsabex.Broker.Api.Account)obj;
                ev_sender.ProfileDeleted -= ev_ProfileDeleted;
        }

        public void ev_ProfileDeleted(Zalsabex.Broker.Api.Account arg1, Zalsabex.Broker.Api.Profile arg2)
        {
		// The payload holds only the deleted profile, written with PutObject. The account travels
		// as the sender argument of NotifyEvent and is not written into the stream.
		using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
		{
			// EventId 31: ProfileDeleted
			_cx.PutObject(arg2, stream, false);
			// ToArray copies the bytes written so far, so the array stays valid after the using
			// block disposes the stream.
			_cx.NotifyEvent(arg1, 31, stream.ToArray());
		}
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
                var target = (Zalsabex.Broker.Api.Account)obj;
                switch (methodid)
                {
                        case 60: // Zalsabex.Broker.Api.Account.CreateProfile
                        {
                                Zalsabex.Broker.Api.ProfileCreate _0 = (Zalsabex.Broker.Api.ProfileCreate)_cx.GetObject(r, ref pos);
                                // CreateProfile is the only call here that returns data. On
                                // success, result.Value is written with PutObject into a new
                                // stream and those bytes are sent. A failure is wrapped like the
                                // other calls.
                                target.CreateProfile(_0, result => { if (result.IsSuccess) { using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) { _cx.PutObject(result.Value, stream, false); cb_result(new Result<byte[]>(stream.ToArray())); }} else { cb_result(new Result<byte[]>(result)); }});
                                break;
                        }
                        case 61: // Zalsabex.Broker.Api.Account.Edit
                        {
                                // The AccountEdit argument is read with GetObject, which advances
                                // pos, and is cast; an object of another type throws before Edit
                                // runs.
                                Zalsabex.Broker.Api.AccountEdit _0 = (Zalsabex.Broker.Api.AccountEdit)_cx.GetObject(r, ref pos);
                                target.Edit(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        default:
                        {
                                // Only ids 60 and 61 are handled here. Ids such as 62 to 67, which
                                // the Profile adapter handles, throw MissingMethodException on an
                                // Account.
                                throw new MissingMethodException("unknown method id: " + methodid.ToString());
                        }
                }
        }
}

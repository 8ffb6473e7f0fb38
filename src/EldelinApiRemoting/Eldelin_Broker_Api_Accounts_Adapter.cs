/*
 * Bridges the Accounts remoting type in four ways. It creates client proxies for object ids, hands
 * incoming property updates to that proxy, writes an Accounts object's properties as tagged
 * values, and dispatches incoming method calls by id to the target's methods. Call reads each
 * method's arguments from r starting at pos, in parameter order, and advances pos past them.
 * Replies go back through cb_result as bytes: the encoded value, an empty array for methods that
 * return nothing, or the failed result passed on unchanged. Serialize and Call both cast the
 * object to Accounts, so any other type throws InvalidCastException.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Base;

/// <summary>
/// Adapter for Accounts, the entry point for sign-in, SSO, logout, password reset, machine handling
/// and sign-up (method ids 51 to 59).
/// </summary>
public class Eldelin_Broker_Api_Accounts_Adapter : ITypeAdapter
{
	/// <summary>
	/// Context used to write nested objects in Serialize and the Login reply, and passed to each
	/// proxy this adapter creates.
	/// </summary>
	readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Accounts_Adapter(IRemotingContext cx)
        {
		_cx = cx;
        }

        public object Create(long oid)
        {
		// Each call builds a new proxy for the oid; nothing here caches proxies by id.
		return new Eldelin_Broker_Api_Accounts_Proxy(_cx, oid);
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
		var proxy = (Eldelin_Broker_Api_Accounts_Proxy)obj;
		// Reading is left entirely to the proxy, which advances pos past the properties it
		// consumes.
		proxy.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, System.IO.Stream stream)
        {
		// Each property is written as a tag from 1 to 6 followed by its value, and a property left
		// at its type's default (null, false, or the enum default) is omitted. For example, an
		// Accounts whose only non-default property is IsSSOSupported = true writes tag 6, true,
		// then 0.
		var target = (Zalsabex.Broker.Api.Accounts)obj;
                // Enums are written as their int value and skipped when equal to the enum's
                // default, so the reader has to map a missing tag 1 or 3 to that default.
                if (target.AccountStatus != default(Zalsabex.Broker.Api.AccountStatus))
                {
                        RemotingUtils.WriteFlexInt(1, stream);
                        RemotingUtils.WriteInteger((int)target.AccountStatus, stream);
                }
                if (target.Account != null)
                {
                        RemotingUtils.WriteFlexInt(2, stream);
                        // Nested objects go through the context with false as the last argument,
                        // the same way the Login reply writes its value.
                        _cx.PutObject(target.Account, stream, false);
                }
                if (target.MachineStatus != default(Zalsabex.Broker.Api.MachineStatus))
                {
                        RemotingUtils.WriteFlexInt(3, stream);
                        RemotingUtils.WriteInteger((int)target.MachineStatus, stream);
                }
                if (target.BumpMachines != null)
                {
                        RemotingUtils.WriteFlexInt(4, stream);
                        _cx.PutObject(target.BumpMachines, stream, false);
                }
                if (target.SupportsFacebook != default(bool))
                {
                        RemotingUtils.WriteFlexInt(5, stream);
                        RemotingUtils.WriteBoolean(target.SupportsFacebook, stream);
                }
                if (target.IsSSOSupported != default(bool))
                {
                        RemotingUtils.WriteFlexInt(6, stream);
                        RemotingUtils.WriteBoolean(target.IsSSOSupported, stream);
                }
                // Tag 0 ends the record, and it must be written even when every property was
                // skipped, or the reader would run on into whatever follows.
                RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Binding and unbinding need no per-object work for this type.
        /// </summary>
        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
                var target = (Zalsabex.Broker.Api.Accounts)obj;
                // Each case reads exactly its own arguments. The failure branch of every reply
                // forwards the original failed result, so error details pass through unchanged.
                switch (methodid)
                {
                        case 51: // Eldelin.Broker.Api.Accounts.Login(System.String,System.String)
                        {
                                // Arguments are read in parameter order. Reading them in another
                                // order would shift pos and scramble every later value.
                                System.String _0 = RemotingUtils.ReadString(r, ref pos);
				System.String _1 = RemotingUtils.ReadString(r, ref pos);
                                // Login replies with the resulting object written through the
                                // context, while the SSO URL in 52 is written as a plain string.
                                target.Login(_0, _1, result => { if (result.IsSuccess) { using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) { _cx.PutObject(result.Value, stream, false); cb_result(new Result<byte[]>(stream.ToArray())); }} else { cb_result(new Result<byte[]>(result)); }});
                                break;
                        }
                        case 52: // Eldelin.Broker.Api.Accounts.LoginSSOGenerateUrl
                        {
                                // This case reads no arguments, so pos is left unchanged.
                                target.LoginSSOGenerateUrl(result => { if (result.IsSuccess) { using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) { RemotingUtils.WriteString(result.Value, stream); cb_result(new Result<byte[]>(stream.ToArray())); }} else { cb_result(new Result<byte[]>(result)); }});
                                break;
                        }
                        case 53: // Eldelin.Broker.Api.Accounts.LoginSSOConfirm(System.String)
                        {
                                System.String _0 = RemotingUtils.ReadString(r, ref pos);
                                // LoginSSOConfirm and Logout take no callback, so these cases
                                // never invoke cb_result.
                                target.LoginSSOConfirm(_0);
                                break;
                        }
                        case 54: // Eldelin.Broker.Api.Accounts.Logout
                        {
                                target.Logout();
                                break;
                        }
                        case 55: // Eldelin.Broker.Api.Accounts.ResetPassword(System.String)
                        {
                                System.String _0 = RemotingUtils.ReadString(r, ref pos);
                                // Methods whose callback carries no value reply with
                                // RemotingUtils.EmptyBytes on success, so the caller still learns
                                // whether the call succeeded.
                                target.ResetPassword(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 56: // Eldelin.Broker.Api.Accounts.RefreshAccountData
                        {
                                target.RefreshAccountData(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 57: // Eldelin.Broker.Api.Accounts.BumpMachine(System.String)
                        {
                                System.String _0 = RemotingUtils.ReadString(r, ref pos);
                                target.BumpMachine(_0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        case 58: // Eldelin.Broker.Api.Accounts.RefreshMachineStatus
                        {
                                target.RefreshMachineStatus(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        // UserCreate reads ten arguments in a fixed order: seven strings, a
                        // boolean, a string, then an optional boolean; the client must write them
                        // in exactly this order.
                        case 59: // Eldelin.Broker.Api.Accounts.UserCreate(System.String,System.String,System.String,System.String,System.String,System.String,System.String,System.Boolean,System.String,System.Nullable<System.Boolean>)
                        {
                                System.String _0 = RemotingUtils.ReadString(r, ref pos);
				System.String _1 = RemotingUtils.ReadString(r, ref pos);
				System.String _2 = RemotingUtils.ReadString(r, ref pos);
				System.String _3 = RemotingUtils.ReadString(r, ref pos);
				System.String _4 = RemotingUtils.ReadString(r, ref pos);
				System.String _5 = RemotingUtils.ReadString(r, ref pos);
				System.String _6 = RemotingUtils.ReadString(r, ref pos);
				System.Boolean _7 = RemotingUtils.ReadBoolean(r, ref pos);
				System.String _8 = RemotingUtils.ReadString(r, ref pos);
				// The last argument may be null, so it uses the optional reader rather than
				// ReadBoolean.
				System.Nullable<System.Boolean> _9 = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                                // The ten values are passed to UserCreate in the order they were
                                // read.
                                target.UserCreate(_0, _1, _2, _3, _4, _5, _6, _7, _8, _9, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                                break;
                        }
                        default:
                        {
                                // An unknown id throws before any argument is read, so pos is not
                                // advanced.
                                throw new MissingMethodException("unknown method id: " + methodid.ToString());
                        }
                }
        }
}

/*
 * Client-side proxies for two remote broker objects. Each proxy keeps a remoting context and an
 * object id, caches property values decoded from a byte buffer by Populate, and returns them from
 * explicit interface getters through the SharedObject Read helper. Populate reads tagged values
 * until a zero tag. On a non-initial update it first clears every cached value, and for the
 * authorization proxy it then raises Changed. Remote calls such as Deauthorize go through the
 * context by method number, and their results are posted back to the caller's context.
 */
using System;
using System.IO;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

      /// <summary>
      /// Proxy for a remote authorization record: ten cached properties, a Changed event, and one
      /// remote method.
      /// </summary>
      public class Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy : SharedObject<Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy, RemotingThread>, IReferenceTypeProxy, ZalsabexApiAuthorization
      {
         readonly IRemotingContext _cx;
         readonly long _oid;

         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extensionid;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayname;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayversion;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_publisher;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_email;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_website;
         DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_services;
         string _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastipaddress;
         DateTime _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastconnected;
         ZalsabexApiExtension _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extension;
         /// <summary>
         /// Static, so one Event object serves every instance of this proxy type; both the Changed
         /// accessors and Populate pass it to the SharedObject helpers.
         /// </summary>
         static Event<Action<ZalsabexApiAuthorization>> Eldelin_Broker_Api_ZalsabexApiAuthorization_ChangedEvent = new Event<Action<ZalsabexApiAuthorization>>();
         internal Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy(IRemotingContext cx, long oid)
         {
         _cx = cx;
         _oid = oid;
         }
         /// <summary>
         /// MemberwiseClone is a shallow copy, so the clone shares the context, the object id and
         /// the referenced list and extension objects with the source.
         /// </summary>
         protected override Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy Copy()
         {
         var clone = (Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy)MemberwiseClone();
         return clone;
         }
         IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
         long IReferenceTypeProxy.ObjectId { get { return _oid; } }
         /// <summary>
         /// Clears every cached value so that a property missing from a later update reads as null,
         /// or as default(DateTime), rather than keeping its old value.
         /// </summary>
         internal void Reset()
         {
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extensionid = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayname = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayversion = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_publisher = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_email = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_website = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_services = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastipaddress = null;
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastconnected = default(DateTime);
         _backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extension = null;
         }
         /// <summary>
         /// Decodes a stream of (tag, value) pairs starting at pos and leaves pos just past the
         /// terminating zero tag. For example, a buffer holding tag 2, a string, tag 9, a DateTime
         /// and then 0 sets only the display name and the last-connected time. Because Reset runs
         /// first on a non-initial update, all other properties end up cleared.
         /// </summary>
         internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
         {
         if (!initial) {
         // Reached only for updates after the first fill. WriteBarrier is called before any field
         // is overwritten.
         WriteBarrier(false);
         Reset();
         }
         int local_id;
         while ((local_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
         // Indexed by the wire tag while the switch uses p.LocalId, so the two numbers need not
         // match. A tag outside the array's bounds throws IndexOutOfRangeException.
         var p = props[local_id];
         switch (p.LocalId) {
         case 1:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extensionid = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 2:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayname = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 3:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayversion = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 4:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_publisher = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 5:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_email = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 6:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_website = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 7:
         		// Object-valued properties are decoded by the context rather than inline, then
         		// cast. A decoded object of another type throws InvalidCastException.
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_services = (DataList<string>)_cx.GetObject(r, ref pos);
         		break;
         	case 8:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastipaddress = RemotingUtils.ReadString(r, ref pos);
         		break;
         	case 9:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastconnected = RemotingUtils.ReadDateTime(r, ref pos);
         		break;
         	case 10:
         		_backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extension = (ZalsabexApiExtension)_cx.GetObject(r, ref pos);
         		break;
         default:
         // Unrecognised properties are consumed by their own mapping, which keeps pos aligned on
         // the next tag.
         p.Skip(r, ref pos);
         break;
         }
         }
         // Fires only after the whole update has been read, and never on the initial fill, so
         // handlers see a complete set of values.
         if (!initial) {
         FireEvent<Action<ZalsabexApiAuthorization>>(
         Eldelin_Broker_Api_ZalsabexApiAuthorization_ChangedEvent, h => h((ZalsabexApiAuthorization)this));
         }
         }
         /// <summary>
         /// No event ids are handled here, so every call ends in MissingEventException carrying the
         /// id.
         /// </summary>
         void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
         {
         switch (eid) {
         }
         throw new MissingEventException("unknown event id: " + eid);
         }

         /// <summary>
         /// Explicit interface implementation that routes subscriptions to the shared static Event
         /// through the SharedObject handler helpers.
         /// </summary>
         event Action<ZalsabexApiAuthorization> ZalsabexApiAuthorization.Changed { 
         add { 
         AddHandler<Action<ZalsabexApiAuthorization>>(
        Eldelin_Broker_Api_ZalsabexApiAuthorization_ChangedEvent, value);
         }
         remove { 
         RemoveHandler<Action<ZalsabexApiAuthorization>>(
        Eldelin_Broker_Api_ZalsabexApiAuthorization_ChangedEvent, value);
         }
         }
         /// <summary>
         /// Sends remote method number 9 with an empty argument buffer. When cb_result is null, the
         /// reply is dropped.
         /// </summary>
         void ZalsabexApiAuthorization.Deauthorize(
        Base.ResultCallback cb_result)
         {
         // The work is handed to Post, which supplies clientcx, the context the result callback is
         // later posted to.
         Post(clientcx => { using (var outs = new MemoryStream()) {
 
         // outs is never written, so ToArray yields a zero-length array as the arguments.
         _cx.CallMethod(_oid, 9, outs.ToArray(),
        new Base.ResultCallback<byte[]>(result => {
         // The raw reply bytes are wrapped in a Base.Result and delivered on clientcx rather than
         // on the thread that received the reply.
         if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        }));
         }});
         }
         /// <summary>
         /// The getters make no remote call: each returns the value cached by the last Populate,
         /// read through Read.
         /// </summary>
         string ZalsabexApiAuthorization.ExtensionId { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extensionid); } }
         string ZalsabexApiAuthorization.DisplayName { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayname); } }
         string ZalsabexApiAuthorization.DisplayVersion { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_displayversion); } }
         string ZalsabexApiAuthorization.Publisher { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_publisher); } }
         string ZalsabexApiAuthorization.Email { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_email); } }
         string ZalsabexApiAuthorization.Website { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_website); } }
         DataList<string> ZalsabexApiAuthorization.Services { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_services); } }
         string ZalsabexApiAuthorization.LastIPAddress { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastipaddress); } }
         DateTime ZalsabexApiAuthorization.LastConnected { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_lastconnected); } }
         ZalsabexApiExtension ZalsabexApiAuthorization.Extension { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApiAuthorization_extension); } }
         }

      /// <summary>
      /// Proxy for the remote API root, with two list properties, no methods and no Changed event.
      /// </summary>
      public class Eldelin_Broker_Api_ZalsabexApi_Proxy : SharedObject<Eldelin_Broker_Api_ZalsabexApi_Proxy, RemotingThread>, IReferenceTypeProxy, ZalsabexApi
      {
         readonly IRemotingContext _cx;
         readonly long _oid;

         /// <summary>
         /// Both lists are filled by Populate through the context, and Reset sets them to null.
         /// </summary>
         DataList<Zalsabex.Broker.Api.ZalsabexApiExtension> _backing__Eldelin_Broker_Api_ZalsabexApi_extensions;
         DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> _backing__Eldelin_Broker_Api_ZalsabexApi_authorizations;
         internal Eldelin_Broker_Api_ZalsabexApi_Proxy(IRemotingContext cx, long oid)
         {
         _cx = cx;
         _oid = oid;
         }
         protected override Eldelin_Broker_Api_ZalsabexApi_Proxy Copy()
         {
         var clone = (Eldelin_Broker_Api_ZalsabexApi_Proxy)MemberwiseClone();
         return clone;
         }
         IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
         long IReferenceTypeProxy.ObjectId { get { return _oid; } }
         internal void Reset()
         {
         _backing__Eldelin_Broker_Api_ZalsabexApi_extensions = null;
         _backing__Eldelin_Broker_Api_ZalsabexApi_authorizations = null;
         }
         /// <summary>
         /// Same reset-then-fill protocol as the authorization proxy. A refresh without a list's
         /// tag leaves that list null.
         /// </summary>
         internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
         {
         if (!initial) {
         WriteBarrier(false);
         Reset();
         }
         int local_id;
         while ((local_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
         var p = props[local_id];
         switch (p.LocalId) {
         case 1:
         		_backing__Eldelin_Broker_Api_ZalsabexApi_extensions = (DataList<Zalsabex.Broker.Api.ZalsabexApiExtension>)_cx.GetObject(r, ref pos);
         		break;
         	case 2:
         		_backing__Eldelin_Broker_Api_ZalsabexApi_authorizations = (DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization>)_cx.GetObject(r, ref pos);
         		break;
         default:
         p.Skip(r, ref pos);
         break;
         }
         }
         if (!initial) {
         }
         }
         /// <summary>
         /// Like the authorization proxy, this type accepts no event ids.
         /// </summary>
         void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
         {
         switch (eid) {
         }
         throw new MissingEventException("unknown event id: " + eid);
         }

         /// <summary>
         /// Returns the list object cached by the last Populate. After a non-initial update that
         /// omitted this property, it is null.
         /// </summary>
         DataList<Zalsabex.Broker.Api.ZalsabexApiExtension> ZalsabexApi.Extensions { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApi_extensions); } }
         DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> ZalsabexApi.Authorizations { get { return Read(h => h._backing__Eldelin_Broker_Api_ZalsabexApi_authorizations); } }
         }
